using SYNEMEX.PDL.Organisations.Domain;

namespace SkillsRecord.ViewModels
{
    /// <summary>
    /// The base of the view models that describe one thing belonging to a user: a person, an assessment.
    /// </summary>
    public abstract class BaseViewModel : AbstractResultsViewModel
    {
        /// <summary>
        /// The organisation of the user this model describes.
        /// </summary>
        public Organisation UserOrganisation { get; set; }
    }
}
