/*
 * Drives the running site over HTTP, one test per page or action, and asserts on status codes,
 * redirect locations, page text and raw bodies. Tests share the Site fixture of the Site
 * collection. The fixture gives the port, a Browser signed in as a named user, and an indexer from
 * names to Guids. The two static helpers open a page with GET before posting its form, so the
 * browser has already received that page when the POST is sent.
 */
using System;
using System.Linq;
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

		/// <summary>Posts the search form of the search page with the fields given, after reading the page.</summary>
		public static Page Search( Browser browser, params string[] fields )
		{
			browser.Get( "/SkillsRecord" );
			// These default name/value pairs search employees and contractors and include child
			// organisations.
			var defaults = new[] { "SearchViewModel.SearchEmployees", "true", "SearchViewModel.SearchContractors", "true", "SearchViewModel.GetChildOrgs", "true" };
			// The field names are the even-indexed entries of fields. With an odd count, the
			// trailing entry is not treated as a name but is still posted.
			var overridden = Enumerable.Range( 0, fields.Length / 2 ).Select( i => fields[2 * i] ).ToList();
			// Default pairs whose names appear in fields are dropped, then fields are appended.
			// For example, passing GetChildOrgs as false posts the two search flags as true and
			// GetChildOrgs once, as false.
			return browser.Post( "/SkillsRecord/SearchResults", Enumerable.Range( 0, defaults.Length / 2 ).Where( i => !overridden.Contains( defaults[2 * i] ) )
				.SelectMany( i => new[] { defaults[2 * i], defaults[2 * i + 1] } ).Concat( fields ).ToArray() );
		}

		/// <summary>Posts the training records form of a person's record with the filter, order and direction given.</summary>
		public static Page TrainingRecords( Browser browser, System.Guid holder, string filter, string order, string direction, string page = "1" )
		{
			browser.Get( "/SkillsRecord/Details/" + holder );
			// Posts the page number together with the filter, order and direction fields of the
			// training records list.
			return browser.Post( "/SkillsRecord/Details", "UserViewModel.Id", holder.ToString(), "pageNumberTrainingRecords", page, "TrainingRecordsResultsViewModel.SelectedSortTrainingRecordsBy", filter,
				"TrainingRecordsResultsViewModel.SelectedOrderTrainingRecordsByValue", order, "TrainingRecordsResultsViewModel.SelectedSortTrainingRecordsDirectionValue", direction );
		}

		[Fact]
		public void SignInLandsOnTheSearchPage()
		{
			// This browser has not signed in, so the first request shows what an anonymous visitor
			// gets.
			var browser = new Browser( "http://127.0.0.1:" + _site.Port );
			var first = browser.Get( "/SkillsRecord" );
			// The anonymous request is answered with 302 Found, redirecting to the login page.
			Assert.Equal( HttpStatusCode.Found, first.Status );
			Assert.StartsWith( "/Account/Login", first.Location );
			// The login form is posted with only a user name and returnUrl, and the response
			// redirects back to returnUrl.
			var signedIn = browser.Post( "/Account/Login", "userName", "admin", "returnUrl", "/SkillsRecord" );
			Assert.Equal( "/SkillsRecord", signedIn.Location );
			Assert.Contains( "Search Skills Passports", browser.Get( "/SkillsRecord" ).Text );
		}

		[Fact]
		public void SearchPageOffersTheOrganisationAndItsChildrenTheirTeamsToTeamViewersAndSendsOthersToTheirRecord()
		{
			var admin = _site.SignIn( "admin" );
			var page = admin.Get( "/SkillsRecord" );
			// The organisation list shows each child with one "-- " prefix per level below Acme
			// Group.
			Assert.Contains( "Acme Group -- North Region -- -- Leeds Site", page.Text );
			Assert.Contains( "href=\"/?teamsSearch=True\">Team search</a>", page.Body );
			Assert.Contains( "name=\"__RequestVerificationToken\"", page.Body );
			Assert.Contains( "All my teams", admin.Get( "/?teamsSearch=True" ).Text );
			var teams = _site.SignIn( "vic" ).Get( "/SkillsRecord" );
			// vic is offered teams instead of organisations, so no organisation names appear on
			// the page.
			Assert.Contains( "All my teams Alpha Beta", teams.Text );
			Assert.DoesNotContain( "Acme Group", teams.Text );
			// olly is not sent to the search page but redirected to olly's own record.
			Assert.Equal( "/SkillsRecord/Details/" + _site["olly"], _site.SignIn( "olly" ).Get( "/SkillsRecord" ).Location );
		}

		[Fact]
		public void SearchByNameListsTheMatchingPeopleOfTheOrganisationAndItsChildren()
		{
			var page = Search( _site.SignIn( "admin" ), "SearchViewModel.SelectedOrganisation", _site["Acme Group"].ToString(), "SearchViewModel.SearchTerm", "archer" );
			// The results hold three matches across the organisation and its children, covering
			// both employees and contractors.
			Assert.Contains( "3 result(s) Name Organisation Type Ann Archer Leeds Site Employee Carl Archer Leeds Site Contractor Ina Archer", page.Text );
			Assert.Contains( "/SkillsRecord/Details/" + _site["ann"], page.Body );
			Assert.DoesNotContain( "Bob Baker", page.Text );
		}

		[Fact]
		public void AjaxSearchCountsTheResults()
		{
			var page = _site.SignIn( "admin" ).Get( "/SkillsRecord/AjaxSearch?term=archer&dataField=Name&organisation=" + _site["Acme Group"] + "&team=&getChildOrgs=true&teamsSearch=false&searchEmployees=true&searchContractors=true" );
			// The body is a JSON string whose content is itself JSON, so its quotes arrive
			// escaped. The count of 3 matches the form search above.
			Assert.Equal( "\"{\\\"result\\\" : 3}\"", page.Body );
		}

		[Fact]
		public void DetailsShowsTheProfileAssessmentsTrainingRecordsAndRequirements()
		{
			var page = _site.SignIn( "admin" ).Get( "/SkillsRecord/Details/" + _site["ann"] );
			Assert.Contains( "Ann Archer Organisation Leeds Site Job role Engineer E-mail ann@example.org Workplace postcode LS1 1AA Gender Female Date of birth 01/05/1990 NI number AB123456C CV cv.txt History Leeds Site: 01/01/2019 to now", page.Text );
			Assert.Contains( "Safety Self Assessment SelfAssessment 02/03/2024 3 3 North Region First aid certificate Responses", page.Text );
			// The draft assessment and the Forklift record are absent from the details page.
			Assert.DoesNotContain( "Draft Assessment", page.Text );
			Assert.Contains( "Asbestos Course 10/01/2023 Yes Banksman", page.Text );
			Assert.DoesNotContain( "Forklift", page.Text );
			Assert.Contains( "Training requirements Health Manual Handling Other courses Fire Safety", page.Text );
		}

		[Fact]
		public void PostingDetailsPagesAndSortsTrainingRecords()
		{
			// Asks for page 2 of all records, sorted by title in descending order. Forklift does
			// not appear on that page.
			var page = TrainingRecords( _site.SignIn( "admin" ), _site["ann"], "All", "title", "descending", "2" );
			Assert.Contains( "Verified Asbestos Course", page.Text );
			Assert.DoesNotContain( "Forklift", page.Text );
		}

		[Fact]
		public void MySkillsRecordShowsTheSignedInUsersOwnRecord()
		{
			var page = _site.SignIn( "ann" ).Get( "/SkillsRecord/MySkillsRecord" );
			Assert.Contains( "My Skills Passport Ann Archer Organisation Leeds Site", page.Text );
			Assert.Contains( "Safety Self Assessment", page.Text );
			// Induction Review must appear exactly once on the page.
			Assert.Single( System.Text.RegularExpressions.Regex.Matches( page.Text, "Induction Review" ).Cast<System.Text.RegularExpressions.Match>() );
			Assert.Contains( "Asbestos", page.Text );
		}

		[Fact]
		public void AssessmentResponseShowsCompetenciesCategoryAveragesAndScoresInEitherOrder()
		{
			var browser = _site.SignIn( "admin" );
			var byName = browser.Get( "/SkillsRecord/AssessmentResponse?assessmentId=" + _site["Safety Self Assessment"] + "&userId=" + _site["ann"] + "&orderByType=Name&pageNumber=1" );
			Assert.Contains( "Competency Score First aid 3 Hazard awareness 4 Reporting 2 Category Average", byName.Text );
			Assert.Contains( "Safety 3.5", byName.Text );
			Assert.Contains( "Communication 2", byName.Text );
			// The shown scores 3, 4 and 2 add up to the total of 9, and 9 over three competencies
			// gives the overall 3.
			Assert.Contains( "Overall score: 3 (total 9) Target average: 3", byName.Text );
			Assert.DoesNotContain( "Skills Passport", byName.Text );
			// Collects every AssessmentViewModels input name and value from the page and appends
			// SelectedOrderByType=Score. The post therefore re-sends the page's model with only
			// the order changed.
			var fields = System.Text.RegularExpressions.Regex.Matches( byName.Body, "name=\"(AssessmentViewModels[^\"]+)\" value=\"([^\"]*)\"" ).Cast<System.Text.RegularExpressions.Match>()
				.SelectMany( m => new[] { m.Groups[1].Value, m.Groups[2].Value } ).Concat( new[] { "SelectedOrderByType", "Score" } ).ToArray();
			var byScore = browser.Post( "/SkillsRecord/AssessmentResponse", fields );
			// Ordered by score, the competencies run from highest to lowest: 4, 3, 2.
			Assert.Contains( "Competency Score Hazard awareness 4 First aid 3 Reporting 2", byScore.Text );
			// oscar is redirected to the root instead of seeing ann's response.
			Assert.Equal( "/", _site.SignIn( "oscar" ).Get( "/SkillsRecord/AssessmentResponse?assessmentId=" + _site["Safety Self Assessment"] + "&userId=" + _site["ann"] + "&orderByType=Name&pageNumber=1" ).Location );
		}

		[Fact]
		public void AddToTeamListsTheTeamsAndAddsThePersonToTheChosenOnes()
		{
			var browser = _site.SignIn( "admin" );
			var page = browser.Get( "/SkillsRecord/AddToTeam?userId=" + _site["bob"] );
			// bob is already in both Alpha and Beta, so no team is left to offer.
			Assert.Contains( "Bob Baker (bob) Available teams Alpha Beta Add to the selected teams Teams already assigned Alpha Beta", page.Text );
			Assert.Contains( "This user has already been assigned to all of their available teams", page.Text );
			var added = browser.Post( "/SkillsRecord/AddToTeam", "UserId", _site["ann"].ToString(), "SelectedTeamIds", _site["Gamma"].ToString() );
			Assert.Contains( "Added user to the selected teams", added.Text );
			Assert.Contains( "Teams already assigned Alpha Gamma", added.Text );
			// Posting with no SelectedTeamIds re-shows the form with a validation message.
			var none = browser.Post( "/SkillsRecord/AddToTeam", "UserId", _site["ann"].ToString() );
			Assert.Contains( "Please select at least one team before submitting", none.Text );
			// A fresh admin sign-in that posts without first opening the page gets a 500 status.
			Assert.Equal( HttpStatusCode.InternalServerError, _site.SignIn( "admin" ).Post( "/SkillsRecord/AddToTeam", "UserId", _site["bob"].ToString(), "SelectedTeamIds", _site["Gamma"].ToString() ).Status );
			var olly = _site.SignIn( "olly" );
			// olly opens the page first, yet the post still redirects to the root.
			olly.Get( "/SkillsRecord/AddToTeam?userId=" + _site["bob"] );
			Assert.Equal( "/", olly.Post( "/SkillsRecord/AddToTeam", "UserId", _site["bob"].ToString(), "SelectedTeamIds", _site["Gamma"].ToString() ).Location );
		}

		[Fact]
		public void EvidenceAndCvDownloadTheStoredBytes()
		{
			var browser = _site.SignIn( "admin" );
			// Collects the evidence and CV links and HTML-decodes them, since they are read from
			// attribute text. They are then sorted, and the assertions expect the evidence link
			// first and the CV link second.
			var links = System.Text.RegularExpressions.Regex.Matches( browser.Get( "/SkillsRecord/Details/" + _site["ann"] ).Body, "class=\"(?:evidence|cv)\" href=\"([^\"]+)\"" ).Cast<System.Text.RegularExpressions.Match>()
				.Select( m => WebUtility.HtmlDecode( m.Groups[1].Value ) ).OrderBy( link => link ).ToList();
			var evidence = browser.Get( links[0] );
			Assert.Equal( "PDF-BYTES", evidence.Body );
			Assert.Equal( "application/pdf", evidence.ContentType );
			Assert.Equal( "Ann CV", browser.Get( links[1] ).Body );
			var other = _site.SignIn( "oscar" );
			// oscar gets empty bodies from both links.
			Assert.Empty( other.Get( links[1] ).Bytes );
			Assert.Empty( other.Get( links[0] ).Bytes );
		}

		[Fact]
		public void CreateEditAndDeletePagesOpenAndPostAsCoded()
		{
			var browser = _site.SignIn( "admin" );
			Assert.Contains( "Create Name", browser.Get( "/SkillsRecord/Create" ).Text );
			// Posting Create shows the Create form again, while the Edit and Delete posts both
			// redirect to the root.
			Assert.Contains( "Create Name", browser.Post( "/SkillsRecord/Create", "Name", "x" ).Text );
			Assert.Contains( "Edit Name", browser.Get( "/SkillsRecord/Edit/1" ).Text );
			Assert.Equal( "/", browser.Post( "/SkillsRecord/Edit/1", "Name", "x" ).Location );
			Assert.Contains( "Are you sure you want to delete this?", browser.Get( "/SkillsRecord/Delete/1" ).Text );
			Assert.Equal( "/", browser.Post( "/SkillsRecord/Delete/1" ).Location );
		}
	}
}
