/*
 * Persistent category with a name, a numeric category ID and a parent ID. GetCategoriesByID turns
 * a set of ID strings into category names with one IN query, as ASCMApplication.CategoryNames
 * does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Utilities;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	[DisconnectedObject]
	[Serializable]
	public class ASCategories : XPObject
	{
		public static List<string> GetCategoriesByID(Session session, string[] IDs)
		{
			// The IDs arrive as strings and are matched against the integer CategoryID column by
			// the IN filter.
			XPCollection<ASCategories> categoriesCollection = new XPCollection<ASCategories>(session, new InOperator("CategoryID", IDs));
			// An empty match returns a fresh empty list, so callers always get a list.
			if (!categoriesCollection.Any())
			{ return new List<string>(); }

			return categoriesCollection.Select(category => category.Name).ToList();
		}

		public ASCategories(Session session) : base(session) { }
		public ASCategories() : base(Session.DefaultSession) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		[Size(-1)]
		public string Name
		{
			get { return _Name; }
			set { SetPropertyValue<string>("Name", ref _Name, value); }
		}
		private string _Name;
		public int CategoryID
		{
			get { return _CategoryID; }
			set { SetPropertyValue<int>("CategoryID", ref _CategoryID, value); }
		}
		private int _CategoryID;
		/// <summary>
		/// Parent is a plain integer rather than a reference, so any hierarchy is kept by ID only.
		/// </summary>
		public int Parent
		{
			get { return _Parent; }
			set { SetPropertyValue<int>("Parent", ref _Parent, value); }
		}
		private int _Parent;
	}
}
