using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Linq;

using Microsoft.Deployment.WindowsInstaller;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.Wrappers
{
	/// <summary>
	/// Makes the software identification tag (ISO/IEC 19770-2) of a Windows Installer package:
	/// the tag file, written beside the package, and a transform that gives the package the
	/// tag's identity (properties SWIDTAG_REGID, SWIDTAG_UNIQUEID, SWIDTAG_FILE). The tag's
	/// creator, software creator and licensor come from the package's row in
	/// cstblSoftwareTags, which is written when missing.
	/// </summary>
	public static class SoftwareTagCreator
	{
		private static readonly XNamespace Swid = "http://standards.iso.org/iso/19770/-2/2009/schema.xsd";

		/// <summary>
		/// transforms (';'-separated, may be null) are applied before the package is read.
		/// updateTag rewrites an existing tag. Returns false, with the reason logged, when the
		/// tag or the transform can't be made.
		/// </summary>
		public static bool CreateSoftwareTag(string packagePath, string transforms, int packageRowId, int originalPackageId, bool updateTag,
			string adoConnectionString, string outputDirectory, out string taggedTransformFile)
		{
			taggedTransformFile = null;
			string workCopy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msi");
			try
			{
				File.Copy(packagePath, workCopy);

				string productName, productVersion, productCode, manufacturer;
				using (var database = new Database(workCopy, DatabaseOpenMode.Direct))
				{
					if (!string.IsNullOrEmpty(transforms))
					{
						foreach (string transform in transforms.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						{
							database.ApplyTransform(transform);
						}
					}

					productName = Property(database, "ProductName");
					productVersion = Property(database, "ProductVersion");
					productCode = Property(database, "ProductCode");
					manufacturer = Property(database, "Manufacturer");
					database.Commit();
				}

				TagIdentity identity = ReadOrCreateTagRow(adoConnectionString, packageRowId, updateTag, productName, productVersion, manufacturer);
				string uniqueId = (productCode ?? Guid.NewGuid().ToString("B")).Trim('{', '}');
				string tagFile = string.Format("regid.{0}_{1}.swidtag", identity.SoftwareCreatorRegId, uniqueId);

				new XDocument(new XElement(Swid + "software_identification_tag",
					new XElement(Swid + "entitlement_required_indicator", identity.EntitlementRequired ? "true" : "false"),
					new XElement(Swid + "product_title", productName),
					new XElement(Swid + "product_version", new XElement(Swid + "name", productVersion)),
					Entity(identity.SoftwareCreatorName, identity.SoftwareCreatorRegId, "software_creator"),
					Entity(identity.SoftwareLicensorName, identity.SoftwareLicensorRegId, "software_licensor"),
					new XElement(Swid + "software_id", new XElement(Swid + "unique_id", uniqueId), new XElement(Swid + "tag_creator_regid", identity.TagCreatorRegId)),
					Entity(identity.TagCreatorName, identity.TagCreatorRegId, "tag_creator")))
					.Save(Path.Combine(outputDirectory, tagFile));

				string taggedCopy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msi");
				File.Copy(workCopy, taggedCopy);
				try
				{
					string transformFile = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(packagePath) + "_SoftwareTag.mst");
					using (var tagged = new Database(taggedCopy, DatabaseOpenMode.Direct))
					using (var reference = new Database(workCopy, DatabaseOpenMode.ReadOnly))
					{
						SetProperty(tagged, "SWIDTAG_REGID", identity.SoftwareCreatorRegId);
						SetProperty(tagged, "SWIDTAG_UNIQUEID", uniqueId);
						SetProperty(tagged, "SWIDTAG_FILE", tagFile);
						tagged.Commit();

						tagged.GenerateTransform(reference, transformFile);
						tagged.CreateTransformSummaryInfo(reference, transformFile, TransformErrors.None, TransformValidations.None);
					}

					taggedTransformFile = transformFile;
					return true;
				}
				finally
				{
					File.Delete(taggedCopy);
				}
			}
			catch (Exception ex)
			{
				logger.Error(string.Format("The software tag of {0} could not be made", packagePath), ex);
				return false;
			}
			finally
			{
				if (File.Exists(workCopy))
				{
					File.Delete(workCopy);
				}
			}
		}

		private sealed class TagIdentity
		{
			public bool EntitlementRequired;
			public string TagCreatorName, TagCreatorRegId, SoftwareCreatorName, SoftwareCreatorRegId, SoftwareLicensorName, SoftwareLicensorRegId;
		}

		private static TagIdentity ReadOrCreateTagRow(string adoConnectionString, int packageRowId, bool updateTag, string productName, string productVersion, string manufacturer)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = adoConnectionString };
			builder.Remove("Provider");
			builder.Remove("XpoProvider");

			using (var connection = new SqlConnection(builder.ConnectionString))
			{
				connection.Open();
				var select = new SqlCommand("SELECT SwEntitlementRequired, TagCreatorName, TagCreatorRegId, SwCreatorName, SwCreatorRegId, SwLicensorName, SwLicensorRegId FROM cstblSoftwareTags WHERE RowId = @id", connection);
				select.Parameters.AddWithValue("@id", packageRowId);
				using (var reader = select.ExecuteReader())
				{
					if (reader.Read())
					{
						return new TagIdentity
						{
							EntitlementRequired = !reader.IsDBNull(0) && reader.GetBoolean(0),
							TagCreatorName = Text(reader, 1), TagCreatorRegId = Text(reader, 2),
							SoftwareCreatorName = Text(reader, 3) ?? manufacturer, SoftwareCreatorRegId = Text(reader, 4) ?? Text(reader, 2),
							SoftwareLicensorName = Text(reader, 5) ?? manufacturer, SoftwareLicensorRegId = Text(reader, 6) ?? Text(reader, 2)
						};
					}
				}

				var identity = new TagIdentity
				{
					TagCreatorName = manufacturer, TagCreatorRegId = RegIdOf(manufacturer),
					SoftwareCreatorName = manufacturer, SoftwareCreatorRegId = RegIdOf(manufacturer),
					SoftwareLicensorName = manufacturer, SoftwareLicensorRegId = RegIdOf(manufacturer)
				};
				var insert = new SqlCommand("INSERT INTO cstblSoftwareTags (RowId, ProductTitle, ProductVersion, SwEntitlementRequired, TagCreatorName, TagCreatorRegId, SwCreatorName, SwCreatorRegId, SwLicensorName, SwLicensorRegId) VALUES (@id, @title, @version, 0, @name, @regid, @name, @regid, @name, @regid)", connection);
				insert.Parameters.AddWithValue("@id", packageRowId);
				insert.Parameters.AddWithValue("@title", (object)productName ?? DBNull.Value);
				insert.Parameters.AddWithValue("@version", (object)productVersion ?? DBNull.Value);
				insert.Parameters.AddWithValue("@name", (object)manufacturer ?? DBNull.Value);
				insert.Parameters.AddWithValue("@regid", identity.TagCreatorRegId);
				insert.ExecuteNonQuery();
				return identity;
			}
		}

		/// <summary>
		/// A registration id (regid.yyyy-mm.reversed-domain form) made from a publisher name when
		/// none is stored: "Example Corp" gives "regid.1900-01.com.examplecorp".
		/// </summary>
		private static string RegIdOf(string publisher)
		{
			var name = new System.Text.StringBuilder();
			foreach (char c in (publisher ?? "unknown").ToLowerInvariant())
			{
				if (char.IsLetterOrDigit(c)) name.Append(c);
			}
			return "regid.1900-01.com." + (name.Length > 0 ? name.ToString() : "unknown");
		}

		private static string Text(System.Data.IDataRecord record, int ordinal)
		{
			return record.IsDBNull(ordinal) ? null : record.GetString(ordinal);
		}

		private static XElement Entity(string name, string regId, string element)
		{
			return new XElement(Swid + element, new XElement(Swid + "name", name), new XElement(Swid + "regid", regId));
		}

		private static string Property(Database database, string name)
		{
			return database.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = ?", name) as string;
		}

		private static void SetProperty(Database database, string name, string value)
		{
			database.Execute("DELETE FROM `Property` WHERE `Property` = ?", name);
			database.Execute("INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)", name, value ?? string.Empty);
		}
	}
}
