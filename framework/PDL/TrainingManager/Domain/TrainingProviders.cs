using System;
using System.Collections.Generic;
using System.Linq;
using SYNEMEX.Categories.Domain;
using SYNEMEX.Courses.Domain;
using SYNEMEX.Data;
using SYNEMEX.Evidence.Domain;
using SYNEMEX.PDL.Organisations.Domain;

namespace SYNEMEX.PDL.TrainingManager.Domain
{
	/// <summary>
	/// Gives the categories of training courses.
	/// </summary>
	public interface ITrainingCategoriesProvider
	{
		/// <summary>
		/// The training course categories.
		/// </summary>
		IEnumerable<Category> GetTrainingCourseCategories();
	}

	/// <summary>
	/// Gives the training courses that organisations offer.
	/// </summary>
	public interface ITrainingCoursesProvider
	{
		/// <summary>
		/// The organisation's own courses.
		/// </summary>
		List<Course> GetCoursesForOrganisation( Organisation organisation );

		/// <summary>
		/// The courses of all the organisations; none when there are none.
		/// </summary>
		IEnumerable<Course> GetCoursesForOrganisation( List<Organisation> organisations );

		/// <summary>
		/// The courses of the organisation's top-level organisation, when that is another organisation.
		/// </summary>
		IEnumerable<Course> GetTopLevelCourses( Organisation organisation );

		/// <summary>
		/// The courses of the user's organisation.
		/// </summary>
		List<Course> GetCoursesForUsersOrganisation( Guid userId );
	}

	/// <summary>
	/// Gives people's training records.
	/// </summary>
	public interface ITrainingRecordsProvider
	{
		/// <summary>
		/// The user's training records kept under the organisation or any organisation below it.
		/// </summary>
		List<EvidenceRecord> GetAllTrainingRecordsSql( Guid userId, Guid organisationId );
	}

	/// <summary>
	/// The training course categories: the children of the system category "Training Courses".
	/// </summary>
	public class SqlTrainingCategoriesProvider : ITrainingCategoriesProvider
	{
		/// <inheritdoc />
		public IEnumerable<Category> GetTrainingCourseCategories()
		{
			var system = new CategoriesProvider().GetSystemCategory( "Training Courses" );
			return system == null ? new List<Category>() : system.Categories;
		}
	}

	/// <summary>
	/// Training courses from cour_course, each kept under its organisation.
	/// </summary>
	public class SqlTrainingCoursesProvider : ITrainingCoursesProvider
	{
		/// <inheritdoc />
		public List<Course> GetCoursesForOrganisation( Organisation organisation )
		{
			return DB.Query( "SELECT courseId, title, description, expiryPeriodUnit, expiryPeriodValue FROM cour_course WHERE organisationId = @id ORDER BY title",
				r => new Course
				{
					Id = DB.GetGuid( r, "courseId" ),
					Title = DB.GetString( r, "title" ),
					Description = DB.GetString( r, "description" ),
					ExpiryPeriodUnit = DB.GetString( r, "expiryPeriodUnit" ),
					ExpiryPeriodValue = r["expiryPeriodValue"] == DBNull.Value ? (int?)null : Convert.ToInt32( r["expiryPeriodValue"] )
				}, "@id", organisation.Id.GetValueOrDefault() );
		}

		/// <inheritdoc />
		public IEnumerable<Course> GetCoursesForOrganisation( List<Organisation> organisations )
		{
			return organisations == null ? new List<Course>() : organisations.SelectMany( GetCoursesForOrganisation ).ToList();
		}

		/// <inheritdoc />
		public IEnumerable<Course> GetTopLevelCourses( Organisation organisation )
		{
			var top = organisation.GetTopLevelParent<Organisation>();
			return top.Id == organisation.Id ? new List<Course>() : GetCoursesForOrganisation( top );
		}

		/// <inheritdoc />
		public List<Course> GetCoursesForUsersOrganisation( Guid userId )
		{
			var organisation = Organisation.GetFirstOrganisationForUser( userId );
			return organisation == null ? new List<Course>() : GetCoursesForOrganisation( organisation );
		}
	}

	/// <summary>
	/// Training records from ev_evidenceRecord, each kept under the organisation it was recorded in.
	/// </summary>
	public class SqlTrainingRecordsProvider : ITrainingRecordsProvider
	{
		/// <inheritdoc />
		public List<EvidenceRecord> GetAllTrainingRecordsSql( Guid userId, Guid organisationId )
		{
			return DB.Query( @"WITH orgs (id) AS (SELECT o.id FROM tbl_organisations o WHERE o.id = @org
UNION ALL SELECT rl.sourceObjectID FROM tbl_relationshipLinks rl INNER JOIN orgs ON rl.targetObjectID = orgs.id WHERE rl.linkName = 'Parent')
SELECT e.* FROM ev_evidenceRecord e WHERE e.ownerId = @user AND e.organisationId IN (SELECT id FROM orgs)",
				r => new EvidenceRecord
				{
					Id = DB.GetGuid( r, "evidenceRecordId" ),
					Name = DB.GetString( r, "name" ),
					CompletedDate = DB.GetDate( r, "completedDate" ),
					RecordType = (EvidenceRecordType)Enum.Parse( typeof( EvidenceRecordType ), DB.GetString( r, "recordType" ) ),
					RecordCreatedDate = DB.GetDate( r, "recordCreatedDate" ),
					Source = DB.GetString( r, "source" ),
					OwnerId = DB.GetGuid( r, "ownerId" ),
					CreatedByUserId = DB.GetGuid( r, "createdByUserId" ),
					ExpiryDate = DB.GetDate( r, "expiryDate" ),
					Description = DB.GetString( r, "description" ),
					ExternalIdentifier = DB.GetString( r, "externalIdentifier" ),
					IsAccredited = Convert.ToBoolean( r["isAccredited"] ),
					IsActive = Convert.ToBoolean( r["isActive"] ),
					IsVerified = Convert.ToBoolean( r["isVerified"] )
				}, "@user", userId, "@org", organisationId );
		}
	}
}
