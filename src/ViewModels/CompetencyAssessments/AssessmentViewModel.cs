/*
 * Holds one assessment's display data (name, id, type, evidence, creating organisation) and takes
 * its score figures from the attached FrameworkViewModel. AverageCompetencyGroupScore,
 * OverallScore and TargetAvg all read FrameworkViewModel, so it must be set before any of them is
 * read or a NullReferenceException follows. AssessmentTypeCssClass turns the assessment type into
 * a CSS class name for the view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SYNEMEX.PDL.CompetencyAssessment.Domain;
using SYNEMEX.PDL.EvidenceManager.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.SkillsRecord.Dao;

namespace SkillsRecord.ViewModels.CompetencyAssessments
{
    public class AssessmentViewModel : BaseViewModel
    {
        #region Enums
        /// <summary>
        /// AssessmentType defaults to DisciplineExpert, the first member with value 0, unless it is
        /// set explicitly.
        /// </summary>
        public enum AssessmentTypeEnum {
            DisciplineExpert, 
            JointReview,
            LineManager,
            SelfAssessment
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Each instance creates its own DAO, used only by TargetAvg.
        /// </summary>
        protected SkillsRecordDao SkillsRecordDao = new SkillsRecordDao();

        public String Name{ get; set; }
        public Guid  Id { get; set; }

        public List<Assessment> Assessments { get; set; }
          
        /// <summary>
        /// Returns the framework's cached average, rounded to one decimal place.
        /// </summary>
        public double AverageCompetencyGroupScore {
            get { return FrameworkViewModel.OverallScore; }
        }

        /// <summary>
        /// This is a total, not an average: the sum of all competency scores from the framework
        /// view model, recomputed on each read.
        /// </summary>
        public int OverallScore
        {
            get { return FrameworkViewModel.OverallScoreTotal; }
        }
        /// <summary>
        /// Not cached, so each read makes a new DAO call with the framework view model's
        /// AssessmentId.
        /// </summary>
        public double TargetAvg
        {
            get { return SkillsRecordDao.GetTargetAverageForAssessment(FrameworkViewModel.AssessmentId); }
        }
        public FrameworkViewModel FrameworkViewModel { get; set; }
                  

        public DateTime LastUpdated { get; set; }

        public AssessmentTypeEnum AssessmentType { get; set; }

        /// <summary>
        /// The default branch covers SelfAssessment and also any integer cast to the enum that has
        /// no named member.
        /// </summary>
        public String AssessmentTypeCssClass
        {
            get {
                switch(AssessmentType)
                {
                        case AssessmentTypeEnum.DisciplineExpert:
                            return "expert-verified";
                        case AssessmentTypeEnum.JointReview:
                            return "joint-reviewed";
                        case AssessmentTypeEnum.LineManager:
                            return "reviewed";
                        default:
                            return "self-assessment";
                    }
            }
        }
        public List<EvidenceItem> EvidenceItems { get; set; }

        public List<EvidenceResponse> EvidenceResponses { get; set; }

        public Organisation CreatedByOrganisation { get; set; }

        #endregion
    }
}
