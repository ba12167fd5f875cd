/*
 * Builds and checks license keys for a component type by packing an expiry date, type name, owner,
 * email and an MD5 checksum into newline-separated text, then encrypting it with a product-name
 * password. One constructor parses an existing key and the other builds an evaluation license for
 * a type and its key. MatchesLicensedType checks the checksum and type name, and IsEvaluation and
 * IsExpired apply the time limits.
 */
namespace App.Licensing
{
	using System;
	using System.Security.Cryptography;
	using System.Text;
	using System.ComponentModel;
	using System.Windows.Forms;
	using App.Licensing.Text;

	internal sealed class RuntimeLicense : License
	{
		internal RuntimeLicense(string key)
		{
			_licenseKey = key;
			// Bad base64, a wrong key, bad padding or too few fields throw and are swallowed, so
			// any fields not yet set stay null or DateTime.MinValue.
			try
			{
				string[] fields = Decrypt(key, GetProductName()).Split('\n');
				// The first field is "day,month,year", the same order the other constructor
				// writes.
				string[] date = fields[0].Split(',');
				_expire_date = new DateTime(int.Parse(date[2]), int.Parse(date[1]), int.Parse(date[0]));
				_name = fields[1];
				_owner = fields[2];
				_email = fields[3];
				_hashCode = fields[4];
			}
			catch
			{
			}
		}

		internal RuntimeLicense(Type type)
		{
			_expire_date = DateTime.Now;
			_name = type.Name;
			_owner = string.Intern("VisualStyler");
			_email = string.Intern("licensing@vendor.example");
			_hashCode = GetHashCode(_owner + _name + _email);
			// The fields are joined in the exact order the key-parsing constructor reads them
			// back.
			_licenseKey = Encrypt(string.Join("\n", _expire_date.Day + "," + _expire_date.Month + "," + _expire_date.Year, _name, _owner, _email, _hashCode), GetProductName());
		}

		public override string LicenseKey
		{
			get {
				return _licenseKey;
			}
		}

		public override void Dispose()
		{
			_expire_date = DateTime.MinValue;
			_name = null;
			_owner = null;
			_email = null;
			_hashCode = null;
		}

		internal bool MatchesLicensedType(Type type)
		{
			// This runs first, so a key that failed to parse (null checksum) returns false before
			// the null-field Contains calls below.
			if (_hashCode != GetHashCode(_owner + _name + _email))
				return false;

			if (_owner.Contains(GetProductName()) )
				return false;

			if (_email.Contains(GetProductName()) )
				return false;

			// A null type skips the name check and accepts any licensed type.
			if (null == type)
				return true;

			return string.Compare(_name, type.Name, StringComparison.OrdinalIgnoreCase) == 0;
		}

		internal bool IsEvaluation()
		{
			if (_owner == string.Intern("VisualStyler") || _owner == TextDecoder.DecodeBase64Unicode("RABFAE0ATwA="))
				return _email == string.Intern("licensing@vendor.example");

			return false;
		}

		// Check License is expired or not.
		internal bool IsExpired()
		{
			// Only evaluation licenses expire; every other license returns false.
			if (!IsEvaluation() )
				return false;

			if (_expire_date > DateTime.Now )
				return true;

			// One evaluation owner gets 90 days and any other gets 20; for example, 21 days after
			// the stored date the 20-day license is expired.
			if (_owner == TextDecoder.DecodeBase64Unicode("RABFAE0ATwA=") )
				return DateTime.Now-_expire_date > new TimeSpan(90, 0, 0, 0);

			return DateTime.Now-_expire_date > new TimeSpan(20, 0,0, 0);
		}

		private string GetHashCode(string input)
		{
			// The MD5 digest is 16 bytes, so the Base64 result is always 24 characters.
			using ( MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider() )
			{
				byte[] hashed_bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));

				return Convert.ToBase64String(hashed_bytes);
			}			
		}

		private string Encrypt(string Data, string Password)
		{
			TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
			using ( MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider() )
			{
				// The 16-byte MD5 digest serves as a two-key TripleDES key; ECB uses no IV, so the
				// same text always gives the same key.
				DES.Key = hashMD5.ComputeHash(Encoding.UTF8.GetBytes(Password));
				DES.Mode = CipherMode.ECB;
        
				byte[] Buffer = Encoding.UTF8.GetBytes(Data);
				return Convert.ToBase64String(DES.CreateEncryptor().TransformFinalBlock(Buffer, 0, Buffer.Length));
			}
		}

		private string Decrypt(string Data, string Password)
		{
			TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
			using ( MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider() )
			{
				DES.Key = hashMD5.ComputeHash(Encoding.UTF8.GetBytes(Password));
				DES.Mode = CipherMode.ECB;
			
				byte[] Buffer = Convert.FromBase64String(Data);
				// A wrong password or corrupted data usually fails at the padding check and
				// throws.
				return Encoding.UTF8.GetString(DES.CreateDecryptor().TransformFinalBlock(Buffer, 0, Buffer.Length));
			}
		}	

		internal string GetProductName()
		{
			return string.Intern(StringDecoder.DecodeObfuscatedString(TextDecoder.DecodeBase64Unicode("cABuAGMAZABrAG8AagBkAG4AbABhAGUA"), 1200501395));
		}

		internal DateTime GetActivationDate()
		{
			return _expire_date;
		}

		internal string GetLicensedTypeName()
		{
			return _name;
		}

		internal string GetLicensee()
		{
			return _owner;
		}

		internal string GetProduct()
		{
			return _email;
		}

		internal string GetChecksum()
		{
			return _hashCode;
		}

		private DateTime	_expire_date;
		private string		_name;
		private string		_owner;
		private string		_email;
		private string		_hashCode;
		private string		_licenseKey;
	}
}
