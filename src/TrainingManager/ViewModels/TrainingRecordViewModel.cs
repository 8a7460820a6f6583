using System;
using System.Collections.Generic;
using SYNEMEX.Evidence.Domain;

namespace TrainingManager.ViewModels
{
    /// <summary>
    /// A person's training record.
    /// </summary>
    public class TrainingRecordViewModel
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public DateTime? CompletedDate { get; set; }
        public EvidenceRecordType RecordType { get; set; }
        public DateTime? RecordCreatedDate { get; set; }
        public string Source { get; set; }
        public Guid? OwnerId { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The type the record is filtered by.
        /// </summary>
        public EvidenceRecordType SelectedItemType { get; set; }

        public string ExternalIdentifier { get; set; }
        public bool IsIndividualContractor { get; set; }

        /// <summary>
        /// The courses of the organisation the record is viewed in.
        /// </summary>
        public List<TrainingCourseViewModel> TrainingCourseViewModels { get; set; }

        public bool IsAccredited { get; set; }
        public bool IsActive { get; set; }
        public bool IsVerified { get; set; }
    }
}
