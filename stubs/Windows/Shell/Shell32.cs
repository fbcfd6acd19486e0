// Stand-in for the Shell32 COM type library (Shell.Application namespace folders), which Windows
// alone has. Only the interfaces the code names; there is no Shell.Application object here.
using System.Collections;

namespace Shell32
{
	public interface FolderItem
	{
		bool IsFolder { get; }
		object GetFolder { get; }
		string Path { get; }
		string Name { get; }
	}

	public interface FolderItems : IEnumerable
	{
	}

	public interface Folder
	{
		FolderItems Items();
		void CopyHere(object item, object options);
	}
}
