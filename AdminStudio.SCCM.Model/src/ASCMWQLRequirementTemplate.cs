namespace AdminStudio.SCCM.Model
{
	using DevExpress.Xpo;
	using AdminStudio.Utilities;

	/// <summary>
	/// Represents a WQL custom requirement template.
	/// </summary>
	public class ASCMWQLRequirementTemplate : ASCMCustomRequirementTemplate
	{
		public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
		{
			// The cast throws InvalidCastException unless the template really is a WQL template.
			ASCMWQLRequirementTemplate requirement = (ASCMWQLRequirementTemplate)template;
			WQLRequirementTemplate wqlRequirement = new WQLRequirementTemplate
			{
				NameSpace = requirement.NameSpace,
				Class_ = requirement.Class_,
				Property_ = requirement.Property_,
				WhereClause = requirement.WhereClause
			};

			wqlRequirement.LogicalName = requirement.LogicalName;
			// The data type always comes from the first metadata entry; a template without
			// metadata throws.
			wqlRequirement.DataType = template.CustomRequirementTemplateMetaData[0].DataType;
			return wqlRequirement;
		}

		public ASCMWQLRequirementTemplate(Session session) : base(session) { }

		public ASCMWQLRequirementTemplate() : base(Session.DefaultSession) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// Represents namespace in custom requirement "WQLRequirement".
		/// </summary>
		public string NameSpace
		{
			get { return fNameSpace; }
			set { SetPropertyValue<string>(nameof(NameSpace), ref fNameSpace, value); }
		}
		private string fNameSpace;

		/// <summary>
		/// Represents class in custom requirement "WQLRequirement".
		/// </summary>
		public string Class_
		{
			get { return fClass_; }
			set { SetPropertyValue<string>(nameof(Class_), ref fClass_, value); }
		}
		private string fClass_;

		/// <summary>
		/// Represents property in custom requirement "WQLRequirement".
		/// </summary>
		public string Property_
		{
			get { return fProperty_; }
			set { SetPropertyValue<string>(nameof(Property_), ref fProperty_, value); }
		}
		private string fProperty_;

		/// <summary>
		/// Gets or sets the where clause.
		/// </summary>
		/// <value>The where clause.</value>
		[Size(SizeAttribute.Unlimited)]
		public string WhereClause
		{
			get { return fWhereClause; }
			set { SetPropertyValue<string>(nameof(WhereClause), ref fWhereClause, value); }
		}
		private string fWhereClause;
	}
}
