using System;
using System.Configuration;
using System.Data.Common;

namespace SYNEMEX.Library.DAO.MsSQL
{
	/// <summary>
	/// Opens connections to the databases named in the configuration's connection strings.
	/// </summary>
	public abstract class AbstractDatabaseUtils
	{
		/// <summary>
		/// Creates a connection, not yet open, to the database that the connection string named by the alias points at (environment variables such as %SKILLSRECORD_DB% expanded),
		/// through the provider factory that its providerName registers.
		/// </summary>
		public static DbConnection CreateConnection( string alias )
		{
			var settings = ConfigurationManager.ConnectionStrings[alias];
			if( settings == null ) throw new ConfigurationErrorsException( "No connection string named " + alias );
			var connection = DbProviderFactories.GetFactory( settings.ProviderName ).CreateConnection();
			connection.ConnectionString = Environment.ExpandEnvironmentVariables( settings.ConnectionString );
			return connection;
		}

		/// <summary>
		/// Creates and opens a connection to the database named by the alias.
		/// </summary>
		public static DbConnection CreateOpenConnection( string alias )
		{
			var connection = CreateConnection( alias );
			connection.Open();
			return connection;
		}
	}
}
