/*
 * Holds one training course: optional id, name, description and an expiry period given as a unit
 * text and an optional count.
 */
using System;

namespace TrainingManager.ViewModels
{
    /// <summary>
    /// A training course.
    /// </summary>
    public class TrainingCourseViewModel
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ExpiryPeriodUnit { get; set; }
        public int? ExpiryPeriodValue { get; set; }
    }
}
