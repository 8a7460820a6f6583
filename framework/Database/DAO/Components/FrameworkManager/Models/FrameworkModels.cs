using System;

namespace SYNEMEX.Database.DAO.Components.FrameworkManager.Models
{
	/// <summary>
	/// A competency framework (fm_frameworkTemplate).
	/// </summary>
	public class FrameworkTemplate
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// A competency of a framework (fm_competency); one without a category takes its parent competency's.
	/// </summary>
	public class Competency
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }
		public Guid? Category { get; set; }
		public Guid? ParentId { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// The target score for a competency in a framework (fm_targetCriteria).
	/// </summary>
	public class TargetCriteria
	{
		public Guid FrameworkId { get; set; }
		public Guid CompetencyId { get; set; }
		public int Target { get; set; }
	}
}
