using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Static file helpers. Each operation checks existence first and throws a plain Exception when the
/// check fails.
/// </summary>
public class FileManager
{
	protected static string currentPath;

	/// <summary>
	/// Gets the persistent data path.
	/// </summary>
	/// <returns>The persistent data path.</returns>
	public static string GetPersistentDataPath ()
	{
		string savePath = Application.persistentDataPath;
		
		return savePath;
	}
	
	/// <summary>
	/// Gets the current path.
	/// </summary>
	/// <returns>The current path.</returns>
	public static string GetCurrentPath ()
	{
		return currentPath;
	}
	
	/// <summary>
	/// Sets the current path.
	/// </summary>
	/// <param name="path">Path.</param>
	public static void SetCurrentPath (string path)
	{
		currentPath = path;
	}
	
	/// <summary>
	/// Gets the relative file path.
	/// </summary>
	/// <returns>The relative file path.</returns>
	/// <param name="fileName">File name.</param>
	public static string GetRelativeFilePath (string fileName)
	{
		// Plain concatenation with no separator: the current path must end with one, e.g. "/data/"
		// + "a.txt". A null current path yields just fileName.
		return GetCurrentPath () + fileName;
	}
	
	/// <summary>
	/// Creates the file.
	/// </summary>
	/// <param name="fileName">File name.</param>
	public static void CreateFile (string fileName)
	{
		// Throws "File already exists" instead of truncating an existing file.
		ValidateFileDoesNotExist (fileName);
		
		// Parent directories are made first because File.Create does not create them.
		string directoryName = Path.GetDirectoryName (fileName);
		if (!String.IsNullOrEmpty (directoryName))
		{
			CreateDirectory (directoryName);
		}
		
		FileStream fileStream = File.Create (fileName);
		// Closing releases the handle so later reads and writes can open the file.
		fileStream.Close ();
	}
	
	/// <summary>
	/// Creates the directory.
	/// </summary>
	/// <param name="directoryName">Directory name.</param>
	public static void CreateDirectory (string directoryName)
	{
		if (!GetDirectoryExists (directoryName))
		{
			Directory.CreateDirectory (directoryName);
		}
	}
	
	/// <summary>
	/// Gets the directory exists.
	/// </summary>
	/// <returns><c>true</c>, if directory exists was gotten, <c>false</c> otherwise.</returns>
	/// <param name="directoryName">Directory name.</param>
	public static bool GetDirectoryExists (string directoryName)
	{
		return Directory.Exists (directoryName);
	}
	
	/// <summary>
	/// Deletes the file.
	/// </summary>
	/// <param name="fileName">File name.</param>
	public static void DeleteFile (string fileName)
	{
		ValidateFileExists (fileName);
		
		File.Delete (fileName);
	}
	
	/// <summary>
	/// Gets the file exists.
	/// </summary>
	/// <returns><c>true</c>, if file exists was gotten, <c>false</c> otherwise.</returns>
	/// <param name="fileName">File name.</param>
	public static bool GetFileExists (string fileName)
	{
		// An empty name throws rather than returning false.
		ValidateFileName (fileName);
		
		return File.Exists (fileName);
	}
	
	/// <summary>
	/// Gets the file contents.
	/// </summary>
	/// <returns>The file contents.</returns>
	/// <param name="fileName">File name.</param>
	public static string GetFileContents (string fileName)
	{
		ValidateFileExists (fileName);
		
		string fileContents = File.ReadAllText (fileName);
		
		return fileContents;
	}
	
	/// <summary>
	/// Sets the file contents.
	/// </summary>
	/// <param name="fileName">File name.</param>
	/// <param name="fileContentsNew">File contents new.</param>
	public static void SetFileContents (string fileName, string fileContentsNew)
	{
		// Never creates the file; call CreateFile first or this throws.
		ValidateFileExists (fileName);
		
		File.WriteAllText (fileName, fileContentsNew);
	}
	
	/// <summary>
	/// Appends the file contents.
	/// </summary>
	/// <param name="fileName">File name.</param>
	/// <param name="fileContentsNew">File contents new.</param>
	public static void AppendFileContents (string fileName, string fileContentsNew)
	{
		// Reads and rewrites the whole file, so cost grows with its size.
		string fileContents = GetFileContents (fileName);
		fileContents += fileContentsNew;
		SetFileContents (fileName, fileContents);
	}
	
	/// <summary>
	/// Prepends the file contents.
	/// </summary>
	/// <param name="fileName">File name.</param>
	/// <param name="fileContentsNew">File contents new.</param>
	public static void PrependFileContents (string fileName, string fileContentsNew)
	{
		string fileContents = GetFileContents (fileName);
		fileContents = fileContentsNew + fileContents;
		SetFileContents (fileName, fileContents);
	}

	/// <summary>
	/// Truncates the file contents.
	/// </summary>
	/// <param name="fileName">File name.</param>
	public static void TruncateFileContents (string fileName)
	{
		SetFileContents (fileName, String.Empty);
	}

	/// <summary>
	/// Gets the name of the file is valid.
	/// </summary>
	/// <returns><c>true</c>, if file name is valid was gotten, <c>false</c> otherwise.</returns>
	/// <param name="fileName">File name.</param>
	protected static bool GetFileNameIsValid (string fileName)
	{
		// Only the empty string is rejected; whitespace names pass and null throws
		// NullReferenceException.
		bool fileNameIsValid = fileName.Length > 0;
		
		return fileNameIsValid;
	}
	
	/// <summary>
	/// Validates the name of the file.
	/// </summary>
	/// <param name="fileName">File name.</param>
	protected static void ValidateFileName (string fileName)
	{
		bool fileNameIsValid = GetFileNameIsValid (fileName);
		
		if (!fileNameIsValid)
		{
			throw new Exception ("Invalid file name");
		}
	}
	
	/// <summary>
	/// Validates the file exists.
	/// </summary>
	/// <param name="fileName">File name.</param>
	protected static void ValidateFileExists (string fileName)
	{
		bool fileExists = GetFileExists (fileName);
		
		if (!fileExists)
		{
			throw new Exception ("File does not exist");
		}
	}
	
	/// <summary>
	/// Validates the file does not exist.
	/// </summary>
	/// <param name="fileName">File name.</param>
	protected static void ValidateFileDoesNotExist (string fileName)
	{
		bool fileExists = GetFileExists (fileName);
		
		if (fileExists)
		{
			throw new Exception ("File already exists");
		}
	}
}
