using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;

using SYNEMEX.Database.DAO.Components.Teams.Models;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.TeamProviders;
using SYNEMEX.PDL.Users.Domain;

namespace SkillsRecord.ViewModels.SearchResults
{
    /// <summary>
    /// Search criteria and the drop-down lists used to build the search form.
    /// </summary>
    public class SearchViewModel
    {
        protected TeamsWithVisibilityRules TeamsProvider = new TeamsWithVisibilityRules();

        #region "Private Member Variables"

        private User _currentUser;

        /// <summary>
        /// Organisations for users as select list types
        /// </summary>
        private List<SelectListItem> _organisationsForUserAsSelectList;

        /// <summary>
        /// Teams for users as select list types
        /// </summary>
        private List<SelectListItem> _teamsForUserAsSelectList;

        #endregion

        #region "Enumerations"

        public enum DataFieldValue
        {
            NiNumber,
            Name,
            All
        }

        public enum SortByValue
        {
            FirstName,
            LastName,
            Organisation
        }

        public enum SortDirectionValue
        {
            Ascending,
            Descending
        }

        #endregion

        /// <summary>
        /// Current logged in user. Important for limiting results.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                // If the user has not already been loaded, load it.
                if (_currentUser == null)
                {
                    // Requires a current HTTP context; outside a request this throws.
                    var cleanUsername = HttpContext.Current.User.Identity.Name;

                    if (cleanUsername != null)
                        _currentUser = User.GetByUserName(cleanUsername);
                }

                return _currentUser;
            }
            // Assignments are ignored; the value always comes from the logged-in identity.
            set { }
        }

        /// <summary>
        /// The team selected in the search drop down list
        /// </summary>
        public string SelectedTeam { get; set; }

        /// <summary>
        /// The Organisation selected in the search drop down list
        /// </summary>
        public string SelectedOrganisation { get; set; }

        /// <summary>
        /// Converts the selected org to an actual organisation
        /// </summary>
        public Organisation Organisation
        {
            get
            {
                if (!String.IsNullOrEmpty(SelectedOrganisation))
                {
                    // new Guid throws FormatException if the posted value is not a valid Guid.
                    return Organisation.GetById(new Guid(SelectedOrganisation));
                }

                return null;
            }
        }

        /// <summary>
        /// Finds the team by the guid
        /// </summary>
        public Team Team
        {
            get
            {
                if (!String.IsNullOrEmpty(SelectedTeam))
                {
                    // new Guid throws FormatException if the posted value is not a valid Guid.
                    return TeamsProvider.GetTeamById(new Guid(SelectedTeam));
                }

                return null;
            }
        }

        /// <summary>
        /// Organisations for the user
        /// </summary>
        public List<Organisation> OrganisationsForUser { get; set; }

        /// <summary>
        /// Teams for a user
        /// </summary>
        public List<Team> TeamsForUser { get; set; }

        /// <summary>
        /// The Individual Pool Team
        /// </summary>
        public Team IndividualPoolTeam { get; set; }

        /// <summary>
        /// Only true if the user has clicked the ajax search button.
        /// </summary>
        public bool DisplaySearchBox { get; set; }

        /// <summary>
        /// True if the search should return employees.
        /// </summary>
        public bool SearchEmployees { get; set; }

        /// <summary>
        /// True if the search should return contractors.
        /// </summary>
        public bool SearchContractors { get; set; }

        /// <summary>
        /// The term to search by.
        /// </summary>
        [StringLength(100, ErrorMessage = "* Please enter no more than {1} characters")]
        [RegularExpression(@"^([A-Za-z0-9 ' -]*)$", ErrorMessage = "* Please only enter alphanumeric characters: A-Z 0-9")]
        public string SearchTerm { get; set; }

        public string SearchTermName { get; set; }
        public string SearchTermNiNumber { get; set; }
        public string SearchTermOrganisation { get; set; }
        public string SearchTermTeam { get; set; }

        public bool SortByFirstName { get; set; }
        public bool SortByLastName { get; set; }
        public bool SortByOrganisation { get; set; }
        public bool SortDescending { get; set; }

        public DataFieldValue SelectedDataFieldType { get; set; }
        public SortByValue SelectedSortByType { get; set; }
        public SortDirectionValue SelectedSortDirectionType { get; set; }

        #region "SelectListings"

        /// <summary>
        /// Build of the teams the user has access to.
        /// </summary>
        public List<SelectListItem> TeamsAsSelectList
        {
            get
            {
                var teamsAsSelectList = new List<SelectListItem>();
                // Fixed entries; these are not drawn from TeamsForUser.
                var team1 = new SelectListItem { Text = "Team 1", Value = "Team1" };
                var team2 = new SelectListItem { Text = "Team 2", Value = "Team2" };
                var team3 = new SelectListItem { Text = "Team 3", Value = "Team3" };
                teamsAsSelectList.Add(team1);
                teamsAsSelectList.Add(team2);
                teamsAsSelectList.Add(team3);
                return teamsAsSelectList;
            }
        }

        /// <summary>
        /// List of organisations the user has access to.
        /// </summary>
        public List<SelectListItem> OrganisationsForUserAsSelectList
        {
            get
            {
                // Stays null until OrganisationsForUser is assigned; after the first build,
                // changes to SelectedOrganisation are not reflected.
                if (_organisationsForUserAsSelectList == null && OrganisationsForUser != null)
                {
                    return _organisationsForUserAsSelectList = ConvertOrganisationsToSelectList();
                }

                return _organisationsForUserAsSelectList;
            }
            set { _organisationsForUserAsSelectList = value; }
        }

        /// <summary>
        /// The select list of teams the user has access to
        /// </summary>
        public List<SelectListItem> TeamsForUserAsSelectList
        {
            get
            {
                // Stays null until TeamsForUser is assigned; the list is cached after the first
                // build.
                if (_teamsForUserAsSelectList == null && TeamsForUser != null)
                {
                    return _teamsForUserAsSelectList = ConvertTeamsToSelectList();
                }

                return _teamsForUserAsSelectList;
            }
            set { _teamsForUserAsSelectList = value; }
        }

        /// <summary>
        /// Build of the fields a user can search by.
        /// </summary>
        public List<SelectListItem> SearchDataType
        {
            get
            {
                var searchFieldsAsSelectList = new List<SelectListItem>();

                var all = new SelectListItem { Text = "All data fields", Value = DataFieldValue.All.ToString() };
                var name = new SelectListItem { Text = "Name", Value = DataFieldValue.Name.ToString() };
                var niNumber = new SelectListItem { Text = "NI number", Value = DataFieldValue.NiNumber.ToString() };

                searchFieldsAsSelectList.Add(all);
                searchFieldsAsSelectList.Add(name);
                searchFieldsAsSelectList.Add(niNumber);

                return searchFieldsAsSelectList;
            }
        }

        /// <summary>
        /// Sorting types.
        /// </summary>
        public List<SelectListItem> SortByType
        {
            get
            {
                var sortByType = new List<SelectListItem>();

                var sortByFirstName = new SelectListItem { Text = "Sort by first name", Value = SortByValue.FirstName.ToString() };
                var sortByLastName = new SelectListItem { Text = "Sort by last name", Value = SortByValue.LastName.ToString() };
                var sortByOrganisation = new SelectListItem { Text = "Sort by organisation", Value = SortByValue.Organisation.ToString() };

                sortByType.Add(sortByFirstName);
                sortByType.Add(sortByLastName);
                sortByType.Add(sortByOrganisation);

                return sortByType;
            }
        }

        public List<SelectListItem> SortDirectionType
        {
            get
            {
                var sortDirectionType = new List<SelectListItem>();

                var sortAscending = new SelectListItem { Text = "Ascending", Value = SortDirectionValue.Ascending.ToString() };
                var sortDescending = new SelectListItem { Text = "Descending", Value = SortDirectionValue.Descending.ToString() };

                sortDirectionType.Add(sortAscending);
                sortDirectionType.Add(sortDescending);

                return sortDirectionType;
            }
        }

        #endregion

        public bool GetChildOrgs { get; set; }

        #region "Methods"

        /// <summary>
        /// Set the oganisations select list
        /// </summary>
        public void SetOrganisationsSelectList()
        {
            // Throws if OrganisationsForUser is null; an empty list leaves the select list
            // unchanged.
            if (OrganisationsForUser.Any())
            {
                OrganisationsForUserAsSelectList = ConvertOrganisationsToSelectList();
            }
        }

        /// <summary>
        /// Loop over the organisations for a user and convert the records to a list of select list items
        /// </summary>
        protected List<SelectListItem> ConvertOrganisationsToSelectList()
        {
            var organisationsSelectList = new List<SelectListItem>();

            foreach (var organisation in OrganisationsForUser)
            {
                if (!String.IsNullOrEmpty(SelectedOrganisation))
                {
                    if (organisation.Id.Equals(new Guid(SelectedOrganisation)))
                    {
                        // Changes the Organisation object's Name itself, so building the list
                        // twice adds a second tick.
                        organisation.Name = organisation.Name.Trim() + " ✓";
                    }
                }

                organisationsSelectList.Add(new SelectListItem
                {
                    Text = organisation.Name,
                    Value = organisation.Id.ToString()
                });
            }

            return organisationsSelectList;
        }

        /// <summary>
        /// Loop over the teams for a user and convert the records to a list of select list items
        /// </summary>
        protected List<SelectListItem> ConvertTeamsToSelectList()
        {
            var teamsSelectList = new List<SelectListItem>();

            foreach (var team in TeamsForUser)
            { 
                if (!String.IsNullOrEmpty(SelectedTeam))
                {
                    if (team.TeamId.Equals(new Guid(SelectedTeam)))
                    {
                        // Changes the Team object's Name itself, so building the list again adds
                        // another tick.
                        team.Name = team.Name.Trim() + " ✓";
                    }
                }

                teamsSelectList.Add(new SelectListItem
                {
                    Text = team.Name,
                    Value = team.TeamId.ToString()
                });
            }

            return teamsSelectList;
        }

        /// <summary>
        /// Set the data field type based on what the users searched field is.
        /// </summary>
        /// <param name="dataFieldName"></param>
        /// <returns></returns>
        public static DataFieldValue GetDataFieldValueByName(string dataFieldName)
        {
            // Matching is exact on these two spellings; any other casing or value, including null,
            // falls back to All.
            switch (dataFieldName)
            {
                case "ninumber":
                case "NiNumber":
                    return DataFieldValue.NiNumber;
                case "name":
                case "Name":
                    return DataFieldValue.Name;
            }

            return DataFieldValue.All;
        }

        #endregion
    }
}
