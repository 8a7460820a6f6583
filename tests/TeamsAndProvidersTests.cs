/*
 * Checks the team, organisation, subscription, line-manager and content-settings providers against
 * a fresh SQLite database that each test fills through the inherited TestData helpers. Each test
 * writes rows with Org, User, Team and raw Exec inserts, builds a provider, and asserts on what it
 * returns. Some tests then change rows part way through and assert again, so later assertions see
 * the changed data. Exec stores Guids as lower-case text, and ids read back through the providers
 * are compared with the Guids the helpers returned.
 */
using System;
using System.Linq;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Metadata;
using SYNEMEX.PDL.SkillsRecord.Domain.OrganisationProviders;
using SYNEMEX.PDL.SkillsRecord.Domain.TeamProviders;
using Xunit;
using Rule = SYNEMEX.PDL.SkillsRecord.Domain.VisibilityRulesProviders.VisibilityRulesForTeams.RuleName;
using Account = SYNEMEX.PDL.Users.Domain.User;

namespace SkillsRecord.Tests
{
	public class TeamsAndProvidersTests : TestData
	{
		/// <summary>
		/// Creates a team in the organisation with one tm_viewer row for the viewer and one
		/// tm_teamMember row per member, then returns the new team id. An empty members list gives
		/// a team with no members.
		/// </summary>
		private Guid Team( string name, Guid org, Guid viewer, bool profiles, params Guid[] members )
		{
			var id = Guid.NewGuid();
			Exec( "INSERT INTO tm_team (teamId, name, organisationId) VALUES (@id, @name, @org)", "@id", id, "@name", name, "@org", org );
			// This insert is positional, so the column order of tm_viewer in schema.sql decides
			// where each value lands. The profiles flag goes into the last column as 1 or 0, and
			// the two middle columns are fixed at 1 and 0.
			Exec( "INSERT INTO tm_viewer VALUES (@id, @v, 1, 0, @p)", "@id", id, "@v", viewer, "@p", profiles ? 1 : 0 );
			foreach( var member in members ) Exec( "INSERT INTO tm_teamMember VALUES (@id, @u)", "@id", id, "@u", member );
			return id;
		}

		/// <summary>
		/// Formats now plus the given days as local time text. For example, Date(-1) is yesterday
		/// at this hour and Date(30) is thirty days ahead, so expiry checks stay relative to when
		/// the test runs.
		/// </summary>
		private static string Date( int days )
		{
			return DateTime.Now.AddDays( days ).ToString( "yyyy-MM-dd HH:mm:ss" );
		}

		[Fact]
		public void MembersShowToAViewerOnlyThroughTheirOwnTeamsByTheViewersRules()
		{
			var org = Org( "Acme" );
			var vic = Account.GetById( User( "vic", "Vic", "V", org ) );
			var other = Account.GetById( User( "val", "Val", "V", org ) );
			var ann = User( "ann", "Ann", "A", org );
			var bob = User( "bob", "Bob", "B", org );
			var cat = User( "cat", "Cat", "C", org );
			// vic views both teams. Open lets vic see profiles and holds ann, while Hidden does
			// not and holds bob. cat starts in no team, and val views no team.
			Team( "Open", org, vic.Id.Value, true, ann );
			Team( "Hidden", org, vic.Id.Value, false, bob );
			var provider = new TeamsWithVisibilityRules();

			var teams = provider.GetTeamsForViewerUser( vic );
			// Teams come back ordered by name, so Hidden is at index 0 and Open at index 1, which
			// the next two lines rely on.
			Assert.Equal( new[] { "Hidden", "Open" }, teams.Select( t => t.Name ) );
			var hidden = teams[0];
			var open = teams[1];
			var viewer = provider.GetViewerByUserAndTeam( vic, open );
			Assert.False( provider.UserIsAnonymousForViewer( ann, viewer, open ) );
			// bob is not a member of Open, so he stays anonymous through Open's viewer even though
			// that viewer sees profiles.
			Assert.True( provider.UserIsAnonymousForViewer( bob, viewer, open ) );
			// bob is also anonymous through his own team, because Hidden's viewer row has the
			// profiles flag off.
			Assert.True( provider.UserIsAnonymousForViewer( bob, provider.GetViewerByUserAndTeam( vic, hidden ), hidden ) );
			// val has no viewer row for Open, so ann is anonymous to val.
			Assert.True( provider.UserIsAnonymousForViewer( ann, provider.GetViewerByUserAndTeam( other, open ), open ) );
			Assert.False( provider.TeamIsAnonymous( open, vic ) );
			Assert.True( provider.TeamIsAnonymous( hidden, vic ) );

			var viewers = provider.GetViewersByUser( vic );
			// Every call passes vic's teams and viewer rows, fetched once here, so only the user,
			// the account and the rule vary between calls.
			Func<Guid, Account, Rule, bool> visible = ( user, by, rule ) => provider.GetOverallVisibilityForUserAsViewer( user, by, rule, teams, viewers );
			Assert.True( visible( ann, vic, Rule.Competence ) );
			// ann is visible for Competence but not for Training, so the result depends on the
			// rule as well as on membership.
			Assert.False( visible( ann, vic, Rule.Training ) );
			Assert.False( visible( bob, vic, Rule.Profiles ) );
			Assert.False( visible( cat, vic, Rule.Competence ) );
			Assert.False( visible( ann, other, Rule.Competence ) );

			// Adding cat twice still leaves a single membership, as the list below shows.
			provider.AddUserToTeam( cat, open.TeamId );
			provider.AddUserToTeam( cat, open.TeamId );
			// Marks ann as deleted through the metadata table. After this, Open's user list holds
			// cat alone.
			Exec( "INSERT INTO tbl_metaDataItems VALUES (@id, @type, 'Deleted', 'true')", "@id", ann, "@type", UserType );
			Assert.Equal( new[] { "cat" }, provider.GetUsersInTeam( open ).Select( u => u.UserName ) );
			Assert.Equal( new[] { "Open" }, provider.GetTeamsForRecordUser( cat, vic ).Select( t => t.Name ) );
			Assert.Equal( new[] { "Hidden" }, provider.GetTeamsThatViewersAndRecordUserBelongTo( bob, viewers ).Select( t => t.Name ) );
			// The teams and viewers lists were fetched before cat joined, yet cat now counts as
			// visible, so cat's membership is not read from those lists alone.
			Assert.True( visible( cat, vic, Rule.Competence ) );
		}

		[Fact]
		public void UsersBelongThroughUserGroupsAndContractorsThroughTheirLeadOrganisation()
		{
			var top = Org( "Top" );
			var region = Org( "Region", top );
			// Org receives top separately here, because without it the TopLevelParent link would
			// point at the parent, region.
			var site = Org( "Site", region, top );
			var emp = User( "emp", "Emp", "E", site );
			var gone = User( "gone", "Gone", "G", region );
			Exec( "INSERT INTO tbl_metaDataItems VALUES (@id, @type, 'Deleted', 'true')", "@id", gone, "@type", UserType );
			// con is not placed in any organisation's user group. con has the BR_Individual role
			// and is tied to region only through the LeadOrganisation link below.
			var con = User( "con", "Con", "C", null, "BR_Individual" );
			Link( region, OrganisationType, con, UserType, "LeadOrganisation" );
			var provider = new OrganisationsForBravafen();

			Assert.Equal( site, provider.GetUsersOrganisation( Account.GetById( emp ) ).Id );
			// The contractor's organisation resolves to region through the lead-organisation link.
			Assert.Equal( region, provider.GetUsersOrganisation( Account.GetById( con ) ).Id );
			Assert.Equal( region, provider.GetLeadOrganisationForUser( con ).Id );
			Assert.True( provider.UserIsAnIndividualContractor( con ) );

			var regionOrg = Organisation.GetById( region );
			// Without child organisations, only con is returned: gone is deleted and emp belongs
			// to site. With children included, emp is added, and the names are sorted because the
			// order is not fixed.
			Assert.Equal( new[] { "con" }, provider.GetUsersInOrganisation( regionOrg, false ).Select( u => u.UserName ) );
			Assert.Equal( new[] { "con", "emp" }, provider.GetUsersInOrganisation( regionOrg, true ).Select( u => u.UserName ).OrderBy( n => n ) );
			Assert.Equal( new[] { "con" }, provider.GetAllIndividualContractorsInOrganisation( regionOrg ).Select( u => u.UserName ) );
			// Each organisation below the user's own is listed with a "-- " prefix per level.
			Assert.Equal( new[] { "Region", "-- Site" }, provider.GetOrganisationAndChildrenForUser( Account.GetById( con ) ).Select( o => o.Name ) );
			// Parents are walked from site up to top inclusive, nearest first, which gives region
			// and then top. Passing site as the limit for region yields nothing.
			Assert.Equal( new[] { region, top }, provider.GetParentOrgsForOrg( Organisation.GetById( site ), Organisation.GetById( top ) ).Select( o => o.Id.Value ) );
			Assert.Empty( provider.GetParentOrgsForOrg( Organisation.GetById( region ), Organisation.GetById( site ) ) );
		}

		[Fact]
		public void ContractorsAreReadOnlyWithoutAValidSubscriptionOrWhereMarkedReadOnly()
		{
			var lead = Org( "Lead" );
			var client = Org( "Client" );
			var paid = User( "paid", "P", "P", null, "BR_Individual" );
			var lapsed = User( "lapsed", "L", "L", null, "BR_Individual" );
			var never = User( "never", "N", "N", null, "BR_Individual" );
			// paid has an expired and a current subscription, lapsed has only the expired one, and
			// never has none.
			Exec( "INSERT INTO sub_subscription VALUES (@u, @old); INSERT INTO sub_subscription VALUES (@u, @new); INSERT INTO sub_subscription VALUES (@l, @old)",
				"@u", paid, "@l", lapsed, "@old", Date( -1 ), "@new", Date( 30 ) );
			// paid is marked read-only for client only, so paid stays writable for lead.
			Exec( "INSERT INTO acc_readOnlyUser VALUES (@o, @u)", "@o", client, "@u", paid );
			var subscriptions = new SkillsRecordSubscriptionProvider();
			var provider = new OrganisationsForBravafen();

			Assert.True( subscriptions.GetLatestSubscriptionForUser( paid ).Expiry > DateTime.Now );
			Assert.Null( subscriptions.GetLatestSubscriptionForUser( never ) );
			Assert.False( provider.UserIsReadOnlyForOrg( Account.GetById( paid ), Organisation.GetById( lead ) ) );
			Assert.True( provider.UserIsReadOnlyForOrg( Account.GetById( paid ), Organisation.GetById( client ) ) );
			Assert.True( provider.UserIsReadOnlyForOrg( Account.GetById( lapsed ), Organisation.GetById( lead ) ) );
			Assert.True( provider.UserIsReadOnlyForOrg( Account.GetById( never ), Organisation.GetById( lead ) ) );
		}

		[Fact]
		public void LineManagersManageOnlyTheirOwnReports()
		{
			var org = Org( "Acme" );
			var boss = User( "boss", "B", "B", org );
			var report = User( "report", "R", "R", org );
			var peer = User( "peer", "P", "P", org );
			// Rows are inserted as manager then user, while LineManagerManagesUser takes the user
			// first and the manager second.
			Exec( "INSERT INTO usr_lineManager VALUES (@m, @u)", "@m", boss, "@u", report );
			var users = new SkillsRecordUsersProvider();

			Assert.True( users.LineManagerManagesUser( report, boss ) );
			Assert.False( users.LineManagerManagesUser( boss, report ) );
			Assert.False( users.LineManagerManagesUser( peer, boss ) );
		}

		[Fact]
		public void FirstLevelParentIsTheHighestEnabledOrganisationBelowTheTop()
		{
			var top = Org( "Top" );
			var region = Org( "Region", top );
			var area = Org( "Area", region, top );
			var site = Org( "Site", area, top );
			// Only region carries the Training metadata item, which the settings check below reads
			// through the first-level parent.
			Exec( "INSERT INTO tbl_metaDataItems VALUES (@id, @type, 'Training', '1')", "@id", region, "@type", OrganisationType );
			var provider = new ContentSettingsProvider();
			Func<Guid, Guid?> first = id => provider.GetFirstLevelParentOrganisation( Organisation.GetById( id ) ).Id;

			// site sits below area, region and top, and the result is region, the highest level
			// below top. For top itself, the result is top.
			Assert.Equal( region, first( site ) );
			Assert.Equal( top, first( top ) );
			Assert.Null( provider.GetFirstLevelParentOrganisation( null ) );
			var settingsOrg = provider.GetFirstLevelParentOrganisation( Organisation.GetById( site ) );
			Assert.NotNull( provider.GetOrganisationMetadataItem( settingsOrg, MetaValues.Training ) );
			Assert.Null( provider.GetOrganisationMetadataItem( settingsOrg, MetaValues.CompetencyAssessments ) );

			// Once region is disabled, the result moves down to area.
			Exec( "UPDATE tbl_organisations SET enabled = 0 WHERE id = @id", "@id", region );
			Assert.Equal( area, first( site ) );
			// After site is given a past termination date, first(site) yields a null Id.
			Exec( "UPDATE tbl_organisations SET terminated = '2020-01-01 00:00:00' WHERE id = @id", "@id", site );
			Assert.Null( first( site ) );
		}
	}
}
