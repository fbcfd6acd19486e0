using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using AdminStudio.Utilities.Model;
using AdminStudio.Utilities.Provider;

using Microsoft.Deployment.WindowsInstaller;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.Wrappers
{
	/// <summary>
	/// Makes the software identification tag (ISO/IEC 19770-2) of a Windows Installer package:
	/// the tag file, written beside the package, and a transform that installs it (into the
	/// folder named by the software creator's registration id under the common application data
	/// folder) and gives the package the tag's identity (properties SWIDTAG_REGID,
	/// SWIDTAG_UNIQUEID, SWIDTAG_FILE). The tag's creator, software creator and licensor come from
	/// the package's row in cstblSoftwareTags, which is written when missing: the tag creator from
	/// the software tag options, the software creator and licensor as the package's manufacturer.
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
			string transformFile = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(packagePath) + "_SoftwareTag.mst");
			try
			{
				File.Copy(packagePath, workCopy);

				string productName, productVersion, productCode, manufacturer;
				using (var database = new Database(workCopy, DatabaseOpenMode.Direct))
				{
					if (!string.IsNullOrEmpty(transforms))
					{
						// A tag made before is replaced, so its own transform is not applied.
						foreach (string transform in transforms.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(t => Path.GetFullPath(t) != Path.GetFullPath(transformFile)))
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
				string tagFile = string.Format("{0}_{1}.swidtag", identity.SoftwareCreatorRegId, uniqueId);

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
					using (var tagged = new Database(taggedCopy, DatabaseOpenMode.Direct))
					using (var reference = new Database(workCopy, DatabaseOpenMode.ReadOnly))
					{
						SetProperty(tagged, "SWIDTAG_REGID", identity.SoftwareCreatorRegId);
						SetProperty(tagged, "SWIDTAG_UNIQUEID", uniqueId);
						SetProperty(tagged, "SWIDTAG_FILE", tagFile);
						AddTagFile(tagged, identity.SoftwareCreatorRegId, tagFile, new FileInfo(Path.Combine(outputDirectory, tagFile)).Length);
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

				SoftwareTagOptions options = new OptionsProvider().GetSoftwareTagOptions();
				var identity = new TagIdentity
				{
					TagCreatorName = options.TagCreator, TagCreatorRegId = options.TagCreatorRegID,
					SoftwareCreatorName = manufacturer, SoftwareCreatorRegId = options.TagCreatorRegID,
					SoftwareLicensorName = manufacturer, SoftwareLicensorRegId = options.TagCreatorRegID
				};
				// The row's id is the package's (SetSoftwareTagProperties finds it so), which the
				// identity column takes only with IDENTITY_INSERT on.
				var insert = new SqlCommand("SET IDENTITY_INSERT cstblSoftwareTags ON; " +
					"INSERT INTO cstblSoftwareTags (RowId, Package, ProductTitle, ProductVersion, SwEntitlementRequired, TagCreatorName, TagCreatorRegId, SwCreatorName, SwCreatorRegId, SwLicensorName, SwLicensorRegId) " +
					"VALUES (@id, @id, @title, @version, 0, @tagCreator, @regid, @name, @regid, @name, @regid); SET IDENTITY_INSERT cstblSoftwareTags OFF", connection);
				insert.Parameters.AddWithValue("@id", packageRowId);
				insert.Parameters.AddWithValue("@title", (object)productName ?? DBNull.Value);
				insert.Parameters.AddWithValue("@version", (object)productVersion ?? DBNull.Value);
				insert.Parameters.AddWithValue("@tagCreator", (object)options.TagCreator ?? DBNull.Value);
				insert.Parameters.AddWithValue("@name", (object)manufacturer ?? DBNull.Value);
				insert.Parameters.AddWithValue("@regid", (object)options.TagCreatorRegID ?? DBNull.Value);
				insert.ExecuteNonQuery();
				return identity;
			}
		}

		/// <summary>
		/// The rows that install the tag file, uncompressed from the package's own folder: its folder
		/// (the registration id under CommonAppDataFolder, both with the source of their parent), a
		/// component of the first top-level feature, and a disk for its sequence number.
		/// </summary>
		private static void AddTagFile(Database database, string regId, string tagFile, long size)
		{
			if (database.ExecuteScalar("SELECT `Directory` FROM `Directory` WHERE `Directory` = ?", "CommonAppDataFolder") == null)
			{
				database.Execute("INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES (?, ?, ?)", "CommonAppDataFolder", "TARGETDIR", ".");
			}
			database.Execute("INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES (?, ?, ?)", "SWIDTAG_DIR", "CommonAppDataFolder", "SWIDTAG|" + regId + ":.");
			database.Execute("INSERT INTO `Component` (`Component`, `ComponentId`, `Directory_`, `Attributes`, `KeyPath`) VALUES (?, ?, ?, ?, ?)",
				"SwidTag", Guid.NewGuid().ToString("B").ToUpperInvariant(), "SWIDTAG_DIR", 0, "SwidTag");
			int sequence = database.ExecuteQuery("SELECT `Sequence` FROM `File`").Cast<object>().Select(Convert.ToInt32).DefaultIfEmpty(0).Max() + 1;
			const int noncompressed = 0x2000;
			database.Execute("INSERT INTO `File` (`File`, `Component_`, `FileName`, `FileSize`, `Attributes`, `Sequence`) VALUES (?, ?, ?, ?, ?, ?)",
				"SwidTag", "SwidTag", "SWIDTAG.XML|" + tagFile, (int)size, noncompressed, sequence);
			database.Execute("INSERT INTO `FeatureComponents` (`Feature_`, `Component_`) VALUES (?, ?)",
				database.ExecuteStringQuery("SELECT `Feature` FROM `Feature` WHERE `Feature_Parent` IS NULL").First(), "SwidTag");
			int disk = database.ExecuteQuery("SELECT `DiskId` FROM `Media`").Cast<object>().Select(Convert.ToInt32).DefaultIfEmpty(0).Max() + 1;
			database.Execute("INSERT INTO `Media` (`DiskId`, `LastSequence`) VALUES (?, ?)", disk, sequence);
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
