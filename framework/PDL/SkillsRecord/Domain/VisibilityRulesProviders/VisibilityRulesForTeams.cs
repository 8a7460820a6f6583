using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;

namespace SYNEMEX.PDL.SkillsRecord.Domain.VisibilityRulesProviders
{
	/// <summary>
	/// Visibility rules given to team viewers for each team they view.
	/// </summary>
	public class VisibilityRulesForTeams : IVisibilityRulesProvider
	{
		/// <summary>
		/// The parts of a record that a rule shows or hides.
		/// </summary>
		public enum RuleName
		{
			Competence, Training, Profiles
		}
	}
}
