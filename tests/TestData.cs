using System;
using System.IO;
using Mono.Data.Sqlite;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Users.Domain;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace SkillsRecord.Tests
{
	/// <summary>
	/// A new SQLite database made from schema.sql for each test, pointed at by SKILLSRECORD_DB, and helpers that fill it.
	/// </summary>
	public class TestData
	{
		public static readonly string OrganisationType = typeof( Organisation ).AssemblyQualifiedName;
		public static readonly string UserType = typeof( User ).AssemblyQualifiedName;
		public static readonly string UserGroupType = typeof( UserGroup ).AssemblyQualifiedName;
		public static readonly string Root = FindRoot();

		public readonly string File = Path.Combine( Path.GetTempPath(), "skillsrecord-test-" + Guid.NewGuid().ToString( "N" ) + ".db" );

		public TestData()
		{
			Environment.SetEnvironmentVariable( "SKILLSRECORD_DB", File );
			Exec( System.IO.File.ReadAllText( Path.Combine( Root, "src", "App_Data", "schema.sql" ) ) );
		}

		/// <summary>Runs SQL with parameters given as name, value, name, value, ...; Guid values are stored as lower-case text.</summary>
		public void Exec( string sql, params object[] parameters )
		{
			using( var connection = new SqliteConnection( "Data Source=" + File ) )
			{
				connection.Open();
				using( var command = connection.CreateCommand() )
				{
					command.CommandText = sql;
					for( var i = 0; i + 1 < parameters.Length; i += 2 )
					{
						var value = parameters[i + 1];
						command.Parameters.AddWithValue( (string)parameters[i], value is Guid ? value.ToString() : value ?? DBNull.Value );
					}
					command.ExecuteNonQuery();
				}
			}
		}

		public void Link( Guid source, string sourceType, Guid target, string targetType, string linkName )
		{
			Exec( "INSERT INTO tbl_relationshipLinks VALUES (@s, @st, @t, @tt, @l)", "@s", source, "@st", sourceType, "@t", target, "@tt", targetType, "@l", linkName );
		}

		/// <summary>An organisation, under its parent when given, with its 'TopLevelParent' link and one user group.</summary>
		public Guid Org( string name, Guid? parent = null, Guid? top = null )
		{
			var id = Guid.NewGuid();
			Exec( "INSERT INTO tbl_organisations (id, name) VALUES (@id, @name)", "@id", id, "@name", name );
			if( parent.HasValue ) Link( id, OrganisationType, parent.Value, OrganisationType, "Parent" );
			Link( id, OrganisationType, top ?? parent ?? id, OrganisationType, "TopLevelParent" );
			Link( id, OrganisationType, id, UserGroupType, "UserGroup" );
			return id;
		}

		/// <summary>A user with a first and last name, a member of the organisation's user group when given, in the roles given.</summary>
		public Guid User( string userName, string firstName, string lastName, Guid? org = null, params string[] roles )
		{
			var id = Guid.NewGuid();
			Exec( "INSERT INTO aspnet_Users VALUES (@id, @name); INSERT INTO aspnet_Membership (UserId, Email, CreateDate) VALUES (@id, @name || '@example.org', '2020-01-02 00:00:00');" +
				"INSERT INTO aspnet_Profile VALUES (@id, 'FirstName', @first); INSERT INTO aspnet_Profile VALUES (@id, 'LastName', @last);",
				"@id", id, "@name", userName, "@first", firstName, "@last", lastName );
			if( org.HasValue ) Link( org.Value, UserGroupType, id, UserType, "User" );
			foreach( var role in roles )
			{
				Exec( "INSERT OR IGNORE INTO aspnet_Roles VALUES (lower(hex(randomblob(16))), @role); INSERT INTO aspnet_UsersInRoles SELECT @id, RoleId FROM aspnet_Roles WHERE RoleName = @role", "@role", role, "@id", id );
			}
			return id;
		}

		private static string FindRoot()
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			while( !System.IO.File.Exists( Path.Combine( dir, "src", "App_Data", "schema.sql" ) ) ) dir = Path.GetDirectoryName( dir.TrimEnd( '/' ) );
			return dir;
		}
	}
}
