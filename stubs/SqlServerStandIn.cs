// STAND-IN for SQL Server: SQL Server cannot be had on this machine. This small ADO.NET provider hands
// each command to SQLite (Mono.Data.Sqlite), rewriting only the T-SQL forms that the given SQL uses and
// SQLite lacks: [dbo]./dbo. prefixes and [name] brackets, TOP(n) -> LIMIT n, '+' joining strings -> '||'.
// Guid parameter values are bound as lower-case text. It is registered by configuration only
// (<system.data><DbProviderFactories>, invariant "Stubs.SqlServer"); no project code names it.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
	/// <summary>The provider factory that DbProviderFactories hands out.</summary>
	public sealed class StandInProviderFactory : DbProviderFactory
	{
		public static readonly StandInProviderFactory Instance = new StandInProviderFactory();

		public override DbConnection CreateConnection() { return new StandInConnection(); }

		public override DbCommand CreateCommand() { return new StandInCommand( new SqliteCommand() ); }

		public override DbParameter CreateParameter() { return new SqliteParameter(); }
	}

	/// <summary>A connection whose connection string names the SQLite file: "Data Source=path".</summary>
	public sealed class StandInConnection : DbConnection
	{
		internal readonly SqliteConnection Inner = new SqliteConnection();

		public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
		public override string Database { get { return Inner.Database; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }
		public override void ChangeDatabase( string databaseName ) { Inner.ChangeDatabase( databaseName ); }
		public override void Close() { Inner.Close(); }

		public override void Open()
		{
			Inner.Open();
			using( var pragma = Inner.CreateCommand() )
			{
				pragma.CommandText = "PRAGMA busy_timeout = 5000";
				pragma.ExecuteNonQuery();
			}
		}

		protected override DbTransaction BeginDbTransaction( IsolationLevel isolationLevel ) { return Inner.BeginTransaction( isolationLevel ); }
		protected override DbCommand CreateDbCommand() { return new StandInCommand( Inner.CreateCommand() ) { Connection = this }; }
		protected override DbProviderFactory DbProviderFactory { get { return StandInProviderFactory.Instance; } }

		protected override void Dispose( bool disposing )
		{
			if( disposing ) Inner.Dispose();
			base.Dispose( disposing );
		}
	}

	/// <summary>A command that rewrites its T-SQL for SQLite when it runs.</summary>
	public sealed class StandInCommand : DbCommand
	{
		private readonly SqliteCommand _inner;
		private StandInConnection _connection;

		public StandInCommand( SqliteCommand inner ) { _inner = inner; }

		public override string CommandText { get; set; }
		public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
		public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }
		protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }
		protected override DbTransaction DbTransaction { get { return _inner.Transaction; } set { _inner.Transaction = (SqliteTransaction)value; } }

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set { _connection = (StandInConnection)value; _inner.Connection = _connection == null ? null : _connection.Inner; }
		}

		public override void Cancel() { _inner.Cancel(); }
		protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }
		public override void Prepare() { }

		public override int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
		public override object ExecuteScalar() { return Ready().ExecuteScalar(); }
		protected override DbDataReader ExecuteDbDataReader( CommandBehavior behavior ) { return Ready().ExecuteReader( behavior ); }

		private SqliteCommand Ready()
		{
			_inner.CommandText = Rewrite( CommandText );
			foreach( SqliteParameter parameter in _inner.Parameters )
			{
				if( !parameter.ParameterName.StartsWith( "@" ) ) parameter.ParameterName = "@" + parameter.ParameterName;
				if( parameter.Value is Guid )
				{
					parameter.Value = parameter.Value.ToString().ToLowerInvariant();
					parameter.DbType = DbType.String;
				}
				else if( parameter.Value is bool )
				{
					parameter.Value = (bool)parameter.Value ? 1 : 0;
					parameter.DbType = DbType.Int32;
				}
			}
			return _inner;
		}

		private static readonly Regex Top = new Regex( @"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase );

		/// <summary>Rewrites the T-SQL forms that the project's SQL uses into SQLite's.</summary>
		public static string Rewrite( string sql )
		{
			sql = Regex.Replace( sql, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase );
			sql = Regex.Replace( sql, @"\[(\w+)\]", "$1" );
			sql = Regex.Replace( sql, @"\s*\+\s*(?='[^']*')|(?<='[^']*')\s*\+\s*", " || " );
			var top = Top.Match( sql );
			if( top.Success )
			{
				sql = Top.Replace( sql, "", 1 ).TrimEnd( ' ', '\t', '\r', '\n', ';' ) + " LIMIT " + top.Groups[1].Value;
			}
			return sql;
		}
	}
}
