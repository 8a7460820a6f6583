using System;
using System.Collections.Generic;
using SYNEMEX.Database.DAO.Components.Teams.Models;
using SYNEMEX.Library.Domain;
using SYNEMEX.PDL.InputOutput.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Payments.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Metadata;
using SYNEMEX.PDL.SkillsRecord.Domain.VisibilityRulesProviders;
using SYNEMEX.PDL.Users.Domain;

namespace SYNEMEX.PDL.SkillsRecord.Domain.Contracts
{
	/// <summary>
	/// Teams, their members and viewers, and what viewers may see of the members.
	/// </summary>
	public interface ITeamsProvider
	{
		/// <summary>The users in any of the teams (not deleted), each once; with the teams' owners when asked, and without the members of teams shared on summary views only when asked.</summary>
		List<User> GetUsersInTeams( List<Team> teams, bool includeTeamOwnerUser, bool removeUsersInTeamsSharedOnSummaryViews );

		/// <summary>The teams the user views, by name; empty when none.</summary>
		List<Team> GetTeamsForViewerUser( User viewerUser );

		/// <summary>The team with that id, or null.</summary>
		Team GetTeamById( Guid teamId );

		/// <summary>The teams with those ids.</summary>
		List<Team> GetTeamsByIds( List<Guid> teamIds );

		/// <summary>The members of the team (not deleted).</summary>
		List<User> GetUsersInTeam( Team team );

		/// <summary>Whether the team's members are anonymous to the viewer user: they are unless the user views the team and may see its profiles.</summary>
		bool TeamIsAnonymous( Team team, User viewerUser );

		/// <summary>The user's viewer of the team, or null when the user does not view it.</summary>
		Viewer GetViewerByUserAndTeam( User user, Team team );

		/// <summary>Whether the user is anonymous to the viewer in the team: not when a member of the team whose profiles the viewer may see.</summary>
		bool UserIsAnonymousForViewer( Guid userId, Viewer viewer, Team team );

		/// <summary>The teams the user is a member of.</summary>
		List<Team> GetTeamsForRecordUser( Guid userId );

		/// <summary>The teams the user is a member of that the viewer user views.</summary>
		List<Team> GetTeamsForRecordUser( Guid userId, User viewerUser );

		/// <summary>The user's viewers, one for each team they view; empty for null.</summary>
		List<Viewer> GetViewersByUser( User user );

		/// <summary>The teams the user is a member of that any of the viewers views.</summary>
		List<Team> GetTeamsThatViewersAndRecordUserBelongTo( Guid userId, List<Viewer> viewers );

		/// <summary>Whether the viewer user may see that part of the user's record: through one of the teams that the user is a member of, by the rule of the viewer user's own viewer of it.</summary>
		bool GetOverallVisibilityForUserAsViewer( Guid userId, User viewerUser, VisibilityRulesForTeams.RuleName ruleName, List<Team> teams, List<Viewer> viewers );

		/// <summary>The organisation's teams.</summary>
		List<Team> GetTeamsForOrganisation( Guid organisationId );

		/// <summary>The teams without the individual pool team.</summary>
		List<Team> RemoveIndividualPoolTeam( List<Team> teams );

		/// <summary>Makes the user a member of the team, once.</summary>
		void AddUserToTeam( Guid userId, Guid teamId );
	}

	/// <summary>
	/// Visibility rules.
	/// </summary>
	public interface IVisibilityRulesProvider
	{
	}

	/// <summary>
	/// Organisations and the users in them.
	/// </summary>
	public interface IOrganisationsProvider
	{
		/// <summary>The user's organisation: the first they belong to through a user group, else their lead organisation; null when none.</summary>
		Organisation GetUsersOrganisation( User user );

		/// <summary>The contractor's lead organisation, or null.</summary>
		Organisation GetLeadOrganisationForUser( User user );

		/// <summary>The contractor's lead organisation, or null.</summary>
		Organisation GetLeadOrganisationForUser( Guid userId );

		/// <summary>The user's organisation and its descendants, names indented per level.</summary>
		List<Organisation> GetOrganisationAndChildrenForUser( User user );

		/// <summary>Whether the contractor is read-only for the organisation: no valid subscription, or marked read-only at it.</summary>
		bool UserIsReadOnlyForOrg( User user, Organisation organisation );

		/// <summary>Whether the user is an individual contractor.</summary>
		bool UserIsAnIndividualContractor( Guid userId );

		/// <summary>Whether the user is an individual contractor.</summary>
		bool UserIsAnIndividualContractor( User user );

		/// <summary>The users (not deleted) in the organisation, and in its descendants when asked.</summary>
		List<User> GetUsersInOrganisation( Organisation organisation, bool includeChildren );

		/// <summary>The individual contractors in the organisation.</summary>
		IEnumerable<User> GetAllIndividualContractorsInOrganisation( Organisation organisation );

		/// <summary>The organisation's ancestors up to and including upTo; empty when upTo is not one.</summary>
		List<Organisation> GetParentOrgsForOrg( Organisation organisation, Organisation upTo );
	}

	/// <summary>
	/// How individual contractors are told and placed.
	/// </summary>
	public interface IIndividualContractorsStrategy
	{
		/// <summary>Whether the user is an individual contractor.</summary>
		bool UserIsAnIndividualContractor( User user );

		/// <summary>The contractor's lead organisation, or null.</summary>
		Organisation GetLeadOrganisationForUser( User user );
	}

	/// <summary>
	/// Users as the skills record sees them.
	/// </summary>
	public interface ISkillsRecordUsersProvider
	{
		/// <summary>The user with that id, or null.</summary>
		User GetById( Guid id );

		/// <summary>The signed-in user.</summary>
		User GetCurrentUser();

		/// <summary>Whether the manager is the user's line manager.</summary>
		bool LineManagerManagesUser( Guid userId, Guid managerId );

		/// <summary>The user's CV, or null.</summary>
		Resource GetCvForUser( User user );

		/// <summary>The contractor's job title.</summary>
		string GetContractorJobTitle( User user );
	}

	/// <summary>
	/// Organisations' content settings.
	/// </summary>
	public interface IContentSettingsProvider
	{
		/// <summary>The highest enabled, unterminated ancestor below the top-level organisation (the organisation itself at the top); a new organisation when none; null for null.</summary>
		Organisation GetFirstLevelParentOrganisation( Organisation organisation );

		/// <summary>The organisation's metadata item for the setting, or null.</summary>
		MetaDataItem GetOrganisationMetadataItem( Organisation organisation, MetaValues value );
	}

	/// <summary>
	/// Users' subscriptions.
	/// </summary>
	public interface ISkillsRecordSubscriptionProvider
	{
		/// <summary>The user's subscription that ends last, or null.</summary>
		Subscription GetLatestSubscriptionForUser( Guid userId );
	}

	/// <summary>
	/// Users' accounts.
	/// </summary>
	public interface IAccountProvider
	{
		/// <summary>Whether the user's account is approved; false for null.</summary>
		bool UsersAccountIsActive( User user );
	}
}
