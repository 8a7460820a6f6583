using System;
using System.Collections.Generic;

namespace SYNEMEX.PDL.CompetencyAssessment.Domain
{
	/// <summary>
	/// A user's group of assessments for one assessment template (ca_assessmentGroup).
	/// </summary>
	public class AssessmentGroup
	{
		/// <summary>
		/// Where the group is in its life; only submitted groups show on a skills record.
		/// </summary>
		public enum GroupStatus
		{
			InProgress, Submitted
		}

		public Guid? Id { get; set; }
		public GroupStatus Status { get; set; }
		public Guid AssessmentTemplateId { get; set; }
	}

	/// <summary>
	/// An assessment template (ca_assessmentTemplate) that an organisation made against a framework template.
	/// </summary>
	public class AssessmentTemplate
	{
		/// <summary>
		/// Whether the template is a person's own or an organisation's.
		/// </summary>
		public enum AssessmentTemplateType
		{
			Personal, Organisation
		}

		public Guid? Id { get; set; }
		public string Name { get; set; }
		public DateTime Updated { get; set; }

		/// <summary>
		/// The id of the framework template assessed, if any.
		/// </summary>
		public Guid? Framework { get; set; }

		/// <summary>
		/// The id of the organisation that made the template.
		/// </summary>
		public Guid Organisation { get; set; }

		public bool DisciplineExpert { get; set; }
		public bool JointReview { get; set; }
		public bool Reviewer { get; set; }
		public AssessmentTemplateType Type { get; set; }

		/// <summary>
		/// The template's assessments, each with its group.
		/// </summary>
		public List<Assessment> Assessments { get; set; }
	}

	/// <summary>
	/// One assessment (ca_assessment) in an assessment group.
	/// </summary>
	public class Assessment
	{
		public Guid? Id { get; set; }
		public DateTime LastDateUpdated { get; set; }
		public AssessmentGroup AssessmentGroup { get; set; }
		public AssessmentTemplate AssessmentTemplate { get; set; }
	}

	/// <summary>
	/// The score given to one framework competency in one assessment (ca_assessmentCompetency).
	/// </summary>
	public class AssessmentCompetency
	{
		public int? Score { get; set; }
		public Guid CompetencyId { get; set; }
	}

	/// <summary>
	/// A score that a competency can be given, with its label (ca_assessmentCriteria).
	/// </summary>
	public class AssessmentCriteria
	{
		public int Score { get; set; }
		public string Label { get; set; }
	}
}
