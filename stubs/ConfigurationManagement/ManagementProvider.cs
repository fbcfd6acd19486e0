// Stand-in for the SCCM SDK's SMS provider client (Microsoft.ConfigurationManagement.ManagementProvider and
// .WqlQueryEngine) together with the SCCM site it reaches. SCCM commands other machines and is not rebuilt:
// the site here is a folder of files under the run folder ($ADMINSTUDIO_RUN/sccm/site_<code>, default
// ~/.adminstudio), one XML file of instances per provider class, so that every process on this machine sees
// the same site. Only this machine serves a site; a site is set up on first connection with a new site id.
// What the site itself does on a write is kept: keys are numbered, and an object defined by its SDM XML
// (applications, global conditions, virtual environments) gets its model name, display name, version and
// latest flag from that XML. Queries are WQL "SELECT ... FROM class [WHERE ...]" with =, AND, OR
// and parentheses. Only the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
	/// <summary>Context values sent with every provider call.</summary>
	public class SmsNamedValuesDictionary : Dictionary<string, object>
	{
	}

	/// <summary>A provider call the site refused.</summary>
	public class SmsException : Exception
	{
		public SmsException(string message) : base(message)
		{
		}
	}

	/// <summary>Runs WQL queries over the connection's site.</summary>
	public class QueryProcessorBase
	{
		private readonly Func<SmsSite> _site;

		internal QueryProcessorBase(Func<SmsSite> site)
		{
			_site = site;
		}

		/// <summary>The matching instances, as one enumerable result.</summary>
		public IResultObject ExecuteQuery(string query)
		{
			SmsSite site = _site();
			Match match = Regex.Match(query, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!match.Success)
				throw new SmsException("Invalid query: " + query);
			Func<IDictionary<string, object>, bool> condition = match.Groups[2].Success ? new WqlCondition(match.Groups[2].Value).Evaluate : (Func<IDictionary<string, object>, bool>)(x => true);
			string className = match.Groups[1].Value;
			return new IResultObject(site.Read(className).Where(condition).Select(x => new IResultObject(site, className, x)).ToList());
		}
	}

	/// <summary>
	/// An instance of a provider class, a property of one (through the indexer), or the list of
	/// instances a query or method call gives back.
	/// </summary>
	public class IResultObject : IEnumerable<IResultObject>
	{
		private readonly SmsSite _site;
		private readonly string _className;
		private Dictionary<string, object> _values;
		private readonly List<IResultObject> _results;
		private readonly IResultObject _owner;
		private readonly string _propertyName;

		internal IResultObject(SmsSite site, string className, IDictionary<string, object> values)
		{
			_site = site;
			_className = className;
			_values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
		}

		internal IResultObject(List<IResultObject> results)
		{
			_results = results;
		}

		private IResultObject(IResultObject owner, string propertyName)
		{
			_owner = owner;
			_propertyName = propertyName;
		}

		public IResultObject this[string propertyName]
		{
			get { return new IResultObject(this, propertyName); }
		}

		public object ObjectValue
		{
			get
			{
				object value;
				return _owner._values.TryGetValue(_propertyName, out value) ? value : null;
			}
			set { _owner._values[_propertyName] = value; }
		}

		public string StringValue
		{
			get { return ObjectValue == null ? null : Convert.ToString(ObjectValue, CultureInfo.InvariantCulture); }
			set { ObjectValue = value; }
		}

		public int IntegerValue
		{
			get { return ObjectValue == null ? 0 : Convert.ToInt32(ObjectValue, CultureInfo.InvariantCulture); }
			set { ObjectValue = value; }
		}

		/// <summary>Writes the instance to the site, which fills in what it owns (keys, names, versions).</summary>
		public void Put()
		{
			_values = _site.Put(_className, _values);
		}

		/// <summary>Reads the instance again from the site.</summary>
		public void Get()
		{
			Dictionary<string, object> current = _site.Get(_className, _values);
			if (current == null)
				throw new SmsException("The object no longer exists on the site.");
			_values = current;
		}

		public IEnumerator<IResultObject> GetEnumerator()
		{
			return (_results ?? new List<IResultObject> { this }).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// The files of one site and the provider classes it keeps, with the property that keys each.
	/// </summary>
	internal sealed class SmsSite
	{
		internal const string Identification = "SMS_Identification";

		private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "SMS_Application", "CI_ID" },
			{ "SMS_GlobalCondition", "CI_ID" },
			{ "SMS_VirtualEnvironment", "CI_ID" },
			{ "SMS_ObjectContainerNode", "ContainerNodeID" },
			{ "SMS_ObjectContainerItem", "MemberID" },
			{ Identification, "SiteCode" }
		};

		private static readonly string[] DefinedBySdmXml = { "SMS_Application", "SMS_GlobalCondition", "SMS_VirtualEnvironment" };

		private readonly string _folder;

		private SmsSite(string folder)
		{
			_folder = folder;
		}

		public string SiteCode { get; private set; }

		public string SiteId { get; private set; }

		/// <summary>The site with this code on this machine, set up when it has none yet.</summary>
		public static SmsSite Open(string siteCode)
		{
			string run = Environment.GetEnvironmentVariable("ADMINSTUDIO_RUN");
			if (string.IsNullOrEmpty(run))
				run = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".adminstudio");
			var site = new SmsSite(Path.Combine(run, "sccm", "site_" + siteCode.ToUpperInvariant())) { SiteCode = siteCode.ToUpperInvariant() };
			Directory.CreateDirectory(site._folder);
			site.Locked(() =>
			{
				List<Dictionary<string, object>> identity = site.Load(Identification);
				if (!identity.Any())
				{
					identity.Add(new Dictionary<string, object> { { "SiteCode", site.SiteCode }, { "SiteID", "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}" } });
					site.Save(Identification, identity);
				}
				site.SiteId = (string)identity[0]["SiteID"];
				return true;
			});
			return site;
		}

		public List<Dictionary<string, object>> Read(string className)
		{
			if (!Keys.ContainsKey(className))
				throw new SmsException("Invalid class " + className);
			return Locked(() => Load(className));
		}

		public Dictionary<string, object> Get(string className, IDictionary<string, object> instance)
		{
			string key = Keys[className];
			return Read(className).FirstOrDefault(x => Equals(x[key], instance.ContainsKey(key) ? instance[key] : null));
		}

		/// <summary>
		/// Adds the instance, or replaces the one with its key; an object defined by SDM XML may
		/// not take the model name of another.
		/// </summary>
		public Dictionary<string, object> Put(string className, Dictionary<string, object> instance)
		{
			if (!Keys.ContainsKey(className) || className == Identification)
				throw new SmsException("Invalid class " + className);
			string key = Keys[className];
			return Locked(() =>
			{
				List<Dictionary<string, object>> instances = Load(className);
				object keyValue;
				Dictionary<string, object> existing = instance.TryGetValue(key, out keyValue) ? instances.FirstOrDefault(x => Equals(x[key], keyValue)) : null;
				var stored = new Dictionary<string, object>(instance, StringComparer.OrdinalIgnoreCase);
				if (DefinedBySdmXml.Contains(className))
					ReadSdmXml(stored, existing, instances);
				if (existing == null)
				{
					stored[key] = instances.Select(x => Convert.ToInt32(x[key])).DefaultIfEmpty(16777216).Max() + 1;
					instances.Add(stored);
				}
				else
				{
					instances[instances.IndexOf(existing)] = stored;
				}
				Save(className, instances);
				return stored;
			});
		}

		/// <summary>
		/// What the site takes from an object's SDM XML: the object is put in the site's own
		/// authoring scope, its version counts the revisions, and its model name, display name and
		/// unique id follow.
		/// </summary>
		private void ReadSdmXml(Dictionary<string, object> stored, Dictionary<string, object> existing, List<Dictionary<string, object>> instances)
		{
			object xml;
			if (!stored.TryGetValue("SDMPackageXML", out xml) || string.IsNullOrEmpty(xml as string))
				throw new SmsException("The object has no SDMPackageXML.");
			XDocument document = XDocument.Parse((string)xml);
			XElement definition = document.Root.Elements().FirstOrDefault(x => x.Attribute("LogicalName") != null);
			if (definition == null)
				throw new SmsException("The SDMPackageXML defines no object.");
			string scope = "ScopeId_" + SiteId.Trim('{', '}');
			string foreignScope = (string)definition.Attribute("AuthoringScopeId");
			foreach (XAttribute attribute in document.Descendants().Attributes("AuthoringScopeId").Where(x => x.Value == foreignScope))
				attribute.Value = scope;
			string modelName = scope + "/" + (string)definition.Attribute("LogicalName");
			if (instances.Any(x => x != existing && string.Equals((string)x["ModelName"], modelName, StringComparison.OrdinalIgnoreCase)))
				throw new SmsException("An object with the model name " + modelName + " already exists.");
			int version = existing == null ? 1 : Convert.ToInt32(existing["SDMPackageVersion"]) + 1;
			definition.SetAttributeValue("Version", version);
			XElement title = definition.Descendants().FirstOrDefault(x => x.Name.LocalName == "Title");
			stored["SDMPackageXML"] = document.ToString(SaveOptions.DisableFormatting);
			stored["ModelName"] = modelName;
			stored["LocalizedDisplayName"] = title != null ? title.Value : (string)definition.Attribute("LogicalName");
			stored["SDMPackageVersion"] = version;
			stored["CI_UniqueID"] = modelName + "/" + version;
			stored["IsLatest"] = true;
			stored["DateLastModified"] = DateTime.Now;
			if (existing == null)
				stored["DateCreated"] = DateTime.Now;
		}

		private List<Dictionary<string, object>> Load(string className)
		{
			string file = Path.Combine(_folder, className + ".xml");
			if (!File.Exists(file))
				return new List<Dictionary<string, object>>();
			return XDocument.Load(file).Root.Elements("Instance").Select(instance => instance.Elements("Property").ToDictionary(
				x => (string)x.Attribute("Name"), x => FromText((string)x.Attribute("Type"), x.Value), StringComparer.OrdinalIgnoreCase)).ToList();
		}

		private void Save(string className, List<Dictionary<string, object>> instances)
		{
			string file = Path.Combine(_folder, className + ".xml");
			new XDocument(new XElement("Instances", instances.Select(instance => new XElement("Instance",
				instance.Where(x => x.Value != null).Select(x => new XElement("Property", new XAttribute("Name", x.Key), new XAttribute("Type", x.Value.GetType().Name), ToText(x.Value)))))))
				.Save(file + ".new");
			if (File.Exists(file))
				File.Delete(file);
			File.Move(file + ".new", file);
		}

		private static string ToText(object value)
		{
			return value is DateTime ? ((DateTime)value).ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object FromText(string type, string text)
		{
			switch (type)
			{
				case "Int32": return int.Parse(text, CultureInfo.InvariantCulture);
				case "Boolean": return bool.Parse(text);
				case "DateTime": return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				default: return text;
			}
		}

		/// <summary>Runs the work while this process alone holds the site's lock file.</summary>
		private T Locked<T>(Func<T> work)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					using (new FileStream(Path.Combine(_folder, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
						return work();
				}
				catch (IOException) when (attempt < 200)
				{
					Thread.Sleep(50);
				}
			}
		}
	}

	/// <summary>A WQL WHERE clause, evaluated against the property values of an instance.</summary>
	internal sealed class WqlCondition
	{
		private readonly List<string> _tokens;
		private int _position;
		private IDictionary<string, object> _instance;

		public WqlCondition(string text)
		{
			_tokens = Regex.Matches(text, @"'(?:\\.|[^'\\])*'|[=()]|[\w.+-]+").Cast<Match>().Select(x => x.Value).ToList();
		}

		public bool Evaluate(IDictionary<string, object> instance)
		{
			_instance = instance;
			_position = 0;
			bool result = Or();
			if (_position != _tokens.Count)
				throw new SmsException("Invalid query near " + _tokens[_position]);
			return result;
		}

		private bool Or()
		{
			bool result = And();
			while (Accept("OR"))
				result = And() | result;
			return result;
		}

		private bool And()
		{
			bool result = Unary();
			while (Accept("AND"))
				result = Unary() & result;
			return result;
		}

		private bool Unary()
		{
			if (Accept("("))
			{
				bool result = Or();
				if (!Accept(")"))
					throw new SmsException("Invalid query: ) expected");
				return result;
			}
			object value;
			_instance.TryGetValue(Next(), out value);
			string op = Next();
			if (op != "=")
				throw new SmsException("Invalid operator " + op);
			return Compare(value, Literal(Next())) == 0;
		}

		/// <summary>How the value orders against the literal; int.MinValue when the value is missing.</summary>
		private static int Compare(object value, object literal)
		{
			if (value == null || literal == null)
				return int.MinValue;
			if (literal is string)
				return string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), (string)literal, StringComparison.OrdinalIgnoreCase);
			return Convert.ToDecimal(value is bool ? ((bool)value ? 1 : 0) : value, CultureInfo.InvariantCulture).CompareTo(literal);
		}

		private static object Literal(string token)
		{
			if (token.StartsWith("'"))
				return Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
			return decimal.Parse(token, CultureInfo.InvariantCulture);
		}

		private bool Accept(string token)
		{
			if (_position < _tokens.Count && string.Equals(_tokens[_position], token, StringComparison.OrdinalIgnoreCase))
			{
				_position++;
				return true;
			}
			return false;
		}

		private string Next()
		{
			if (_position >= _tokens.Count)
				throw new SmsException("Invalid query: unexpected end");
			return _tokens[_position++];
		}
	}
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
	/// <summary>A connection to the SMS provider of a site.</summary>
	public class WqlConnectionManager
	{
		private SmsSite _site;

		public WqlConnectionManager(SmsNamedValuesDictionary namedValues)
		{
			QueryProcessor = new QueryProcessorBase(() => Site);
		}

		public QueryProcessorBase QueryProcessor { get; private set; }

		private SmsSite Site
		{
			get
			{
				if (_site == null)
					throw new SmsException("Not connected to an SMS provider.");
				return _site;
			}
		}

		/// <summary>
		/// Connects to the provider namespace \\server\root\SMS\site_&lt;code&gt;. Only this machine
		/// serves a site here, so any other server cannot be reached.
		/// </summary>
		public bool Connect(string namespacePath, string userName, string password)
		{
			Match match = Regex.Match(namespacePath ?? string.Empty, @"^\\\\([^\\]+)\\root\\SMS\\site_(\w+)$", RegexOptions.IgnoreCase);
			if (!match.Success)
				throw new SmsException("Invalid SMS provider namespace " + namespacePath);
			string server = match.Groups[1].Value;
			var local = new[] { "localhost", ".", "127.0.0.1", "::1", Environment.MachineName, Dns.GetHostName() };
			if (!local.Contains(server, StringComparer.OrdinalIgnoreCase))
				throw new SmsException(string.Format("The SMS provider on {0} cannot be reached.", server));
			_site = SmsSite.Open(match.Groups[2].Value);
			return true;
		}

		/// <summary>A new instance of the class; it reaches the site when it is Put.</summary>
		public IResultObject CreateInstance(string className)
		{
			return new IResultObject(Site, className, new Dictionary<string, object>());
		}

		/// <summary>Calls a static method of a provider class; the site serves SMS_Identification.GetSiteID.</summary>
		public IResultObject ExecuteMethod(string className, string methodName, Dictionary<string, object> parameters)
		{
			if (string.Equals(className, SmsSite.Identification, StringComparison.OrdinalIgnoreCase) && string.Equals(methodName, "GetSiteID", StringComparison.OrdinalIgnoreCase))
				return new IResultObject(Site, className, new Dictionary<string, object> { { "SiteID", Site.SiteId }, { "ReturnValue", 0 } });
			throw new SmsException(string.Format("The site does not serve {0}.{1}.", className, methodName));
		}
	}
}
