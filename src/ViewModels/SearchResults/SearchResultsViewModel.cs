using System.Collections.Generic;
using SYNEMEX.PDL.SkillsRecord.Domain;

namespace SkillsRecord.ViewModels.SearchResults
{
    public class SearchResultsViewModel: AbstractResultsViewModel
    {
        /// <summary>
        /// Max pagination number.
        /// </summary>
        public int? MaxPagination = 6;

        /// <summary>
        /// A collection of UserViewModels.
        /// </summary> 
        public IEnumerable<UserViewModel> UserViewModels { get; set; }

        /// <summary>
        /// The search criteria entered, e.g. Name, Ni Number + options chosen for ordering.
        /// </summary>
        public SearchViewModel SearchViewModel { get; set; } 

        /// <summary>
        /// Set to true if the user resulted from a search on our teams page.
        /// </summary>
        public bool TeamsSearch { get; set; }

        /// <summary>
        /// Set by the caller; nothing in this view model derives it.
        /// </summary>
        public bool SelectedTeamIsAnonymous { get; set; }
    }
}
