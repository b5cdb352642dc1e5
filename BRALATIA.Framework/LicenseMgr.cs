using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace BRALATIA.Framework
{
	/// <summary>
	/// Reads VSSActionLicense.xml: the number of licensed VSS users, whether it is an evaluation,
	/// the expiry date, and an RSA signature over the three. The licence is valid only when the
	/// signature verifies against the magic, the strong-name public key of the program that hosts
	/// the check. Without a readable file, a verifying signature or a magic, nothing is licensed.
	/// </summary>
	public class LicenseMgr
	{
		private int _licenseNumber = 0;
		private bool _evalVersion = false;
		private DateTime _expiry = DateTime.MinValue;
		private byte[] _signedData = null;
		private byte[] _signature = null;
		private bool _valid = false;

		public LicenseMgr(string licenseFile)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(licenseFile);
				XmlElement root = doc.DocumentElement;
				_licenseNumber = int.Parse(root["users"].InnerText.Trim(), CultureInfo.InvariantCulture);
				_evalVersion = bool.Parse(root["evaluation"].InnerText.Trim());
				_expiry = DateTime.ParseExact(root["expiry"].InnerText.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
				_signature = Convert.FromBase64String(root["signature"].InnerText.Trim());
				_signedData = Encoding.UTF8.GetBytes(_licenseNumber.ToString(CultureInfo.InvariantCulture) + ";" +
					_evalVersion.ToString() + ";" + _expiry.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			}
			catch (Exception ex)
			{
				_signature = null;
				BRALATIADebugLog.Log(ex.Message);
			}
		}

		/// <summary>
		/// The public key blob that the licence signature is checked against.
		/// </summary>
		public byte[] MagicArray
		{
			set { _valid = VerifySignature(value); }
		}

		/// <summary>
		/// Takes the magic from an assembly file: its strong-name public key.
		/// </summary>
		public void HandleMagicToken(string assemblyFile)
		{
			byte[] magic = null;
			try
			{
				magic = AssemblyName.GetAssemblyName(assemblyFile).GetPublicKey();
			}
			catch (Exception ex)
			{
				BRALATIADebugLog.Log(ex.Message);
			}
			MagicArray = magic;
		}

		public bool ValidLicense
		{
			get { return _valid; }
		}

		public int LicenseNumber
		{
			get { return _valid ? _licenseNumber : 0; }
		}

		public bool EvalVersion
		{
			get { return _valid && _evalVersion; }
		}

		/// <summary>
		/// Whole days from today to the expiry date; 0 without a valid licence.
		/// </summary>
		public int DayLeft
		{
			get { return _valid ? (_expiry.Date - DateTime.Today).Days : 0; }
		}

		/// <summary>
		/// A strong-name public key is a 12-byte header followed by a CryptoAPI public key blob.
		/// </summary>
		private bool VerifySignature(byte[] magic)
		{
			if (_signature == null || magic == null || magic.Length <= 12)
				return false;
			try
			{
				byte[] blob = new byte[magic.Length - 12];
				Array.Copy(magic, 12, blob, 0, blob.Length);
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				rsa.ImportCspBlob(blob);
				return rsa.VerifyData(_signedData, "SHA256", _signature);
			}
			catch (Exception ex)
			{
				BRALATIADebugLog.Log(ex.Message);
				return false;
			}
		}
	}
}
