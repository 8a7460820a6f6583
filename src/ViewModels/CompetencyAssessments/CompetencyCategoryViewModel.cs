using System;
using System.Web;

namespace SkillsRecord.ViewModels.CompetencyAssessments
{
    public class CompetencyCategoryViewModel
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Holds the parent competency id of the first competency that created this category; later
        /// competencies in the same category do not change it.
        /// </summary>
        public Guid CompetencyViewModelId { get; set; } // This is the Framework Competency Id for the parent competency
        public String Name { get; set; }
        /// <summary>
        /// Holds a running total while categories are built, then the per-category average rounded
        /// to one decimal place.
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// Stays 0 when only one competency falls in the category; the averaging step skips 0, so
        /// the single score stands as the average.
        /// </summary>
        public int NumberOfCompetencies { get; set; }
    }

}
