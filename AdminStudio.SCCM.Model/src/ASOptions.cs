/*
 * Stores application options as generic rows of class name, property name and string value, and
 * gives keyed access to them. ASOptions is the persisted row. ASOptionsCollection wraps an
 * XPCollection of those rows and resolves lookups by case-insensitive comparison; a missing option
 * reads as null, and writes to it are ignored. PackageFeedOptionsMapper reads four values through
 * that wrapper and builds a PackageFeedOptionsViewModel.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using System;
    using System.Linq;

    /// <summary>
    /// DeferredDeletion(false) makes deleting a row remove it from the table outright, rather than
    /// marking it with a GCRecord value as XPObject does by default.
    /// </summary>
    [DeferredDeletion(false)]
    public class ASOptions : XPObject
    {
        private string fClassName;
        private string fPropertyName;
        private string fPropertyValue;

        public ASOptions() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASOptions(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Lookups here use the property name only, so the first row with that name wins whatever
        /// its class. WindowsAuthentication must hold text that bool.Parse accepts, such as "True"
        /// or "false". A missing row gives null and makes bool.Parse throw ArgumentNullException;
        /// any other text throws FormatException.
        /// </summary>
        public static PackageFeedOptionsViewModel PackageFeedOptionsMapper(ASOptionsCollection options)
        {
            PackageFeedOptionsViewModel viewModel = new PackageFeedOptionsViewModel();
            viewModel.PackageFeedDownloadPath = options["PackageFeedDownloadPath"];
            viewModel.IsWindowsAuthentication = bool.Parse(options["WindowsAuthentication"]);
            viewModel.UserName = options["UserName"];
            viewModel.Password = options["Password"];
            return viewModel;
        }

        public string ClassName
        {
            get
            {
                return this.fClassName;
            }
            set
            {
                base.SetPropertyValue<string>("ClassName", ref this.fClassName, value);
            }
        }

        public string PropertyName
        {
            get
            {
                return this.fPropertyName;
            }
            set
            {
                base.SetPropertyValue<string>("PropertyName", ref this.fPropertyName, value);
            }
        }

        public string PropertyValue
        {
            get
            {
                return this.fPropertyValue;
            }
            set
            {
                base.SetPropertyValue<string>("PropertyValue", ref this.fPropertyValue, value);
            }
        }
    }

    /// <summary>
    /// Rows are not copied: every lookup scans the wrapped XPCollection in its current order.
    /// Indexer writes therefore change the same ASOptions objects, and they reach the database only
    /// when those objects are saved.
    /// </summary>
    public class ASOptionsCollection
    {
        public XPCollection<ASOptions> Options { get; } 

        public ASOptionsCollection(XPCollection<ASOptions> options)
        {
            Options = options;
        }

        public string this[string propertyName]
        {
            get
            {
                ASOptions obj = GetAsOption(propertyName);
                if (obj != null) return obj.PropertyValue;
                return null;
            }
            set
            {
                // Setting a name that has no row does nothing, and no option is created. For
                // example, options["Missing"] = "x" leaves the collection unchanged, and a later
                // read still returns null.
                ASOptions obj = GetAsOption(propertyName);
                if (obj != null) obj.PropertyValue = value;
            }
        }

        public string this[string className, string propertyName]
        {
            get
            {
                ASOptions obj = GetAsOption(className, propertyName);
                if (obj != null) return obj.PropertyValue;
                return null;
            }
            set
            {
                ASOptions obj = GetAsOption(className, propertyName);
                if (obj != null) obj.PropertyValue = value;
            }
        }

        /// <summary>
        /// Returns a lazy LINQ query over the rows whose class name matches case-insensitively. The
        /// query runs again each time it is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ASOptions> this[string className, bool isClass]
        {
            get
            {
                return Options.Where(x => x.ClassName.Equals(className, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        // We should have some way to retrieve one AS Option based on the Property Name. 
        private ASOptions GetAsOption(string propertyName)
        {
            return Options.FirstOrDefault(x => x.PropertyName.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase));
        }

        private ASOptions GetAsOption(string className, string propertyName)
        {
            return Options.FirstOrDefault(x => x.ClassName.Equals(className, StringComparison.InvariantCultureIgnoreCase) &&
                                               x.PropertyName.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
