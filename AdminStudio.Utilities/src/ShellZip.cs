using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using AdminStudio.Logger;
using Shell32;

namespace AdminStudio.Utilities
{
	/// <summary>
	/// Perform various operations against zip folders in Explorer
	/// </summary>
	/// <remarks>
	/// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/objects/folder/copyhere.asp
	/// for details about the Folder.CopyHere() method
	/// </remarks>
	public class ShellZip
	{
		/// <summary>
		/// This function takes a file, and unzips all of the contents into a temp directory
		/// </summary>
		/// <param name="fileToExtract">
		/// A path to the file you want extracted.
		/// </param>
		/// <returns>
		/// If the extraction is successful, the function returns a ASTempDirectory object which represents the path of the with the extracted files 
		/// </returns>
		public static ASTempDirectory Unzip( string fileToExtract, bool forceUnzip = true )
		{
			// Any failure below is logged at debug level and turns into a null return, so callers
			// cannot tell a missing file from a failed extraction.
			try
			{
				if ( !File.Exists( fileToExtract ) )
					return null;

				string tmpZippedFile = fileToExtract;
				ASTempDirectory tmpFolder = null;

				//the second call to the shell is unable to work with a file that doesn't have a .zip extension.
				//because of this, we'll copy the input file to a tmp directory, and rename it with a .zip extension
				if ( !tmpZippedFile.EndsWithIgnoreCase( ".zip" ) )
				{
					if ( !forceUnzip )
						return null;

					tmpFolder = new ASTempDirectory();
					// The copy keeps the original base name and only swaps the extension, e.g.
					// "setup.cab" becomes "setup.zip" inside a fresh temp directory.
					string newTmpPath = Path.Combine( tmpFolder, Path.ChangeExtension( Path.GetFileName( tmpZippedFile ), ".zip" ) );

					File.Copy( tmpZippedFile, newTmpPath, true );
					tmpZippedFile = newTmpPath;
				}

				//create the tmp folder that will hold the contents of the zip file
				ASTempDirectory tmpZipFolder = new ASTempDirectory();

				if ( !Directory.Exists( tmpZipFolder ) )
					throw new Exception( "Failed to create Temp folder at ['" + tmpZipFolder + "']" );

				//make a reference to the shell object
				Type shellAppType = Type.GetTypeFromProgID( "Shell.Application" );
				// Shell.Application is bound late through its ProgID, so the Shell32 COM object
				// must be registered on the machine for this to work.
				Object shell = Activator.CreateInstance( shellAppType );

				//create the references to the tmp folders
				Shell32.Folder tmpZipFolderNameSpace = ShellZip.GetShell32NameSpaceFolder( shell, tmpZipFolder, shellAppType );

				// Only the top-level items of the archive are enumerated; CopyHere copies folder
				// items with their contents.
				foreach ( Shell32.FolderItem externalFile in ShellZip.GetShell32NameSpaceFolder( shell, tmpZippedFile, shellAppType ).Items() )
				{
					//unzip all of the contents into the temp folder
					tmpZipFolderNameSpace.CopyHere( externalFile, 20 );
				}

				//cleanup what we don't need anymore
				if ( tmpFolder != null )
				{
                    // Only the .zip copy is removed here; the extraction folder is returned and
                    // owned by the caller.
                    tmpFolder.Dispose();
				}

				return tmpZipFolder;

			}
			catch ( Exception e )
			{
				Logging.logger.Debug( e.Message );
			}

			return null;
		}

		public static string Unzip( string fileToExtract, string internalFilename, ASTempDirectory tempPath, bool forceUnzip = true )
		{
			List<string> filenames = new List<string>();
			filenames.Add( internalFilename );

			// The single name is wrapped in a one-item list, so the shared routine puts it
			// directly in tempPath with no random subdirectory.
			List<string> newfilenames = Unzip( fileToExtract, filenames, tempPath, forceUnzip );

			if ( newfilenames == null )
				return null;

			// The list routine returns one entry per requested name, so index 0 is this file; an
			// empty string means it was not found or not extracted.
			if ( newfilenames.Count > 0 )
				return newfilenames[0];

			return "";
		}

		/// <summary>
		/// This function takes a list of internal filenames and extracts only those files to the destination directory
		/// </summary>
		/// <param name="fileToExtract">
		/// A path to the an external file you want extracted.
		/// </param>
		/// <param name="internalFilenames">
		/// The paths of the internal files to be extracted 
		/// </param>
		/// <param name="destinationDirectory">
		/// The directory the files are extracted to; with more than one file, each file gets its own subdirectory
		/// </param>
		/// <param name="forceUnzip">
		/// Defines if a file without a .zip extension is copied to a temporary .zip file and extracted (defaults to true)
		/// </param>
		/// <returns>
		/// The paths of the extracted files, with an empty string for each file that was not extracted, 
		/// or null if the extraction failed
		/// </returns>
		protected static List<string> Unzip( string fileToExtract, List<string> internalFilenames, ASTempDirectory destinationDirectory, bool forceUnzip = true )
		{
			try
			{
				if ( !File.Exists( fileToExtract ) )
					return null;

				string tmpZippedFile = fileToExtract;
				ASTempDirectory tmpFolder = null;

				//the second call to the shell is unable to work with a file that doesn't have a .zip extension.
				//because of this, we'll copy the input file to a tmp directory, and rename it with a .zip extension
				if ( !tmpZippedFile.EndsWithIgnoreCase( ".zip" ) )
				{
					if ( !forceUnzip )
						return null;

					tmpFolder = new ASTempDirectory();
					// Unlike the other overload, the copy is always named "temp.zip", so the
					// original file name is not kept here.
					string newTmpPath = Path.Combine( tmpFolder, "temp.zip" );

					File.Copy( tmpZippedFile, newTmpPath, true );
					tmpZippedFile = newTmpPath;
				}

				//make a reference to the shell object
				Type shellAppType = Type.GetTypeFromProgID( "Shell.Application" );
				Object shell = Activator.CreateInstance( shellAppType );

				//create the references to the tmp folders
				Shell32.Folder tmpZIPFolderObject = ShellZip.GetShell32NameSpaceFolder( shell, tmpZippedFile, shellAppType );

				List<internalFile> targetFolderItems = new List<internalFile>();

				foreach ( string internalFilename in internalFilenames )
				{
					internalFile tempItem = new internalFile( internalFilename );
					targetFolderItems.Add( tempItem );
				}

				GetItems( ref targetFolderItems, tmpZIPFolderObject, tmpZippedFile );

				List<string> tempPaths = new List<string>();

				//extract the files in their own directories
				foreach ( internalFile tempInternalItem in targetFolderItems )
				{
					if ( tempInternalItem.found && tempInternalItem.folderItem != null )
					{
						// With several files, each one gets its own random subdirectory so equally
						// named files from different archive folders do not overwrite each other;
						// with one file, the destination is used directly.
						string extractDir = Path.Combine( destinationDirectory, internalFilenames.Count > 1 ? Path.GetRandomFileName() : "");

						Directory.CreateDirectory( extractDir );

						//Avoid issues with privilege and long file path
						string dest = Path.GetFullPath( extractDir + "\\" + Path.GetFileName( tempInternalItem.fileName ) );
						// Files whose full destination path would be longer than 259 characters
						// are skipped and later reported as an empty string.
						if ( dest.Length > 259 )
							continue;

						// destinationDir is set only for files actually copied, and the second
						// loop uses it to tell extracted files from skipped ones.
						tempInternalItem.destinationDir = extractDir;
						GetShell32NameSpaceFolder( shell, extractDir, shellAppType ).CopyHere( tempInternalItem.folderItem, 20 );
					}
				}

				foreach ( internalFile tempInternalItem in targetFolderItems )
				{
					if ( tempInternalItem.found )
					{
						if ( tempInternalItem.folderItem != null && !tempInternalItem.destinationDir.Equals( "" ) )
						{
							// When the shell reports an item name with no extension, the extension
							// of the requested name is added back, e.g. item "readme" for
							// "docs\readme.txt" gives "...\readme.txt".
							if ( Path.GetExtension( tempInternalItem.folderItem.Name ).Length == 0 )
								tempPaths.Add( tempInternalItem.destinationDir + "\\" + tempInternalItem.folderItem.Name + Path.GetExtension( tempInternalItem.fileName ) );
							else
								tempPaths.Add( tempInternalItem.destinationDir + "\\" + tempInternalItem.folderItem.Name );
						}
						else
							tempPaths.Add( "" );
					}
					else
						tempPaths.Add( "" );
				}

				// An empty input list still yields one empty string, so callers that read the
				// first element do not fail.
				if ( tempPaths.Count == 0 )
					tempPaths.Add( "" );

				//cleanup what we don't need anymore
				if ( tmpFolder != null )
				{
                    tmpFolder.Dispose();
				}

				return tempPaths;
			}
			catch( Exception ex )
			{
				Logging.logger.Debug( ex.Message );
				return null;
			}
		}



		/// <summary>
		/// Represents an individual file in a folder
		/// </summary>
		private class internalFile
		{
			public bool found;
			public string fileName;
			public Shell32.FolderItem folderItem;
			public string destinationDir;

			public internalFile( string FileName = "", bool Found = false, Shell32.FolderItem Folderitem = null, string DestinationDir = "" )
			{
				this.found = Found;
				this.fileName = FileName;
				this.folderItem = Folderitem;
				this.destinationDir = DestinationDir;
			}
		}

		/// <summary>
		/// This is a convenience method that converts an arbitrary object into the NameSpace object, and returns a reference
		/// to the NameSpace instance
		/// </summary>
		public static Shell32.Folder GetShell32NameSpaceFolder( object shell, object folder, Type shellType )
		{
			return ( Shell32.Folder ) shellType.InvokeMember( "NameSpace",
									 BindingFlags.InvokeMethod, null, shell,
									 new object[] { folder } );
		}

		/// <summary>
		/// This method gets a FolderItem from a Folder by recursing through a zip folder
		/// </summary>
		/// <param name="internalFilename">
		/// this is the path of the file inside the zip folder
		/// </param>
		/// <param name="sourceFolder">
		/// this is the zip folder, obtained from a recent invocation of GetShell32NameSpaceFolder()
		/// </param>
		/// <returns>
		/// if the FolderItem exists, it is returned, otherwise we return null
		/// </returns>
		private static Shell32.FolderItem GetItem( string internalFilename, Shell32.Folder sourceFolder, string externalPath )
		{
			Shell32.FolderItem foundItem = null;

			foreach ( Shell32.FolderItem item in sourceFolder.Items() )
			{
				// Items are matched by their path inside the archive, found by stripping the
				// archive path and a backslash from the shell path, e.g. "C:\t\a.zip\bin\x.dll"
				// becomes "bin\x.dll".
				string itemPath = item.Path.Replace( externalPath + "\\", "" );

				if ( internalFilename == itemPath )
				{
					return item;
				}

				if ( item.IsFolder )
				{
					Shell32.Folder itemFolder = ( Shell32.Folder ) item.GetFolder;
					foundItem = GetItem( internalFilename, itemFolder, externalPath );

					if ( foundItem != null )
						return foundItem;
				}
			}

			return foundItem;
		}

		/// <summary>
		/// Walks the archive depth-first and marks each requested name at most once; the list is
		/// changed in place.
		/// </summary>
		private static void GetItems( ref List<internalFile> targetFolderItems, Shell32.Folder sourceFolder, string externalPath )
		{
			foreach ( Shell32.FolderItem item in sourceFolder.Items() )
			{
				string itemPath = item.Path.Replace( externalPath + "\\", "" );

				bool foundAll = true;
				foreach ( internalFile tempInternalFile in targetFolderItems )
				{
					if ( !tempInternalFile.found )
					{
						if ( tempInternalFile.fileName == itemPath )
						{
							tempInternalFile.folderItem = item;
							tempInternalFile.found = true;
						}
						else
							foundAll = false;
					}
				}

				// The walk stops as soon as every requested name has been found, so no more
				// archive folders are opened.
				if ( foundAll )
					return;
				

				if ( item.IsFolder )
				{
					Shell32.Folder itemFolder = ( Shell32.Folder ) item.GetFolder;
					GetItems( ref targetFolderItems, itemFolder, externalPath );
				}
			}

			return;
		}
	}
}
