/*
 * Checks the skills record data access against rows inserted directly into the test database: a
 * user's assessment groups, template lookup with its target average, training records limited to
 * an organisation subtree, courses of an organisation and of its top level, and training
 * categories under their system category. Each test builds its own organisations and users through
 * the inherited helpers, reads back through one DAO or provider, and asserts exact contents. Most
 * tests also assert the empty or null answer for an unknown id or input.
 */
using System;
using System.Linq;
using SYNEMEX.Categories.Domain;
using SYNEMEX.PDL.CompetencyAssessment.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.SkillsRecord.Dao;
using SYNEMEX.PDL.TrainingManager.Domain;
using Xunit;

namespace SkillsRecord.Tests
{
	public class AssessmentsAndTrainingTests : TestData
	{
		[Fact]
		public void UserHasOwnGroupsWithStatusesAndTemplateGivesItsAssessmentsAndTargetAverage()
		{
			var org = Org( "Acme" );
			Guid ann = User( "ann", "Ann", "Smith", org ), bob = User( "bob", "Bob", "Jones", org );
			Guid template = Guid.NewGuid(), framework = Guid.NewGuid(), submitted = Guid.NewGuid(), open = Guid.NewGuid(), assessment = Guid.NewGuid();
			Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid(), other = Guid.NewGuid();
			Exec( "INSERT INTO ca_assessmentTemplate (assessmentTemplateId, name, updated, frameworkId, organisationId, reviewer, templateType) VALUES (@t, 'Safety', '2021-03-04 05:06:07', @f, @o, 1, 'Organisation')",
				"@t", template, "@f", framework, "@o", org );
			// The template has two groups owned by ann, one submitted and one in progress, and one
			// owned by bob. The group query therefore has to filter by owner and keep groups of
			// both statuses.
			Exec( "INSERT INTO ca_assessmentGroup VALUES (@s, @t, @ann, 'Submitted'); INSERT INTO ca_assessmentGroup VALUES (@i, @t, @ann, 'InProgress'); INSERT INTO ca_assessmentGroup VALUES (@b, @t, @bob, 'Submitted')",
				"@s", submitted, "@i", open, "@b", Guid.NewGuid(), "@t", template, "@ann", ann, "@bob", bob );
			// Only the submitted group gets an assessment row, which is why the loaded template's
			// Assessments holds a single item.
			Exec( "INSERT INTO ca_assessment VALUES (@a, @s, '2021-05-06 00:00:00')", "@a", assessment, "@s", submitted );
			// Competency X sits under a different framework with target 9 and must stay out of the
			// average: (2 + 3) / 2 = 2.5, whereas including it would give (2 + 3 + 9) / 3.
			Exec( "INSERT INTO fm_competency (competencyId, frameworkId, name) VALUES (@c1, @f, 'A'), (@c2, @f, 'B'), (@x, @g, 'X');" +
				"INSERT INTO fm_targetCriteria VALUES (@f, @c1, 2), (@f, @c2, 3), (@g, @x, 9)",
				"@c1", c1, "@c2", c2, "@x", other, "@f", framework, "@g", Guid.NewGuid() );

			var dao = new SkillsRecordDao();
			var groups = dao.GetAssessmentGroupsForUser( ann ).ToList();
			Assert.Equal( new[] { submitted }, groups.Where( g => g.Status == AssessmentGroup.GroupStatus.Submitted ).Select( g => g.Id.Value ) );
			Assert.Equal( new[] { open }, groups.Where( g => g.Status != AssessmentGroup.GroupStatus.Submitted ).Select( g => g.Id.Value ) );

			var loaded = dao.GetAssessmentTemplateById( template );
			Assert.Equal( new DateTime( 2021, 3, 4, 5, 6, 7 ), loaded.Updated );
			// The reviewer column is inserted as 1; the joint review column is not inserted, so it
			// reads false.
			Assert.True( loaded.Reviewer && !loaded.JointReview );
			var only = Assert.Single( loaded.Assessments );
			Assert.Equal( submitted, only.AssessmentGroup.Id );
			Assert.Equal( AssessmentTemplate.AssessmentTemplateType.Organisation, only.AssessmentTemplate.Type );
			// An unknown template id gives null rather than an exception.
			Assert.Null( dao.GetAssessmentTemplateById( Guid.NewGuid() ) );
			Assert.Equal( 2.5, dao.GetTargetAverageForAssessment( assessment ) );
			// An assessment with no target rows averages to 0, not null.
			Assert.Equal( 0, dao.GetTargetAverageForAssessment( Guid.NewGuid() ) );
		}

		[Fact]
		public void TrainingRecordsAreThoseOfThePersonUnderTheOrganisationAndItsDescendants()
		{
			var top = Org( "Top" );
			var region = Org( "Region", top );
			var site = Org( "Site", region, top );
			var sibling = Org( "Sibling", top );
			Guid ann = User( "ann", "Ann", "Smith", site ), bob = User( "bob", "Bob", "Jones", site );
			// Each tuple is a record name, the organisation it is filed under, and its owner. Four
			// records are ann's, filed under top, region, site and a sibling of region. One record
			// is bob's, filed under region.
			foreach( var record in new[] { Tuple.Create( "T", top, ann ), Tuple.Create( "R", region, ann ), Tuple.Create( "S", site, ann ), Tuple.Create( "X", sibling, ann ), Tuple.Create( "B", region, bob ) } )
			{
				Exec( "INSERT INTO ev_evidenceRecord (evidenceRecordId, name, recordType, ownerId, organisationId, isVerified) VALUES (@id, @name, 'Qualification', @owner, @org, 1)",
					"@id", Guid.NewGuid(), "@name", record.Item1, "@org", record.Item2, "@owner", record.Item3 );
			}

			var provider = new SqlTrainingRecordsProvider();
			// Under region, ann's matching records are the ones at region and its descendant site;
			// top and sibling lie outside that subtree. Under top, all four of ann's records
			// match, and bob's record is excluded by owner.
			Assert.Equal( new[] { "R", "S" }, provider.GetAllTrainingRecordsSql( ann, region ).Select( r => r.Name ).OrderBy( n => n ) );
			Assert.Equal( new[] { "R", "S", "T", "X" }, provider.GetAllTrainingRecordsSql( ann, top ).Select( r => r.Name ).OrderBy( n => n ) );
			// Bob's only record is at region, an ancestor of site rather than a descendant, so
			// limiting to site returns nothing.
			Assert.True( provider.GetAllTrainingRecordsSql( bob, site ).Count == 0 );
		}

		[Fact]
		public void CoursesAreTheOrganisationsOwnAndThoseOfItsTopLevel()
		{
			var top = Org( "Top" );
			var region = Org( "Region", top );
			var site = Org( "Site", region, top );
			var ann = User( "ann", "Ann", "Smith", site );
			foreach( var course in new[] { Tuple.Create( "Top course", top ), Tuple.Create( "Region course", region ), Tuple.Create( "Site course", site ) } )
			{
				Exec( "INSERT INTO cour_course (courseId, title, organisationId) VALUES (@id, @title, @org)", "@id", Guid.NewGuid(), "@title", course.Item1, "@org", course.Item2 );
			}

			var provider = new SqlTrainingCoursesProvider();
			var siteOrg = Organisation.GetById( site );
			// Only the site's own course is returned, not those of its ancestors.
			Assert.Equal( new[] { "Site course" }, provider.GetCoursesForOrganisation( siteOrg ).Select( c => c.Title ) );
			Assert.Equal( new[] { "Top course" }, provider.GetTopLevelCourses( siteOrg ).Select( c => c.Title ) );
			// Asking the top organisation for its top-level courses gives an empty list rather
			// than its own courses.
			Assert.Empty( provider.GetTopLevelCourses( Organisation.GetById( top ) ) );
			Assert.Equal( new[] { "Region course", "Top course" }, provider.GetCoursesForOrganisation( new[] { region, top }.Select( Organisation.GetById ).ToList() ).Select( c => c.Title ) );
			// A null organisation list yields an empty result instead of throwing.
			Assert.Empty( provider.GetCoursesForOrganisation( (System.Collections.Generic.List<Organisation>)null ) );
			Assert.Equal( new[] { "Site course" }, provider.GetCoursesForUsersOrganisation( ann ).Select( c => c.Title ) );
		}

		[Fact]
		public void TrainingCourseCategoriesAreTheChildrenOfTheirSystemCategory()
		{
			Guid training = Guid.NewGuid(), competencies = Guid.NewGuid();
			// Two categories have no parent, and three are children of them; Safety and First aid
			// hang under Training Courses.
			Exec( "INSERT INTO ct_category VALUES (@t, 'Training Courses', NULL), (@c, 'Competencies', NULL), (@a, 'Safety', @t), (@b, 'First aid', @t), (@d, 'Leadership', @c)",
				"@t", training, "@c", competencies, "@a", Guid.NewGuid(), "@b", Guid.NewGuid(), "@d", Guid.NewGuid() );

			Assert.Equal( new[] { "First aid", "Safety" }, new SqlTrainingCategoriesProvider().GetTrainingCourseCategories().Select( c => c.Name ) );
			Assert.Equal( new[] { "Leadership" }, new CategoriesProvider().GetSystemCategory( "Competencies" ).Categories.Select( c => c.Name ) );
			// A name that only belongs to a child category is not found as a system category.
			Assert.Null( new CategoriesProvider().GetSystemCategory( "Safety" ) );
		}
	}
}
