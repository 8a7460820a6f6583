using System;

namespace SYNEMEX.Courses.Domain
{
	/// <summary>
	/// A training course (cour_course) that an organisation offers.
	/// </summary>
	public class Course
	{
		public Guid? Id { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// The unit (e.g. months) of the period after which the course's training expires.
		/// </summary>
		public string ExpiryPeriodUnit { get; set; }
		public int? ExpiryPeriodValue { get; set; }
	}
}
