using System;
using System.Collections.Generic;
using SYNEMEX.Data;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Users.Domain;

namespace SYNEMEX.HistoryRecords.Domain
{
	/// <summary>
	/// A span of a member's membership of a group (hr_membershipHistory); the group is an organisation.
	/// </summary>
	public class HistoryRecord
	{
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public object Group { get; set; }

		/// <summary>
		/// The user's membership history, earliest first.
		/// </summary>
		public static List<HistoryRecord> GetMemberHistory( User user )
		{
			return DB.Query( "SELECT groupId, startDate, endDate FROM hr_membershipHistory WHERE memberId = @id ORDER BY startDate",
				r => new HistoryRecord { StartDate = DB.GetDate( r, "startDate" ), EndDate = DB.GetDate( r, "endDate" ), Group = Organisation.GetById( DB.GetGuid( r, "groupId" ).Value ) },
				"@id", user.Id.GetValueOrDefault() );
		}
	}
}
