/*
 * Reads skills-record facts straight from the database: users, line-manager links, CVs and job
 * titles; an organisation's first-level parent and its content settings; the latest subscription;
 * and whether an account is approved. None of the four providers keeps state.
 * OrganisationsForBravafen also creates SkillsRecordSubscriptionProvider directly for its
 * read-only check.
 */
using System;
using System.Linq;
using System.Web;
using SYNEMEX.Data;
using SYNEMEX.Library.Domain;
using SYNEMEX.PDL.InputOutput.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Payments.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;
using SYNEMEX.PDL.SkillsRecord.Domain.Metadata;
using SYNEMEX.PDL.Users.Domain;

namespace SYNEMEX.PDL.SkillsRecord.Domain
{
	/// <summary>
	/// Users as the skills record sees them: line managers (usr_lineManager), the CV (a resource named by the user's metadata item 'Cv')
	/// and the job title (profile property 'JobTitle').
	/// </summary>
	public class SkillsRecordUsersProvider : ISkillsRecordUsersProvider
	{
		/// <inheritdoc />
		public User GetById( Guid id )
		{
			return User.GetById( id );
		}

		/// <inheritdoc />
		public User GetCurrentUser()
		{
			// Uses the name of the current request's identity. GetByUserName gives null for an
			// empty name.
			return User.GetByUserName( HttpContext.Current.User.Identity.Name );
		}

		/// <inheritdoc />
		public bool LineManagerManagesUser( Guid userId, Guid managerId )
		{
			// Any matching row means managerId is the line manager of userId; the direction
			// matters.
			return DB.Query( "SELECT userId FROM usr_lineManager WHERE userId = @user AND managerId = @manager", r => true, "@user", userId, "@manager", managerId ).Any();
		}

		/// <inheritdoc />
		public Resource GetCvForUser( User user )
		{
			var item = MetaDataItem.GetByObject( user ).FirstOrDefault( m => m.Key == "Cv" );
			// The metadata value is parsed as a Guid, so a value that is not one throws
			// FormatException.
			return item == null ? null : Resource.GetById( new Guid( item.Value ) );
		}

		/// <inheritdoc />
		public string GetContractorJobTitle( User user )
		{
			// Goes through the User indexer, so the lookup ignores case and gives null when the
			// property is absent.
			return (string)user["JobTitle"];
		}
	}

	/// <summary>Content settings, kept as metadata items on first-level organisations.</summary>
	public class ContentSettingsProvider : IContentSettingsProvider
	{
		/// <inheritdoc />
		public Organisation GetFirstLevelParentOrganisation( Organisation organisation )
		{
			if( organisation == null ) return null;
			// The recursive query starts at the organisation, if it is enabled and not terminated,
			// and records its 'TopLevelParent' target. It then climbs 'Parent' links, stopping
			// before the top level itself. The deepest level is therefore the first-level
			// organisation. For example, with D under F under top T, the rows are D (0) and F (1),
			// and F is returned.
			var id = DB.Query( @"WITH UpTree (id, topLevel, level) AS (
SELECT o.id, rl.targetObjectID, 0 FROM tbl_organisations o
INNER JOIN tbl_relationshipLinks rl ON rl.sourceObjectID = o.id AND rl.linkName = 'TopLevelParent'
WHERE o.id = @id AND o.enabled = 1 AND o.terminated IS NULL
UNION ALL
SELECT o.id, u.topLevel, u.level + 1 FROM tbl_organisations o
INNER JOIN tbl_relationshipLinks rl ON rl.targetObjectID = o.id AND rl.linkName = 'Parent'
INNER JOIN UpTree u ON rl.sourceObjectID = u.id AND o.id <> u.topLevel
WHERE o.enabled = 1 AND o.terminated IS NULL)
SELECT id FROM UpTree ORDER BY level DESC", r => DB.GetGuid( r, "id" ), "@id", organisation.Id.GetValueOrDefault() ).FirstOrDefault();
			// No rows (disabled, terminated or no 'TopLevelParent' link) yields a new Organisation
			// rather than null.
			return id.HasValue ? Organisation.GetById( id.Value ) : new Organisation();
		}

		/// <inheritdoc />
		public MetaDataItem GetOrganisationMetadataItem( Organisation organisation, MetaValues value )
		{
			// The metadata key must equal the enum member's name exactly. No item means the
			// setting is off.
			return organisation == null || !organisation.Id.HasValue ? null : MetaDataItem.GetByObject( organisation ).FirstOrDefault( m => m.Key == value.ToString() );
		}
	}

	/// <summary>Users' subscriptions (sub_subscription).</summary>
	public class SkillsRecordSubscriptionProvider : ISkillsRecordSubscriptionProvider
	{
		/// <inheritdoc />
		public Subscription GetLatestSubscriptionForUser( Guid userId )
		{
			// Sorting by expiry descending makes the first row the latest. No rows gives null.
			return DB.Query( "SELECT expiry FROM sub_subscription WHERE userId = @id ORDER BY expiry DESC", r => new Subscription { Expiry = DB.GetDate( r, "expiry" ).Value }, "@id", userId ).FirstOrDefault();
		}
	}

	/// <summary>Users' accounts (aspnet_Membership).</summary>
	public class AccountProvider : IAccountProvider
	{
		/// <inheritdoc />
		public bool UsersAccountIsActive( User user )
		{
			// A missing membership row gives false, as does a null user.
			return user != null && DB.Query( "SELECT IsApproved FROM aspnet_Membership WHERE UserId = @id", r => Convert.ToBoolean( r["IsApproved"] ), "@id", user.Id.GetValueOrDefault() ).FirstOrDefault();
		}
	}
}
