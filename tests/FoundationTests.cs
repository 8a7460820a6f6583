/*
 * Checks the organisation hierarchy and user lookups against rows the inherited helpers insert.
 * One test covers parents, the top level and the indented child listing; the other covers name
 * lookup, profile values, first organisation and role membership.
 */
using System.Linq;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Users.Domain;
using Xunit;

namespace SkillsRecord.Tests
{
	public class FoundationTests : TestData
	{
		[Fact]
		public void OrganisationHierarchyGivesParentsTopLevelAndIndentedChildren()
		{
			var top = Org( "Top" );
			var region = Org( "Region", top );
			var site = Org( "Site", region, top );
			Org( "Closed", region, top );
			// The terminated organisation must not appear in the indented listing below.
			Exec( "UPDATE tbl_organisations SET terminated = '2020-01-01' WHERE name = 'Closed'" );

			var organisation = Organisation.GetById( site );
			Assert.Equal( region, organisation.GetImmediateParent<Organisation>().Id );
			Assert.Equal( top, organisation.GetTopLevelParent<Organisation>().Id );
			Assert.Null( Organisation.GetById( top ).Parent );
			// Each level down adds one more copy of the prefix: depth 0 has none, depth 2 has
			// "----".
			Assert.Equal( new[] { "Top", "--Region", "----Site" },
				Organisation.RecursivelyIndentChildrenByHierarchy( Organisation.GetById( top ), "--", 0 ).Select( o => o.Name ) );
		}

		[Fact]
		public void UserHasOrganisationRolesAndProfile()
		{
			var org = Org( "Acme" );
			var id = User( "ann", "Ann", "Smith", org, "BR_SkillsPassportsAccess", "BR_LineManager" );
			User( "bob", "Bob", "Jones", null, "BR_LineManager" );

			// Looking up "ANN" finds the user stored as "ann", so name lookup ignores case.
			var user = SYNEMEX.PDL.Users.Domain.User.GetByUserName( "ANN" );
			Assert.Equal( "Ann Smith", user.FullName );
			Assert.Null( user["ProfileImage"] );
			Assert.Equal( org, Organisation.GetFirstOrganisationForUser( id ).Id );
			Assert.Equal( new[] { "BR_LineManager", "BR_SkillsPassportsAccess" }, Roles.GetRolesForUser( id ).OrderBy( r => r ) );
			// Both users holding the role are counted, including bob, who has no organisation.
			Assert.Equal( 2, Roles.GetUserIdsInRole( "BR_LineManager" ).Count );
		}
	}
}
