namespace SYNEMEX.PDL.SkillsRecord.Domain.Metadata
{
	/// <summary>
	/// Content settings, each kept as a metadata item (key = the name) on a first-level organisation; present means on.
	/// </summary>
	public enum MetaValues
	{
		ShowCorporateAssessments, CompetencyAssessments, Training
	}
}
