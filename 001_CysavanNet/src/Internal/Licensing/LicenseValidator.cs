// VerifyLicenseSignature is a stand-in: a licence signature can only be checked with the maker's key,
// which this code does not hold, so it refuses every licence. Nothing here grants a licence.
using System;
using System.Globalization;

namespace Cysavan.Net.Internal.Licensing
{
	/// <summary>
	/// Reads the parts of a licence string: parts are separated by ';', the first names the licence level,
	/// dates are written year-month-day.
	/// </summary>
	internal static class LicenseValidator
	{
		private const string MaintenanceLabel = "Maintenance";

		/// <summary>
		/// Stand-in: refuses every licence, since the signature can not be checked without the maker's key.
		/// </summary>
		internal static bool VerifyLicenseSignature(string license, string key)
		{
			return false;
		}

		internal static DateTime? ParseExpiry(string license)
		{
			return LicenseManager.ParseExpiryDate(license);
		}

		/// <summary>
		/// Gets the date of the part that starts with "Maintenance", as in "Maintenance: 2011-12-31", or null.
		/// </summary>
		internal static DateTime? ParseMaintenanceExpiry(string license)
		{
			if (!string.IsNullOrEmpty(license))
			{
				foreach (string part in license.Split(new char[] { ';' }))
				{
					string text = part.Trim();
					if (text.StartsWith(MaintenanceLabel, StringComparison.OrdinalIgnoreCase))
					{
						string[] dts = text.Substring(MaintenanceLabel.Length).Trim(' ', ':').Split(new char[] { '-' });
						int yr, mth, dt;
						if (dts.Length == 3 && int.TryParse(dts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out yr) && int.TryParse(dts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out mth) && int.TryParse(dts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out dt))
						{
							try
							{
								return new DateTime(yr, mth, dt, 23, 59, 59);
							}
							catch (ArgumentOutOfRangeException)
							{
								return null;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the level named in the first part of the licence, or null.
		/// </summary>
		internal static LicenseLevel? ParseLicenseLevel(string license)
		{
			if (!string.IsNullOrEmpty(license))
			{
				string first = license.Split(new char[] { ';' })[0];
				foreach (LicenseLevel level in Enum.GetValues(typeof(LicenseLevel)))
				{
					if (first.IndexOf(level.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
						return level;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks the licence stored in the registry when <paramref name="showDialog"/> is true: a stored licence
		/// that does not verify, or has expired, is reported in a dialog. Nothing is granted either way.
		/// </summary>
		internal static void CheckLicenseRegistry(bool showDialog)
		{
			if (!showDialog)
				return;
			string license, key;
			LicenseManager.ReadRegistryLicense(out license, out key);
			if (string.IsNullOrEmpty(license))
				return;
			if (!VerifyLicenseSignature(license, key))
			{
				new Cysavan.Net.Internal.a_b.LicenseDialog()
				{
					Message1 = "The licence stored in the registry could not be verified.",
					Message2 = license
				}.ShowDialog();
			}
			else
			{
				DateTime? expiry = ParseExpiry(license);
				if (expiry != null && DateTime.Now > expiry.Value)
					new Cysavan.Net.Internal.a_b.ExpiredLicenseDlg() { Message = license }.ShowDialog();
			}
		}
	}
}
