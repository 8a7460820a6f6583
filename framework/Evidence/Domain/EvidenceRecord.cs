using System;

namespace SYNEMEX.Evidence.Domain
{
	/// <summary>
	/// The kinds of training record.
	/// </summary>
	public enum EvidenceRecordType
	{
		Course, Qualification, Certificate, Other
	}

	/// <summary>
	/// A person's training record (ev_evidenceRecord), kept under the organisation it was recorded in.
	/// </summary>
	public class EvidenceRecord
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }
		public DateTime? CompletedDate { get; set; }
		public EvidenceRecordType RecordType { get; set; }
		public DateTime? RecordCreatedDate { get; set; }
		public string Source { get; set; }

		/// <summary>
		/// The id of the user whose record it is.
		/// </summary>
		public Guid? OwnerId { get; set; }
		public Guid? CreatedByUserId { get; set; }
		public DateTime? ExpiryDate { get; set; }
		public string Description { get; set; }
		public string ExternalIdentifier { get; set; }
		public bool IsAccredited { get; set; }
		public bool IsActive { get; set; }
		public bool IsVerified { get; set; }
	}
}
