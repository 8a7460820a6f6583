using System;
using System.Collections.Generic;
using System.Linq;
using SYNEMEX.Data;

namespace SYNEMEX.Categories.Domain
{
	/// <summary>
	/// A category (ct_category); a category without a parent is a system category.
	/// </summary>
	public class Category
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// The category with that id, or null.
		/// </summary>
		public static Category GetById( Guid id )
		{
			return Query( "categoryId = @id", "@id", id ).FirstOrDefault();
		}

		internal static List<Category> Query( string where, params object[] parameters )
		{
			return DB.Query( "SELECT categoryId, name FROM ct_category WHERE " + where + " ORDER BY name",
				r => new Category { Id = DB.GetGuid( r, "categoryId" ), Name = DB.GetString( r, "name" ) }, parameters );
		}
	}

	/// <summary>
	/// A top-level category that holds the categories of one kind of thing.
	/// </summary>
	public class SystemCategory
	{
		public string Name { get; set; }

		/// <summary>
		/// Its child categories, by name.
		/// </summary>
		public IEnumerable<Category> Categories { get; set; }
	}

	/// <summary>
	/// Finds system categories.
	/// </summary>
	public class CategoriesProvider
	{
		/// <summary>
		/// The system category of that name with its child categories, or null.
		/// </summary>
		public SystemCategory GetSystemCategory( string name )
		{
			var category = Category.Query( "name = @name AND parentId IS NULL", "@name", name ).FirstOrDefault();
			return category == null ? null : new SystemCategory { Name = category.Name, Categories = Category.Query( "parentId = @id", "@id", category.Id.Value ) };
		}
	}
}
