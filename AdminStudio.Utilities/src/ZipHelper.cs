using System;
using System.IO;
using System.IO.Compression;

namespace AdminStudio.Utilities
{
	/// <summary>
	/// http://blogs.msdn.com/b/dotnet/archive/2013/06/13/system-io-compression-ziparchive-new-in-net-4-5.aspx
	/// </summary>
	public class ZipHelper
	{
		/// <summary>
		/// Zips up files in a folder using the new .NET 4.5 framework function ZipFile
		/// </summary>
		/// <param name="pkgDir">folder with the files</param>
		/// <param name="getFilesWildCard">search filter</param>
		/// <returns></returns>
		public static string ZipUpFiles( string pkgDir, string getFilesWildCard )
		{
			try
			{
				string[] loggingfilesToCopy = Directory.GetFiles( pkgDir, getFilesWildCard, SearchOption.TopDirectoryOnly );

				if ( loggingfilesToCopy.Length == 0 )
					return String.Empty;

				ASTempDirectory tmpFolder = new ASTempDirectory();

				foreach ( string file in loggingfilesToCopy )
					File.Copy( file, Path.Combine( tmpFolder, Path.GetFileName( file ) ) );

				// The zip is named after the first matching file and placed in the temp location;
				// an existing zip with that name is deleted first because CreateFromDirectory does
				// not overwrite.
				string Ziptemppath = Path.Combine( AdminStudio.Utilities.RegistryHelper.GetTempLocation(false), Path.GetFileNameWithoutExtension( loggingfilesToCopy[0] ) + ".zip" );

				if ( System.IO.File.Exists(Ziptemppath) )
					System.IO.File.Delete( Ziptemppath );

                ZipFile.CreateFromDirectory( tmpFolder, Ziptemppath );
				tmpFolder.Dispose();

                return Ziptemppath;
            }
			catch
			{
				// Any failure, as with no matching files, is reported as an empty string.
				return String.Empty;
			}
        }
    }
}
