/*
 * Keeps a zip archive of game data in memory. It is filled from a local cache file, laid out as an
 * etag string, a byte count and the zip bytes, or from a server download. The download sends the
 * current etag, and a response that brings both a body and an X_FILETAG header replaces the
 * archive and rewrites the cache. LoadFile and LoadText then read named entries from whichever
 * archive is loaded.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

public class DB_File
{
	public const string DB_FILE = "gladiators.dat";
	public const string DB_FILE_TEST = "gladiators.dat";

	/// <summary>
	/// Null until a cache load or download succeeds. While it is null, LoadFile and LoadText return
	/// null.
	/// </summary>
	ZipFile					dbFile = null;
	string 					etag = null;
	public Action			onDbUpdated;
	
	public void Load(string filename)
	{
		// Reads the cache only when no archive is loaded yet, so it never replaces a downloaded
		// one.
		if(dbFile == null)
		{
			LoadCachedFile(filename);
		}
	}
	
	public void CheckForUpdate(Action onLoaded)
	{
		HttpCommand cmd = new HttpCommand(HttpVerb.Get, "/app_data/db.dat", true);
		cmd.contentType = HttpContentType.Text;
		cmd.responseType = HttpContentType.Binary;
		// An empty string is sent when no etag is cached.
		cmd.SetArg("etag", GetCurrentEtag());
		cmd.OnComplete += delegate(AsyncCommand obj) 
		{
			byte[] result = cmd.GetResult<byte[]>();
			string tag = cmd.GetResponseHeaders("X_FILETAG");
			if(result != null && tag != null)
			{
				StoreFile(DB_FILE, result, tag);
				dbFile = new ZipFile(new MemoryStream(result));
			}
			// The callback runs whether or not new data arrived.
			if(onLoaded != null)
			{
				onLoaded();
			}
		};
		cmd.Send();
	}
	
	public string GetCurrentEtag()
	{
		if(etag != null)
		{
			return etag;
		}
		return string.Empty;
	}

	/*
	 * Return the bytes array for filename if exists. Null otherwise
	 */
	public byte[] LoadFile(string filename)
	{
		if(dbFile != null)
		{
			ZipEntry entry = dbFile.GetEntry(filename);
			if(entry != null)
			{
				using(Stream s = dbFile.GetInputStream(entry))
				{
					// The buffer is sized from entry.Size. Read is repeated because one call may
					// return fewer bytes than asked, and the loop stops when the buffer is full or
					// the stream ends.
					var buffer = new byte[entry.Size];
					int offset = 0;
					int read;
					while(offset < buffer.Length && (read = s.Read(buffer, offset, buffer.Length - offset)) > 0)
					{
						offset += read;
					}
					return buffer;
				}
			}
		}
		return null;
	}

	/*
	 * Return the string content of filename if exists. Null otherwise
	 */
	public string LoadText(string filename)
	{
		byte[] content = LoadFile(filename);
		if(content != null)
		{
			return System.Text.Encoding.UTF8.GetString(content);
		}
		return null;
	}
	
	void LoadCachedFile(string filename)
	{
		string fullpath = Application.persistentDataPath + "/" + filename;
		if(File.Exists(fullpath))
		{
			using(BinaryReader reader = new BinaryReader(File.OpenRead(fullpath)))
			{
				try
				{
					// Reads the layout StoreFile writes. Any read or zip error resets to an empty
					// etag and no archive.
					etag = reader.ReadString();
					int length = reader.ReadInt32();
					dbFile = new ZipFile(new MemoryStream(reader.ReadBytes(length)));
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					etag = string.Empty;
					dbFile = null;
				}
			}
		}
		else
		{
			etag = string.Empty;
			dbFile = null;
		}
	}
	
	void StoreFile(string filename, byte[] content, string etag)
	{
		string fullpath = Application.persistentDataPath + "/" + filename;
		// File.Create overwrites any earlier cache. The writer is closed in finally even when a
		// write throws.
		BinaryWriter writer = new BinaryWriter(File.Create(fullpath));
		try
		{
			writer.Write(etag);
			writer.Write(content.Length);
			writer.Write(content);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
		finally
		{
			writer.Close();
		}
	}
}
