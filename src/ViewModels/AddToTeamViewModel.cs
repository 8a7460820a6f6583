using System;
using System.Collections.Generic;
using System.Web.Mvc;
using SYNEMEX.Database.DAO.Components.Teams.Models;

namespace SkillsRecord.ViewModels
{
    /// <summary>
    /// A person, the teams they may be added to, and those they are in.
    /// </summary>
    public class AddToTeamViewModel
    {
        public Guid UserId { get; set; }
        public string Username { get; set; }
        public string UserFullName { get; set; }
        public List<Team> AvailableTeams { get; set; }
        public List<SelectListItem> AvailableTeamsAsSelectList { get; set; }
        public List<Team> TeamsAlreadyAssigned { get; set; }

        /// <summary>
        /// The teams chosen to add the person to.
        /// </summary>
        public List<Guid> SelectedTeamIds { get; set; }
    }
}
