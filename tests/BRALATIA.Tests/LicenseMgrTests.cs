/*
 * Checks that LicenseMgr refuses a licence when the file is missing, when its signature does not
 * verify, and when no magic is handed in. A refused licence reports zero users, zero days left and
 * no evaluation flag. WriteLicense writes an otherwise well-formed licence file with the signature
 * the test gives.
 */
using System;
using System.IO;
using BRALATIA.Framework;
using Xunit;

namespace BralatiaTests
{
	public class LicenseMgrTests
	{
		static string WriteLicense(string signature)
		{
			string file = Path.Combine(TestUtil.TempDir(), "VSSActionLicense.xml");
			File.WriteAllText(file, "<license><users>5</users><evaluation>false</evaluation>" +
				"<expiry>2099-12-31</expiry><signature>" + signature + "</signature></license>");
			return file;
		}

		static void AssertRefused(LicenseMgr license)
		{
			Assert.False(license.ValidLicense);
			Assert.Equal(0, license.LicenseNumber);
			Assert.Equal(0, license.DayLeft);
			Assert.False(license.EvalVersion);
		}

		[Fact]
		public void MissingFileIsRefused()
		{
			LicenseMgr license = new LicenseMgr(Path.Combine(TestUtil.TempDir(), "none.xml"));
			// The magic of a signed assembly, as FormConfig takes it from the service program.
			license.HandleMagicToken(typeof(Assert).Assembly.Location);
			AssertRefused(license);
		}

		[Fact]
		public void SignatureThatDoesNotVerifyIsRefused()
		{
			// Guards the premise that the assembly handed in as magic has a public key.
			Assert.NotEmpty(typeof(Assert).Assembly.GetName().GetPublicKey());
			// The signature is 128 bytes not made by signing this licence, so it must fail
			// verification.
			LicenseMgr license = new LicenseMgr(WriteLicense(Convert.ToBase64String(new byte[128])));
			license.HandleMagicToken(typeof(Assert).Assembly.Location);
			AssertRefused(license);
		}

		[Fact]
		public void WellFormedLicenceWithoutMagicIsRefused()
		{
			// A well-formed file alone is refused while no magic has been handed in.
			LicenseMgr license = new LicenseMgr(WriteLicense(Convert.ToBase64String(new byte[128])));
			AssertRefused(license);
			// An unsigned program, such as the service here, has no public key to hand in.
			license.MagicArray = new byte[0];
			AssertRefused(license);
		}
	}
}
