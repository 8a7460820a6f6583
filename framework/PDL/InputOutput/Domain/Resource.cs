/*
 * Loads one stored file row by id through DB.Query and maps its columns into a Resource, or
 * returns null when no row matches.
 */
using System;
using System.Linq;
using SYNEMEX.Data;

namespace SYNEMEX.PDL.InputOutput.Domain
{
	/// <summary>
	/// A stored file (io_resource).
	/// </summary>
	public class Resource
	{
		public Guid? Id { get; set; }
		public string FileName { get; set; }
		public string FileType { get; set; }
		public byte[] FileDataBytes { get; set; }

		/// <summary>
		/// The resource with that id, or null.
		/// </summary>
		public static Resource GetById( Guid id )
		{
			// A NULL fileData, or any value that is not a byte array, becomes an empty array, so
			// FileDataBytes is never null.
			return DB.Query( "SELECT resourceId, fileName, fileType, fileData FROM io_resource WHERE resourceId = @id",
				r => new Resource
				{
					Id = DB.GetGuid( r, "resourceId" ),
					FileName = DB.GetString( r, "fileName" ),
					FileType = DB.GetString( r, "fileType" ),
					FileDataBytes = r["fileData"] as byte[] ?? new byte[0]
				}, "@id", id ).FirstOrDefault();
		}
	}
}
