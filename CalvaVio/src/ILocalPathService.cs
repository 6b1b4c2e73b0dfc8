namespace CalvaVio
{
	/// <summary>
	/// vrací a vytváří u potřeby cesty pro ukládání souborů
	/// </summary>
	public interface ILocalPathService
	{
		/// <summary>
		/// Each method builds a path under the storage area picked by PathType.
		/// </summary>
		string GetDirectoryPath(PathType type, string name);
		string GetNewFileName(PathType type, string dirName, string ext);
		string GetFilePath(PathType type, string dirName, string fileName);
	}
}
