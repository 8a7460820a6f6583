using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SYNEMEX.Library.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;
using SYNEMEX.PDL.Users.Domain;

namespace SkillsRecord.ViewModels
{
    /// <summary>
    /// The base of the view models that list results a page at a time, for the signed-in user.
    /// </summary>
    public abstract class AbstractResultsViewModel
    {
        private User _currentAdminUser;
        private Organisation _organisation;

        /// <summary>
        /// The signed-in user.
        /// </summary>
        public User CurrentAdminUser
        {
            get { return _currentAdminUser ?? (_currentAdminUser = User.GetByUserName(HttpContext.Current.User.Identity.Name)); }
        }

        /// <summary>
        /// The organisation being browsed: as set, otherwise the signed-in user's organisation.
        /// </summary>
        public Organisation Organisation
        {
            get { return _organisation ?? (_organisation = IoC.Resolve<IOrganisationsProvider>().GetUsersOrganisation(CurrentAdminUser)); }
            set { _organisation = value; }
        }

        /// <summary>
        /// The page shown, from 1.
        /// </summary>
        public int? PageNumber { get; set; }

        public int TotalPages { get; set; }

        public int TotalResults { get; set; }

        /// <summary>
        /// True once a search has run.
        /// </summary>
        public bool Searched { get; set; }

        public bool IsIndividualContractor { get; set; }

        /// <summary>
        /// Sets the number of results and of pages for that many results shown so many a page, and the page number
        /// to the first page when none is set; returns the view model passed in.
        /// </summary>
        public AbstractResultsViewModel SetupPagination(AbstractResultsViewModel viewModel, double count, int numToDisplay)
        {
            viewModel.TotalResults = Convert.ToInt32(count);
            viewModel.TotalPages = Convert.ToInt32(Math.Ceiling(count / numToDisplay));
            if (viewModel.PageNumber == null || viewModel.PageNumber < 1)
            {
                viewModel.PageNumber = 1;
            }
            return viewModel;
        }

        /// <summary>
        /// The view models on that page, so many a page.
        /// </summary>
        public IEnumerable<AbstractResultsViewModel> GetViewModelsByPageNumber(IEnumerable<AbstractResultsViewModel> viewModels, int pageNumber, int numToDisplay)
        {
            return viewModels.Skip((pageNumber - 1) * numToDisplay).Take(numToDisplay).ToList();
        }
    }
}
