/*
 * Supplies fixed display wording through read-only properties, each returning the same text on
 * every read.
 */
namespace SkillsRecord.Resources
{
    /// <summary>
    /// The application's wording.
    /// </summary>
    public class Localisable
    {
        public string SkillsRecord_Term { get { return "Skills Passport"; } }
        public string SkillsRecord_MySkillsRecord { get { return "My Skills Passport"; } }
    }
}
