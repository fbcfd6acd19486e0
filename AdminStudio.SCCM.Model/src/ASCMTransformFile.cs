/*
 * Builds the TRANSFORMS value for a package's MSI command line from its stored transform rows, and
 * maps the cstblTransformFile table. GetTransformsCommand wraps the result of GetTransformsFiles,
 * which sorts each transform into a group by its file name suffix, shortens paths through
 * AddTransformToDictionary, and joins the groups in ascending key order: user transforms, then
 * software-tag, fix and conflict transforms. Any exception while building the list is logged and
 * gives an empty string.
 */
namespace AdminStudio.SCCM.Model
{
    using System;
    using System.Collections.Generic;
    using DevExpress.Xpo;
    using System.Linq;
    using AdminStudio.Utilities;
    using System.IO;
	using AdminStudio.Logger;

	/// <summary>
	/// Represents "cstblTransformFile" table. 
	/// </summary>
	[Persistent("cstblTransformFile")]
    public class ASCMTransformFile : XPLiteObject
    {
        /// <summary>
        /// These values are the sort keys of the SortedDictionary in GetTransformsFiles, so their
        /// order sets the order in which the transform groups appear in the output.
        /// </summary>
        private const int TRANSFORM_KEY_USER = 1;
        private const int TRANSFORM_KEY_TAG = 2;
        private const int TRANSFORM_KEY_FIX = 3;
        private const int TRANSFORM_KEY_CONFLICT = 4;

		/// <summary>
		/// Creates a TRANSFORMS=var command.
		/// </summary>
        public static string GetTransformsCommand(ASCMPackage package)
		{
			// An empty list is passed back unchanged, so the caller gets an empty string rather
			// than TRANSFORMS="".
			string transforms = GetTransformsFiles(package);
			if (string.IsNullOrEmpty(transforms))
				return transforms;
			return string.Format("TRANSFORMS=\"{0}\"", transforms);
		}

        /// <summary>
        /// Gets the transforms files as a delimited string, ordered by the kind of transform.
        /// </summary>
        public static string GetTransformsFiles(ASCMPackage package)
        {
            try
            {
                using (XPCollection<ASCMTransformFile> transforms = package.ASCMTransformFiles)
                {
                    if (transforms.Any())
                    {
                        // A SortedDictionary lists its Values in ascending key order, so the
                        // output follows the key constants and not the row order; within one key,
                        // names keep the order the collection gives them.
                        IDictionary<int, string> result = new SortedDictionary<int, string>();
                        foreach (var transform in transforms)
                        {
                            string location = transform.OriginalTransformLocation;
                            // The trailing backslash is trimmed first so GetDirectoryName returns
                            // the parent folder; for "C:\Pkg\a.mst" both lines give "C:\Pkg". A
                            // null or invalid path makes GetFullPath throw, which the catch below
                            // turns into an empty result.
                            string locationFolder = Path.GetDirectoryName(Path.GetFullPath(transform.OriginalTransformLocation).TrimEnd('\\'));
                            string packageFolder = Path.GetDirectoryName(Path.GetFullPath(package.GetPackagePath()).TrimEnd('\\'));

                            // A transform in the same folder as the package is reduced to its bare
                            // file name.
                            if (locationFolder.EqualsIgnoreCase(packageFolder))
                            {
                                location = Path.GetFileName(location);
                            }

                            // The suffix tests ignore case, but the "_conflicts" test is
                            // case-sensitive. The first match wins, so "x_conflicts_AS_Fixed.mst"
                            // goes to the fix group.
                            if (location.EndsWith("_SoftwareId.mst", StringComparison.OrdinalIgnoreCase))
                            {
                                AddTransformToDictionary(result, location, TRANSFORM_KEY_TAG);
                            }
                            else if (location.EndsWith("_AS_Fixed.mst", StringComparison.OrdinalIgnoreCase))
                            {
                                AddTransformToDictionary(result, location, TRANSFORM_KEY_FIX);
                            }
                            else if ((location.Contains("_conflicts") && location.EndsWith(".mst", StringComparison.OrdinalIgnoreCase)))
                            {
                                AddTransformToDictionary(result, location, TRANSFORM_KEY_CONFLICT);
                            }
                            else
                            {
                                AddTransformToDictionary(result, location, TRANSFORM_KEY_USER);
                            }

                        }
                        // Each dictionary value may already hold several names joined by ";". For
                        // example, user "a.mst" plus tag "x_SoftwareId.mst" gives
                        // "a.mst;x_SoftwareId.mst".
                        return string.Join(";", result.Values);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.logger.Error(e);
            }

            // Also reached when the package has no transforms.
            return string.Empty;
        }

		/// <summary>
		/// Reduces a path to its file name for every non-user key, and for user transforms ending
		/// in _ISTransform.mst, then appends it to the entry for that key. For example, user
		/// "D:\T\a.mst" keeps its full path, while "D:\T\b_ISTransform.mst" becomes
		/// "b_ISTransform.mst".
		/// </summary>
		private static void AddTransformToDictionary(IDictionary<int, string> dictionary, string transform, int key)
		{
			//Pass in file name for all transforms except user transforms (key 1), which keep their path unless they are IS transforms
			if (transform.EndsWith("_ISTransform.mst", StringComparison.OrdinalIgnoreCase) || key != TRANSFORM_KEY_USER)
			{
				transform = Path.GetFileName(transform);
			}

			string value;
			// Duplicate names are not removed; a second match for the same key is appended after
			// ";".
			if (dictionary.TryGetValue(key, out value))
			{
				value = value + ";" + transform;
				dictionary[key] = value;
			}
			else
			{
				dictionary.Add(key, transform);
			}
		}

		public ASCMTransformFile(Session session) : base(session) { }

		public ASCMTransformFile() : base(Session.DefaultSession) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// Key(true) lets the database generate the value, so it is zero until the object is saved.
		/// </summary>
		[Key(true)]
		public int RowID
		{
			get { return fRowID; }
			set { SetPropertyValue<int>(nameof(RowID), ref fRowID, value); }
		}
		private int fRowID;

		/// <summary>
		/// Represents association "ASCMTransformFileReferencesASCMPackage" mapping
		/// </summary>
		[Indexed(Name = "N_cstblTransformFileIndex")]
		[Association("ASCMTransformFileReferencesASCMPackage")]
		public ASCMPackage PkgRowID_
		{
			get { return fPkgRowID_; }
			set { SetPropertyValue<ASCMPackage>(nameof(PkgRowID_), ref fPkgRowID_, value); }
		}
		private ASCMPackage fPkgRowID_;

		[Size(255)]
		public string TransformFile
		{
			get { return fTransformFile; }
			set { SetPropertyValue<string>(nameof(TransformFile), ref fTransformFile, value); }
		}
		private string fTransformFile;

		[Size(128)]
		public string ProductLanguage
		{
			get { return fProductLanguage; }
			set { SetPropertyValue<string>(nameof(ProductLanguage), ref fProductLanguage, value); }
		}
		private string fProductLanguage;

		public DateTime FileModifiedDate
		{
			get { return fFileModifiedDate; }
			set { SetPropertyValue<DateTime>(nameof(FileModifiedDate), ref fFileModifiedDate, value); }
		}
		private DateTime fFileModifiedDate;

		/// <summary>
		/// GetTransformsFiles reads this path, not TransformFile, to classify each transform and
		/// decide its folder.
		/// </summary>
		[Size(512)]
		public string OriginalTransformLocation
		{
			get { return fOriginalTransformLocation; }
			set { SetPropertyValue<string>(nameof(OriginalTransformLocation), ref fOriginalTransformLocation, value); }
		}
		private string fOriginalTransformLocation;
	}
}
