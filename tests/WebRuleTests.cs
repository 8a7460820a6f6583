/*
 * Drives the running site through signed-in browsers and checks page text and redirect locations
 * for search, team search, access to details, details content, training record filters and the
 * add-to-team warning. Each test signs in as a named user from the shared Site fixture, whose
 * indexer turns names such as "ann" or "Acme Group" into ids for URLs and form fields. Search and
 * training-record requests go through the static helpers on WebJobTests. Assertions match whole
 * runs of page text in order, so the fixture's seeded data and the rendered column order must stay
 * in step with these strings.
 */
using System.Net;
using Xunit;

namespace SkillsRecord.Tests
{
	/// <summary>
	/// The rules and branches that the jobs rest on, through the running program.
	/// </summary>
	[Collection( "Site" )]
	public class WebRuleTests
	{
		/// <summary>
		/// Shared by every test in the "Site" collection, so all tests see the same seeded people,
		/// organisations and teams.
		/// </summary>
		private readonly Site _site;

		public WebRuleTests( Site site )
		{
			_site = site;
		}

		/// <summary>
		/// The query is appended as given, so it must carry its own leading "?", as in
		/// "?teams=true".
		/// </summary>
		private Page Details( string viewer, string holder, string query = "" )
		{
			return _site.SignIn( viewer ).Get( "/SkillsRecord/Details/" + _site[holder] + query );
		}

		[Fact]
		public void SearchFiltersEmployeesContractorsAndTheLineManagedAndSortsAndPages()
		{
			var organisation = _site["Acme Group"].ToString();
			// Turning off one type narrows the results: SearchContractors false leaves the two
			// employees named Archer, and SearchEmployees false leaves the one contractor.
			var employees = WebJobTests.Search( _site.SignIn( "admin" ), "SearchViewModel.SelectedOrganisation", organisation, "SearchViewModel.SearchTerm", "archer", "SearchViewModel.SearchContractors", "false" );
			Assert.Contains( "2 result(s) Name Organisation Type Ann Archer Leeds Site Employee Ina Archer", employees.Text );
			var contractors = WebJobTests.Search( _site.SignIn( "admin" ), "SearchViewModel.SelectedOrganisation", organisation, "SearchViewModel.SearchTerm", "archer", "SearchViewModel.SearchEmployees", "false" );
			Assert.Contains( "1 result(s) Name Organisation Type Carl Archer Leeds Site Contractor", contractors.Text );
			// Searching as lena under North Region returns only Ann Archer.
			var managed = WebJobTests.Search( _site.SignIn( "lena" ), "SearchViewModel.SelectedOrganisation", _site["North Region"].ToString() );
			Assert.Contains( "1 result(s) Name Organisation Type Ann Archer", managed.Text );

			// Eleven "page" matches are sorted by last name descending, so the first page starts
			// at Page11 and reaches Page02.
			var firstPage = WebJobTests.Search( _site.SignIn( "oscar" ), "SearchViewModel.SearchTerm", "page", "SearchViewModel.SelectedSortByType", "LastName", "SearchViewModel.SelectedSortDirectionType", "Descending" );
			Assert.Contains( "11 result(s) Name Organisation Type Pat Page11 Other Ltd Employee Pat Page10", firstPage.Text );
			Assert.Contains( "Pat Page02", firstPage.Text );
			var browser = _site.SignIn( "oscar" );
			// The same criteria plus PageNumber 2 yields Page01, with page links 1 and 2.
			var secondPage = WebJobTests.Search( browser, "SearchViewModel.SearchTerm", "page", "SearchViewModel.SelectedSortByType", "LastName", "SearchViewModel.SelectedSortDirectionType", "Descending", "PageNumber", "2" );
			Assert.Contains( "Type Pat Page01 Other Ltd Employee Page: 1 2", secondPage.Text );
		}

		[Fact]
		public void TeamSearchShowsVisibleMembersAndNamesAnonymousOnesOnlyWithinTheirTeam()
		{
			// An empty SelectedTeam lists members across vic's teams, and one contractor is marked
			// read only.
			var allTeams = WebJobTests.Search( _site.SignIn( "vic" ), "TeamsSearch", "true", "SearchViewModel.SelectedTeam", "" );
			Assert.Contains( "4 result(s) Name Organisation Type Ann Archer Leeds Site Employee Bob Baker North Region Employee Carl Archer Leeds Site Contractor Cora Cole Leeds Site Contractor (read only)", allTeams.Text );
			// Through team Beta, the single member is shown as "Skills Passport Holder 1" and
			// never by name.
			var anonymous = WebJobTests.Search( _site.SignIn( "vic" ), "TeamsSearch", "true", "SearchViewModel.SelectedTeam", _site["Beta"].ToString() );
			Assert.Contains( "1 result(s) Name Organisation Type Skills Passport Holder 1 North Region", anonymous.Text );
			Assert.DoesNotContain( "Bob Baker", anonymous.Text );
		}

		[Fact]
		public void DetailsRefusesOtherOrganisationsInactiveAccountsAndContractorsWithoutSubscription()
		{
			var browser = _site.SignIn( "oscar" );
			// A refusal is a redirect to "/", and its message appears on the next page fetched, so
			// Get("/") must follow in the same browser.
			Assert.Equal( "/", browser.Get( "/SkillsRecord/Details/" + _site["ann"] ).Location );
			Assert.Contains( "Sorry, You do not have permission to access that Skills Passport", browser.Get( "/" ).Text );
			// Posting the id is refused in the same way as a Get.
			Assert.Equal( "/", browser.Post( "/SkillsRecord/Details", "UserViewModel.Id", _site["ann"].ToString() ).Location );
			Assert.Equal( "/", Details( "admin", "ina" ).Location );
			browser = _site.SignIn( "admin" );
			// A contractor without a subscription gets its own message, while carl below opens
			// with status OK.
			Assert.Equal( "/", browser.Get( "/SkillsRecord/Details/" + _site["nina"] ).Location );
			Assert.Contains( "That Individual Contractor does not have a valid subscription and cannot be accessed", browser.Get( "/" ).Text );
			var contractor = Details( "admin", "carl" );
			Assert.Equal( HttpStatusCode.OK, contractor.Status );
			Assert.Contains( "Carl Archer Organisation Leeds Site", contractor.Text );
		}

		[Fact]
		public void DetailsShowsWhatTheContentSettingsAndTheTeamVisibilityAllow()
		{
			// With "?teams=true", ann's team shows e-mail, assessments and training records, and
			// lena's hides her name and those sections.
			var throughOpenTeam = Details( "vic", "ann", "?teams=true" );
			Assert.Contains( "Viewed through a team", throughOpenTeam.Text );
			Assert.Contains( "E-mail ann@example.org", throughOpenTeam.Text );
			Assert.Contains( "Safety Self Assessment", throughOpenTeam.Text );
			Assert.Contains( "Training records", throughOpenTeam.Text );
			var throughClosedTeam = Details( "vic", "lena", "?teams=true" );
			Assert.Contains( "Skills Passport Holder", throughClosedTeam.Text );
			Assert.DoesNotContain( "Lena Lind", throughClosedTeam.Text );
			Assert.DoesNotContain( "E-mail", throughClosedTeam.Text );
			Assert.DoesNotContain( "Competency assessments", throughClosedTeam.Text );
			Assert.DoesNotContain( "Training records", throughClosedTeam.Text );
			// Without team access, oscar sees olly's e-mail but neither the competency nor the
			// training sections.
			var withoutContentSettings = Details( "oscar", "olly" );
			Assert.Contains( "E-mail olly@example.org", withoutContentSettings.Text );
			Assert.DoesNotContain( "Competency assessments", withoutContentSettings.Text );
			Assert.DoesNotContain( "Training records", withoutContentSettings.Text );
		}

		[Fact]
		public void TrainingRecordsFilterByVerifiedTypeOrUnverifiedAndOrder()
		{
			// Arguments are filter, sort field and direction: the unverified records put Forklift
			// (June) before Electrics (May), and verified Asbestos is left out.
			var unverified = WebJobTests.TrainingRecords( _site.SignIn( "admin" ), _site["ann"], "Unverified", "completedDate", "descending" );
			Assert.Contains( "Verified Forklift Certificate 10/06/2023 No Electrics Course 10/05/2023 No", unverified.Text );
			Assert.DoesNotContain( "Asbestos", unverified.Text );
			// Filtering by Course and sorting by title ascending gives Asbestos, then Crane.
			// Electrics does not appear.
			var courses = WebJobTests.TrainingRecords( _site.SignIn( "admin" ), _site["ann"], "Course", "title", "ascending" );
			Assert.Contains( "Verified Asbestos Course 10/01/2023 Yes Crane Course 10/03/2023 Yes", courses.Text );
			Assert.DoesNotContain( "Electrics", courses.Text );
		}

		[Fact]
		public void AddToTeamWarnsWhenThePersonHasNoTeamsAvailable()
		{
			// The person "nobody" has no teams available to join.
			Assert.Contains( "There are no teams available for this user", _site.SignIn( "admin" ).Get( "/SkillsRecord/AddToTeam?userId=" + _site["nobody"] ).Text );
		}
	}
}
