// Stand-in for the SCCM SDK's application serializer (Microsoft.ConfigurationManagement.ApplicationManagement
// .Serialization): reads an application definition (AppMgmtDigest XML) into the application's name and the
// names of its deployment types. Only the members the code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.ConfigurationManagement.ApplicationManagement
{
	public class DeploymentType
	{
		public string Name { get; set; }
	}

	public class Application
	{
		public string Name { get; set; }

		public List<DeploymentType> DeploymentTypes { get; } = new List<DeploymentType>();
	}
}

namespace Microsoft.ConfigurationManagement.ApplicationManagement.Serialization
{
	public static class SccmSerializer
	{
		/// <summary>
		/// Reads the Application element's title and each DeploymentType element's title. With
		/// validate set, a document without an application is refused.
		/// </summary>
		public static Application DeserializeFromString(string xml, bool validate)
		{
			XElement root = XDocument.Parse(xml).Root;
			XElement application = root.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == "Application");
			if (application == null)
			{
				if (validate)
					throw new InvalidOperationException("The XML holds no application definition.");
				return new Application();
			}
			var result = new Application { Name = Title(application) };
			result.DeploymentTypes.AddRange(root.Descendants().Where(x => x.Name.LocalName == "DeploymentType" && x.Elements().Any())
				.Select(x => new DeploymentType { Name = Title(x) }));
			return result;
		}

		static string Title(XElement element)
		{
			XElement title = element.Elements().FirstOrDefault(x => x.Name.LocalName == "Title")
				?? element.Descendants().FirstOrDefault(x => x.Name.LocalName == "Title");
			return title == null ? null : title.Value;
		}
	}
}
