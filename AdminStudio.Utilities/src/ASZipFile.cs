using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using AdminStudio.Logger;

namespace AdminStudio.Utilities
{
	/// <summary>
	/// This class acts as a facade for manipulating zip files.  The class itself doesn't really 
	/// do much work; rather, it works on a temporary copy of the zip file through ShellZip
	/// </summary>
	public class ASZipFile
	{
		ASTempDirectory _tmpFolder;
		string zipFile = String.Empty;
		string tmpZipFile = String.Empty;

		public ASZipFile( string zipFileIn )
		{
			zipFile = zipFileIn;
		}

		/// <summary>
		/// The finalizer removes the temporary copy if Close was not called.
		/// </summary>
		~ASZipFile()
		{
			Close();
		}

		/// <summary>
		/// Copies the zipFile to the temp folder
		/// </summary>
		public void Open()
		{
			_tmpFolder = new ASTempDirectory();
			// The copy always gets a .zip extension so the shell will open it as a zip folder.
			tmpZipFile = Path.Combine( _tmpFolder, Path.GetFileNameWithoutExtension( zipFile ) + ".zip" );
			File.Copy( zipFile, tmpZipFile );
		}

		/// <summary>
		/// Erases the temporary directory that held the temporary zip file
		/// </summary>
		public void Close()
		{
			try
			{
				if ( _tmpFolder != null )
				{
					_tmpFolder.Dispose();
				}
			}
			catch ( Exception e )
			{
				Logging.logger.Error(String.Format( "Error closing ZIP - Message: {0}", e.Message ));
			}
			tmpZipFile = String.Empty;
		}

		/// <summary>
		/// This function extracts a single file from the zip to the desired location
		/// </summary>
		/// <param name="internalFilePath">
		/// the "file" in the zip that you want to extract
		/// </param>
		/// <param name="outputDir">
		/// the desired temp directory that will contain the extracted file
		/// </param>
		/// <returns>
		/// the file path of the extracted file or null if the extraction failed
		/// </returns>
		public string ExtractFile( string internalFilePath, string outputDir )
		{
			Type shellType = Type.GetTypeFromProgID( "Shell.Application" );
			Object shell = Activator.CreateInstance( shellType );
			Shell32.Folder tmpZipFolder = ShellZip.GetShell32NameSpaceFolder( shell, tmpZipFile, shellType );

			Shell32.FolderItem sourceFolder = GetSingleItem( internalFilePath, tmpZipFolder );

			if ( sourceFolder == null )
				return null;

			Shell32.Folder outputFolder = ShellZip.GetShell32NameSpaceFolder( shell, outputDir, shellType );
			outputFolder.CopyHere( sourceFolder, 20 );

			// The returned path is built from the requested name and not checked to exist after
			// the copy.
			return Path.Combine( outputDir, Path.GetFileName( internalFilePath ) );
		}

		/// <summary>
		/// This function extracts a single file from the zip to the desired location.
		/// </summary>
		/// <param name="srcFileRegex">
		/// Input the regex for the first file in order to match
		/// </param>
		/// <param name="outputDir">
		/// the desired temp directory that will contain the extracted file
		/// </param>
		/// <returns>
		/// the file path of the extracted file or null
		/// </returns>
		public string ExtractFileWithRegex( string srcFileRegex, string outputDir )
		{
			Type shellType = Type.GetTypeFromProgID( "Shell.Application" );
			Object shell = Activator.CreateInstance( shellType );
			Shell32.Folder tmpZipFolder = ShellZip.GetShell32NameSpaceFolder( shell, tmpZipFile, shellType );

			Shell32.FolderItem sourceFolder = GetSingleItemMatchingRegex(ref srcFileRegex, tmpZipFolder);

			if(sourceFolder == null)
				return null;

			Shell32.Folder outputFolder = ShellZip.GetShell32NameSpaceFolder(shell, outputDir, shellType);

			outputFolder.CopyHere(sourceFolder, 20);

			// The result is named after the matching item, not after the pattern.
			return Path.Combine(outputDir, Path.GetFileName(Path.GetFileName(sourceFolder.Path)));
		}

		/// <summary>
		/// This function extracts several files from the zip to the desired location.
		/// </summary>
		/// <param name="internalFilePaths">
		/// the paths to the "files" in the zip that you want to extract
		/// </param>
		/// <param name="outputDir">
		/// the desired output directory the extracted files are 
		/// </param>
		public List<string> ExtractFiles( List<string> internalFilePaths, string outputDir )
		{
			List<string> extractedFilePaths = new List<string>();

			Type shellType = Type.GetTypeFromProgID( "Shell.Application" );
			Object shell = Activator.CreateInstance( shellType );
			Shell32.Folder tmpZipFolder = ShellZip.GetShell32NameSpaceFolder( shell, tmpZipFile, shellType );

			foreach ( string internalFilePath in internalFilePaths )
			{
				Shell32.FolderItem sourceFolder = GetSingleItem( internalFilePath, tmpZipFolder );

				if ( sourceFolder != null )
				{
					// The archive's internal folder structure is recreated under outputDir.
					string extractedTempDir = Path.Combine(outputDir, Path.GetDirectoryName( internalFilePath ) );

					// Entries whose internal path resolves outside outputDir, such as through
					// "..", are skipped.
					if ( !IsWithinDirectory( outputDir, extractedTempDir ) )
						continue;

					if ( !Directory.Exists(extractedTempDir) )
					{
						Directory.CreateDirectory(extractedTempDir);
					}
					

					Shell32.Folder outputFolder = ShellZip.GetShell32NameSpaceFolder( shell, extractedTempDir, shellType );
					outputFolder.CopyHere( sourceFolder, 20 );

					extractedFilePaths.Add( Path.Combine( extractedTempDir, Path.GetFileName( internalFilePath ) ) );
				}
			}

			return extractedFilePaths;
		}

		/// <summary>
		/// This function extracts files from the zip to the desired location using the specified wildcard path.
		/// </summary>
		/// <param name="srcFileRegex">
		/// Input the regex for the first file in order to match
		/// </param>
		/// <param name="outputDir">
		/// the desired output directory. Extracts the files into their respected internal paths
		/// </param>
		public List<string> ExtractFilesWithRegex( string srcFileRegex, string outputDir )
		{
			List<string> extractedFilePaths = new List<string>();
			
			Type shellType = Type.GetTypeFromProgID( "Shell.Application" );
			Object shell = Activator.CreateInstance( shellType );
			Shell32.Folder tmpZipFolder = ShellZip.GetShell32NameSpaceFolder( shell, tmpZipFile, shellType );

			List<Shell32.FolderItem> sourceFolders = GetItemsMatchingRegex( ref srcFileRegex, tmpZipFolder );

			foreach ( Shell32.FolderItem sourceFolder in sourceFolders )
			{
					string interalpath = sourceFolder.Path.Replace( tmpZipFile + "\\", "" );

					string extractedTempDir = Path.Combine(outputDir, Path.GetDirectoryName( interalpath ));

					if ( !IsWithinDirectory( outputDir, extractedTempDir ) )
						continue;

					if ( !Directory.Exists( extractedTempDir))
					{
						Directory.CreateDirectory( extractedTempDir );
					}

					Shell32.Folder outputFolder = ShellZip.GetShell32NameSpaceFolder( shell, extractedTempDir, shellType );
					outputFolder.CopyHere( sourceFolder, 20 );

					extractedFilePaths.Add( Path.Combine( extractedTempDir, Path.GetFileName( interalpath ) ) );
			}
			return extractedFilePaths;
		}

		/// <summary>
		/// Determines whether a directory lies within (or is) the given base directory
		/// </summary>
		private static bool IsWithinDirectory( string baseDir, string candidateDir )
		{
			char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			// Both paths are made absolute and end in exactly one separator, so "C:\out" does not
			// count as containing "C:\output"; an empty path stands for the current directory.
			string fullBase = Path.GetFullPath( String.IsNullOrEmpty( baseDir ) ? "." : baseDir ).TrimEnd( separators ) + Path.DirectorySeparatorChar;
			string fullCandidate = Path.GetFullPath( String.IsNullOrEmpty( candidateDir ) ? "." : candidateDir ).TrimEnd( separators ) + Path.DirectorySeparatorChar;
			return fullCandidate.StartsWith( fullBase, StringComparison.OrdinalIgnoreCase );
		}


		/// <summary>
		/// This method gets a FolderItem from a Folder by recursing through a zip folder
		/// </summary>
		/// <param name="srcFilePath">
		/// The internal link to some folder or file in the zipped folder
		/// </param>
		/// <param name="sourceFolder">
		/// The zip folder, or a folder inside it, that is searched
		/// </param>
		/// <returns>
		/// if the FolderItem exists, it is returned, otherwise we return null
		/// </returns>
		private Shell32.FolderItem GetSingleItem( string srcFilePath, Shell32.Folder sourceFolder )
		{
			foreach ( Shell32.FolderItem item in sourceFolder.Items() )
			{
				string itemPath = item.Path.Replace( tmpZipFile + "\\", "" );

				if ( srcFilePath == itemPath )
				{
					return item;
				}

				// Descends only into folders whose internal path, followed by a separator, is a prefix
				// of the requested path; the search ends with the first such folder, even if the file is not in it.
				if ( item.IsFolder && srcFilePath.StartsWith( itemPath + "\\" ) )
				{
					Shell32.Folder itemFolder = ( Shell32.Folder ) item.GetFolder;
					return GetSingleItem( srcFilePath, itemFolder );
				}
			}

			return null;
		}

		/// <summary>
		/// This method gets the FolderItems from a Folder by recursing through a zip folder using a regex
		/// </summary>
		/// <param name="srcFilePathRegex">
		/// The regex for the internal paths of the folders or files in the zipped folder
		/// </param>
		/// <param name="sourceFolder">
		/// The zip folder, or a folder inside it, that is searched
		/// </param>
		/// <returns>
		/// the matching FolderItems; the list is empty if there are none
		/// </returns>
		private List<Shell32.FolderItem> GetItemsMatchingRegex(ref string srcFilePathRegex, Shell32.Folder sourceFolder)
		{
			List<Shell32.FolderItem> itemList = new List<Shell32.FolderItem>();

			foreach (Shell32.FolderItem item in sourceFolder.Items())
			{
				string itemPath = item.Path.Replace(tmpZipFile + "\\", "");

				// The pattern is compiled without case sensitivity and tested against each item's
				// internal path.
				Regex pathRegex = new Regex( srcFilePathRegex, RegexOptions.IgnoreCase );
				if ( pathRegex.IsMatch( itemPath ) )
				{
					// A matching folder is taken whole and its contents are not searched further.
					itemList.Add( item );
				}
				else if (item.IsFolder)
				{
					Shell32.Folder itemFolder = (Shell32.Folder)item.GetFolder;
					itemList.AddRange(GetItemsMatchingRegex(ref srcFilePathRegex, itemFolder));
				}
			}

			return itemList;
		}


		/// <summary>
		/// This method gets a FolderItem from a Folder by recursing through a zip folder using a regex
		/// </summary>
		/// <param name="srcFilePathRegex">
		/// The regex for the internal path of some folder or file in the zipped folder
		/// </param>
		/// <param name="sourceFolder">
		/// The zip folder, or a folder inside it, that is searched
		/// </param>
		/// <returns>
		/// if the FolderItem exists, it is returned, otherwise we return null
		/// </returns>
		private Shell32.FolderItem GetSingleItemMatchingRegex( ref string srcFilePathRegex, Shell32.Folder sourceFolder )
		{
			foreach ( Shell32.FolderItem item in sourceFolder.Items() )
			{
				string itemPath = item.Path.Replace( tmpZipFile + "\\", "" );

				Regex pathRegex = new Regex( srcFilePathRegex, RegexOptions.IgnoreCase );
				if ( pathRegex.IsMatch( itemPath ) )
				{
					// The first match in depth-first order wins, and a folder can match as well as
					// a file.
					return item;
				}
				else if ( item.IsFolder )
				{
					Shell32.Folder itemFolder = ( Shell32.Folder ) item.GetFolder;

					Shell32.FolderItem folderItem = GetSingleItemMatchingRegex( ref srcFilePathRegex, itemFolder );
					if ( folderItem != null )
						return folderItem;
				}
			}

			return null;
		}
	}
}
