// Stand-in for Windows Installer's patching of an administrative image (MsiApplyPatch with
// INSTALLTYPE_NETWORK_IMAGE), called by the msi.dll stand-in (stubs/Windows/Native/msi.c): a patch (.msp)
// keeps its changes as transforms in sub-storages, which its summary information's Last Saved By names
// in the order they apply; each one whose validation accepts the package (Database.IsTransformValid) is
// applied to it (Transform.cs) and the package is changed in place. The files a patch's cabinets carry for
// the image are not unpacked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace LibmsiInterop
{
	internal static class PatchApplier
	{
		// Windows Installer's results (winerror.h).
		private const int Success = 0, InstallPackageOpenFailed = 1619, PatchPackageOpenFailed = 1635, PatchPackageInvalid = 1636,
			PatchTargetNotFound = 1642;

		/// <summary>MsiApplyPatch's result for a patch and a package: 0, or the error code.</summary>
		internal static int Apply(string patchPackage, string installPackage)
		{
			string[] transforms;
			string targets;
			try
			{
				using (var summary = new SummaryInfo(patchPackage, false))
				{
					transforms = summary.LastSavedBy.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					targets = summary.Template;
				}
			}
			catch (Exception e) when (e is InstallerException || e is IOException)
			{
				return PatchPackageOpenFailed;
			}
			if (transforms.Length == 0)
				return PatchPackageInvalid;

			Database package;
			try
			{
				package = new Database(installPackage, DatabaseOpenMode.Transact);
			}
			catch (InstallerException)
			{
				return InstallPackageOpenFailed;
			}
			string folder = Path.Combine(Path.GetTempPath(), "msp-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			using (package)
			{
				try
				{
					// The patch's Template lists the product codes it targets.
					string productCode = package.PropertyValue("ProductCode");
					if (productCode == null || targets.IndexOf(productCode, StringComparison.OrdinalIgnoreCase) < 0)
						return PatchTargetNotFound;
					var files = new List<string>();
					foreach (string name in transforms)
					{
						string file = Path.Combine(folder, files.Count + ".mst");
						try
						{
							TransformWriter.WriteStorage(file, TransformApplier.ReadStorage(patchPackage, null, name));
						}
						catch (InstallerException)
						{
							return PatchPackageInvalid;
						}
						files.Add(file);
					}
					// Each transform is checked against the package as the patch finds it.
					List<string> valid = files.Where(package.IsTransformValid).ToList();
					if (valid.Count == 0)
						return PatchTargetNotFound;
					foreach (string file in valid)
						package.ApplyTransform(file);
					package.Commit();
					return Success;
				}
				finally
				{
					Directory.Delete(folder, true);
				}
			}
		}
	}
}
