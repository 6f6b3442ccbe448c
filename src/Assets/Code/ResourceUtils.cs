using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MTools;

// Versioned files: what the app has written or downloaded (under persistentDataPath) comes before
// what it shipped with (under dataPath/Resources). Folders are relative to either root. Nothing here throws.
public static class ResourceUtils
{
	private static string WriteRoot ()
	{
		return Application.persistentDataPath;
	}
	
	private static string DataRoot ()
	{
		return Application.dataPath + "/Resources";
	}
	
	private static string InRoot (string root, string folder)
	{
		folder = (folder ?? string.Empty).Replace('\\', '/').Trim('/');
		return folder.Length == 0 ? root : root + "/" + folder;
	}
	
	// searchShipped: also look under the shipped data
	private static string FindFile (string file, string folder, string ext, bool searchShipped)
	{
		try {
			string name = ext == null ? file : file + "." + ext;
			string[] roots = { WriteRoot(), DataRoot() };
			for (int i = 0; i < (searchShipped ? roots.Length : 1); i++) {
				string path = InRoot(roots[i], folder) + "/" + name;
				if (File.Exists(path)) {
					return path;
				}
			}
		} catch (Exception) {
		}
		return null;
	}
	
	// <write root>/<folder>/<file>, making the folder; an empty file gives the folder itself
	public static string GetVersionedWritePath (string file, string folder)
	{
		try {
			string dir = InRoot(WriteRoot(), folder);
			Directory.CreateDirectory(dir);
			return string.IsNullOrEmpty(file) ? dir : dir + "/" + file;
		} catch (Exception) {
			return null;
		}
	}
	
	public static MBinaryReader GetVersionedFileStream (string file, string folder, string ext)
	{
		string path = FindFile(file, folder, ext, true);
		if (path == null) {
			return null;
		}
		MBinaryReader reader = new MBinaryReader(path);
		return reader.IsOpen() ? reader : null;
	}
	
	public static byte[] GetVersionedFileBytes (string file, string folder, string ext)
	{
		string path = FindFile(file, folder, ext, true);
		if (path == null) {
			return null;
		}
		try {
			return File.ReadAllBytes(path);
		} catch (Exception) {
			return null;
		}
	}
	
	public static string FileNameWithoutPath (string path)
	{
		return Path.GetFileName(path);
	}
	
	private static string[] FilesIn (string dir)
	{
		try {
			return Directory.Exists(dir) ? Directory.GetFiles(dir) : null;
		} catch (Exception) {
			return null;
		}
	}
	
	// downloaded files
	public static string[] GetDynamicAssetDirectory (string folder)
	{
		return FilesIn(InRoot(WriteRoot(), folder));
	}
	
	// shipped files
	public static string[] GetStaticAssetDirectory (string folder)
	{
		return FilesIn(InRoot(DataRoot(), folder));
	}
	
	// both, a downloaded file hiding the shipped one of the same name
	public static string[] GetActiveAssetDirectory (string folder)
	{
		string[] dynamicFiles = GetDynamicAssetDirectory(folder);
		string[] staticFiles = GetStaticAssetDirectory(folder);
		if (dynamicFiles == null && staticFiles == null) {
			return null;
		}
		List<string> files = new List<string>();
		HashSet<string> names = new HashSet<string>();
		foreach (string[] list in new string[][] { dynamicFiles, staticFiles }) {
			if (list == null) {
				continue;
			}
			Array.Sort(list, StringComparer.Ordinal);
			foreach (string f in list) {
				if (names.Add(Path.GetFileName(f))) {
					files.Add(f);
				}
			}
		}
		return files.ToArray();
	}
	
	// a path made relative to the roots
	public static string CropOffsetPath (string path)
	{
		if (path == null) {
			return null;
		}
		path = path.Replace('\\', '/');
		string[] roots = { WriteRoot(), DataRoot() };
		for (int i = 0; i < roots.Length; i++) {
			if (!string.IsNullOrEmpty(roots[i]) && path.StartsWith(roots[i])) {
				path = path.Substring(roots[i].Length);
				break;
			}
		}
		return path.TrimStart('/');
	}
	
	// the full path of an existing file
	public static string GetFilePath (string path, string ext, bool searchShipped)
	{
		return path == null ? null : FindFile(path.TrimStart('/'), null, ext, searchShipped);
	}
}
