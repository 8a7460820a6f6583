using System;

namespace SYNEMEX.PDL.EvidenceManager.Domain
{
	/// <summary>
	/// A piece of evidence (em_evidenceItem) whose file is a resource.
	/// </summary>
	public class EvidenceItem
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// The id of its file in io_resource.
		/// </summary>
		public Guid? ResourceId { get; set; }
	}

	/// <summary>
	/// Evidence given in answer to an object such as an assessment (em_evidenceResponse).
	/// </summary>
	public class EvidenceResponse
	{
		public Guid? Id { get; set; }

		/// <summary>
		/// The id of the assessment answered.
		/// </summary>
		public Guid ObjectId { get; set; }

		/// <summary>
		/// The id of the evidence item.
		/// </summary>
		public Guid EvidenceId { get; set; }
	}
}
