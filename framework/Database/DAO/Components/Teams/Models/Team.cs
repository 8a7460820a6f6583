using System;

namespace SYNEMEX.Database.DAO.Components.Teams.Models
{
	/// <summary>A team of users (tm_team, members in tm_teamMember) that viewers (tm_viewer) may view.</summary>
	public class Team
	{
		/// <summary>The team's id.</summary>
		public Guid TeamId { get; set; }

		/// <summary>The team's name.</summary>
		public string Name { get; set; }

		/// <summary>True for the organisation's special team that pools its individual contractors.</summary>
		public bool IsIndividualPool { get; set; }
	}

	/// <summary>A user who views a team, with that team's visibility rules for them (tm_viewer).</summary>
	public class Viewer
	{
		/// <summary>The team viewed.</summary>
		public Guid TeamId { get; set; }

		/// <summary>The viewing user.</summary>
		public Guid UserId { get; set; }

		/// <summary>Whether the viewer may see the members' competency assessments.</summary>
		public bool Competence { get; set; }

		/// <summary>Whether the viewer may see the members' training records.</summary>
		public bool Training { get; set; }

		/// <summary>Whether the viewer may see the members' profiles; without it the members are anonymous to the viewer.</summary>
		public bool Profiles { get; set; }
	}
}
