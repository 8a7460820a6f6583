using System;
using System.Collections.Generic;
using SYNEMEX.Data;
using SYNEMEX.PDL.Users.Domain;

namespace SYNEMEX.Person.Domain
{
	/// <summary>
	/// A person's sex.
	/// </summary>
	public enum Sex
	{
		NotKnown, Male, Female
	}

	/// <summary>
	/// The person (table person) that a user account identifies, linked person -> user by 'IndividualToIdentifiable'.
	/// </summary>
	public class Individual
	{
		public Guid? Id { get; set; }
		public Sex Gender { get; set; }
		public DateTime? DateOfBirth { get; set; }

		/// <summary>
		/// The national insurance number.
		/// </summary>
		public string UniqueIdentifier { get; set; }

		/// <summary>
		/// The people linked to the user.
		/// </summary>
		public static List<Individual> GetIndividualForIdentifiable( User user )
		{
			if( user == null || !user.Id.HasValue ) return new List<Individual>();
			return DB.Query( @"SELECT p.personId, p.gender, p.dateOfBirth, p.uniqueIdentifier FROM person p
INNER JOIN tbl_relationshipLinks rl ON rl.sourceObjectID = p.personId AND rl.linkName = 'IndividualToIdentifiable' WHERE rl.targetObjectID = @id",
				r => new Individual
				{
					Id = DB.GetGuid( r, "personId" ),
					Gender = r["gender"] == DBNull.Value ? Sex.NotKnown : (Sex)Enum.Parse( typeof( Sex ), r["gender"].ToString() ),
					DateOfBirth = DB.GetDate( r, "dateOfBirth" ),
					UniqueIdentifier = DB.GetString( r, "uniqueIdentifier" )
				}, "@id", user.Id.Value );
		}
	}
}
