/*
 * Carries one competency row for display. FrameworkViewModel sets its name, score, description,
 * category and parent id, and leaves AssessmentCompetencyId, Evidence and Target at their
 * defaults.
 */
using System;
using System.Web;
using SYNEMEX.Database.DAO.Components.FrameworkManager.Models;

namespace SkillsRecord.ViewModels.CompetencyAssessments
{
    public class CompetencyViewModel
    {
        public Guid Id { get; set; }
        public String Name { get; set; }
        public double Score { get; set; }
        /// <summary>
        /// Guid.Empty means the competency has no category of its own; FrameworkViewModel may fill
        /// it in from the parent competency.
        /// </summary>
        public Guid CategoryId { get; set; }
        public Guid ParentCompetencyId { get; set; }
        public Guid AssessmentCompetencyId { get; set; }
        public string Description { get; set; }
        public string Evidence { get; set; }
        public int Target { get; set; }
    }

}
