using System;
using System.Collections.Generic;
using SYNEMEX.Data;

namespace SYNEMEX.Library.Domain
{
	/// <summary>
	/// A key and value kept about an object (tbl_metaDataItems), by the object's id and assembly-qualified type name.
	/// </summary>
	public class MetaDataItem
	{
		public string Key { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// The metadata items of an object that has an Id.
		/// </summary>
		public static List<MetaDataItem> GetByObject( object item )
		{
			var id = item.GetType().GetProperty( "Id" ).GetValue( item, null );
			return DB.Query( "SELECT metaKey, metaValue FROM tbl_metaDataItems WHERE objectId = @id AND objectType = @type",
				r => new MetaDataItem { Key = DB.GetString( r, "metaKey" ), Value = DB.GetString( r, "metaValue" ) },
				"@id", id ?? Guid.Empty, "@type", item.GetType().AssemblyQualifiedName );
		}
	}
}
