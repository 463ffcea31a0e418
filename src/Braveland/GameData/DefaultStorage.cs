/*
 * Stores named JSON values as DES-encrypted files in one directory, one file per name with a
 * ".dat" suffix. The constructor creates a single DES instance whose key and IV are reused for
 * every read and write, and turns the directory into a path prefix. Read returns null for a
 * missing or unreadable file. Write encrypts into a temporary file and then swaps it into place,
 * or deletes the file when given null. After Dispose, Read returns null and Write throws, because
 * no transform can be created.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;

namespace Braveland.GameData
{
	public class DefaultStorage : SaveStorage
	{
		private const string SaveFileExtension = ".dat";
		private DES des;
		private readonly string saveDirectory;

		public DefaultStorage(string saveDirectory)
		{
			des = DES.Create();
			des.Key = new byte[] {0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08};
			des.IV = new byte[] {0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01};

			// Backslashes become forward slashes and a trailing slash is added, so " saves\slot "
			// becomes "saves/slot/". An empty string stays empty, so file names resolve against
			// the current directory.
			this.saveDirectory = saveDirectory.Trim().Replace('\\', '/');
			if (this.saveDirectory.Length > 0 && this.saveDirectory[this.saveDirectory.Length - 1] != '/')
				this.saveDirectory = "" + this.saveDirectory + '/';
		}

		public override JValue Read(string name)
		{
			var path = saveDirectory + name + SaveFileExtension;
			if (!File.Exists(path))
				return null;
			try
			{
				// The pipeline runs file, then decryption, then text, then JSON parsing. Any
				// failure, such as bad padding or malformed JSON, is swallowed, so a corrupt save
				// looks the same to callers as a missing one.
				using (FileStream fileStream = File.OpenRead(path))
				using (ICryptoTransform decryptor = des.CreateDecryptor())
				using (CryptoStream decryptStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
				using (StreamReader reader = new StreamReader(decryptStream))
					return JValue.ReadJson(new JsonReader(reader));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// A null payload deletes the save file. A failed write leaves the previous file in place
		/// and the error is rethrown to the caller.
		/// </summary>
		public override void Write(string name, JValue data)
		{
			var path = saveDirectory + name + SaveFileExtension;
			if (data == null)
			{
				if (File.Exists(path))
					File.Delete(path);
				return;
			}
			var tempPath = path + ".tmp";
			try
			{
				using (FileStream fileStream = File.Create(tempPath))
				using (ICryptoTransform encryptor = des.CreateEncryptor())
				using (CryptoStream encryptStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
				using (StreamWriter writer = new StreamWriter(encryptStream, Encoding.UTF8))
				{
					JsonWriter jsonWriter = new JsonWriter(writer);
					jsonWriter.Validate = false;
					JValue.WriteJson(data, jsonWriter);
				}
				// File.Replace needs an existing destination, so a first save moves the temporary
				// file into place instead.
				if (File.Exists(path))
					File.Replace(tempPath, path, null);
				else
					File.Move(tempPath, path);
			}
			catch
			{
				// A cleanup failure is ignored so that the original exception is the one rethrown.
				try
				{
					if (File.Exists(tempPath))
						File.Delete(tempPath);
				}
				catch
				{
				}
				throw;
			}
		}

		public override void Dispose()
		{
			if (des != null)
			{
				((IDisposable)des).Dispose();
				des = null;
			}
		}

		/// <summary>
		/// Decrypts and parses the whole file, keeping nothing, and reports only whether both steps
		/// succeeded.
		/// </summary>
		private bool Verify(string path)
		{
			try
			{
				using (FileStream fileStream = File.OpenRead(path))
				using (ICryptoTransform decryptor = des.CreateDecryptor())
				using (CryptoStream decryptStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
				using (StreamReader reader = new StreamReader(decryptStream))
					JValue.ReadJson(new JsonReader(reader));
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
