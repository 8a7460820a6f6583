using System.Collections.Generic;

namespace TrainingManager.ViewModels
{
    /// <summary>
    /// A page of a person's training records, with the filter, order and direction chosen.
    /// </summary>
    public class TrainingRecordsResultsViewModel
    {
        public enum OrderTrainingRecordsByValue
        {
            completedDate, dateAdded, expiringDate, title, type
        }

        public enum SortTrainingRecordsDirectionValue
        {
            ascending, descending
        }

        public OrderTrainingRecordsByValue SelectedOrderTrainingRecordsByValue { get; set; }

        /// <summary>
        /// The filter: "All", "Unverified", or the name of a record type (verified records of that type).
        /// </summary>
        public string SelectedSortTrainingRecordsBy { get; set; }

        public SortTrainingRecordsDirectionValue SelectedSortTrainingRecordsDirectionValue { get; set; }

        /// <summary>
        /// The records on the page shown.
        /// </summary>
        public List<TrainingRecordViewModel> TrainingRecordViewModels { get; set; }
    }
}
