using System.Net;
using Xunit;

namespace SkillsRecord.Tests
{
	/// <summary>
	/// One test a job, through the running program.
	/// </summary>
	[Collection( "Site" )]
	public class WebJobTests
	{
		private readonly Site _site;

		public WebJobTests( Site site )
		{
			_site = site;
		}

		[Fact]
		public void SignInLandsOnTheSearchPage()
		{
			var browser = new Browser( "http://127.0.0.1:" + _site.Port );
			var first = browser.Get( "/SkillsRecord" );
			Assert.Equal( HttpStatusCode.Found, first.Status );
			Assert.StartsWith( "/Account/Login", first.Location );
			var signedIn = browser.Post( "/Account/Login", "userName", "admin", "returnUrl", "/SkillsRecord" );
			Assert.Equal( "/SkillsRecord", signedIn.Location );
			Assert.Contains( "Search Skills Passports", browser.Get( "/SkillsRecord" ).Text );
		}

		[Fact]
		public void SearchPageListsTheOrganisationAndItsChildrenIndented()
		{
			var page = _site.SignIn( "admin" ).Get( "/SkillsRecord" );
			Assert.Contains( "Acme Group", page.Text );
			Assert.Contains( "-- North Region", page.Text );
			Assert.Contains( "-- -- Leeds Site", page.Text );
		}

		[Fact]
		public void SearchByNameListsTheMatchingPeopleOfTheOrganisationAndItsChildren()
		{
			var browser = _site.SignIn( "admin" );
			browser.Get( "/SkillsRecord" );
			var page = browser.Post( "/SkillsRecord/SearchResults", "SearchViewModel.SelectedOrganisation", _site["Acme Group"].ToString(), "SearchViewModel.GetChildOrgs", "true",
				"SearchViewModel.SearchTerm", "archer", "SearchViewModel.SearchEmployees", "true", "SearchViewModel.SearchContractors", "true", "SearchViewModel.SelectedSortByType", "FirstName", "PageNumber", "1" );
			Assert.Contains( "Ann Archer", page.Text );
			Assert.Contains( "Carl Archer", page.Text );
			Assert.DoesNotContain( "Bob Baker", page.Text );
			Assert.DoesNotContain( "Dan Archer", page.Text );
			Assert.DoesNotContain( "Nina Archer", page.Text );
		}

		[Fact]
		public void DetailsShowsTheProfileAssessmentsAndTrainingRecords()
		{
			var page = _site.SignIn( "admin" ).Get( "/SkillsRecord/Details/" + _site["ann"] );
			Assert.Equal( HttpStatusCode.OK, page.Status );
			Assert.Contains( "Ann Archer", page.Text );
			Assert.Contains( "Engineer", page.Text );
			Assert.Contains( "LS1 1AA", page.Text );
			Assert.Contains( "Safety Self Assessment", page.Text );
			Assert.DoesNotContain( "Draft Assessment", page.Text );
			Assert.Contains( "First aid certificate", page.Text );
			Assert.Contains( "Asbestos", page.Text );
		}
	}
}
