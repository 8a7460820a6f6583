using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;
using SYNEMEX.Courses.Domain;
using SYNEMEX.Data;
using SYNEMEX.Database.DAO.Components.Teams.Models;
using SYNEMEX.Evidence.Domain;
using SYNEMEX.Library.Domain;
using SYNEMEX.PDL.CompetencyAssessment.Domain;
using SYNEMEX.PDL.EvidenceManager.Dao;
using SYNEMEX.PDL.EvidenceManager.Domain;
using SYNEMEX.PDL.InputOutput.Domain;
using SYNEMEX.PDL.JobRoles;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Payments.Domain;
using SYNEMEX.PDL.SkillsRecord.Dao;
using SYNEMEX.PDL.SkillsRecord.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;
using SYNEMEX.PDL.SkillsRecord.Domain.Metadata;
using SYNEMEX.PDL.SkillsRecord.Domain.OrganisationProviders;
using SYNEMEX.PDL.TrainingManager.Domain;
using SYNEMEX.PDL.Users.Domain;
using SYNEMEX.Person.Domain;
using SkillsRecord.Resources;
using SkillsRecord.ViewModels;
using SkillsRecord.ViewModels.CompetencyAssessments;
using SkillsRecord.ViewModels.SearchResults;
using TrainingManager.Controllers.TrainingManager;
using TrainingManager.ViewModels;
using User = SYNEMEX.PDL.Users.Domain.User;
using UserViewModel = SkillsRecord.ViewModels.UserViewModel;

namespace SkillsRecord.Controllers
{
	/// <summary>
	/// The base controller which all controllers should inherit from.
	/// </summary>
	public class BaseController : Controller
	{
		#region Public Enums

		/// <summary>
		/// Enum for storing Page Number element names in JSON payloads
		/// Related to GetNextSkillsRecordPage and GetNextTrainingRecordPage
		/// methods in the SkillsRecordResultController.cs class
		/// Related to SetupPagination method in AbstractResultsViewModel.cs
		/// </summary>
		public enum PageNumberElement
		{
			pageNumberSkillsRecords, pageNumberTrainingRecords, pageNumber
		};

		/// <summary>
		/// Enum containing the various form names for page navigation within record pages
		/// </summary>
		public enum FormNameEnum
		{
			skillsRecordForm, trainingRecordsForm
		};

		#endregion

		#region Enums

		/// <summary>
		/// Enum for user controllers metadata item key names.
		/// </summary>
		internal enum UserControllersMetaKeyNames
		{
			/// <summary>
			/// The name of the metadata item key name.
			/// </summary>
			WorkplacePostcode
		}
		#endregion

		#region Fields

		/// <summary>
		/// The skills record holder role name
		/// </summary>
		public static string SkillsRecordHolderRoleName = ConfigurationManager.AppSettings["SkillsRecordHolderRoleName"] != null ? Convert.ToString(ConfigurationManager.AppSettings["SkillsRecordHolderRoleName"]) : "BR_MySkillsPassportAccess";

		private Organisation _childOfParent;

		#endregion

		#region Properties

		private ITrainingCategoriesProvider _categoryProvider;
		protected ITrainingCategoriesProvider CategoryProvider
		{
			get { return _categoryProvider ?? (_categoryProvider = IoC.Resolve<ITrainingCategoriesProvider>()); }
		}

		private IVisibilityRulesProvider _visibilityRulesProvider;

		protected IVisibilityRulesProvider VisibilityRulesProvider
		{
			get
			{
				_visibilityRulesProvider = _visibilityRulesProvider ?? IoC.Resolve<IVisibilityRulesProvider>();

				return _visibilityRulesProvider;
			}
		}

		private ITeamsProvider _teamsProvider;

		/// <summary>
		/// Gets the teams provider.
		/// </summary>
		protected ITeamsProvider TeamsProvider
		{
			get
			{
				_teamsProvider = _teamsProvider ?? IoC.Resolve<ITeamsProvider>();

				return _teamsProvider;
			}
		}

		private IContentSettingsProvider _contentSettingsProvider;
		/// <summary>
		/// Gets the content settings provider.
		/// </summary>
		protected IContentSettingsProvider ContentSettingsProvider
		{
			get
			{
				_contentSettingsProvider = _contentSettingsProvider ?? IoC.Resolve<IContentSettingsProvider>();
				return _contentSettingsProvider;
			}
		}

		private IOrganisationsProvider _organisationsProvider;

		/// <summary>
		/// Gets the organisations provider.
		/// </summary>
		protected IOrganisationsProvider OrganisationsProvider
		{
			get
			{
				_organisationsProvider = _organisationsProvider ?? IoC.Resolve<IOrganisationsProvider>();

				return _organisationsProvider;
			}
		}

		private ISkillsRecordUsersProvider _usersProvider;

		/// <summary>
		/// Gets the users provider.
		/// </summary>
		/// <value>
		/// The users provider.
		/// </value>
		protected ISkillsRecordUsersProvider UsersProvider
		{
			get
			{
				_usersProvider = _usersProvider ?? IoC.Resolve<ISkillsRecordUsersProvider>();

				return _usersProvider;
			}
		}

		private ITrainingRecordsProvider _trainingRecordsProvider;

		/// <summary>
		/// Gets the training records provider.
		/// </summary>
		protected ITrainingRecordsProvider TrainingRecordsProvider
		{
			get
			{
				_trainingRecordsProvider = _trainingRecordsProvider ?? IoC.Resolve<ITrainingRecordsProvider>();

				return _trainingRecordsProvider;
			}
		}

		private ITrainingCoursesProvider _trainingCoursesProvider;

		/// <summary>
		/// Gets the training courses provider.
		/// </summary>
		protected ITrainingCoursesProvider TrainingCoursesProvider
		{
			get
			{
				_trainingCoursesProvider = _trainingCoursesProvider ?? IoC.Resolve<ITrainingCoursesProvider>();

				return _trainingCoursesProvider;
			}
		}

		private IIndividualContractorsStrategy _individualsProvider;

		/// <summary>
		/// Gets the individuals provider.
		/// </summary>
		protected IIndividualContractorsStrategy IndividualsProvider
		{
			get
			{
				_individualsProvider = _individualsProvider ?? IoC.Resolve<IIndividualContractorsStrategy>();

				return _individualsProvider;
			}
		}

		private ISkillsRecordSubscriptionProvider _subscriptionProvider;

		protected ISkillsRecordSubscriptionProvider SubscriptionProvider
		{
			get
			{
				_subscriptionProvider = _subscriptionProvider ?? IoC.Resolve<ISkillsRecordSubscriptionProvider>();

				return _subscriptionProvider;
			}
		}

		private IAccountProvider _accountProvider;

		protected IAccountProvider AccountProvider
		{
			get
			{
				_accountProvider = _accountProvider ?? IoC.Resolve<IAccountProvider>();

				return _accountProvider;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets EvidenceItems list with corresponding relating items retrieved from AssessmentViewModel passed into method.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel SetEvidenceItemsForAssessments( SkillsRecordResultsViewModel viewModel )
		{
			if( viewModel.AssessmentViewModels != null )
			{
				foreach( var assessmentViewModel in viewModel.AssessmentViewModels )
				{
					assessmentViewModel.EvidenceItems = new List<EvidenceItem>();
					assessmentViewModel.EvidenceResponses = GetEvidenceResponsesForAssessment( assessmentViewModel );
					assessmentViewModel.EvidenceItems.AddRange( GetEvidenceItemsForAssessment( assessmentViewModel.EvidenceResponses ) );
				}
			}
			return viewModel;
		}

		/// <summary>
		/// Gets the EvidenceResponse items that relate to the AssessmentViewModel passed into the method.
		/// </summary>
		/// <param name="assessmentViewModel">
		/// </param>
		/// <returns>
		/// </returns>
		protected List<EvidenceResponse> GetEvidenceResponsesForAssessment( AssessmentViewModel assessmentViewModel )
		{
			var assessments = assessmentViewModel.Assessments;
			var evidenceResponses = new List<EvidenceResponse>();
			if( assessments != null )
			{
				foreach( var assessment in assessments.Where( assessment => assessment != null && assessment.Id != null ) )
				{
					evidenceResponses.AddRange( EvidenceManagerContext.GetAllEvidenceResponsesByObjectId( (Guid)assessment.Id ).ToList() );
				}
			}
			return evidenceResponses;
		}

		/// <summary>
		/// Gets the EvidenceItems that relate to the EvidenceResponses passed into the method.
		/// </summary>
		/// <param name="evidenceResponses">
		/// </param>
		/// <returns>
		/// </returns>
		protected List<EvidenceItem> GetEvidenceItemsForAssessment( List<EvidenceResponse> evidenceResponses )
		{
			var evidenceItems = new List<EvidenceItem>();
			foreach( var evidenceResponse in evidenceResponses )
			{
				if( evidenceResponse == null ) continue;
				try
				{
					var allEvidenceItems = EvidenceManagerContext.GetAllEvidenceItems();
					foreach( var evidenceItem in allEvidenceItems )
					{
						if( evidenceItem.Id.Equals( evidenceResponse.EvidenceId ) )
						{
							evidenceItems.Add( evidenceItem );
						}
					}
				}
				catch( Exception)
				{
				}
			}
			return evidenceItems;
		}

		/// <summary>
		/// Add's all the assessments for the given user to the viewModel passed in, and returns this updated viewModel.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="user">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel AddAssessmentsForUserToViewModel( SkillsRecordResultsViewModel viewModel, User user )
		{
			if( viewModel != null && user != null && user.Id != null )
			{
				viewModel.AssessmentViewModels = new List<AssessmentViewModel>();
				var assessmentGroups = SkillsRecordDao.GetAssessmentGroupsForUser( (Guid)user.Id );

				if( assessmentGroups.Any() )
				{
					foreach( var assessmentGroup in assessmentGroups )
					{
						if( assessmentGroup.Status.Equals( AssessmentGroup.GroupStatus.Submitted ) )
						{
							// get the assessment template for this assessment group
							var assessmentTemplate = SkillsRecordDao.GetAssessmentTemplateById( assessmentGroup.AssessmentTemplateId );
							if( assessmentTemplate != null )
							{
								if( assessmentTemplate.Framework != null )
								{
									if( assessmentTemplate.Id.HasValue ) viewModel = SetAssessmentsToViewModelByAssessmentTemplate( viewModel, assessmentTemplate, assessmentGroup, user );
								}
							}
						}
					}
				}
				viewModel.LastVerifiedAssessment = GetLastVerifiedAssessmentDate( viewModel );
				viewModel.AssessmentViewModels = SortAssessmentViewModelsByLastUpdatedAssessment( viewModel.AssessmentViewModels, false );
				if( !UserIsExternalViewer( user ) )
				{
					viewModel.AssessmentViewModels = SortAssessmentsByCurrentUsersOrganisation( viewModel.AssessmentViewModels, viewModel.UserOrganisation, viewModel.BelongsToCurrentUser );
				}
			}
			return viewModel;
		}

		private DateTime GetLastVerifiedAssessmentDate( SkillsRecordResultsViewModel viewModel )
		{
			var lastVerifiedAssessment = GetLastVerifiedAssessment( viewModel.AssessmentViewModels.ToList() );

			return lastVerifiedAssessment != null
				       ? lastVerifiedAssessment.LastDateUpdated
				       : DateTime.Now;
		}

		/// <summary>
		/// Sets the SkillsRecordResultsViewModel assessment data, added to the assessmentTemplate.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="assessmentTemplate">
		/// </param>
		/// <param name="assessmentGroup">
		/// </param>
		/// <param name="user">
		/// </param>
		/// <returns>
		/// </returns>
		private SkillsRecordResultsViewModel SetAssessmentsToViewModelByAssessmentTemplate( SkillsRecordResultsViewModel viewModel, AssessmentTemplate assessmentTemplate, AssessmentGroup assessmentGroup, User user )
		{
			var assessmentsFound = assessmentTemplate.Assessments.Where( a => a.AssessmentGroup.Id.Equals( assessmentGroup.Id ) );
			var assessmentsList = ( assessmentsFound as IList<Assessment> ) ?? assessmentsFound.ToList();
			if( assessmentsList.Any() )
			{
				if( assessmentTemplate.Framework != null )
				{
					var modelsByFramework = GetAssessmentViewModels( assessmentsList, user, assessmentTemplate );
					viewModel.AssessmentViewModels = viewModel.AssessmentViewModels.Concat( modelsByFramework );
				}
			}
			return viewModel;
		}

		/// <summary>
		/// Gets the FrameworkViewModel for the given assessmentId and frameworkTemplate added.
		/// </summary>
		/// <param name="assessmentId">
		/// </param>
		/// <param name="frameworkTemplate">
		/// </param>
		/// <returns>
		/// </returns>
		private FrameworkViewModel GetFrameworkViewModel( Guid assessmentId, SYNEMEX.Database.DAO.Components.FrameworkManager.Models.FrameworkTemplate frameworkTemplate )
		{
			return new FrameworkViewModel
				       {
					       FrameworkId = (Guid)frameworkTemplate.Id,
					       Name = frameworkTemplate.Name,
					       AssessmentId = assessmentId
				       };
		}

		/// <summary>
		/// Creates an AssessmentViewModel, adding the FrameworkViewModel and details from the AssessmentTemplate.
		/// </summary>
		/// <param name="frameworkViewModel">
		/// </param>
		/// <param name="assessmentTemplate">
		/// </param>
		/// <returns>
		/// </returns>
		private AssessmentViewModel GetAssessmentViewModel( FrameworkViewModel frameworkViewModel, AssessmentTemplate assessmentTemplate )
		{
			var assessmentViewModel = new AssessmentViewModel
				                          {
					                          FrameworkViewModel = frameworkViewModel,
					                          Name = assessmentTemplate.Name,
					                          LastUpdated = assessmentTemplate.Updated,
					                          Id = (Guid)assessmentTemplate.Id,
				                          };
			var assessmentType = GetAssessmentType( assessmentTemplate );
			assessmentViewModel.AssessmentType = assessmentType;
			return assessmentViewModel;
		}

		/// <summary>
		/// Gets the name of the assessment type.
		/// </summary>
		/// <param name="assessmentTemplate">
		/// </param>
		/// <returns>
		/// </returns>
		private AssessmentViewModel.AssessmentTypeEnum GetAssessmentType( AssessmentTemplate assessmentTemplate )
		{
			if( assessmentTemplate.DisciplineExpert ) return AssessmentViewModel.AssessmentTypeEnum.DisciplineExpert;
			if( assessmentTemplate.JointReview ) return AssessmentViewModel.AssessmentTypeEnum.JointReview;
			if( assessmentTemplate.Reviewer ) return AssessmentViewModel.AssessmentTypeEnum.LineManager;
			return AssessmentViewModel.AssessmentTypeEnum.SelfAssessment;
		}

		/// <summary>
		/// Creates and populates the AssessmentViewModel relative to the FrameworkTemplate and the user passed in.
		/// </summary>
		/// <param name="assessments">
		/// </param>
		/// <param name="user">
		/// </param>
		/// <param name="assessmentTemplate">
		/// </param>
		/// <returns>
		/// </returns>
		private IEnumerable<AssessmentViewModel> GetAssessmentViewModels( IEnumerable<Assessment> assessments, User user, AssessmentTemplate assessmentTemplate )
		{
			var assessmentViewModels = new List<AssessmentViewModel>();

			var assessment = assessments.OrderByDescending( a => a.LastDateUpdated ).ToList()[0];
			if( assessmentTemplate.Framework != null )
			{

				AssessmentViewModel assessmentViewModel = null;
				FrameworkViewModel frameworkViewModel = null;

				var frameworkTemplate = SkillsRecordDao.GetFrameworkTemplateById( (Guid)assessmentTemplate.Framework );

				if( frameworkTemplate != null && frameworkTemplate.Id != null && assessment.Id != null )
				{
					frameworkViewModel = GetFrameworkViewModel( (Guid)assessment.Id, frameworkTemplate );

					if( frameworkViewModel != null )
					{
						assessmentViewModel = GetAssessmentViewModel( frameworkViewModel, assessmentTemplate );
					}
				}

				if( assessmentViewModel != null )
				{
					assessmentViewModel.Assessments = assessments.ToList();
					var sortedAssessments = SortAssessmentsByLastDateUpdated( assessmentViewModel );
					assessmentViewModel.LastUpdated = sortedAssessments[0].LastDateUpdated;
					assessmentViewModel.CreatedByOrganisation = Organisation.GetById( assessmentTemplate.Organisation );
					assessmentViewModels.Add( assessmentViewModel );
				}
			}
			return assessmentViewModels;
		}

		/// <summary>
		/// Sorts the AssessmentViewModels Assessments by LastDateUpdated
		/// </summary>
		/// <param name="assessmentViewModel">
		/// </param>
		/// <returns>
		/// </returns>
		public List<Assessment> SortAssessmentsByLastDateUpdated( AssessmentViewModel assessmentViewModel )
		{
			var sortedAssessments = new List<Assessment>();
			var assessments = assessmentViewModel.Assessments;
			if( assessments.Any() )
			{
				sortedAssessments.Add( assessments.OrderByDescending( a => a.LastDateUpdated ).ToList()[0] );
			}
			return sortedAssessments;
		}

		/// <summary>
		/// Gets the last verified assessment, or the last assessment before it.
		/// </summary>
		/// <param name="assessmentViewModels">
		/// </param>
		/// <returns>
		/// </returns>
		protected Assessment GetLastVerifiedAssessment( List<AssessmentViewModel> assessmentViewModels )
		{
			var sortedAssessmentViewModels = new List<Assessment>();
			if( assessmentViewModels != null && assessmentViewModels.Any() )
			{
				foreach( var assessmentViewModel in assessmentViewModels )
				{
					sortedAssessmentViewModels.AddRange( SortAssessmentsByLastDateUpdated( assessmentViewModel ) );
				}
				var sortedAssessments = sortedAssessmentViewModels.OrderByDescending( avm => avm.LastDateUpdated );

				return sortedAssessments.Any() ? sortedAssessments.ToList()[0] : sortedAssessmentViewModels.ToList()[0];
			}
			return null;
		}

		/// <summary>
		/// Sorts the AssessmentViewModels passed in, based on if assessments belong to the current user or not. If they belong to the 
		/// current user then these assessments will show purple from any organisation, otherwise they are specific to the organisation
		/// of the UserOrganisation.
		/// e.g. if the assessments that belong to the current user are from another organisation than that of the 
		/// UserOrganisation, they will still show purple.
		/// </summary>
		/// <param name="assessmentViewModels">
		/// </param>
		/// <param name="currentUsersOrganisation">
		/// </param>
		/// <param name="currentUserIsOwner">
		/// </param>
		/// <returns>
		/// </returns>
		private IEnumerable<AssessmentViewModel> SortAssessmentsByCurrentUsersOrganisation( IEnumerable<AssessmentViewModel> assessmentViewModels, Organisation currentUsersOrganisation, bool currentUserIsOwner )
		{
			var sortedViewModels = new List<AssessmentViewModel>();
			if( currentUsersOrganisation != null && currentUsersOrganisation.Id.HasValue )
			{
				foreach( var assessmentViewModel in assessmentViewModels )
				{
					if( assessmentViewModel.Assessments != null && assessmentViewModel.Assessments.Any() && assessmentViewModel.Assessments[0].AssessmentTemplate.Type.Equals( AssessmentTemplate.AssessmentTemplateType.Organisation ) )
					{
						sortedViewModels.Add( assessmentViewModel );
						continue;
					}
					var viewmodelBelongsToOrg = assessmentViewModel.CreatedByOrganisation != null;
					if( viewmodelBelongsToOrg )
					{
						var parentOrg = ContentSettingsProvider.GetFirstLevelParentOrganisation( assessmentViewModel.CreatedByOrganisation );
						var currentUserParentOrg = ContentSettingsProvider.GetFirstLevelParentOrganisation( currentUsersOrganisation );
						var showCorporateAssessments = ContentSettingsProvider.GetOrganisationMetadataItem( parentOrg, MetaValues.ShowCorporateAssessments ) != null;

						if( !currentUserIsOwner )
						{
							if( currentUserParentOrg.Id != parentOrg.Id )
							{
								continue;
							}
						}
						if( showCorporateAssessments )
						{
							if( !currentUserParentOrg.Id.Equals( parentOrg.Id ) )
							{
								continue;
							}
						}
						sortedViewModels.Add( assessmentViewModel );
					}
				}
			}
			return sortedViewModels;
		}

		/// <summary>
		/// Sorts the assessment view models by last updated assessment.
		/// </summary>
		/// <param name="assessmentViewModels">The assessment view models.</param>
		/// <param name="ascending">if set to <c>true</c> [ascending].</param>
		/// <returns></returns>
		private IEnumerable<AssessmentViewModel> SortAssessmentViewModelsByLastUpdatedAssessment( IEnumerable<AssessmentViewModel> assessmentViewModels, bool ascending )
		{
			return !ascending
				       ? assessmentViewModels.OrderByDescending( avm => avm.LastUpdated ).ToList()
				       : assessmentViewModels.OrderBy( avm => avm.LastUpdated ).ToList();
		}

		/// <summary>
		/// Finds and sets the specified assessment from the assessment view model.
		/// </summary>
		/// <param name="assessmentViewModels">The assessment view models.</param>
		/// <param name="assessmentId">The assessment id.</param>
		/// <returns></returns>
		protected List<AssessmentViewModel> GetSpecifiedAssessmentFromAssessmentView( List<AssessmentViewModel> assessmentViewModels, Guid assessmentId )
		{
			var viewModels = assessmentViewModels;
			if( assessmentViewModels != null && assessmentViewModels.Any() )
			{
				var selectedAssessment = assessmentViewModels.Find( a => a.Id.Equals( assessmentId ) );
				if( selectedAssessment != null )
				{
					viewModels.Clear();
					viewModels.Add( selectedAssessment );
				}
			}
			return viewModels;
		}

		/// <summary>
		/// Sets the viewModel.UserViewModel properties, based on the User passed in.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="user">
		/// </param>
		/// <returns>
		/// </returns>
		protected SkillsRecordResultsViewModel SetViewModelDataFromUser( SkillsRecordResultsViewModel viewModel, User user )
		{
			if( viewModel != null && user != null )
			{
				if( viewModel.UserViewModel == null ) viewModel.UserViewModel = new UserViewModel { FirstName = user.FirstName, LastName = user.LastName };

				if( viewModel.UserViewModel.Id.Equals( Guid.Empty ) ) viewModel.UserViewModel.Id = user.Id != null ? (Guid)user.Id : Guid.Empty;
				if( user.CreationDate != null ) viewModel.CreationDate = user.CreationDate.Value;
				viewModel.Email = user.Email;
				viewModel.UserViewModel.FirstName = user.FirstName;
				viewModel.UserViewModel.LastName = user.LastName;
				viewModel.UserName = user.UserName;
				viewModel.UserViewModel.AvatarPath = GetAvatarPath( user );
				viewModel.WorkplacePostCode = GetWorkplacePostcode( user );
				viewModel.SelectedJobRole = GetJobRole( user );
				var usersOrganisation = OrganisationsProvider.GetUsersOrganisation( user );
				if( viewModel.UserViewModel.IsAnIndividualContractor )
				{
					usersOrganisation = OrganisationsProvider.GetLeadOrganisationForUser( user );
				}
				if( usersOrganisation != null )
				{
					viewModel.UserViewModel.UserOrganisation = usersOrganisation;
					viewModel.SelectedOrganisationAsId = usersOrganisation.Id.GetValueOrDefault();
					viewModel.SelectedOrganisation = usersOrganisation.Name;
					viewModel.UserViewModel.Employer = usersOrganisation.Name;
				}
				var individual = GetIndividualForUser( user );
				if( individual != null )
				{
					viewModel.Gender = individual.Gender.ToString();
					viewModel.DateOfBirth = individual.DateOfBirth;
					viewModel.NiNumber = individual.UniqueIdentifier;
				}
			}
			return viewModel;
		}

		/// <summary>
		/// Get individual for user.
		/// </summary>
		/// <param name="user">User to return Individual for.</param>
		/// <returns>Individual instance.</returns>
		protected Individual GetIndividualForUser( User user )
		{
			if( user != null )
			{
				var individualList = Individual.GetIndividualForIdentifiable( user );
				if( individualList.Any() )
				{
					return individualList.FirstOrDefault();
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the avatar path for the user passed in.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <returns>
		/// </returns>
		private string GetAvatarPath( User user )
		{
			var defaultAvatar = DefaultAvatar;
			if( user["ProfileImage"] != null && !string.IsNullOrEmpty( user["ProfileImage"].ToString() ) )
			{
                defaultAvatar = user["ProfileImage"].ToString();
			}
		    return defaultAvatar;
		}

		/// <summary>
		/// Extracts and returns users organisation.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <returns>
		/// </returns>
		protected Organisation GetOrganisation( User user )
		{
			return user != null ? OrganisationsProvider.GetUsersOrganisation( user ) : null;
		}

		/// <summary>
		/// Gets the Users Workplace postcode meta item.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected string GetWorkplacePostcode( User user )
		{
			var returnedMetadata = MetaDataItem.GetByObject( user );
			var metaDataItemsToReturn = new List<MetaDataItem>();
		
			if( returnedMetadata.Any() )
			{
				metaDataItemsToReturn.AddRange( returnedMetadata.Where( md => md.Key.Equals( UserControllersMetaKeyNames.WorkplacePostcode.ToString()) ) );
			}
			return metaDataItemsToReturn.Any() ? metaDataItemsToReturn.ToList()[0].Value : string.Empty;
		}

		/// <summary>
		/// Returns the users job role, the see if the organisation has one, and if it does return this.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		private string GetJobRole( User user )
		{
			var jobRoleDao = new JobRoleDao();

			var jobRole = jobRoleDao.GetJobRoleForUser( user.Id.GetValueOrDefault() );

			return jobRole != null ? jobRole.Name : string.Empty;
		}

		/// <summary>
		/// Determines whether [user is external viewer only] [the specified user].
		/// External Viewers only see the aggregate data across team members and have no actual access to the users skills.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <returns>
		/// </returns>
		protected bool UserIsExternalViewerOnly( User user )
		{
			var result = false;
			if( user != null )
			{
				if( UserIsExternalViewer( user ) )
				{
					result = true;
				}
				// These roles will never be external viewer only so we will return false if they are.
				if( User.IsInRole( SystemAdminRole ) ) result = false;
				if( User.IsInRole( EmployerAdminRole ) ) result = false;
			}
			return result;
		}

		/// <summary>
		/// Checks if the user passed in to the method is an External viewer.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <returns>
		/// </returns>
		protected bool UserIsExternalViewer( User user )
		{
			var result = false;
			if( user != null && User.IsInRole( TeamViewerRole ) )
			{
				result = true;
			}
			return result;
		}


		#region Search Methods

		/// <summary>
		/// Gets the search results by checking to see if there is a search term present and setting up a search results if so
		/// or returning back a null result if not.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SearchResultsViewModel GetSearchResultsViewModel( SearchResultsViewModel viewModel )
		{
			SearchResultsViewModel searchResultsViewModel = null;
			if( viewModel != null && viewModel.SearchViewModel != null )
			{
				searchResultsViewModel = SetupSearchResults( viewModel );
			}
			return searchResultsViewModel;
		}

		/// <summary>
		/// Builds and returns the SearchResultsViewModel by firstly pulling the relevant data back from the users provider and adding it to the 
		/// view model before setting up pagination, and the search view model.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SearchResultsViewModel SetupSearchResults( SearchResultsViewModel viewModel )
		{
			var selectedOrganisationForState = viewModel.SearchViewModel.SelectedOrganisation;
			var selectedTeamForState = viewModel.SearchViewModel.SelectedTeam;

			viewModel = SetSearchResultsTeamBool( viewModel );

			if( string.IsNullOrEmpty( viewModel.SearchViewModel.SelectedOrganisation ) )
			{
				viewModel.SearchViewModel.GetChildOrgs = true;
				viewModel.SearchViewModel.SelectedOrganisation = viewModel.Organisation.Id.ToString();
			}

			var searchEmployees = viewModel.SearchViewModel.SearchEmployees;
			var searchContractors = viewModel.SearchViewModel.SearchContractors;
			var userViewModels = new List<UserViewModel>();
			if( viewModel.TeamsSearch )
			{
				var teams = TeamsSearch( viewModel, viewModel.SearchViewModel.TeamsForUser );

				var usersInTeams = TeamsProvider.GetUsersInTeams( teams, includeTeamOwnerUser: true, removeUsersInTeamsSharedOnSummaryViews: false );

				var searchTeamUsers = SearchForUsers(viewModel, usersInTeams );

				userViewModels = CreateUserViewModelsFromUsers( searchTeamUsers );
			}
			else
			{
				userViewModels = SearchForUsersWithDirectSql(viewModel.SearchViewModel, searchEmployees, searchContractors );

				var userGroupRole = "BR_LineManager";

				if( User.IsInRole( userGroupRole ) && !User.IsInRole( "BR_EmployerAdmin" ) && !User.IsInRole( "BR_OrganisationManager" ) )
				{
					var matchingUsers = new List<UserViewModel>();

					matchingUsers.AddRange( userViewModels.Where( userViewModel => UsersProvider.LineManagerManagesUser( userViewModel.Id, viewModel.CurrentAdminUser.Id.GetValueOrDefault() ) ) );

					userViewModels = matchingUsers;
				}
			}

			var searchResults = viewModel.SetupPagination( viewModel, Convert.ToDouble( userViewModels.Count() ), NumSkillsRecordsToDisplay );
			

			var searchResultsViewModel = (SearchResultsViewModel)searchResults;
			searchResultsViewModel.SearchViewModel = viewModel.SearchViewModel;
			var currentAdminuser = searchResultsViewModel.CurrentAdminUser;
			var pagenumber = searchResultsViewModel.PageNumber;
			if( userViewModels.Any() )
			{
				var sortedUserViewModels = SortSearchResults(userViewModels.ToList(), searchResultsViewModel.SearchViewModel);

				var selectedTeam = searchResultsViewModel.SearchViewModel.SelectedTeam;
				
				var organisationBeingBrowsed = OrganisationsProvider.GetUsersOrganisation( currentAdminuser );

				sortedUserViewModels = SetIndividualContractorProperties( sortedUserViewModels, null, organisationBeingBrowsed );

				if( searchResultsViewModel.TeamsSearch )
				{
					sortedUserViewModels = TeamFiltering( searchResultsViewModel, sortedUserViewModels );
				}
				sortedUserViewModels = DistinctifyUserViewModels( sortedUserViewModels );
				sortedUserViewModels.RemoveAll( model => model.IsAnIndividualContractor && !ContractorHasValidSubscription( model.Id ));

				var individualContractors = sortedUserViewModels.Where(a => a.IsIndividualContractor);
				foreach (var userViewModel in individualContractors)
				{
				    var userId = userViewModel.Id;
				    var contractorUser = UsersProvider.GetById(userId);
					userViewModel.IsReadOnly = ContractorIsReadonlyForOrg(contractorUser, viewModel.Organisation);
				}

				if( searchResultsViewModel.TeamsSearch )
				{
					Guid? selectedTeamId = null;

					if( string.IsNullOrEmpty( selectedTeam ) == false )
					{
						selectedTeamId = new Guid( selectedTeam );
					}

					sortedUserViewModels = SetTeamsForUserViewModels( sortedUserViewModels, currentAdminuser, selectedTeamId );
				}

				searchResultsViewModel.UserViewModels = sortedUserViewModels;

				var viewModels = searchResultsViewModel.GetViewModelsByPageNumber( sortedUserViewModels, pagenumber.Value, NumSkillsRecordsToDisplay ).Select( abstractResultsViewModel => abstractResultsViewModel as UserViewModel ).ToList();

				searchResultsViewModel.UserViewModels = viewModels;
				
				searchResultsViewModel.TotalPages = GetTotalPages( new List<AbstractResultsViewModel>( sortedUserViewModels ), NumSkillsRecordsToDisplay );

				searchResultsViewModel.TotalResults = sortedUserViewModels.Count;
			}

			var user = SYNEMEX.PDL.Users.Domain.User.GetByUserName( User.Identity.Name );
			searchResultsViewModel.SearchViewModel.OrganisationsForUser = OrganisationsProvider.GetOrganisationAndChildrenForUser( user );
			searchResultsViewModel.SearchViewModel.SetOrganisationsSelectList();
			searchResultsViewModel.SearchViewModel.TeamsForUser = TeamsProvider.GetTeamsForViewerUser( user );

			searchResultsViewModel.SearchViewModel.SelectedOrganisation = selectedOrganisationForState;
			searchResultsViewModel.SearchViewModel.SelectedTeam = selectedTeamForState;

			return searchResultsViewModel;
		}

		/// <summary>
		/// Check if the current user has a valid subscription
		/// </summary>
		protected bool ContractorHasValidSubscription(Guid userId)
		{
			var subscription = SubscriptionProvider.GetLatestSubscriptionForUser( userId );

			return subscription != null && subscription.Expiry > DateTime.Now;
		}

	    /// <summary>
		/// Removes user view models from the list passed that does not respond true to the confirmation.
		/// </summary>
		/// <param name="searchResultsViewModel">The search results view model.</param>
		/// <param name="sortedUserViewModels">The sorted user view models.</param>
		/// <returns></returns>
		protected List<UserViewModel> TeamFiltering( SearchResultsViewModel searchResultsViewModel, List<UserViewModel> sortedUserViewModels )
		{
			var selectedTeam = searchResultsViewModel.SearchViewModel.SelectedTeam;

			Team selectedTeamObject = null;

			if( string.IsNullOrEmpty( selectedTeam ) == false )
			{
				selectedTeamObject = TeamsProvider.GetTeamById( new Guid( selectedTeam ) );
			}

			if( selectedTeamObject != null )
			{
				var teamMembers = TeamsProvider.GetUsersInTeam( selectedTeamObject );

				var usersToReturn = sortedUserViewModels.SelectMany( user => teamMembers, ( user, teamMember ) => new { user, teamMember } ).Where( a => a.teamMember.Id.Equals( a.user.Id ) ).Select( a => a.user ).ToList();

				sortedUserViewModels = usersToReturn;
			}

			sortedUserViewModels = ManageTeamVisibilitiesForUsers( sortedUserViewModels, searchResultsViewModel );

			if( selectedTeamObject != null )
			{
				searchResultsViewModel.SelectedTeamIsAnonymous = TeamsProvider.TeamIsAnonymous( selectedTeamObject, searchResultsViewModel.CurrentAdminUser );
			}

			return sortedUserViewModels;
		}

		/// <summary>
		/// Searches for users with direct SQL, bypassing the caching layer.
		/// </summary>
		/// <returns></returns>
		protected List<UserViewModel> SearchForUsersWithDirectSql( SearchViewModel viewModel, bool employees, bool individuals )
		{

			List<UserViewModel> users = new List<UserViewModel>();

			using( var connection = SYNEMEX.Library.DAO.MsSQL.AbstractDatabaseUtils.CreateOpenConnection( "defaultDatabase" ) )
			using( var sqlCommand = connection.CreateCommand() )
			{
				sqlCommand.Connection = connection;

				var nameFilter = string.Empty;

				if( string.IsNullOrEmpty( viewModel.SearchTerm ) == false )
				{
					nameFilter = " and fn.PropertyValueString + ' ' + ln.PropertyValueString like @name";

					var nameParameter = sqlCommand.CreateParameter();
					nameParameter.DbType = DbType.String;
					nameParameter.ParameterName = "name";
					nameParameter.Value = '%' + viewModel.SearchTerm.Trim() + '%';

					sqlCommand.Parameters.Add( nameParameter );
				}

				var individualsAndEmployeesFilter = string.Empty;

				if( employees == false || individuals == false )
				{
					if( employees == false && individuals != false )
					{
						individualsAndEmployeesFilter = @"
	        AND iir.RoleId is not null";
					}
					else if( employees && individuals == false )
					{
						individualsAndEmployeesFilter = @"
	        AND iir.RoleId is null";
					}
				}
               
				var rootId = Guid.Parse(viewModel.SelectedOrganisation);
				var rootIdParameter = sqlCommand.CreateParameter();
				rootIdParameter.DbType = DbType.Guid;
				rootIdParameter.ParameterName = "rootId";
				rootIdParameter.Value = rootId;
				sqlCommand.Parameters.Add( rootIdParameter );

				var includeChildrenParameter = sqlCommand.CreateParameter();
				includeChildrenParameter.DbType = DbType.Boolean;
				includeChildrenParameter.ParameterName = "includeChildren";
				includeChildrenParameter.Value = viewModel.GetChildOrgs;
				sqlCommand.Parameters.Add( includeChildrenParameter );

				sqlCommand.CommandText = string.Format( @"
WITH organisations (id, name, parent, level)
AS
(
	SELECT o.Id as Id, o.name,cast(null as uniqueidentifier) as Parent, 0 AS LEVEL
	FROM dbo.tbl_organisations as o
	WHERE o.id = @rootId
	UNION ALL
	SELECT rl.sourceObjectID as Id, o3.name, rl.targetObjectID as Parent, Level + 1
	FROM tbl_relationshipLinks as rl
	INNER JOIN organisations as o2 on rl.targetObjectID = o2.id and rl.linkName = 'Parent' and rl.targetObjectType = '" + typeof( Organisation ).AssemblyQualifiedName + @"' and rl.sourceObjectType = '" + typeof( Organisation ).AssemblyQualifiedName + @"'
	INNER JOIN dbo.tbl_organisations as o3 on rl.sourceObjectID = o3.id and o3.terminated is null
	WHERE @includeChildren = 1
), lo (orgid, userid)
as
(
	select leadOrg.sourceObjectID, leadOrg.targetObjectID from tbl_relationshipLinks as leadOrg where leadOrg.linkName = 'LeadOrganisation'
), uo (orgid, userid)
as
(
	select ug.sourceObjectID, userOrgs.targetObjectID from tbl_relationshipLinks as userOrgs 
	INNER JOIN tbl_relationshipLinks as ug on userOrgs.sourceObjectID = ug.targetObjectID and ug.linkName = 'UserGroup' and ug.sourceObjectType = '" + typeof( Organisation ).AssemblyQualifiedName + @"' and ug.targetObjectType = '" + typeof( UserGroup ).AssemblyQualifiedName + @"'
	where userOrgs.linkName = 'User'
	UNION ALL 
	select * from lo
)
SELECT DISTINCT u.UserId, fn.PropertyValueString as FirstName, ln.PropertyValueString as LastName, o.name as OrganisationName, o.id as OrganisationId, pi.PropertyValueString as ProfileImage, p.gender, case when iir.RoleId IS null then CAST(0 AS BIT) else CAST(1 AS BIT) end as IsIndividual, lo.orgid as LeadOrg
FROM dbo.aspnet_Users as u
INNER JOIN uo on uo.userid = u.UserId
INNER JOIN organisations as o on uo.orgid = o.id
LEFT OUTER JOIN lo on lo.userid = u.UserId
LEFT OUTER JOIN dbo.aspnet_Profile as fn on fn.UserId = u.UserId and fn.PropertyName = 'FirstName'
LEFT OUTER JOIN dbo.aspnet_Profile as ln on ln.UserId = u.UserId and ln.PropertyName = 'LastName'
LEFT OUTER JOIN dbo.aspnet_Profile as pi on pi.UserId = u.UserId and pi.PropertyName = 'ProfileImage'
LEFT OUTER JOIN dbo.tbl_metaDataItems as um on um.objectId = u.UserId and um.metaKey = 'Deleted' and um.objectType = '" + typeof( User ).AssemblyQualifiedName + @"'
LEFT OUTER JOIN dbo.tbl_relationshipLinks as rlp on rlp.linkName = 'IndividualToIdentifiable' and targetObjectID = u.UserId and targetObjectType = '" + typeof( User ).AssemblyQualifiedName + @"' and sourceObjectType = '" + typeof( Individual ).AssemblyQualifiedName + @"'
LEFT OUTER JOIN dbo.person as p on rlp.sourceObjectID = p.personId
LEFT OUTER JOIN dbo.aspnet_Roles as ir on ir.RoleName = 'BR_Individual'
LEFT OUTER JOIN dbo.aspnet_UsersInRoles as iir on iir.RoleId = ir.RoleId and iir.UserId = u.UserId
where um.metaValue is null {0} {1} 
", nameFilter, individualsAndEmployeesFilter );

				using( var reader = sqlCommand.ExecuteReader() )
				{
					while( reader.Read() )
					{
						users.Add( new UserViewModel
						{
							Id = Guid.Parse( reader[0].ToString() ),
							FirstName = reader[1] == DBNull.Value ? "unknown" : reader[1].ToString(),
							LastName = reader[2] == DBNull.Value ? "unknown" : reader[2].ToString(),
							Employer = reader[3] == DBNull.Value ? "unknown" : reader[3].ToString(),
							EmployerId = reader[4] == DBNull.Value ? "unknown" : reader[4].ToString(),
							AvatarPath = reader[5] == DBNull.Value ? "" : reader[5].ToString(),
							Gender = reader[6] == DBNull.Value ? default( Sex ) : (Sex)Enum.Parse( typeof( Sex ), reader[6].ToString() ),
							IsIndividualContractor = reader[7] != DBNull.Value && Convert.ToBoolean( reader[7] ),
							LeadOrganisationId = reader[8] == DBNull.Value ? Guid.Empty : Guid.Parse( reader[8].ToString() )
						} );
					}
				}
			}
			return users;
		}

		/// <summary>
		/// Contractors are only read-only if they don't have a valid subscription, or they are at this organisation and the user is read-only.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="organisation">The organisation.</param>
		/// <returns></returns>
		protected bool ContractorIsReadonlyForOrg( User user, Organisation organisation )
		{
			return OrganisationsProvider.UserIsReadOnlyForOrg( user, organisation );
		}

		/// <summary>
		/// Sets the is individual contractor.
		/// </summary>
		/// <param name="userViewModels">The user view models.</param>
		/// <param name="user">The user. if null, the individual contractor properties wont be set correctly, so this really shouldnt be null</param>
		/// <param name="adminsOrg">The admins org.</param>
		/// <returns></returns>
		protected List<UserViewModel> SetIndividualContractorProperties( List<UserViewModel> userViewModels, User user, Organisation adminsOrg )
		{
			foreach( var userViewModel in userViewModels )
			{
				var userIsAnIndividualContractor = OrganisationsProvider.UserIsAnIndividualContractor( userViewModel.Id );

				if( userIsAnIndividualContractor )
				{
					var contractor = user ?? UsersProvider.GetById( userViewModel.Id );
					userViewModel.IsAnIndividualContractor = true;
					userViewModel.LeadOrganisation = GetIndividualContractorLeadOrganisation( userViewModel );
					userViewModel.IsReadOnly = ContractorIsReadonlyForOrg( contractor, adminsOrg );
				}
			}
			return userViewModels;
		}

		/// <summary>
		/// Sets the user view modeles lead organisation. if user is a contractor
		/// </summary>
		/// <param name="userViewModel">The user.</param>
		private UserViewModel SetIndividualContractorLeadOrganisation( UserViewModel userViewModel )
		{
			if( userViewModel.IsAnIndividualContractor )
			{
				userViewModel.LeadOrganisation = OrganisationsProvider.GetLeadOrganisationForUser( userViewModel.Id );
			}
			return userViewModel;
        }

		/// <summary>
		/// Gets the individual contractors lead organisation.
		/// </summary>
		/// <param name="userViewModel">The user.</param>
		protected Organisation GetIndividualContractorLeadOrganisation( UserViewModel userViewModel )
		{
			return OrganisationsProvider.GetLeadOrganisationForUser( userViewModel.Id );
		}

		/// <summary>
		/// Sorts the users based on if they are anonymous in the selected team or not, depending on the visibility values of the currently logged in viewer user in the team to the user,
		/// and then either renames the user with a anon.user <number> (forAnonymous) and removes them, or marks them anonymous (forNonAnonymous), and keeps them in the returned list.
		/// </summary>
		/// <param name="userViewModels">The user view models.</param>
		/// <param name="viewModel">The view model.</param>
		protected List<UserViewModel> ManageTeamVisibilitiesForUsers( List<UserViewModel> userViewModels, SearchResultsViewModel viewModel )
		{
			var viewerUser = viewModel.CurrentAdminUser;
			var teamId = viewModel.SearchViewModel.SelectedTeam ?? "";
			var teamIdempty = string.IsNullOrEmpty( teamId );
			var selectedTeam = !teamIdempty ? TeamsProvider.GetTeamById( new Guid( teamId ) ) : null;

			var teamsForViewer = teamIdempty ? TeamsProvider.GetTeamsForViewerUser( viewerUser ) : null;


			//if no team is selected, them for eaach team set the users to it and perform the anon logic and return remove the returned view models
			if( teamsForViewer != null && teamsForViewer.Any() )
			{
				var returnResult = new List<UserViewModel>();
				foreach( var team in teamsForViewer )
				{
					var result = CheckUserAnonimities( userViewModels, viewerUser, team, true );
					returnResult.AddRange( result );
				}
				userViewModels = SetToNotAnonymous( returnResult );
			}
			//If there is a selected team, just do the anon logic and return the result
			else if( selectedTeam != null )
			{
				userViewModels = CheckUserAnonimities( userViewModels, viewerUser, selectedTeam, teamIdempty );
			}
			else
			{
				userViewModels = new List<UserViewModel>();
			}

			userViewModels = RenameAnonymousUsers( userViewModels );

			return userViewModels;
		}

		/// <summary>
		/// Sets the teams for user view models.
		/// </summary>
		/// <param name="userViewModels">The user view models.</param>
		/// <param name="viewerUser">The viewer user.</param>
		/// <param name="selectedTeamId">The selected team id.</param>
		private List<UserViewModel> SetTeamsForUserViewModels( List<UserViewModel> userViewModels, User viewerUser, Guid? selectedTeamId = null )
		{
			var selectedTeam = selectedTeamId != null ? TeamsProvider.GetTeamById((Guid)selectedTeamId) : null;

			if ( selectedTeam != null )
			{
				userViewModels.ForEach( model => model.Teams = new List<Team> { selectedTeam } );
			} else
			{
				userViewModels.ForEach( model =>  model.Teams = TeamsProvider.GetTeamsForRecordUser(model.Id, viewerUser) );
			}
			return userViewModels;
		}

		/// <summary>
		/// Renames the anonymous users. In order they present in the view model, they are given a new full name 'Skills Passport Holder + Number'
		/// </summary>
		/// <param name="userViewModels">The user view models.</param>
		/// <returns></returns>
		private List<UserViewModel> RenameAnonymousUsers( List<UserViewModel> userViewModels )
		{
			int i = 1;
			foreach( var userViewModel in userViewModels.Where( user => user.IsAnonymous ) )
			{
				userViewModel.FullName = "Skills Passport Holder " + i;
				i++;
			}
			return userViewModels;
		}

		/// <summary>
		/// Sets all returned user view models to not anonymous.
		/// </summary>
		/// <param name="userViewModels">The return result.</param>
		/// <returns></returns>
		private List<UserViewModel> SetToNotAnonymous( List<UserViewModel> userViewModels )
		{
			userViewModels.ForEach( model => model.IsAnonymous = false );
			return userViewModels;
		}

		/// <summary>
		/// Checks the users anonimities based on the provided team. removes users turning false on remove anonymous.
		/// </summary>
		/// <param name="userViewModels">The user view models.</param>
		/// <param name="currentViewerUser">The current viewer user.</param>
		/// <param name="team">The team.</param>
		/// <param name="removeAnonymous">if set to <c>true</c> [remove anonymous].</param>
		protected List<UserViewModel> CheckUserAnonimities( List<UserViewModel> userViewModels, User currentViewerUser, Team team, bool removeAnonymous )
		{
			var userViewModelsToReturn = new List<UserViewModel>();

			if( userViewModels.Any() )
			{
				var viewer = TeamsProvider.GetViewerByUserAndTeam( currentViewerUser, team );

				foreach( var userViewModel in userViewModels )
				{
					var anonymous = TeamsProvider.UserIsAnonymousForViewer( userViewModel.Id, viewer, team );
					userViewModel.IsAnonymous = anonymous;
					if( removeAnonymous == false )
					{
						userViewModelsToReturn.Add( userViewModel );
					}
					else
					{
						if( anonymous == false )
						{
							userViewModelsToReturn.Add( userViewModel );
						}
					}
				}
			}
			return userViewModelsToReturn;
		}

		/// <summary>
		/// Converts a list of matched users to a list of user view models.
		/// </summary>
		/// <param name="matches">The matched users.</param>
		/// <returns></returns>
		private List<UserViewModel> CreateUserViewModelsFromUsers( IEnumerable<User> matches )
		{
			var userViewModels = new List<UserViewModel>();
			foreach( var user in matches )
			{
				if( user.Id != null )
				{
					var usersOrganisation = OrganisationsProvider.GetUsersOrganisation( user );

					userViewModels.AddRange( new List<UserViewModel>
					{
						new UserViewModel
						{
							Id = user.Id.Value,
							Employer = usersOrganisation != null ? usersOrganisation.Name : null,
							EmployerId = (usersOrganisation != null ? usersOrganisation.Id.ToString() : null),
							FirstName = user.FirstName,
							LastName = user.LastName,
							AvatarPath = GetAvatarPath( user )
						}
					} );
				}
			}
			return userViewModels;
		}

		/// <summary>
		/// Removes any duplicated UserViewModels based on the UserViewModel.Id property
		/// </summary>
		private List<UserViewModel> DistinctifyUserViewModels( IEnumerable<UserViewModel> userViewModels )
		{
			var accumulatedViewModels = new List<UserViewModel>();

			foreach( var userViewModel in userViewModels )
			{
				if( accumulatedViewModels.Find( model => model.Id.Equals( userViewModel.Id ) ) == null )
				{
					accumulatedViewModels.Add( userViewModel );
				}
			}
			return accumulatedViewModels;

		}

		#endregion

		#region SkillsRecordsController Methods

		/// <summary>
		/// Builds and returns the SkillsRecordResultsViewModel by firstly 
		/// pulling the relevant data back from the users provider and adding it to the 
		/// view model before setting up pagination, and the search view model.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel GetSkillsRecordResultsViewModel( SkillsRecordResultsViewModel viewModel )
		{
			SkillsRecordResultsViewModel skillResultsViewModel = null;
			if( viewModel != null )
			{
				skillResultsViewModel = SetupSkillsRecordsResults( viewModel );
			}
			return skillResultsViewModel;
		}

		/// <summary>
		/// Sets the skills record view model to display all content related to an individual
		/// (e.g. competency & training records).
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="user">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel SetupSkillsRecordResultsViewModel( SkillsRecordResultsViewModel viewModel, User user )
		{
			// Add all competency records to the skills record
			if( viewModel.UserViewModel.IsAnIndividualContractor || viewModel.CanViewAssessments )
			{
				AddAssessmentsForUserToViewModel( viewModel, user );
				SetEvidenceItemsForAssessments( viewModel );
				SetupSkillsRecordsResults( viewModel );
			}
			if( viewModel.UserViewModel.IsAnIndividualContractor || viewModel.CanViewTraining )
			{

				AddTrainingRecordsForUserToViewModel( viewModel );
				SetupTrainingRecordsResults( viewModel );
			}
			if( viewModel.UserViewModel.IsAnIndividualContractor )
			{
				viewModel.UserViewModel.LeadOrganisation = viewModel.UserOrganisation;
			}
			return viewModel;
		}

		#region Content Methods

		/// <summary>
		/// For a given organisation in the users relationships, determines if content relative to the meta value passed in should be displayed or not.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="metaValue">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected bool DisplayContent( SkillsRecordResultsViewModel viewModel, MetaValues metaValue )
		{

			var parentOrg = ContentSettingsProvider.GetFirstLevelParentOrganisation( viewModel.UserOrganisation );
			var showContent = ContentSettingsProvider.GetOrganisationMetadataItem( parentOrg, metaValue ) != null;

			return showContent;
		}

		/// <summary>
		/// Finishes the setting up of the output data for the SkillsRecordResultsViewModel, including pagination setup and the SkillsRecord details.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel SetupSkillsRecordsResults( SkillsRecordResultsViewModel viewModel )
		{
			var matchingAssessmentViewModels = viewModel.AssessmentViewModels;

			var matchingModels = matchingAssessmentViewModels as IList<AssessmentViewModel> ?? matchingAssessmentViewModels.ToList();

			var searchResults = viewModel.SetupPagination( viewModel, Convert.ToDouble( matchingModels.Count() ), NumCompetencyRecordsToDisplay );

			var searchResultsViewModel = searchResults as SkillsRecordResultsViewModel;

		    if (searchResultsViewModel != null)
		    {
		        searchResultsViewModel.UserViewModel = viewModel.UserViewModel;
		        var pageNumber = searchResultsViewModel.PageNumber;
		        var pageNumberSkillsRecords = searchResultsViewModel.PageNumberSkillsRecords;
		        if (pageNumberSkillsRecords > 0)
		        {
		            pageNumber = pageNumberSkillsRecords;
		        }
		        else
		        {
		            searchResultsViewModel.PageNumberSkillsRecords = pageNumber.Value;
		        }

		        var count = matchingModels.Count();

		        var modelByPageNumber = searchResultsViewModel.GetViewModelsByPageNumber(matchingModels, pageNumber.Value, NumCompetencyRecordsToDisplay);

		        var assessmentViewModels =
		            modelByPageNumber.Select(
		                abstractResultsViewModel => abstractResultsViewModel as AssessmentViewModel).ToList();

		        searchResultsViewModel.AssessmentViewModels = assessmentViewModels;

		        searchResultsViewModel.TotalPages = GetTotalPages(new List<AbstractResultsViewModel>(matchingModels),
		            NumCompetencyRecordsToDisplay);

		        searchResultsViewModel.TotalPagesSkillsRecords = searchResultsViewModel.TotalPages;

		        // we then can set the the total results
		        searchResultsViewModel.TotalResults = count;

		        searchResultsViewModel.TotalResultsSkillsRecords = searchResultsViewModel.TotalResults;
		    }
            
			SetupFormNames( viewModel );

			return searchResultsViewModel;
		}

		/// <summary>
		/// Sets up the outcome data for the SkillsRecordsResultsViewModel, including pagination and the actual training records themselves.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel SetupTrainingRecordsResults( SkillsRecordResultsViewModel viewModel )
		{
			var skillsRecordResultsViewModel = viewModel;

			if( viewModel.TrainingRecordsResultsViewModel != null )
			{
				var matchingModels = viewModel.SkillsRecordTrainingRecordViewModels;

				if( matchingModels != null )
				{
					var count = matchingModels.Count();

					var searchResults = viewModel.SetupPagination( viewModel, Convert.ToDouble( count ), NumTrainingRecordsToDisplay );

					skillsRecordResultsViewModel = searchResults as SkillsRecordResultsViewModel;

				    if (skillsRecordResultsViewModel != null)
				    {
				        skillsRecordResultsViewModel.UserViewModel = viewModel.UserViewModel;

				        var pageNumber = skillsRecordResultsViewModel.PageNumber;
				        var pageNumberTrainingRecords = skillsRecordResultsViewModel.PageNumberTrainingRecords;

				        if (pageNumberTrainingRecords > 0)
				        {
				            pageNumber = pageNumberTrainingRecords;
				        }
				        else
				        {
				            skillsRecordResultsViewModel.PageNumberTrainingRecords = pageNumber.GetValueOrDefault();
				        }

				        var paginatedSelectedRecords =
				            skillsRecordResultsViewModel.GetTrainingRecordViewModelsByPageNumber( matchingModels, pageNumber.Value,
				                NumTrainingRecordsToDisplay );


				        if (count > 0 && paginatedSelectedRecords != null)
				        {
				            while (!paginatedSelectedRecords.Any() && pageNumber > 1)
				            {
				                pageNumber = pageNumber - 1;
				                paginatedSelectedRecords =
				                    skillsRecordResultsViewModel.GetTrainingRecordViewModelsByPageNumber(matchingModels,
				                        pageNumber.Value, NumTrainingRecordsToDisplay);
				            }
				        }

				        var trainingRecordViewModels =
				            paginatedSelectedRecords.Select(
				                trainingRecordViewModel => trainingRecordViewModel as TrainingRecordViewModel).ToList();

				        skillsRecordResultsViewModel.TrainingRecordsResultsViewModel.TrainingRecordViewModels =
				            trainingRecordViewModels;

				        skillsRecordResultsViewModel.TotalPages = GetTotalPages(matchingModels.Count,
				            NumTrainingRecordsToDisplay);
				        skillsRecordResultsViewModel.TotalPagesTrainingRecords = skillsRecordResultsViewModel.TotalPages;
				        skillsRecordResultsViewModel.TotalResults = count;
				        skillsRecordResultsViewModel.TotalResultsTrainingRecords = skillsRecordResultsViewModel.TotalResults;
				    }
				}
			}
			SetupFormNames( viewModel );

			return skillsRecordResultsViewModel;
		}

		#endregion

		#region Shared Methods

		/// <summary>
		/// Performs a search term filtering on the given group of users.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="usersInOrg">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		public IEnumerable<User> SearchForUsers( SearchResultsViewModel viewModel, List<User> usersInOrg )
		{
			List<User> resultUserList;
			var searchTerm = viewModel.SearchViewModel.SearchTerm;
			if( searchTerm != null && searchTerm != "" )
			{
				searchTerm = searchTerm.ToLower().Trim();
				List<User> searchResults;
				if( viewModel.SearchViewModel.SelectedDataFieldType.Equals( SearchViewModel.DataFieldValue.Name ) )
				{
					// if the data field value is that of name, then we need to search for all users that match the search term 
					searchResults = usersInOrg.Where( u => u.FullName.ToLower().Contains( searchTerm ) ).ToList();
					resultUserList = new List<User>();
					resultUserList.AddRange( searchResults );
				}
				else
				{
					searchResults = usersInOrg.Where( u => u.FullName.ToLower().Contains( searchTerm ) ).ToList();
					resultUserList = new List<User>();
					resultUserList.AddRange( searchResults );
				}
			}
			else
			{
				resultUserList = usersInOrg;
			}

		    if (Convert.ToBoolean(ShowOnlySkillsRecordHolders))
		    {
                var userIds = Roles.GetUserIdsInRole(SkillsRecordHolderRoleName);
                resultUserList = resultUserList.Where(u => userIds.Contains(u.Id.GetValueOrDefault())).ToList();
            }
            return resultUserList;
		}

		/// <summary>
		/// Sorts the SearchResults by using the sortBy and direction.
		/// </summary>
		/// <param name="userViewModels">
		/// </param>
		/// <param name="searchViewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		public List<UserViewModel> SortSearchResults( List<UserViewModel> userViewModels, SearchViewModel searchViewModel )
		{
			if( userViewModels != null )
			{
				try
				{
					var sortedViewModel = new List<UserViewModel>();
					var sortType = searchViewModel.SelectedSortByType;
					var direction = searchViewModel.SelectedSortDirectionType;

					switch( sortType )
					{
						case SearchViewModel.SortByValue.FirstName:
							sortedViewModel = direction.Equals( SearchViewModel.SortDirectionValue.Descending )
								                  ? userViewModels.OrderByDescending( u => u.FirstName ).ThenByDescending( u => u.LastName ).ToList()
								                  : userViewModels.OrderBy( u => u.FirstName ).ThenBy( u => u.LastName ).ToList();
							break;
						case SearchViewModel.SortByValue.LastName:
							sortedViewModel = direction.Equals( SearchViewModel.SortDirectionValue.Descending )
								                  ? userViewModels.OrderByDescending( u => u.LastName ).ThenByDescending( u => u.FirstName ).ToList()
								                  : userViewModels.OrderBy( u => u.LastName ).ThenBy( u => u.FirstName ).ToList();
							break;
						case SearchViewModel.SortByValue.Organisation:
							sortedViewModel = direction.Equals( SearchViewModel.SortDirectionValue.Descending )
								                  ? userViewModels.OrderByDescending( u => u.Employer ).ThenByDescending( u => u.FirstName ).ThenByDescending( u => u.LastName ).ToList()
								                  : userViewModels.OrderBy( u => u.Employer ).ThenBy( u => u.FirstName ).ThenBy( u => u.LastName ).ToList();
							break;
					}
					return sortedViewModel;
				}
				catch
				{
					// error, send the original list of matched users back
				}
			}
			return userViewModels;
		}

		/// <summary>
		/// Gets the total pages.
		/// </summary>
		/// <param name="viewModels">
		/// </param>
		/// <param name="numToDisplay">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		public int GetTotalPages( List<AbstractResultsViewModel> viewModels, int numToDisplay )
		{
			return decimal.ToInt16( Math.Ceiling( viewModels.Count / (decimal)numToDisplay ) );
		}

		/// <summary>
		/// Gets the total pages.
		/// </summary>
		/// <param name="numViewModels">
		/// </param>
		/// <param name="numToDisplay">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		public int GetTotalPages( int numViewModels, int numToDisplay )
		{
			return decimal.ToInt16( Math.Ceiling( numViewModels / (decimal)numToDisplay ) );
		}

		/// <summary>
		/// Gets the users that match the given SearchResultsViewModel by filtering the correct roles first, for the Organisation picked.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		private List<User> GetUsersForSearch( SearchResultsViewModel viewModel )
		{
			var getChildOrgs = viewModel.SearchViewModel.GetChildOrgs;

			var users = new List<User>();
			var selectedOrganisationValue = viewModel.SearchViewModel.SelectedOrganisation ?? viewModel.Organisation.Id.ToString();
			var organisationId = new Guid( selectedOrganisationValue );
			var selectedOrganisation = Organisation.GetById( organisationId );

			var searchEmployees = viewModel.SearchViewModel.SearchEmployees;
			var searchContractors = viewModel.SearchViewModel.SearchContractors;

			if( viewModel.TeamsSearch == false )
			{
				if( searchEmployees || searchContractors )
				{
					users = OrganisationsProvider.GetUsersInOrganisation( selectedOrganisation, getChildOrgs );

					if( searchEmployees && searchContractors == false )
					{
						var searchResults = users.Where( user => OrganisationsProvider.UserIsAnIndividualContractor( user ) == false );

						users = searchResults.ToList();
					}
					if( searchContractors && searchEmployees == false )
					{
						var orgsToRetrieveFrom = OrganisationsSearch( viewModel, getChildOrgs );

						foreach( var organisation in orgsToRetrieveFrom )
						{
							users.AddRange( OrganisationsProvider.GetAllIndividualContractorsInOrganisation( organisation ) );

							var searchResults = users.Where( user => OrganisationsProvider.UserIsAnIndividualContractor( user ) );

							users = searchResults.ToList();
						}
					}
				}
			}
			else
			{
				var teams = TeamsSearch( viewModel, viewModel.SearchViewModel.TeamsForUser );
				var usersInTeams = TeamsProvider.GetUsersInTeams( teams, includeTeamOwnerUser: true, removeUsersInTeamsSharedOnSummaryViews: false );
				users = usersInTeams;
			}

			return users;
		}

		protected SearchResultsViewModel SetSearchResultsTeamBool( SearchResultsViewModel viewModel )
		{
			var teamsForUser = viewModel.SearchViewModel.TeamsForUser;
			viewModel.TeamsSearch = teamsForUser != null;
			return viewModel;
		}

		/// <summary>
		/// Gets all the organisations in the system, and any children if getChildOrgs is True.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <param name="getChildOrgs">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		public List<Organisation> OrganisationsSearch( SearchResultsViewModel viewModel, bool getChildOrgs )
		{
			var selectedOrganisation = viewModel.SearchViewModel.SelectedOrganisation;
			if( !string.IsNullOrEmpty( selectedOrganisation ) )
			{
				var searchOrganisation = Organisation.GetById( new Guid( selectedOrganisation ) );
				viewModel.SearchViewModel.OrganisationsForUser = new List<Organisation>
					{
						searchOrganisation
					};
				if( getChildOrgs )
				{
					viewModel.SearchViewModel.OrganisationsForUser = Organisation.RecursivelyIndentChildrenByHierarchy( searchOrganisation, OrganisationsForBravafen.OrganisationNameIndentationString, 0 );
				}
			}
			else
			{
				var user = SYNEMEX.PDL.Users.Domain.User.GetByUserName( User.Identity.Name );
				var organisationAndChildrenForUser = OrganisationsProvider.GetOrganisationAndChildrenForUser( user );

				if( viewModel.SearchViewModel.OrganisationsForUser == null )
				{
					viewModel.SearchViewModel.OrganisationsForUser = organisationAndChildrenForUser;
				}
			}

			return viewModel.SearchViewModel.OrganisationsForUser;
		}

		/// <summary>
		/// Sets and returns the teams to search: the selected team, or else the teams passed in.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <param name="teamsForUser">The teams user.</param>
		/// <returns></returns>
		public List<Team> TeamsSearch( SearchResultsViewModel viewModel, List<Team> teamsForUser )
		{
			var selectedTeam = viewModel.SearchViewModel.SelectedTeam;

			if( string.IsNullOrEmpty( selectedTeam ) == false )
			{
				viewModel.SearchViewModel.TeamsForUser = TeamsProvider.GetTeamsByIds( new List<Guid> { new Guid( selectedTeam ) } );
			}
			else
			{
				viewModel.SearchViewModel.TeamsForUser = teamsForUser;
			}

			return viewModel.SearchViewModel.TeamsForUser;
		}

		/// <summary>
		/// Works out if a specified user belongs to the users org.
		/// </summary>
		/// <param name="user">
		/// </param>
		/// <param name="admin">
		/// </param>
		/// <returns>
		/// </returns>
		public bool UserBelongsToAdminsOrg( User user, User admin )
		{
			if( user != null && admin != null )
			{
				// get the user's org
				var userOrgs = OrganisationsProvider.GetUsersOrganisation( user );
				// get the admins org
				var adminOrgs = OrganisationsProvider.GetUsersOrganisation( admin );

				var org = userOrgs;
				while( org != null )
				{
					if( adminOrgs.Id.Equals( org.Id ) )
					{
						return true;
					}
					org = org.GetImmediateParent<Organisation>();
				}
			}
			return false;
		}

		/// <summary>
		/// Works out if the specified user belongs to the users org.
		/// </summary>
		/// <param name="userId">
		/// </param>
		/// <param name="admin">
		/// </param>
		/// <returns>
		/// </returns>
		public bool UserBelongsToAdminsOrg( Guid userId, User admin )
		{
			if( userId != Guid.Empty && admin != null )
			{
				var user = SYNEMEX.PDL.Users.Domain.User.GetById( userId );

				return UserBelongsToAdminsOrg( user, admin );
			}
			return false;
		}

		#endregion

		#region Organisation/SQL Search

		/// <summary>
		/// Returns the First Level SQL Parent Organisation. e.g. if there is 10000->10001->10002, if we pass 10002 in
		/// this method will return the Relationship Link 'TopLevelParent' value for 10002 if it exists (10000). otherwise we use the hierarchical model to find the
		/// first org upwards until we find (10000) and supply this.
		/// </summary>
		/// <param name="organisation">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		public Organisation GetFirstLevelParentOrganisation( Organisation organisation )
		{
			if( organisation != null )
			{
				_childOfParent = GetFirstLevelSqlParentOrganisation( organisation );
				return _childOfParent;
			}

			return _childOfParent;
		}

		/// <summary>
		/// Gets the first level SQL parent organisation.
		/// </summary>
		/// <param name="organisation">
		/// </param>
		/// <returns>
		/// </returns>
		private Organisation GetFirstLevelSqlParentOrganisation( Organisation organisation )
		{
			var topLevel = new Organisation();

			var sqlCommand = new SqlCommand( @"
	WITH UpTree as (
      SELECT o.Id, o.Name, rl.targetObjectId as TopLevel, 0 as Level
      FROM [dbo].[tbl_organisations] as o 
      INNER JOIN dbo.tbl_relationshipLinks as rl on rl.sourceObjectId = o.id and rl.LinkName = 'TopLevelParent'
      where o.id = @OrgId  AND o.enabled = 1 AND o.terminated IS NULL
      UNION ALL
      SELECT o.Id, o.Name, UpTree.TopLevel as TopLevel, UpTree.Level+1 as Level
      FROM [dbo].[tbl_organisations] as o
      INNER JOIN dbo.tbl_relationshipLinks as rl on rl.targetObjectID = o.id and rl.linkName = 'Parent'
      INNER JOIN UpTree on rl.sourceObjectID = UpTree.id and o.id != UpTree.TopLevel
WHERE o.enabled = 1 AND o.terminated IS NULL
)
SELECT Top(1) Id, Name FROM UpTree
order by UpTree.Level desc
		" );
			sqlCommand.Parameters.Add( "@OrgId", SqlDbType.UniqueIdentifier ).Value = organisation.Id;

			using( var reader = DB.ExecuteReader( DbAlias, sqlCommand ) )
			{
				while( reader.Read() )
				{
					topLevel = Organisation.GetById( new Guid( reader["Id"].ToString() ) );
				}
			}
			
			return topLevel;
		}

		#endregion

		/// <summary>
		/// Sets up the form names used for page navigation within the skills and training record sections.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected SkillsRecordResultsViewModel SetupFormNames( SkillsRecordResultsViewModel viewModel )
		{
			viewModel.FormName = viewModel.SkillsRecordsFormName = FormNameEnum.skillsRecordForm.ToString();
			viewModel.TrainingRecordsFormName = FormNameEnum.trainingRecordsForm.ToString();
			return viewModel;
		}

		protected SkillsRecordResultsViewModel AddTrainingRecordsForUserToViewModel( SkillsRecordResultsViewModel viewModel )
		{
			var userViewModel = viewModel.UserViewModel;
			var user = userViewModel.User;

			var organisation = viewModel.Organisation;
			var topLevelOrg = GetFirstLevelParentOrganisation( organisation );

			List<EvidenceRecord> evidenceRecords;

			var userIsExternalViewer = viewModel.UserIsExternalViewer;
			var teamView = viewModel.TeamView;
			var externalTeamView = userIsExternalViewer && teamView;

			var filteredByOrganisationSetting = ConfigurationManager.AppSettings["TrainingRecords.FilteredByOrganisation"];
			var filteredByOrganisation = filteredByOrganisationSetting != null && Convert.ToBoolean( filteredByOrganisationSetting );

			var useTopLevelCategory = topLevelOrg != null && topLevelOrg.Id.HasValue
			                          && ( ConfigurationManager.AppSettings["SystemCategory"] == "NORVILIA" || ConfigurationManager.AppSettings["SystemCategory"] == "TALVIMEX" );

			if( useTopLevelCategory || externalTeamView || !filteredByOrganisation )
			{
				if( externalTeamView || !filteredByOrganisation )
				{
					topLevelOrg = organisation.GetTopLevelParent<Organisation>();
				}

				evidenceRecords = TrainingRecordsProvider.GetAllTrainingRecordsSql( viewModel.UserViewModel.Id, topLevelOrg.Id.GetValueOrDefault() );
			}
			else
			{
				evidenceRecords = TrainingRecordsProvider.GetAllTrainingRecordsSql( viewModel.UserViewModel.Id, viewModel.Organisation.Id.GetValueOrDefault() );
			}

            if (evidenceRecords.Any())
            {
		        var courses = GetCoursesForOrganisation( viewModel.Organisation );

		        var trainingCourseViewModels = SetTrainingCourseViewModelsFromCourses( courses );

				var trainingRecordViewModels = SetTrainingRecordViewModelsFromEvidenceRecords(evidenceRecords, trainingCourseViewModels, viewModel.Organisation, user, viewModel.IsIndividualContractor);

				if( trainingRecordViewModels != null )
				{
					trainingRecordViewModels = trainingRecordViewModels.OrderByDescending( model => model.RecordCreatedDate ).ToList();
				}
				if( viewModel.TrainingRecordsResultsViewModel != null )
				{
					trainingRecordViewModels = SortTrainingRecordViewModels( trainingRecordViewModels, viewModel.TrainingRecordsResultsViewModel.SelectedSortTrainingRecordsBy.ToString() );
					trainingRecordViewModels = OrderTrainingRecordViewModels( trainingRecordViewModels, viewModel.TrainingRecordsResultsViewModel.SelectedOrderTrainingRecordsByValue, viewModel.TrainingRecordsResultsViewModel.SelectedSortTrainingRecordsDirectionValue );
				}


			    viewModel.SkillsRecordTrainingRecordViewModels = trainingRecordViewModels;
			}
			return viewModel;
		}

		/// <summary>
		/// Gets the courses for organisation.
		/// </summary>
		/// <param name="organisation">The organisation.</param>
		/// <returns></returns>
		protected List<Course> GetCoursesForOrganisation( Organisation organisation )
		{
			var courses = TrainingCoursesProvider.GetCoursesForOrganisation( organisation );
			courses.AddRange( TrainingCoursesProvider.GetTopLevelCourses( organisation ) );
			return courses;
		}

		/// <summary>
		/// Sort viewModels based on certain criteria passed into the method (only applicable to training records)
		/// </summary>
		/// <param name="trainingRecordViewModels">
		/// </param>
		/// <param name="selectedSortByItemType">
		/// </param>
		/// <returns>
		/// </returns>
		protected List<TrainingRecordViewModel> SortTrainingRecordViewModels( List<TrainingRecordViewModel> trainingRecordViewModels, string selectedSortByItemType )
		{
			var models = trainingRecordViewModels;
			var result = new List<TrainingRecordViewModel>();
			if( selectedSortByItemType != "All" && selectedSortByItemType != "Unverified" )
			{
				// Verified items only
				result.AddRange( models.Where( trainingRecordViewModel => trainingRecordViewModel.SelectedItemType.ToString() == selectedSortByItemType && trainingRecordViewModel.IsVerified ) );
			}
			else if( selectedSortByItemType == "Unverified" )
			{
				// Unverified items
				result.AddRange( models.Where( trainingRecordViewModel => !trainingRecordViewModel.IsVerified || (trainingRecordViewModel.SelectedItemType.ToString() == "Unverified") ) );
			}
			else
			{
				result = trainingRecordViewModels;
			}
			return result;
		}

		/// <summary>
		/// Orders the viewModel data by the data and direction passed in.
		/// </summary>
		/// <param name="trainingRecordViewModels">
		/// </param>
		/// <param name="selectedOrderByValue">
		/// </param>
		/// <param name="direction">
		/// </param>
		/// <returns>
		/// </returns>
		protected List<TrainingRecordViewModel> OrderTrainingRecordViewModels( List<TrainingRecordViewModel> trainingRecordViewModels, TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue selectedOrderByValue, TrainingRecordsResultsViewModel.SortTrainingRecordsDirectionValue direction )
		{
			var orderedModels = trainingRecordViewModels;
			var ascending = TrainingRecordsResultsViewModel.SortTrainingRecordsDirectionValue.ascending;
			if( orderedModels != null )
			{
				switch( selectedOrderByValue )
				{
					//Date
					case TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue.completedDate:
						orderedModels = direction.Equals( ascending )
							                ? trainingRecordViewModels.OrderBy( model => model.CompletedDate ).ThenBy( model => model.Name ).ToList()
							                : trainingRecordViewModels.OrderByDescending( model => model.CompletedDate ).ThenByDescending( model => model.Name ).ToList();
						break;
					case TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue.dateAdded:
						orderedModels = direction.Equals( ascending )
							                ? trainingRecordViewModels.OrderBy( model => model.RecordCreatedDate ).ThenBy( model => model.Name ).ToList()
							                : trainingRecordViewModels.OrderByDescending( model => model.RecordCreatedDate ).ThenByDescending( model => model.Name ).ToList();
						break;
					case TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue.expiringDate:
						orderedModels = direction.Equals( ascending )
							                ? trainingRecordViewModels.OrderBy( model => model.ExpiryDate ).ThenBy( model => model.Name ).ToList()
							                : trainingRecordViewModels.OrderByDescending( model => model.ExpiryDate ).ThenByDescending( model => model.Name ).ToList();
						break;
					//Title
					case TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue.title:
						orderedModels = direction.Equals( ascending )
							                ? trainingRecordViewModels.OrderBy( model => model.Name ).ThenBy( model => model.CompletedDate ).ToList()
							                : trainingRecordViewModels.OrderByDescending( model => model.Name ).ThenByDescending( model => model.CompletedDate ).ToList();
						break;
					case TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue.type:
						orderedModels = direction.Equals( ascending )
							                ? trainingRecordViewModels.OrderBy( model => model.RecordType.ToString() ).ToList()
							                : trainingRecordViewModels.OrderByDescending( model => model.RecordType.ToString() ).ToList();
						break;
				}
			}
			return orderedModels;
		}

		/// <summary>
		/// Gets the org from cache.
		/// </summary>
		/// <param name="orgId">The org id (guid).</param>
		/// <returns></returns>
		private Organisation GetOrgFromCache( Guid orgId)
		{
			Organisation organisation;
			if ( !orgCache.TryGetValue( orgId, out organisation ) )
			{
				organisation = Organisation.GetById( orgId );
				orgCache.Add( orgId, organisation );
			}

			return organisation;				
		}

		/// <summary>
		/// Gets the org parents from cache.
		/// </summary>
		/// <param name="orgId">The org id.</param>
		/// <param name="topLevelOrg">The top level org.</param>
		/// <returns></returns>
		private List<Guid> GetOrgParentsFromCache( Guid orgId, Organisation topLevelOrg )
		{
			List<Guid> parents;
			if ( !orgParentsCache.TryGetValue( orgId, out parents ) )
			{
				parents = GetOrganisationParentOrgIds( orgId, topLevelOrg );
				orgParentsCache.Add(orgId, parents );
			}

			return parents;			
		}

		private Dictionary<Guid, Organisation> orgCache;
		private Dictionary<Guid, List<Guid>> orgParentsCache;

		/// <summary>
		/// Converts the EvidenceRecords passed into the model to become a list of TrainingRecordViewModels.
		/// </summary>
		/// <param name="evidenceRecords">
		/// </param>
		/// <param name="trainingCourseViewModels"></param>
		/// <param name="adminsOrganisation">
		/// </param>
		/// <param name="user">
		/// </param>
		/// <param name="isContractor">
		/// </param>
		/// <returns>
		/// </returns>
		public List<TrainingRecordViewModel> SetTrainingRecordViewModelsFromEvidenceRecords( List<EvidenceRecord> evidenceRecords, IEnumerable<TrainingCourseViewModel> trainingCourseViewModels, Organisation adminsOrganisation, User user, bool isContractor )
		{
			if( evidenceRecords != null )
			{
				try
				{
				    orgCache = new Dictionary<Guid, Organisation>();
				    orgParentsCache = new Dictionary<Guid, List<Guid>>();
					var trainingRecordViewModels = evidenceRecords.Select( evidenceRecord => new TrainingRecordViewModel
						{
							Id = evidenceRecord.Id,
							Name = evidenceRecord.Name,
							CompletedDate = evidenceRecord.CompletedDate,
							RecordType = evidenceRecord.RecordType,
							RecordCreatedDate = evidenceRecord.RecordCreatedDate,
							Source = evidenceRecord.Source,
							OwnerId = evidenceRecord.OwnerId,
							CreatedByUserId = evidenceRecord.CreatedByUserId,
							ExpiryDate = evidenceRecord.ExpiryDate,
							Description = evidenceRecord.Description,
							SelectedItemType = evidenceRecord.RecordType,
							ExternalIdentifier = evidenceRecord.ExternalIdentifier,
							IsIndividualContractor = isContractor,
							TrainingCourseViewModels = trainingCourseViewModels.ToList(),
							IsAccredited = evidenceRecord.IsAccredited,
							IsActive = evidenceRecord.IsActive,
							IsVerified = evidenceRecord.IsVerified
						} ).ToList();

					return trainingRecordViewModels;
				}
				catch( Exception)
				{
				}
			}
			return null;
		}

		public List<Guid> GetOrganisationParentOrgIds(Guid sourceOrganisationId, Organisation toplevelOrg)
		{
			var parentIds = new List<Guid>();
			var sourceOrganisation = Organisation.GetById( sourceOrganisationId );
			if ( sourceOrganisation != null && toplevelOrg != null )
			{
				parentIds = new List<Guid> { sourceOrganisationId };
				var current = sourceOrganisation.Parent;
				if ( current != null )
				{
					while ( current.Id != toplevelOrg.Id )
					{
						parentIds.Add( (Guid)current.Id );
						current = current.GetImmediateParent<Organisation>();
					}
				}
			}
			return parentIds;
		}

		/// <summary>
		/// Creates an enumerable set of TrainingCourseViewModels from a list of Courses passed into the method.
		/// </summary>
		/// <param name="courses">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected IEnumerable<TrainingCourseViewModel> SetTrainingCourseViewModelsFromCourses( List<Course> courses )
		{
			return courses == null
				       ? null
				       : courses.Select( course => new TrainingCourseViewModel
					       {
						       Id = course.Id,
						       Name = course.Title,
						       Description = course.Description,
						       ExpiryPeriodUnit = course.ExpiryPeriodUnit,
						       ExpiryPeriodValue = course.ExpiryPeriodValue
					       } );
		}

		/// <summary>
		/// Creates a TrainingCourseViewModel from a Course passed into the method.
		/// </summary>
		/// <param name="course">
		/// </param>
		/// <returns>
		///   <br />
		/// </returns>
		protected TrainingCourseViewModel SetTrainingCourseViewModelFromCourse( Course course )
		{
			if( course == null )
			{
				return null;
			}
			var trainingCourseViewModel = new TrainingCourseViewModel
				{
					Id = course.Id,
					Name = course.Title,
					Description = course.Description,
					ExpiryPeriodUnit = course.ExpiryPeriodUnit,
					ExpiryPeriodValue = course.ExpiryPeriodValue
				};
			return trainingCourseViewModel;
		}

		/// <summary>
		/// Downloads a file passed in by a resourceId.
		/// </summary>
		/// <param name="resourceId">
		/// </param>
		/// <returns>
		/// </returns>
		public void DownloadFile( Guid resourceId, Guid userId, bool teams = false )
		{
			if( resourceId != Guid.Empty && RecordShowsResource( resourceId, userId, teams ) )
			{
				var resource = Resource.GetById( resourceId );
				if( resource != null )
				{
					DownloadFileByResource( resource );

				}
			}
		}

		/// <summary>
		/// Whether the person's record, as the signed-in user is shown it, links to the resource; the controller that shows records tells.
		/// </summary>
		protected virtual bool RecordShowsResource( Guid resourceId, Guid userId, bool teams )
		{
			return false;
		}

		/// <summary>
		/// Downloads the file by resourceId.
		/// </summary>
		/// <param name="resource">
		/// </param>
		/// <returns>
		/// </returns>
		public void DownloadFileByResource( Resource resource )
		{
			Response.Buffer = true;
			Response.Clear();
			Response.ContentType = resource.FileType;
			Response.AddHeader( "content-disposition", "attachment; filename=" + resource.FileName );
			Response.BinaryWrite( resource.FileDataBytes );
			Response.Flush();
		}


		#endregion

		#endregion

		#region Variables

		protected Localisable Localisable = new Localisable();



		protected SkillsRecordDao SkillsRecordDao = new SkillsRecordDao();
		protected TrainingRecordsController TrainingRecordsController = new TrainingRecordsController();
		internal static string DbAlias = "defaultDatabase";

		#region Configuration Variables

		/// <summary>
		/// Total Number to Display on Results List view: Skills records
		/// </summary>
		protected int NumSkillsRecordsToDisplay = 10;

		/// <summary>
		/// Total Number to Display on Results List view: Competency records
		/// </summary>
		protected int NumCompetencyRecordsToDisplay = 5;

		/// <summary>
		/// Total Number to Display on Results List view: Training records
		/// </summary>
		protected int NumTrainingRecordsToDisplay = 5;

		/// <summary>
		/// The name of the role that is allowed to search users
		/// </summary>
		protected string AllowedRoleForSearching = ConfigurationManager.AppSettings["AllowedRoleForSearching"] != null ? Convert.ToString( ConfigurationManager.AppSettings["AllowedRoleForSearching"] ) : "BR_SkillsPassportsAccess";

		/// <summary>
		/// The name of the role that defines a system admin
		/// </summary>
		protected string SystemAdminRole = ConfigurationManager.AppSettings["SystemAdminRole"] != null ? Convert.ToString( ConfigurationManager.AppSettings["SystemAdminRole"] ) : "BR_SystemAdmin";

		/// <summary>
		/// The name of the role that defines an employer admin.
		/// </summary>
		protected string EmployerAdminRole = ConfigurationManager.AppSettings["EmployerAdminRole"] != null ? Convert.ToString( ConfigurationManager.AppSettings["EmployerAdminRole"] ) : "BR_EmployerAdmin";

		/// <summary>
		/// The name of the role that defines an External Viewer
		/// </summary>
		protected string ExternalViewerRole = ConfigurationManager.AppSettings["ExternalViewerRole"] != null ? Convert.ToString( ConfigurationManager.AppSettings["ExternalViewerRole"] ) : "BR_ExternalViewer";

		protected string TeamViewerRole = ConfigurationManager.AppSettings["TeamViewerRole"] != null ? Convert.ToString( ConfigurationManager.AppSettings["TeamViewerRole"] ) : "BR_TeamViewer";

		protected string ShowOnlySkillsRecordHolders = ConfigurationManager.AppSettings["ShowOnlySkillsRecordHolders"] != null ? Convert.ToString( ConfigurationManager.AppSettings["ShowOnlySkillsRecordHolders"] ) : "true";

		#endregion

		#region Evidence Library Objects

		protected SYNEMEX.PDL.EvidenceManager.Dao.EvidenceManagerContext EvidenceManagerContext =
			new SYNEMEX.PDL.EvidenceManager.Dao.EvidenceManagerContext();

		#endregion

		protected string DefaultAvatar = ConfigurationManager.AppSettings["DefaultAvatarPath"] != null ? Convert.ToString( ConfigurationManager.AppSettings["DefaultAvatarPath"] ) : string.Empty;

		#endregion
	}
}
