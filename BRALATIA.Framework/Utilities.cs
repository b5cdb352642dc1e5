/*
 * Helpers shared across the framework. SafeQueue guards a Queue with a Monitor lock so threads can
 * hand objects to each other, and NameObjectCollection exposes the protected name/object store.
 * AvailableVSS builds database paths from the current user's registry. Encrytion runs one
 * CryptoAPI chain in both directions: acquire a context, create an MD5 hash object, derive an RC4
 * key from it, then transform the buffer in place. The string helpers wrap that chain with UTF-16
 * encoding and Base64.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace BRALATIA.Framework
{
	/// <summary>
	/// Summary description for SafeQueue.
	/// </summary>
	public class SafeQueue
	{
		private System.Collections.Queue _queue = null;
		public SafeQueue()
		{
			_queue = new System.Collections.Queue();
		}

        public void Enqueue(object data)
        {
            // Every access locks the inner queue object itself, so Enqueue and Dequeue from
            // different threads are serialized.
            Monitor.Enter(_queue);
            _queue.Enqueue(data);
            Monitor.Exit(_queue);
        }

        public object Dequeue()
        {
            object data = null;
            Monitor.Enter(_queue);
            // An empty queue returns null instead of throwing, so a stored null item cannot be
            // told apart from an empty queue.
            if (_queue.Count > 0)
            {
                data = _queue.Dequeue();
            }
            Monitor.Exit(_queue);
            return data;
        }
	}

    /// <summary>
    /// Summary description for NameObjectCollection.
    /// </summary>
    /// <remarks>Doesn't allow duplicate items</remarks>
    public class NameObjectCollection : System.Collections.Specialized.NameObjectCollectionBase
    {
        public void Add(string name, object data)
        {
            this.BaseAdd(name, data);
        }

        /// <summary>
        /// By name, the first entry with that key is returned, or null when none exists; the base
        /// class compares keys case-insensitively by default.
        /// </summary>
        public object Get(string name)
        {
            return this.BaseGet(name);
        }

        public object Get(int index)
        {
            return this.BaseGet(index);
        }
    }

    /// <summary>
    /// Summary description for Utilities.
    /// </summary>
    public class Utilities
    {

        public Utilities()
        {

        }

        /// <summary>
        /// AvailableVSS
        /// </summary>
        /// <returns>Returns A NameValueCollection of available VSS</returns>
        public static NameValueCollection AvailableVSS()
        {
            NameValueCollection col = new NameValueCollection();

            //HKEY_CURRENT_USER\Software\Microsoft\Sourcesafe\Databases
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Sourcesafe\Databases");
            // A missing key yields an empty collection.
            if(subKey!=null)
            {
                string[] keys = subKey.GetValueNames();
                for(int i = 0; i < keys.Length; i++)
                {
                    // Each value name is a database name and its data a directory, to which the
                    // ini file name is appended, so data C:\db gives C:\db\srcsafe.ini.
                    col.Add(keys[i], subKey.GetValue(keys[i]).ToString() + @"\srcsafe.ini");
                }
                subKey.Close();
            }

            return col;
        }
    }

    /// <summary>
    /// Summary description for Encrytion.
    /// </summary>
    public class Encrytion
    {
        private static string MS_DEF_PROV = "";
        private static uint PROV_RSA_FULL = 1;
        private static uint CRYPT_EXPORTABLE = 0x00000001; 
        private static uint CRYPT_VERIFYCONTEXT = 0xF0000000; 
        private static uint ALG_CLASS_HASH = (4 << 13);
        private static uint ALG_TYPE_ANY = (0);
        private static uint ALG_SID_MD5 = 3;
        private static uint ALG_CLASS_DATA_ENCRYPT =(3 << 13);
        private static uint ALG_TYPE_STREAM = (4 << 9);
        private static uint ALG_SID_RC4 = 1;
        /// <summary>
        /// Algorithm IDs are class, type and SID fields OR-ed together: CALG_MD5 is 0x8000 | 0 | 3
        /// = 0x8003, and CALG_RC4 is 0x6000 | 0x800 | 1 = 0x6801.
        /// </summary>
        private static uint CALG_MD5 = (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5); 
        private static uint CALG_RC4 =(ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_STREAM | ALG_SID_RC4); 

        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptDeriveKey(IntPtr hProv, uint Algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);
    
        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, bool Final,uint dwFlags, byte[] pbData, ref uint pdwDataLen, uint dwBufLen);


        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool Final,uint dwFlags, byte[] pbData, ref uint pdwDataLen);
  
        [DllImport("Advapi32.dll",CharSet=CharSet.Unicode)]
        static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        /// <summary>
        /// EncryptString
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string EncryptString(string str)
        {
            // Null and empty strings pass through unchanged; any CryptoAPI failure becomes a
            // CryptographicException.
            if (str == null || str == "") return str;
            // UTF-16 gives two bytes per character and RC4 keeps the length, so "ab" becomes 4
            // encrypted bytes and an 8-character Base64 string.
            byte[] bData = System.Text.Encoding.Unicode.GetBytes(str);

            if (!EncryptData(bData))
                throw new System.Security.Cryptography.CryptographicException("The data could not be encrypted.");

            return Convert.ToBase64String(bData,0,bData.Length);
        }

        public static string DecryptString(string data)
        {
            if (data == null || data == "") return data;
            // Invalid Base64 makes FromBase64String throw FormatException before any decryption.
            byte[] bData = Convert.FromBase64String(data);

            DecryptData(bData);

            // The decrypted bytes are read back as UTF-16, matching the encoding EncryptString
            // used.
            return System.Text.Encoding.Unicode.GetString(bData,0,bData.Length);
        }

        /// <summary>
        /// EncryptData
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool EncryptData(byte[] data)
        {
            // An empty buffer returns false without calling CryptoAPI; EncryptString's own empty
            // check keeps such input from reaching here.
            if(data.Length ==0) return false;

            IntPtr hProv=IntPtr.Zero, hHash=IntPtr.Zero, hSessionKey=IntPtr.Zero;

            // Each step runs only when the previous one succeeded, so result reports the first
            // failure. The verify-context flag needs no stored key container.
            bool result = CryptAcquireContext(ref hProv, null, MS_DEF_PROV, PROV_RSA_FULL, CRYPT_VERIFYCONTEXT);
            if (result)
                result = CryptCreateHash(hProv, CALG_MD5, IntPtr.Zero, 0, ref hHash);
            if (result)
                result = CryptDeriveKey(hProv, CALG_RC4, hHash, CRYPT_EXPORTABLE, ref hSessionKey);
            
            uint dwLen = (uint)data.Length;
            // RC4 is a stream cipher, so output length equals input length, and the buffer can be
            // encrypted in place with its own length as capacity.
            uint dwBufLen = dwLen;
            if (result)
                result = CryptEncrypt(hSessionKey, IntPtr.Zero, true, 0, data, ref dwLen, dwBufLen);
            // Only the context handle is released here, and only if acquisition produced one.
            if (hProv!=IntPtr.Zero)
                CryptReleaseContext(hProv,0);
            return result;
        }

        /// <summary>
        /// DecryptData
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool DecryptData(byte[] data)
        {
            if(data.Length ==0) return false;

            IntPtr hProv =IntPtr.Zero, hHash=IntPtr.Zero, hSessionKey =IntPtr.Zero;

            // Decryption repeats the encryption chain step for step, so it derives the same RC4
            // key.
            bool result = CryptAcquireContext(ref hProv, null, MS_DEF_PROV, PROV_RSA_FULL, CRYPT_VERIFYCONTEXT);
            if (result)
                result = CryptCreateHash(hProv, CALG_MD5, IntPtr.Zero, 0, ref hHash);
            if (result)
                result = CryptDeriveKey(hProv, CALG_RC4, hHash, CRYPT_EXPORTABLE, ref hSessionKey);
            
            uint dwLen = (uint)data.Length;
            if (result)
                result = CryptDecrypt(hSessionKey, IntPtr.Zero, true, 0, data, ref dwLen);
            if (hProv !=IntPtr.Zero)
                CryptReleaseContext(hProv,0);
            return result;
        }   
    }
}
