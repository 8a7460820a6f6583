using System;
using System.Collections.Generic;
using System.Linq;
using SYNEMEX.Categories.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SkillsRecord.ViewModels.CompetencyAssessments;
using SkillsRecord.ViewModels.TrainingStatus;
using TrainingManager.ViewModels;

namespace SkillsRecord.ViewModels
{
    /// <summary>
    /// A person's skills record: their profile, competency assessments and training records, each a page at a time,
    /// and what the viewer may see of it.
    /// </summary>
    public class SkillsRecordResultsViewModel : AbstractResultsViewModel
    {
        #region Enums

        /// <summary>
        /// The orders in which an assessment's competencies are shown.
        /// </summary>
        public enum OrderByType
        {
            Name,
            Score
        }

        #endregion

        #region Public Properties

        public Guid? Id { get; set; }

        /// <summary>
        /// The person whose record this is.
        /// </summary>
        public UserViewModel UserViewModel { get; set; }

        /// <summary>
        /// The organisation of the person whose record this is.
        /// </summary>
        public Organisation UserOrganisation
        {
            get { return UserViewModel == null ? null : UserViewModel.UserOrganisation; }
            set { UserViewModel.UserOrganisation = value; }
        }

        public string UserName { get; set; }
        public string Email { get; set; }
        public DateTime CreationDate { get; set; }
        public string WorkplacePostCode { get; set; }
        public string SelectedJobRole { get; set; }
        public string SelectedOrganisation { get; set; }
        public Guid SelectedOrganisationAsId { get; set; }
        public string Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string NiNumber { get; set; }

        /// <summary>
        /// True when the record is viewed through a team.
        /// </summary>
        public bool TeamView { get; set; }

        public bool UserIsExternalViewer { get; set; }
        public bool BelongsToCurrentUser { get; set; }
        public bool DisplayEvidenceBook { get; set; }

        /// <summary>
        /// Whether the viewer may see the competency assessments; set by name with the visibility rule Competence.
        /// </summary>
        public bool Competence { get; set; }

        /// <summary>
        /// Whether the viewer may see the training records; set by name with the visibility rule Training.
        /// </summary>
        public bool Training { get; set; }

        /// <summary>
        /// Whether the viewer may see the profile; set by name with the visibility rule Profiles.
        /// </summary>
        public bool Profiles { get; set; }

        /// <summary>
        /// Whether the competency assessments are loaded and shown: the Competence visibility, narrowed by the content settings.
        /// </summary>
        public bool CanViewAssessments
        {
            get { return Competence; }
            set { Competence = value; }
        }

        /// <summary>
        /// Whether the training records are loaded and shown: the Training visibility, narrowed by the content settings.
        /// </summary>
        public bool CanViewTraining
        {
            get { return Training; }
            set { Training = value; }
        }

        public IEnumerable<AssessmentViewModel> AssessmentViewModels { get; set; } = new List<AssessmentViewModel>();
        public DateTime LastVerifiedAssessment { get; set; }
        public OrderByType SelectedOrderByType { get; set; }
        public int PageNumberSkillsRecords { get; set; }
        public int TotalPagesSkillsRecords { get; set; }
        public int TotalResultsSkillsRecords { get; set; }

        public TrainingRecordsResultsViewModel TrainingRecordsResultsViewModel { get; set; }

        /// <summary>
        /// All the person's training records, filtered and ordered; TrainingRecordsResultsViewModel holds the page shown.
        /// </summary>
        public List<TrainingRecordViewModel> SkillsRecordTrainingRecordViewModels { get; set; }

        public int PageNumberTrainingRecords { get; set; }
        public int TotalPagesTrainingRecords { get; set; }
        public int TotalResultsTrainingRecords { get; set; }
        public IEnumerable<Category> TrainingCategories { get; set; }

        public string FormName { get; set; }
        public string SkillsRecordsFormName { get; set; }
        public string TrainingRecordsFormName { get; set; }

        public bool EnableTrainingStatuses { get; set; }
        public TrainingStatusesViewModel TrainingStatusesViewModel { get; set; }

        #endregion

        /// <summary>
        /// The training records on that page, so many a page.
        /// </summary>
        public IEnumerable<TrainingRecordViewModel> GetTrainingRecordViewModelsByPageNumber(List<TrainingRecordViewModel> trainingRecordViewModels, int pageNumber, int numToDisplay)
        {
            return trainingRecordViewModels.Skip((pageNumber - 1) * numToDisplay).Take(numToDisplay).ToList();
        }
    }
}
