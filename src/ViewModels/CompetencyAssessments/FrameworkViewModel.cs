/*
 * Builds score summaries for one assessment measured against one framework. Raw lists (the
 * assessment's competencies by AssessmentId, the framework's competencies by FrameworkId, criteria
 * and targets) are loaded from the DAO on first read and cached in fields. CompetencyViewModels
 * joins each assessment score to its framework competency, and OverallScore and
 * CompetencyCategoryViewModels aggregate from that list. Set FrameworkId and AssessmentId before
 * reading any derived property, because cached results are not rebuilt if the ids change later.
 * Category grouping falls back to a competency's parent when the competency has no category of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYNEMEX.Categories.Domain;
using SYNEMEX.Database.DAO.Components.FrameworkManager.Models;
using SYNEMEX.PDL.CompetencyAssessment.Domain;
using SYNEMEX.PDL.SkillsRecord.Dao;

namespace SkillsRecord.ViewModels.CompetencyAssessments
{
    public class FrameworkViewModel
    {
        /// <summary>
        /// Each instance creates its own DAO, used by all the lazy loaders below.
        /// </summary>
        protected SkillsRecordDao SkillsRecordDao = new SkillsRecordDao();
        /// <summary>
        /// A value of -1 marks the average as not yet computed; the getter treats any negative
        /// value the same way.
        /// </summary>
        private double _overallScore = -1;
        private List<CompetencyViewModel> _competencyViewModels;
        private List<Competency> _parentCompetencies;
        private List<CompetencyCategoryViewModel> _competencyCategoryViewModels;
        private List<AssessmentCompetency> _assessmentCompetencies;
        private List<Competency> _frameworkCompetencies;
        private List<AssessmentCriteria> _assessmentCriterias;
        private List<TargetCriteria> _targetCriterias;

        public String Name { get; set; }

        /// <summary>
        /// Returns the mean of all competency scores, rounded to one decimal place with midpoints
        /// rounded away from zero. For example, scores 3, 4 and 4 give 11 / 3 = 3.666… and round to
        /// 3.7. With no competencies the sum stays 0, and that 0 is cached.
        /// </summary>
        public double OverallScore
        {
            get
            {
                if (_overallScore < 0)
                {
                    _overallScore = CompetencyViewModels.Sum(c => c.Score);

                    if (CompetencyViewModels.Count > 0)
                    {
                        _overallScore = _overallScore / CompetencyViewModels.Count;
                        // The value goes through decimal so that Decimal.Round can apply
                        // MidpointRounding.AwayFromZero. For example, 2.25 becomes 2.3 rather than
                        // the banker's 2.2.
                        _overallScore = Convert.ToDouble(Decimal.Round(Convert.ToDecimal(_overallScore), 1, MidpointRounding.AwayFromZero));
                    }
                }
                return _overallScore;
            }
        }

        /// <summary>
        /// Scores come from nullable ints, so converting each one to Int16 is exact. The sum is
        /// recomputed on every read.
        /// </summary>
        public int OverallScoreTotal
        {
            get { return CompetencyViewModels.Sum(c => Convert.ToInt16(c.Score)); }
        }

        public Guid FrameworkId { get; set; }

        public Guid AssessmentId { get; set; }

        /// <summary>
        /// Builds one row for each non-null assessment competency whose CompetencyId matches a
        /// framework competency; any unmatched entry is dropped. A null score counts as 0. Each row
        /// gets a fresh Guid, so row ids differ every time a new instance builds the list.
        /// </summary>
        public List<CompetencyViewModel> CompetencyViewModels
        {
            get
            {
                if (_competencyViewModels == null)
                {
                    // An empty list is cached first, so a Guid.Empty FrameworkId returns an empty
                    // list and never queries either competency list.
                    _competencyViewModels = new List<CompetencyViewModel>();

                    var competencyViewModels = new List<CompetencyViewModel>();

                    if (FrameworkId != Guid.Empty)
                    {
                        if (AssessmentCompetencies.Any())
                        {    
                            foreach (var assessmentCompetency in AssessmentCompetencies)
                            {
                                if (assessmentCompetency != null)
                                {
                                    int? assessmentCompScore = assessmentCompetency.Score;
 
                                    double compScore = 0;

                                    if (assessmentCompScore != null)
                                    {
                                        compScore = Convert.ToDouble(assessmentCompScore.Value);
                                    }
                                                                                                           
                                    // Find returns the first framework competency with that id and
                                    // scans the whole list once for each assessment competency.
                                    var frameworkCompetency = FrameworkCompetencies.Find(f => f.Id.Equals(assessmentCompetency.CompetencyId));
                                    if (frameworkCompetency != null )
                                    {
                                        competencyViewModels.Add(new CompetencyViewModel()
                                        {
                                            Id = Guid.NewGuid(),
                                            Name = frameworkCompetency.Name,
                                            CategoryId = frameworkCompetency.Category ?? Guid.Empty,
                                            ParentCompetencyId = frameworkCompetency.ParentId ?? Guid.Empty,                          
                                            Score = compScore,
                                            Description = frameworkCompetency.Description
                                        });
                                    }
                                }
                            }
                        }

                        // The list is published only after every row is built.
                        _competencyViewModels = competencyViewModels;
                    }
                }

                return _competencyViewModels;
            }
        }

        /// <summary>
        /// Holds the framework competencies whose Category is set. These are the only candidates
        /// SetupCategoryForViewModel checks when looking for a parent.
        /// </summary>
        public List<Competency> ParentCompetencies
        {
            get
            {
                if (_parentCompetencies == null)
                {
                    _parentCompetencies = FrameworkCompetencies.Where(fc => fc.Category != null).ToList();
                }

                return _parentCompetencies;
            }
        }

        /// <summary>
        /// Groups competency rows by their resolved category, adds up the scores, then averages
        /// each group. For example, three rows in category X scoring 3, 4 and 5 leave the group at
        /// Score 12 with a count of 3, which averages to 4.0. A category with a single row keeps
        /// its count at 0, so its raw score is left unchanged. Rows whose category cannot be
        /// resolved are skipped.
        /// </summary>
        public List<CompetencyCategoryViewModel> CompetencyCategoryViewModels
        {
            get
            {
                if (_competencyCategoryViewModels == null)
                {
                    _competencyCategoryViewModels = new List<CompetencyCategoryViewModel>();

                    if (CompetencyViewModels != null && CompetencyViewModels.Any())
                    {                                                
                        foreach (var competencyViewModel in CompetencyViewModels)
                        {                            
                            // This changes the cached CompetencyViewModels rows in place, so after
                            // this getter runs, child rows carry their parent's CategoryId.
                            var filledInCompetencyView = SetupCategoryForViewModel(competencyViewModel);
                            // The category is looked up once for each row, not once for each
                            // category, and also for rows still at Guid.Empty, which are dropped
                            // just below.
                            var category = Category.GetById(filledInCompetencyView.CategoryId);

                            string competencyCategoryName = "Unknown Category";
                            if (category != null)
                                competencyCategoryName = category.Name;


                            if (filledInCompetencyView.CategoryId != Guid.Empty)
                            {

                                var competencyCategoryViewModel = new CompetencyCategoryViewModel()
                                {
                                    Id = filledInCompetencyView.CategoryId,
                                    Score = filledInCompetencyView.Score,
                                    Name = competencyCategoryName,
                                    CompetencyViewModelId = filledInCompetencyView.ParentCompetencyId
                                };


                                var existingCc =
                                    _competencyCategoryViewModels
                                        .Find(c => c.Id.Equals(competencyCategoryViewModel.Id));

                                // The first row of a category is added with a count of 0. The
                                // second row therefore raises the count from 0 to 2 so that it
                                // counts both rows; each later row adds 1.
                                if (existingCc != null)
                                {
                                    existingCc.Score += competencyCategoryViewModel.Score;

                                    if (existingCc.NumberOfCompetencies.Equals(0))
                                    {
                                        existingCc.NumberOfCompetencies += 1;
                                    }

                                    existingCc.NumberOfCompetencies += 1;
                                }
                                else
                                {
                                    _competencyCategoryViewModels.Add(competencyCategoryViewModel);
                                }


                            }
                        }

                        // Averaging runs only once, because the finished list is cached.
                        _competencyCategoryViewModels = CalculateAverageScoreForParentCompetencyCategories(_competencyCategoryViewModels);                        
                    }
                    
                }

                return _competencyCategoryViewModels;
            }
        }

        /// <summary>
        /// Divides each entry's summed Score by its NumberOfCompetencies and rounds to one decimal
        /// place away from zero. The entries are changed in place and the same list is returned.
        /// Entries with a count of 0 keep their Score as it is.
        /// </summary>
        public List<CompetencyCategoryViewModel> CalculateAverageScoreForParentCompetencyCategories(
            List<CompetencyCategoryViewModel> parentCompetencies)
        {
            foreach (var parentCompetency in parentCompetencies)
            {
                if (parentCompetency.NumberOfCompetencies > 0)
                {
                    double avgScore = parentCompetency.Score/parentCompetency.NumberOfCompetencies;

                    parentCompetency.Score = Convert.ToDouble(Decimal.Round(Convert.ToDecimal(avgScore), 1, MidpointRounding.AwayFromZero));
                }
            }
            
            return parentCompetencies;
        }

        /// <summary>
        /// Fills CategoryId only when it is empty and a parent with a category is found; otherwise
        /// the row is returned unchanged.
        /// </summary>
        private CompetencyViewModel SetupCategoryForViewModel(CompetencyViewModel competencyViewModel)
        {
            // If the current viewModel does not have a category, it will have a parent competency id
            if (competencyViewModel.CategoryId.Equals(Guid.Empty))
            {
                // Find the parent of the competency
                var parentCompetency = ParentCompetencies.Find(pc => pc.Id.Equals(competencyViewModel.ParentCompetencyId));
                if (parentCompetency != null)
                {
                    if (parentCompetency.Category != null)
                    {
                        // Set the filled in category id
                        competencyViewModel.CategoryId = parentCompetency.Category.Value;
                    }
                }
            }

            return competencyViewModel;
        }

      
        /// <summary>
        /// Queried with whatever AssessmentId holds at the first read, then cached.
        /// </summary>
        public List<AssessmentCompetency> AssessmentCompetencies
        {
            get
            {
                if (_assessmentCompetencies == null)
                {
                    _assessmentCompetencies = SkillsRecordDao.GetAssessmentCompetenciesByAssessment(AssessmentId).ToList();
                }

                return _assessmentCompetencies;
            }

        }

        /// <summary>
        /// The setter lets a caller supply the list and skip the DAO. Setting it after
        /// CompetencyViewModels or ParentCompetencies has been built does not rebuild them.
        /// </summary>
        public List<Competency> FrameworkCompetencies
        {
            get
            {
                if (_frameworkCompetencies == null)
                {
                    _frameworkCompetencies = SkillsRecordDao.GetCompetenciesByFramework(FrameworkId).ToList();
                }

                return _frameworkCompetencies;
            }
            set { _frameworkCompetencies = value; }
        }

        /// <summary>
        /// Loads the DAO's full AssessmentCriterias collection, not a list filtered by this
        /// framework or assessment.
        /// </summary>
        public List<AssessmentCriteria> AssessmentCriterias
        {
            get
            {
                if (_assessmentCriterias == null)
                {
                    return _assessmentCriterias = SkillsRecordDao.AssessmentCriterias.ToList();
                }

                return _assessmentCriterias;
            }
            set { _assessmentCriterias = value; }
        }

        /// <summary>
        /// Reading this loads FrameworkCompetencies first if needed. There is no setter, so only
        /// the DAO fills it.
        /// </summary>
        public List<TargetCriteria> TargetCriterias
        {
            get
            {
                if (_targetCriterias == null)
                {
                    return _targetCriterias =
                        SkillsRecordDao.GetTargetCriteriasForCompetenciesAndFramework(FrameworkCompetencies, FrameworkId);
                }

                return _targetCriterias;
            }
        }
    }
}
