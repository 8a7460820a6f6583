/*
 * Reads assessment groups, templates and their assessments, framework templates, competencies,
 * scores, score labels and targets through DB.Query on the default database. Each method or
 * property access runs its own query on a fresh connection, and nothing is cached between calls.
 * ReadGroup maps group columns both for the user's groups and for the rows joined under a
 * template's assessments, so those queries must select the same column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SYNEMEX.Data;
using SYNEMEX.Database.DAO.Components.FrameworkManager.Models;
using SYNEMEX.PDL.CompetencyAssessment.Domain;

namespace SYNEMEX.PDL.SkillsRecord.Dao
{
	/// <summary>
	/// Reads competency assessments and the frameworks they assess.
	/// </summary>
	public class SkillsRecordDao
	{
		/// <summary>
		/// The user's assessment groups, whatever their status.
		/// </summary>
		public IEnumerable<AssessmentGroup> GetAssessmentGroupsForUser( Guid userId )
		{
			// Each status text must exactly name a GroupStatus member, or ReadGroup's Enum.Parse
			// throws.
			return DB.Query( "SELECT assessmentGroupId, status, assessmentTemplateId FROM ca_assessmentGroup WHERE userId = @id", ReadGroup, "@id", userId );
		}

		/// <summary>
		/// The assessment template with that id and all its assessments, each with its group; null when none.
		/// </summary>
		public AssessmentTemplate GetAssessmentTemplateById( Guid id )
		{
			// Columns are read by name from SELECT *. A NULL organisationId throws on .Value, a
			// NULL updated becomes DateTime.MinValue, and templateType must name an
			// AssessmentTemplateType member.
			var template = DB.Query( "SELECT * FROM ca_assessmentTemplate WHERE assessmentTemplateId = @id", r => new AssessmentTemplate
				{
					Id = DB.GetGuid( r, "assessmentTemplateId" ),
					Name = DB.GetString( r, "name" ),
					Updated = DB.GetDate( r, "updated" ).GetValueOrDefault(),
					Framework = DB.GetGuid( r, "frameworkId" ),
					Organisation = DB.GetGuid( r, "organisationId" ).Value,
					DisciplineExpert = Convert.ToBoolean( r["disciplineExpert"] ),
					JointReview = Convert.ToBoolean( r["jointReview"] ),
					Reviewer = Convert.ToBoolean( r["reviewer"] ),
					Type = (AssessmentTemplate.AssessmentTemplateType)Enum.Parse( typeof( AssessmentTemplate.AssessmentTemplateType ), DB.GetString( r, "templateType" ) )
				}, "@id", id ).FirstOrDefault();
			// Returning here skips the second query, so an unknown id yields null rather than a
			// template with an empty list.
			if( template == null ) return null;
			// The group columns are selected under the names ReadGroup expects. Every assessment
			// points back to this same template object, whose Assessments list holds them, so the
			// objects reference each other in a cycle.
			template.Assessments = DB.Query( @"SELECT a.assessmentId, a.lastDateUpdated, g.assessmentGroupId, g.status, g.assessmentTemplateId FROM ca_assessment a
INNER JOIN ca_assessmentGroup g ON g.assessmentGroupId = a.assessmentGroupId WHERE g.assessmentTemplateId = @id",
				r => new Assessment { Id = DB.GetGuid( r, "assessmentId" ), LastDateUpdated = DB.GetDate( r, "lastDateUpdated" ).GetValueOrDefault(), AssessmentGroup = ReadGroup( r ), AssessmentTemplate = template },
				"@id", id );
			return template;
		}

		/// <summary>
		/// The framework template with that id, or null.
		/// </summary>
		public FrameworkTemplate GetFrameworkTemplateById( Guid id )
		{
			return DB.Query( "SELECT frameworkId, name FROM fm_frameworkTemplate WHERE frameworkId = @id",
				r => new FrameworkTemplate { Id = DB.GetGuid( r, "frameworkId" ), Name = DB.GetString( r, "name" ) }, "@id", id ).FirstOrDefault();
		}

		/// <summary>
		/// The average target of the competencies of the framework that the assessment's template assesses; 0 when none.
		/// </summary>
		public double GetTargetAverageForAssessment( Guid assessmentId )
		{
			// The joins lead from the assessment to its group, the group's template and the
			// template's framework, and keep only targets whose competency belongs to that
			// framework. An aggregate with no GROUP BY always returns exactly one row, so Single
			// cannot fail. The cast keeps fractions: targets 3 and 4 average 3.5, not 3.
			var average = DB.Query( @"SELECT AVG(CAST(t.target AS FLOAT)) AS average FROM fm_targetCriteria t
INNER JOIN fm_competency c ON c.competencyId = t.competencyId AND c.frameworkId = t.frameworkId
INNER JOIN ca_assessmentTemplate tp ON tp.frameworkId = t.frameworkId
INNER JOIN ca_assessmentGroup g ON g.assessmentTemplateId = tp.assessmentTemplateId
INNER JOIN ca_assessment a ON a.assessmentGroupId = g.assessmentGroupId WHERE a.assessmentId = @id", r => r["average"], "@id", assessmentId ).Single();
			// AVG over no rows gives NULL, which happens for an unknown assessment or a framework
			// with no targets, and it maps to 0.
			return average == DBNull.Value ? 0 : Convert.ToDouble( average );
		}

		/// <summary>
		/// The scores given in the assessment.
		/// </summary>
		public IEnumerable<AssessmentCompetency> GetAssessmentCompetenciesByAssessment( Guid assessmentId )
		{
			// A NULL score stays null rather than 0, so an unscored competency can be told apart
			// from a score of zero.
			return DB.Query( "SELECT competencyId, score FROM ca_assessmentCompetency WHERE assessmentId = @id",
				r => new AssessmentCompetency { CompetencyId = DB.GetGuid( r, "competencyId" ).Value, Score = r["score"] == DBNull.Value ? (int?)null : Convert.ToInt32( r["score"] ) },
				"@id", assessmentId );
		}

		/// <summary>
		/// The framework's competencies, by name.
		/// </summary>
		public IEnumerable<Competency> GetCompetenciesByFramework( Guid frameworkId )
		{
			return DB.Query( "SELECT competencyId, name, categoryId, parentId, description FROM fm_competency WHERE frameworkId = @id ORDER BY name",
				r => new Competency
				{
					Id = DB.GetGuid( r, "competencyId" ),
					Name = DB.GetString( r, "name" ),
					Category = DB.GetGuid( r, "categoryId" ),
					ParentId = DB.GetGuid( r, "parentId" ),
					Description = DB.GetString( r, "description" )
				}, "@id", frameworkId );
		}

		/// <summary>
		/// The scores a competency can be given, lowest first.
		/// </summary>
		public IEnumerable<AssessmentCriteria> AssessmentCriterias
		{
			get
			{
				// Each read of this property queries the table again.
				return DB.Query( "SELECT score, label FROM ca_assessmentCriteria ORDER BY score",
					r => new AssessmentCriteria { Score = Convert.ToInt32( r["score"] ), Label = DB.GetString( r, "label" ) } );
			}
		}

		/// <summary>
		/// The framework's targets for the given competencies.
		/// </summary>
		public List<TargetCriteria> GetTargetCriteriasForCompetenciesAndFramework( List<Competency> competencies, Guid frameworkId )
		{
			// Filtering happens in memory: all of the framework's targets are read, then only
			// those whose competency is in the list are kept. An empty list gives an empty result,
			// and a competency with a null Id matches nothing.
			var ids = new HashSet<Guid?>( competencies.Select( c => c.Id ) );
			return DB.Query( "SELECT frameworkId, competencyId, target FROM fm_targetCriteria WHERE frameworkId = @id",
				r => new TargetCriteria { FrameworkId = DB.GetGuid( r, "frameworkId" ).Value, CompetencyId = DB.GetGuid( r, "competencyId" ).Value, Target = Convert.ToInt32( r["target"] ) },
				"@id", frameworkId ).Where( t => ids.Contains( t.CompetencyId ) ).ToList();
		}

		/// <summary>
		/// The record must carry assessmentGroupId, a status that names a GroupStatus member, and a
		/// non-null assessmentTemplateId, which throws on .Value when NULL.
		/// </summary>
		private static AssessmentGroup ReadGroup( IDataRecord r )
		{
			return new AssessmentGroup
			{
				Id = DB.GetGuid( r, "assessmentGroupId" ),
				Status = (AssessmentGroup.GroupStatus)Enum.Parse( typeof( AssessmentGroup.GroupStatus ), DB.GetString( r, "status" ) ),
				AssessmentTemplateId = DB.GetGuid( r, "assessmentTemplateId" ).Value
			};
		}
	}
}
