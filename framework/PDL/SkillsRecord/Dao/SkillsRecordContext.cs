using System.Data.Entity;
using SYNEMEX.Data;
using SYNEMEX.Library.DAO.MsSQL;

namespace SYNEMEX.PDL.SkillsRecord.Dao
{
	/// <summary>
	/// The skills record's database context, on the default database.
	/// </summary>
	public class SkillsRecordContext : DbContext
	{
		static SkillsRecordContext()
		{
			System.Data.Entity.Database.SetInitializer<SkillsRecordContext>( null );
		}

		/// <summary>
		/// Creates a context that owns a new connection to the default database.
		/// </summary>
		public SkillsRecordContext() : base( AbstractDatabaseUtils.CreateConnection( DB.DefaultAlias ), true )
		{
		}
	}
}
