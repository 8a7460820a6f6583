using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SYNEMEX.Data;

namespace SYNEMEX.PDL.Organisations.Domain
{
	/// <summary>
	/// An organisation (tbl_organisations) in a hierarchy of organisations joined by 'Parent' links (child -> parent).
	/// </summary>
	public class Organisation
	{
		private const string SelectOrganisation = "SELECT o.id, o.name FROM tbl_organisations o ";

		public Guid? Id { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// The parent organisation, or null for a top-level organisation.
		/// </summary>
		public Organisation Parent
		{
			get
			{
				return Single( SelectOrganisation + "INNER JOIN tbl_relationshipLinks rl ON rl.targetObjectID = o.id AND rl.linkName = 'Parent' WHERE rl.sourceObjectID = @id", "@id", Id.GetValueOrDefault() );
			}
		}

		/// <summary>
		/// The parent organisation, or null for a top-level organisation.
		/// </summary>
		public T GetImmediateParent<T>() where T : Organisation
		{
			return (T)Parent;
		}

		/// <summary>
		/// The organisation at the top of this one's hierarchy; itself when it has no parent.
		/// </summary>
		public T GetTopLevelParent<T>() where T : Organisation
		{
			var organisation = this;
			for( var parent = Parent; parent != null; parent = parent.Parent ) organisation = parent;
			return (T)organisation;
		}

		/// <summary>
		/// The organisations whose parent this one is, that are not terminated, by name.
		/// </summary>
		public List<Organisation> Children
		{
			get
			{
				return DB.Query( SelectOrganisation + "INNER JOIN tbl_relationshipLinks rl ON rl.sourceObjectID = o.id AND rl.linkName = 'Parent' WHERE rl.targetObjectID = @id AND o.terminated IS NULL ORDER BY o.name", Read, "@id", Id.GetValueOrDefault() );
			}
		}

		/// <summary>
		/// The organisation with that id, or null.
		/// </summary>
		public static Organisation GetById( Guid id )
		{
			return Single( SelectOrganisation + "WHERE o.id = @id", "@id", id );
		}

		/// <summary>
		/// The organisation and all its descendants, each name prefixed by the indentation once for each level below the first.
		/// </summary>
		public static List<Organisation> RecursivelyIndentChildrenByHierarchy( Organisation organisation, string indentation, int level )
		{
			var result = new List<Organisation>();
			if( organisation == null ) return result;
			result.Add( new Organisation { Id = organisation.Id, Name = string.Concat( Enumerable.Repeat( indentation, level ) ) + organisation.Name } );
			foreach( var child in organisation.Children )
			{
				result.AddRange( RecursivelyIndentChildrenByHierarchy( child, indentation, level + 1 ) );
			}
			return result;
		}

		/// <summary>
		/// The first organisation (by name) that the user belongs to through a user group; for an individual contractor
		/// who belongs to none, their lead organisation.
		/// </summary>
		public static Organisation GetFirstOrganisationForUser( Guid userId )
		{
			return Single( SelectOrganisation + @"INNER JOIN tbl_relationshipLinks ug ON ug.sourceObjectID = o.id AND ug.linkName = 'UserGroup'
INNER JOIN tbl_relationshipLinks u ON u.sourceObjectID = ug.targetObjectID AND u.linkName = 'User' WHERE u.targetObjectID = @id ORDER BY o.name", "@id", userId )
				?? Single( SelectOrganisation + "INNER JOIN tbl_relationshipLinks lo ON lo.sourceObjectID = o.id AND lo.linkName = 'LeadOrganisation' WHERE lo.targetObjectID = @id ORDER BY o.name", "@id", userId );
		}

		internal static Organisation Read( IDataRecord r )
		{
			return new Organisation { Id = DB.GetGuid( r, "id" ), Name = DB.GetString( r, "name" ) };
		}

		private static Organisation Single( string sql, params object[] parameters )
		{
			return DB.Query( sql, Read, parameters ).FirstOrDefault();
		}
	}
}
