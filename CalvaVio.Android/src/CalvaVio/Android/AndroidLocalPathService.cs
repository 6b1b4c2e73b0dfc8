using System.IO;
using Android.Content;
using Java.Util;

namespace CalvaVio.Android
{
	/// <summary>
	/// Cache files go to the context's cache folder, large files to its external files folder and
	/// the rest to its files folder; folders are made when missing.
	/// </summary>
	public class AndroidLocalPathService : ILocalPathService
	{
		private readonly Context context;

		public AndroidLocalPathService(Context context)
		{
			this.context = context;
		}

		public string GetDirectoryPath(PathType type, string name)
		{
			var root = type == PathType.Cache ? context.CacheDir : type == PathType.LargeFile ? (context.GetExternalFilesDir(null) ?? context.FilesDir) : context.FilesDir;
			var path = Path.Combine(root.AbsolutePath, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public string GetNewFileName(PathType type, string dirName, string ext)
		{
			var directory = GetDirectoryPath(type, dirName);
			string fileName;
			do
			{
				fileName = UUID.RandomUUID() + (string.IsNullOrEmpty(ext) ? "" : "." + ext);
			}
			while (File.Exists(Path.Combine(directory, fileName)));
			return fileName;
		}

		public string GetFilePath(PathType type, string dirName, string fileName)
		{
			return Path.Combine(GetDirectoryPath(type, dirName), fileName);
		}
	}
}
