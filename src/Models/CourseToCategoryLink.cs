using System;

namespace SkillsRecord.Models
{
    /// <summary>
    /// A course and the category it is linked to.
    /// </summary>
    public class CourseToCategoryLink
    {
        public Guid CourseId { get; set; }
        public string CourseName { get; set; }
        public Guid CategoryId { get; set; }
        public string CategoryName { get; set; }
    }
}
