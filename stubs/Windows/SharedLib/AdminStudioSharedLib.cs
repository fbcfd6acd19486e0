// Stand-in for the native COM library AdminStudioSharedLib (string encryption and icon extraction),
// which can't be had here. Encryption is AES with a key derived from the key the caller passes;
// icon extraction handles files that are icons themselves (.ico).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AdminStudioSharedLib
{
	public class EncryptionUtilClass
	{
		public string EncryptString(string text, string key)
		{
			using (var aes = Create(key))
			using (var encryptor = aes.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		public string DecryptString(string text, string key)
		{
			using (var aes = Create(key))
			using (var decryptor = aes.CreateDecryptor())
			{
				byte[] cipher = Convert.FromBase64String(text ?? string.Empty);
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
			}
		}

		static Aes Create(string key)
		{
			var aes = Aes.Create();
			using (var derive = new Rfc2898DeriveBytes(key ?? string.Empty, Encoding.UTF8.GetBytes("AdminStudioSharedLib"), 1000))
			{
				aes.Key = derive.GetBytes(32);
				aes.IV = derive.GetBytes(16);
			}
			return aes;
		}
	}

	public interface ASUtility
	{
		bool LoadIcons(string fileName, int index);
		int GetIconCount();
		bool GetIconFile(int index, ref string outputFileName);
		void ReleaseIcons();
	}

	public class ASUtilityClass : ASUtility
	{
		string _iconFile;

		public bool LoadIcons(string fileName, int index)
		{
			_iconFile = null;
			if (!File.Exists(fileName))
				return false;
			using (var stream = File.OpenRead(fileName))
			{
				var header = new byte[4];
				// An icon file starts with reserved 0 and type 1.
				if (stream.Read(header, 0, 4) == 4 && header[0] == 0 && header[1] == 0 && header[2] == 1 && header[3] == 0)
					_iconFile = fileName;
			}
			return _iconFile != null;
		}

		public int GetIconCount()
		{
			return _iconFile == null ? 0 : 1;
		}

		public bool GetIconFile(int index, ref string outputFileName)
		{
			if (_iconFile == null || index != 0)
				return false;
			outputFileName = _iconFile;
			return true;
		}

		public void ReleaseIcons()
		{
			_iconFile = null;
		}
	}
}

namespace EncryptionUtility
{
	// Stand-in for the external Encryption Utility plug-in DLL: the same AES scheme with its own key.
	public class EncryptionUtility
	{
		const string Key = "EncryptionUtility";

		public string Encrypt(string text)
		{
			return new AdminStudioSharedLib.EncryptionUtilClass().EncryptString(text, Key);
		}

		public string Decrypt(string text)
		{
			return new AdminStudioSharedLib.EncryptionUtilClass().DecryptString(text, Key);
		}
	}
}
