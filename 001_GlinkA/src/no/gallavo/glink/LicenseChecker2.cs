namespace no.gallavo.glink
{
	// Checks a Glink licence file (licenses.psw) against a licence key for LocalServer.logon.
	// The verification algorithm and the keys are not in the code (issue #16), so no licence can be
	// verified and none is ever accepted: no file gives 1 (ERRNO_NOLICFILE), any file gives 3 (ERRNO_INVALID),
	// and the getters answer for no licence.
	public static class LicenseChecker2
	{
		public const int LIC_OK = 0;
		public const int LIC_NOFILE = 1;
		public const int LIC_INVALID = 3;

		private static int limit;
		private static string agent, site, platform, product, expiry, release, machineId;
		private static int version, siteLimit, customer, refnum;

		public static int LicCheck(string key, byte[] licenseData, string kitRelease)
		{
			resetReadFlags();
			if (licenseData == null || licenseData.Length == 0)
			{
				return LIC_NOFILE;
			}
			// Nothing here can prove the file was issued for this key: refuse it as invalid.
			return LIC_INVALID;
		}

		public static void resetReadFlags()
		{
			limit = version = siteLimit = customer = refnum = 0;
			agent = site = platform = product = expiry = release = machineId = null;
		}

		public static int lastLimit()
		{
			return limit;
		}

		public static string getAgent()
		{
			return agent;
		}

		public static string getSite()
		{
			return site;
		}

		public static string getPlatform()
		{
			return platform;
		}

		public static string getProduct()
		{
			return product;
		}

		public static string getExpiry()
		{
			return expiry;
		}

		public static string getRelease()
		{
			return release;
		}

		public static string getLicMachineid()
		{
			return machineId;
		}

		public static int getVersion()
		{
			return version;
		}

		public static int getSiteLimit()
		{
			return siteLimit;
		}

		public static int getCustomer()
		{
			return customer;
		}

		public static int getRefnum()
		{
			return refnum;
		}
	}
}
