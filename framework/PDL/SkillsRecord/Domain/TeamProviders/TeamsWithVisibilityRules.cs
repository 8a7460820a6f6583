/*
 * Serves team membership and viewer rules from tm_team, tm_teamMember and tm_viewer. Teams and
 * ReadViewer turn rows into Team and Viewer objects, and the public methods combine them. A
 * viewer's rows are matched against the teams the record user is in, and a rule (competence,
 * training or profiles) shows only when a viewer row for a shared team has that flag set.
 * Anonymity is the reverse of the profiles flag. No state is kept, so every call queries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SYNEMEX.Data;
using SYNEMEX.Database.DAO.Components.Teams.Models;
using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;
using SYNEMEX.PDL.SkillsRecord.Domain.VisibilityRulesProviders;
using SYNEMEX.PDL.Users.Domain;

namespace SYNEMEX.PDL.SkillsRecord.Domain.TeamProviders
{
	/// <summary>
	/// Teams whose viewers see the members' records by the visibility rules each viewer has for the team (tm_team, tm_teamMember, tm_viewer).
	/// A member's name and profile show to a viewer only through a team the member is in and whose profiles the viewer may see.
	/// </summary>
	public class TeamsWithVisibilityRules : ITeamsProvider
	{
		private const string SelectTeam = "SELECT t.teamId, t.name, t.individualPool FROM tm_team t ";
		private const string SelectViewer = "SELECT teamId, userId, competence, training, profiles FROM tm_viewer ";

		/// <inheritdoc />
		public List<User> GetUsersInTeams( List<Team> teams, bool includeTeamOwnerUser, bool removeUsersInTeamsSharedOnSummaryViews )
		{
			// One query per team gives each member, plus the owner when @owner is 1, with the
			// team's summaryViewsOnly flag. Users marked 'Deleted' are skipped.
			var rows = teams.SelectMany( team => DB.Query( @"SELECT u.UserId, t.summaryViewsOnly FROM tm_team t
INNER JOIN aspnet_Users u ON (u.UserId = t.ownerUserId AND @owner = 1) OR EXISTS (SELECT 1 FROM tm_teamMember m WHERE m.teamId = t.teamId AND m.userId = u.UserId)
WHERE t.teamId = @team AND NOT EXISTS (SELECT 1 FROM tbl_metaDataItems d WHERE d.objectId = u.UserId AND d.objectType = @userType AND d.metaKey = 'Deleted')",
				r => Tuple.Create( DB.GetGuid( r, "UserId" ).Value, Convert.ToBoolean( r["summaryViewsOnly"] ) ),
				"@team", team.TeamId, "@owner", includeTeamOwnerUser, "@userType", typeof( User ).AssemblyQualifiedName ) ).ToList();
			// The ids of users found in any summary-views-only team, collected only when removal
			// is asked for.
			var removed = rows.Where( row => removeUsersInTeamsSharedOnSummaryViews && row.Item2 ).Select( row => row.Item1 );
			// Except also removes duplicates. A user in both a summary-only team and a normal team
			// is dropped entirely. For example, A in T1 (summary only) and T2 is dropped when the
			// flag is set.
			return rows.Select( row => row.Item1 ).Except( removed ).Select( User.GetById ).ToList();
		}

		/// <inheritdoc />
		public List<Team> GetTeamsForViewerUser( User viewerUser )
		{
			// A null viewer gives no teams; otherwise the viewer's teams come sorted by name.
			return viewerUser == null ? new List<Team>() : Teams( "INNER JOIN tm_viewer v ON v.teamId = t.teamId WHERE v.userId = @id ORDER BY t.name", viewerUser.Id.GetValueOrDefault() );
		}

		/// <inheritdoc />
		public Team GetTeamById( Guid teamId )
		{
			// Null when no team has that id.
			return Teams( "WHERE t.teamId = @id", teamId ).FirstOrDefault();
		}

		/// <inheritdoc />
		public List<Team> GetTeamsByIds( List<Guid> teamIds )
		{
			// Unknown ids are skipped, with one query per id.
			return teamIds.Select( GetTeamById ).Where( team => team != null ).ToList();
		}

		/// <inheritdoc />
		public List<User> GetUsersInTeam( Team team )
		{
			return GetUsersInTeams( new List<Team> { team }, false, false );
		}

		/// <inheritdoc />
		public bool TeamIsAnonymous( Team team, User viewerUser )
		{
			var viewer = GetViewerByUserAndTeam( viewerUser, team );
			// Anonymous unless the user has a viewer row for the team with profiles on.
			return viewer == null || !viewer.Profiles;
		}

		/// <inheritdoc />
		public Viewer GetViewerByUserAndTeam( User user, Team team )
		{
			return GetViewersByUser( user ).FirstOrDefault( viewer => viewer.TeamId == team.TeamId );
		}

		/// <inheritdoc />
		public bool UserIsAnonymousForViewer( Guid userId, Viewer viewer, Team team )
		{
			// Names show only when all four hold: a viewer exists, its profiles flag is on, it
			// belongs to this team, and the record user is a member of the team. A profiles viewer
			// of T still sees a non-member of T as anonymous.
			return !( viewer != null && viewer.Profiles && viewer.TeamId == team.TeamId && GetTeamsForRecordUser( userId ).Any( t => t.TeamId == team.TeamId ) );
		}

		/// <inheritdoc />
		public List<Team> GetTeamsForRecordUser( Guid userId )
		{
			return Teams( "WHERE EXISTS (SELECT 1 FROM tm_teamMember m WHERE m.teamId = t.teamId AND m.userId = @id) ORDER BY t.name", userId );
		}

		/// <inheritdoc />
		public List<Team> GetTeamsForRecordUser( Guid userId, User viewerUser )
		{
			return GetTeamsThatViewersAndRecordUserBelongTo( userId, GetViewersByUser( viewerUser ) );
		}

		/// <inheritdoc />
		public List<Viewer> GetViewersByUser( User user )
		{
			return user == null ? new List<Viewer>() : DB.Query( SelectViewer + "WHERE userId = @id", ReadViewer, "@id", user.Id.GetValueOrDefault() );
		}

		/// <inheritdoc />
		public List<Team> GetTeamsThatViewersAndRecordUserBelongTo( Guid userId, List<Viewer> viewers )
		{
			// Keeps the record user's teams, in name order, that any of the viewers views.
			return GetTeamsForRecordUser( userId ).Where( team => viewers.Any( viewer => viewer.TeamId == team.TeamId ) ).ToList();
		}

		/// <inheritdoc />
		public bool GetOverallVisibilityForUserAsViewer( Guid userId, User viewerUser, VisibilityRulesForTeams.RuleName ruleName, List<Team> teams, List<Viewer> viewers )
		{
			if( viewerUser == null ) return false;
			var memberOf = GetTeamsForRecordUser( userId ).Select( team => team.TeamId ).ToList();
			// The viewer row must belong to viewerUser, be for a team the record user is in, and
			// be for one of the given teams. Competence picks the Competence flag, Training picks
			// Training, and any other rule name picks Profiles.
			return viewers.Any( viewer => viewer.UserId == viewerUser.Id && memberOf.Contains( viewer.TeamId ) && teams.Any( team => team.TeamId == viewer.TeamId )
				&& ( ruleName == VisibilityRulesForTeams.RuleName.Competence ? viewer.Competence : ruleName == VisibilityRulesForTeams.RuleName.Training ? viewer.Training : viewer.Profiles ) );
		}

		/// <inheritdoc />
		public List<Team> GetTeamsForOrganisation( Guid organisationId )
		{
			return Teams( "WHERE t.organisationId = @id ORDER BY t.name", organisationId );
		}

		/// <inheritdoc />
		public List<Team> RemoveIndividualPoolTeam( List<Team> teams )
		{
			return teams.Where( team => !team.IsIndividualPool ).ToList();
		}

		/// <inheritdoc />
		public void AddUserToTeam( Guid userId, Guid teamId )
		{
			// Inserts only when the pair is absent, so repeated calls add no duplicate member row.
			DB.Execute( "INSERT INTO tm_teamMember (teamId, userId) SELECT @team, @user WHERE NOT EXISTS (SELECT 1 FROM tm_teamMember WHERE teamId = @team AND userId = @user)", "@team", teamId, "@user", userId );
		}

		private static List<Team> Teams( string where, Guid id )
		{
			return DB.Query( SelectTeam + where, r => new Team { TeamId = DB.GetGuid( r, "teamId" ).Value, Name = DB.GetString( r, "name" ), IsIndividualPool = Convert.ToBoolean( r["individualPool"] ) }, "@id", id );
		}

		private static Viewer ReadViewer( IDataRecord r )
		{
			return new Viewer
			{
				TeamId = DB.GetGuid( r, "teamId" ).Value,
				UserId = DB.GetGuid( r, "userId" ).Value,
				Competence = Convert.ToBoolean( r["competence"] ),
				Training = Convert.ToBoolean( r["training"] ),
				Profiles = Convert.ToBoolean( r["profiles"] )
			};
		}
	}
}
