namespace SYNEMEX.PDL.VisibilityRules.Domain
{
	/// <summary>
	/// The rule that a visibility rule describes.
	/// </summary>
	public class ConcreteRule
	{
	}
}
