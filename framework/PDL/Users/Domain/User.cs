using System;
using System.Collections.Generic;
using System.Linq;
using SYNEMEX.Data;

namespace SYNEMEX.PDL.Users.Domain
{
	/// <summary>
	/// A user account (aspnet_Users and aspnet_Membership), with its profile properties (aspnet_Profile).
	/// </summary>
	public class User
	{
		private const string SelectUser = @"SELECT u.UserId, u.UserName, m.Email, m.CreateDate FROM aspnet_Users u LEFT OUTER JOIN aspnet_Membership m ON m.UserId = u.UserId ";

		private Dictionary<string, string> _profile;

		public Guid? Id { get; set; }
		public string UserName { get; set; }
		public string Email { get; set; }
		public DateTime? CreationDate { get; set; }

		/// <summary>
		/// The profile property of that name, or null when the user has none.
		/// </summary>
		public object this[string propertyName]
		{
			get
			{
				if( _profile == null )
				{
					_profile = DB.Query( "SELECT PropertyName, PropertyValueString FROM aspnet_Profile WHERE UserId = @id", r => new KeyValuePair<string, string>( DB.GetString( r, "PropertyName" ), DB.GetString( r, "PropertyValueString" ) ), "@id", Id.GetValueOrDefault() )
						.ToDictionary( p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase );
				}
				string value;
				return _profile.TryGetValue( propertyName, out value ) ? value : null;
			}
		}

		public string FirstName { get { return (string)this["FirstName"]; } }
		public string LastName { get { return (string)this["LastName"]; } }
		public string FullName { get { return FirstName + " " + LastName; } }

		/// <summary>
		/// The user with that id, or null.
		/// </summary>
		public static User GetById( Guid id )
		{
			return DB.Query( SelectUser + "WHERE u.UserId = @id", Read, "@id", id ).FirstOrDefault();
		}

		/// <summary>
		/// The user with that user name (any case), or null.
		/// </summary>
		public static User GetByUserName( string userName )
		{
			return string.IsNullOrEmpty( userName ) ? null : DB.Query( SelectUser + "WHERE u.UserName = @name", Read, "@name", userName ).FirstOrDefault();
		}

		internal static User Read( System.Data.IDataRecord r )
		{
			return new User { Id = DB.GetGuid( r, "UserId" ), UserName = DB.GetString( r, "UserName" ), Email = DB.GetString( r, "Email" ), CreationDate = DB.GetDate( r, "CreateDate" ) };
		}
	}

	/// <summary>
	/// A group of users within an organisation (linked org -> group by 'UserGroup', group -> user by 'User').
	/// </summary>
	public class UserGroup
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// The roles that users are in (aspnet_Roles, aspnet_UsersInRoles).
	/// </summary>
	public static class Roles
	{
		/// <summary>
		/// The ids of the users in the role.
		/// </summary>
		public static List<Guid> GetUserIdsInRole( string roleName )
		{
			return DB.Query( "SELECT ur.UserId FROM aspnet_UsersInRoles ur INNER JOIN aspnet_Roles r ON r.RoleId = ur.RoleId WHERE r.RoleName = @role", r => DB.GetGuid( r, "UserId" ).Value, "@role", roleName );
		}

		/// <summary>
		/// The names of the roles that the user is in.
		/// </summary>
		public static string[] GetRolesForUser( Guid userId )
		{
			return DB.Query( "SELECT r.RoleName FROM aspnet_UsersInRoles ur INNER JOIN aspnet_Roles r ON r.RoleId = ur.RoleId WHERE ur.UserId = @id", r => DB.GetString( r, "RoleName" ), "@id", userId ).ToArray();
		}
	}
}
