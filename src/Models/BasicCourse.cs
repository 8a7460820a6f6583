namespace SkillsRecord.Models
{
    /// <summary>
    /// A course as the training requirements tab lists it.
    /// </summary>
    public class BasicCourse
    {
        public string Id { get; set; }

        /// <summary>
        /// The course title; lower-case name kept for the client-side list.
        /// </summary>
        public string label { get; set; }

        /// <summary>
        /// The name of the course's category, when it has one.
        /// </summary>
        public string Category { get; set; }
    }
}
