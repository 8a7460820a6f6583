using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SYNEMEX.Library.DAO.MsSQL;

namespace SYNEMEX.Data
{
	/// <summary>
	/// Runs commands against the database named by an alias. A command is written as a SqlCommand; it runs on
	/// the alias' own provider, with its text and parameters carried over.
	/// </summary>
	public static class DB
	{
		/// <summary>
		/// The alias of the database the framework reads.
		/// </summary>
		public const string DefaultAlias = "defaultDatabase";

		/// <summary>
		/// Runs the command and returns its reader; closing the reader closes the connection.
		/// </summary>
		public static IDataReader ExecuteReader( string alias, SqlCommand sqlCommand )
		{
			var connection = AbstractDatabaseUtils.CreateOpenConnection( alias );
			try
			{
				return Prepare( connection.CreateCommand(), sqlCommand ).ExecuteReader( CommandBehavior.CloseConnection );
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Runs the command and returns the number of rows it changed.
		/// </summary>
		public static int ExecuteNonQuery( string alias, SqlCommand sqlCommand )
		{
			using( var connection = AbstractDatabaseUtils.CreateOpenConnection( alias ) )
			{
				return Prepare( connection.CreateCommand(), sqlCommand ).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs the SQL on the default database with the given parameters (name, value, name, value, ...) and maps each row.
		/// </summary>
		public static List<T> Query<T>( string sql, Func<IDataRecord, T> map, params object[] parameters )
		{
			var result = new List<T>();
			using( var reader = ExecuteReader( DefaultAlias, Command( sql, parameters ) ) )
			{
				while( reader.Read() ) result.Add( map( reader ) );
			}
			return result;
		}

		/// <summary>
		/// Runs the SQL on the default database with the given parameters (name, value, name, value, ...).
		/// </summary>
		public static int Execute( string sql, params object[] parameters )
		{
			return ExecuteNonQuery( DefaultAlias, Command( sql, parameters ) );
		}

		/// <summary>
		/// Reads a column that holds a lower-case GUID as text; null when it is empty.
		/// </summary>
		public static Guid? GetGuid( IDataRecord record, string column )
		{
			var value = record[column];
			return value == DBNull.Value ? (Guid?)null : new Guid( value.ToString() );
		}

		/// <summary>
		/// Reads a date column; null when it is empty.
		/// </summary>
		public static DateTime? GetDate( IDataRecord record, string column )
		{
			var value = record[column];
			return value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime( value );
		}

		/// <summary>
		/// Reads a text column; null when it is empty.
		/// </summary>
		public static string GetString( IDataRecord record, string column )
		{
			var value = record[column];
			return value == DBNull.Value ? null : value.ToString();
		}

		private static SqlCommand Command( string sql, object[] parameters )
		{
			var command = new SqlCommand( sql );
			for( var i = 0; i + 1 < parameters.Length; i += 2 )
			{
				command.Parameters.AddWithValue( (string)parameters[i], parameters[i + 1] ?? DBNull.Value );
			}
			return command;
		}

		private static IDbCommand Prepare( IDbCommand command, SqlCommand sqlCommand )
		{
			command.CommandText = sqlCommand.CommandText;
			foreach( SqlParameter source in sqlCommand.Parameters )
			{
				var parameter = command.CreateParameter();
				parameter.ParameterName = source.ParameterName;
				parameter.Value = source.Value ?? DBNull.Value;
				command.Parameters.Add( parameter );
			}
			return command;
		}
	}
}
