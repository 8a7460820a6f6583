using System.Collections.Generic;
using SYNEMEX.Data;
using SYNEMEX.PDL.EvidenceManager.Domain;

namespace SYNEMEX.PDL.EvidenceManager.Dao
{
	/// <summary>
	/// Reads evidence items and the responses that give them.
	/// </summary>
	public class EvidenceManagerContext
	{
		/// <summary>
		/// The evidence responses that answer the object.
		/// </summary>
		public IEnumerable<EvidenceResponse> GetAllEvidenceResponsesByObjectId( System.Guid objectId )
		{
			return DB.Query( "SELECT evidenceResponseId, objectId, evidenceId FROM em_evidenceResponse WHERE objectId = @id",
				r => new EvidenceResponse { Id = DB.GetGuid( r, "evidenceResponseId" ), ObjectId = DB.GetGuid( r, "objectId" ).Value, EvidenceId = DB.GetGuid( r, "evidenceId" ).Value },
				"@id", objectId );
		}

		/// <summary>
		/// All evidence items.
		/// </summary>
		public IEnumerable<EvidenceItem> GetAllEvidenceItems()
		{
			return DB.Query( "SELECT evidenceItemId, name, resourceId FROM em_evidenceItem",
				r => new EvidenceItem { Id = DB.GetGuid( r, "evidenceItemId" ), Name = DB.GetString( r, "name" ), ResourceId = DB.GetGuid( r, "resourceId" ) } );
		}
	}
}
