using System;
using System.Linq;
using SYNEMEX.Data;

namespace SYNEMEX.PDL.JobRoles
{
	/// <summary>
	/// A job role (jr_jobRole).
	/// </summary>
	public class JobRole
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// Reads job roles.
	/// </summary>
	public class JobRoleDao
	{
		/// <summary>
		/// The job role given to the user (jr_userJobRole), or null.
		/// </summary>
		public JobRole GetJobRoleForUser( Guid userId )
		{
			return DB.Query( "SELECT j.jobRoleId, j.name FROM jr_jobRole j INNER JOIN jr_userJobRole uj ON uj.jobRoleId = j.jobRoleId WHERE uj.userId = @id",
				r => new JobRole { Id = DB.GetGuid( r, "jobRoleId" ), Name = DB.GetString( r, "name" ) }, "@id", userId ).FirstOrDefault();
		}
	}
}
