/*
 * Adds no members of its own and uses AbstractResultsViewModel as it is.
 */
using SYNEMEX.PDL.SkillsRecord.Domain;
using SkillsRecord.Models;

namespace SkillsRecord.ViewModels.TrainingRecord
{
    public class TrainingRecordViewModel : AbstractResultsViewModel
    {
    }
}
