/*
 * Answers organisation and contractor questions for the skills record from relationship links,
 * role names, read-only marks and subscriptions. Membership lists gather users from each
 * organisation's user groups and from users linked to it as their lead organisation, and leave out
 * users that carry a 'Deleted' metadata item. Read-only checks combine the user's latest
 * subscription with rows in acc_readOnlyUser. No state is kept, so every call queries the database
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYNEMEX.Data;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;
using SYNEMEX.PDL.Users.Domain;

namespace SYNEMEX.PDL.SkillsRecord.Domain.OrganisationProviders
{
	/// <summary>
	/// Organisations and their users by the links: users belong to an organisation through its user groups ('UserGroup', 'User'),
	/// individual contractors (role BR_Individual) also to their lead organisation ('LeadOrganisation'). acc_readOnlyUser marks contractors read-only at an organisation.
	/// </summary>
	public class OrganisationsForBravafen : IOrganisationsProvider, IIndividualContractorsStrategy
	{
		/// <summary>
		/// Compared with string array Contains, so a role name must match exactly, including case.
		/// </summary>
		private const string IndividualRole = "BR_Individual";

		/// <summary>Put before an organisation's name once for each level below the first in lists of organisations.</summary>
		public static string OrganisationNameIndentationString = "-- ";

		/// <inheritdoc />
		public Organisation GetUsersOrganisation( User user )
		{
			// A user without an Id is looked up as Guid.Empty.
			return user == null ? null : Organisation.GetFirstOrganisationForUser( user.Id.GetValueOrDefault() );
		}

		/// <inheritdoc />
		public Organisation GetLeadOrganisationForUser( User user )
		{
			return user == null ? null : GetLeadOrganisationForUser( user.Id.GetValueOrDefault() );
		}

		/// <inheritdoc />
		public Organisation GetLeadOrganisationForUser( Guid userId )
		{
			// Each 'LeadOrganisation' link gives one candidate id. The first that loads as an
			// organisation wins, and the query fixes no order among several links. The result is
			// null when there is none.
			return DB.Query( "SELECT sourceObjectID FROM tbl_relationshipLinks WHERE targetObjectID = @id AND linkName = 'LeadOrganisation'", r => DB.GetGuid( r, "sourceObjectID" ).Value, "@id", userId )
				.Select( Organisation.GetById ).FirstOrDefault( organisation => organisation != null );
		}

		/// <inheritdoc />
		public List<Organisation> GetOrganisationAndChildrenForUser( User user )
		{
			// The indentation string and a starting depth of 0 go to the hierarchy walk, so the
			// user's own organisation sits at the first level.
			return Organisation.RecursivelyIndentChildrenByHierarchy( GetUsersOrganisation( user ), OrganisationNameIndentationString, 0 );
		}

		/// <inheritdoc />
		public bool UserIsReadOnlyForOrg( User user, Organisation organisation )
		{
			var userId = user.Id.GetValueOrDefault();
			var subscription = new SkillsRecordSubscriptionProvider().GetLatestSubscriptionForUser( userId );
			// && binds tighter than ||, so the acc_readOnlyUser check runs only for a non-null
			// organisation. A missing subscription, or one whose expiry is at or before the local
			// time now, makes the user read-only anyway. For example, with an expiry of tomorrow
			// and a null organisation, the result is false.
			return subscription == null || subscription.Expiry <= DateTime.Now || organisation != null
				&& DB.Query( "SELECT userId FROM acc_readOnlyUser WHERE userId = @user AND organisationId = @org", r => true, "@user", userId, "@org", organisation.Id.GetValueOrDefault() ).Any();
		}

		/// <inheritdoc />
		public bool UserIsAnIndividualContractor( Guid userId )
		{
			return Roles.GetRolesForUser( userId ).Contains( IndividualRole );
		}

		/// <inheritdoc />
		public bool UserIsAnIndividualContractor( User user )
		{
			return user != null && UserIsAnIndividualContractor( user.Id.GetValueOrDefault() );
		}

		/// <inheritdoc />
		public List<User> GetUsersInOrganisation( Organisation organisation, bool includeChildren )
		{
			// The whole subtree is walked with an empty prefix. Without children, only the given
			// organisation is searched.
			var organisations = includeChildren ? Organisation.RecursivelyIndentChildrenByHierarchy( organisation, "", 0 ) : new List<Organisation> { organisation };
			// For each organisation, users come from org -> group ('UserGroup', both ends checked
			// by assembly-qualified type name) -> user ('User'), united with users whose lead
			// organisation it is. Distinct drops users reached through several groups or
			// organisations before each one is loaded.
			return organisations.SelectMany( o => DB.Query( @"SELECT u.UserId FROM aspnet_Users u WHERE u.UserId IN (
SELECT m.targetObjectID FROM tbl_relationshipLinks g INNER JOIN tbl_relationshipLinks m ON m.sourceObjectID = g.targetObjectID AND m.linkName = 'User'
WHERE g.sourceObjectID = @org AND g.linkName = 'UserGroup' AND g.sourceObjectType = @orgType AND g.targetObjectType = @groupType
UNION SELECT lo.targetObjectID FROM tbl_relationshipLinks lo WHERE lo.sourceObjectID = @org AND lo.linkName = 'LeadOrganisation')
AND NOT EXISTS (SELECT 1 FROM tbl_metaDataItems d WHERE d.objectId = u.UserId AND d.objectType = @userType AND d.metaKey = 'Deleted')",
				r => DB.GetGuid( r, "UserId" ).Value, "@org", o.Id.GetValueOrDefault(), "@orgType", typeof( Organisation ).AssemblyQualifiedName,
				"@groupType", typeof( UserGroup ).AssemblyQualifiedName, "@userType", typeof( User ).AssemblyQualifiedName ) )
				.Distinct().Select( User.GetById ).ToList();
		}

		/// <inheritdoc />
		public IEnumerable<User> GetAllIndividualContractorsInOrganisation( Organisation organisation )
		{
			// Only direct members are checked, with one role query per user.
			return GetUsersInOrganisation( organisation, false ).Where( user => UserIsAnIndividualContractor( user ) ).ToList();
		}

		/// <inheritdoc />
		public List<Organisation> GetParentOrgsForOrg( Organisation organisation, Organisation upTo )
		{
			var parents = new List<Organisation>();
			// Walks upward from the parent, so the organisation itself is never in the list.
			for( var parent = organisation.Parent; parent != null; parent = parent.Parent )
			{
				parents.Add( parent );
				// upTo is included once reached. For A under B under C, with upTo = C, the result
				// is [B, C].
				if( parent.Id == upTo.Id ) return parents;
			}
			// The chain ended without meeting upTo, so the result is empty rather than a partial
			// chain.
			return new List<Organisation>();
		}
	}
}
