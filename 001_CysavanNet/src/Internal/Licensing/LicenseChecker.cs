/*
 * Decides whether the installed license is acceptable and shows a dialog when it is not, running
 * at most once every 180 seconds. Check reads a license value and a host-key value from the local
 * machine registry through ReadRegistry. If either is missing, it opens a write handle with
 * EncryptedFileWriter. When that fails, a license dialog appears; when it succeeds,
 * LicenseMessageListener is started and a message with this computer's name is written. Otherwise
 * LicenseValidator checks the signature, the expiry date and a maintenance date in turn. At
 * Runtime level, most failures end the application with Application.Exit, while DesignTime only
 * shows the dialog.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Cysavan.Net.Internal.Licensing
{
	internal sealed class LicenseChecker
	{
		/// <summary>
		/// Created on first access to Instance and kept for the life of the process.
		/// </summary>
		private static LicenseChecker instance;

		/// <summary>
		/// MinValue makes the first call always run, because now minus MinValue is far more than
		/// 180 seconds.
		/// </summary>
		private DateTime lastCheck = DateTime.MinValue;

		private LicenseChecker()
		{
		}

		public static LicenseChecker Instance
		{
			get
			{
				if (LicenseChecker.instance == null)
				{
					LicenseChecker.instance = new LicenseChecker();
				}

				return LicenseChecker.instance;
			}
		}

		internal void Check(DebugLevel level)
		{
			DateTime now = DateTime.UtcNow;

			// The check is skipped if the last one was under 180 seconds ago, and it runs again if
			// the clock moved backwards. Example: after a check at 10:00:00, a call at 10:02:00
			// (120 s) does nothing, and one at 10:03:01 runs.
			if (now < this.lastCheck || now - this.lastCheck > TimeSpan.FromSeconds(180))
			{
				// The timestamp is updated before any check. A dialog or early return therefore
				// still counts as a check, and it is not repeated within the window.
				this.lastCheck = now;

                // At Runtime level, a debug-time license reported by
                // LicenseManager.HasDebugTimeLicense skips every check; other levels always go on
                // to the next test.
                if (!object.Equals(level, DebugLevel.Runtime) || !LicenseManager.HasDebugTimeLicense())
                {
                    // Only DesignTime and Runtime do any work; any other level passes through
                    // silently.
                    if (object.Equals(level, DebugLevel.DesignTime) || object.Equals(level, DebugLevel.Runtime))
                    {
                        string licenseSeed, hostKeySeed;
                        ReadRegistry(out licenseSeed, out hostKeySeed);

                        // A missing or empty value in either registry entry counts as no license
                        // installed.
                        if (String.IsNullOrEmpty(licenseSeed) || String.IsNullOrEmpty(hostKeySeed))
                        {
                            // The write handle is released at the end of this block, whichever
                            // branch runs.
                            using (EncryptedFileWriter pipe = new EncryptedFileWriter(StringDecryptor.Decrypt(new byte[] { 158, 60, 23, 131, 140, 114, 157, 190, 161, 174, 175, 246, 205, 70, 34, 139, 245, 56, 207, 110, 81, 80, 238, 165 })))
                            {
                                if (!pipe.IsOpen)
                                {
                                    Internal.a_b.LicenseDialog dlg = new Internal.a_b.LicenseDialog();
                                    dlg.Message1 = StringDecryptor.Decrypt(new byte[] { });
                                    dlg.Message2 = StringDecryptor.Decrypt(new byte[] { });
                                    dlg.ShowDialog();

                                    if (object.Equals(level, DebugLevel.Runtime))
                                    {
                                        Application.Exit();
                                    }
                                }
                                else
                                {
                                    // The listener is started before the message is written, and
                                    // the message is a decrypted prefix, the computer name (empty
                                    // if null) and a decrypted suffix.
                                    LicenseMessageListener.EnsureStarted();

                                    StringBuilder builder = new StringBuilder();
                                    builder.Append(StringDecryptor.Decrypt(new byte[] { 90, 43, 128, 113, 53, 93, 212, 236, 4, 162, 87, 212, 220, 98, 223, 104 }));
                                    builder.Append(SystemInformation.ComputerName ?? String.Empty);
                                    builder.Append(StringDecryptor.Decrypt(new byte[] { 102, 233, 72, 141, 85, 50, 146, 203 }));
                                    pipe.WriteEncrypted(builder.ToString());
                                }
                            }

                            // The missing-license path never reaches the signature or expiry
                            // checks.
                            return;
                        }
                        else if (!LicenseValidator.VerifyLicenseSignature(licenseSeed, hostKeySeed))
                        {
                            // A license whose signature does not match the host key gets a dialog
                            // that shows the license value itself.
                            Internal.a_b.LicenseDialog dlg = new Internal.a_b.LicenseDialog();
                            dlg.Message1 = StringDecryptor.Decrypt(new byte[] { });
                            dlg.Message2 = String.Format(StringDecryptor.Decrypt(new byte[] { 6, 181, 6, 102, 243, 214, 143, 9, 209, 41, 1, 38, 146, 95, 102, 162 }), licenseSeed);
                            dlg.ShowDialog();

                            if (object.Equals(level, DebugLevel.Runtime))
                            {
                                Application.Exit();
                            }

                            return;
                        }
                        else
                        {
                            // A null expiry means the license has no expiry date. The comparison
                            // uses local time, while the throttle above uses UTC.
                            DateTime? expireDate = LicenseValidator.ParseExpiry(licenseSeed);
                            if (expireDate != null && DateTime.Now > expireDate.Value)
                            {
                                Internal.a_b.ExpiredLicenseDlg dlg = new Internal.a_b.ExpiredLicenseDlg();
                                dlg.Message = String.Format(StringDecryptor.Decrypt(new byte[] { 6, 181, 6, 102, 243, 214, 143, 9, 209, 41, 1, 38, 146, 95, 102, 162 }), licenseSeed);
                                dlg.ShowDialog();
                                // An expired license shows its dialog and returns without calling
                                // Application.Exit, even at Runtime level.
                                return;
                            }

                            DateTime? ed = LicenseValidator.ParseMaintenanceExpiry(licenseSeed);
                            if (ed != null)
                            {
                                string text = BabelEncrypt.DecryptString("", 61624).Trim();
                                // The decrypted text must split on '-' into exactly three
                                // integers, read as year, month and day; any other shape skips the
                                // maintenance check.
                                string[] year = text.Split(new char[] { '-' });

                                int expire_year, expire_month, expire_day;
                                if (year.Length == 3 &&
                                    int.TryParse(year[0], NumberStyles.Number, CultureInfo.InvariantCulture, out expire_year) &&
                                    int.TryParse(year[1], NumberStyles.Number, CultureInfo.InvariantCulture, out expire_month) &&
                                    int.TryParse(year[2], NumberStyles.Number, CultureInfo.InvariantCulture, out expire_day))
                                {
                                    // The time is fixed at 01:00. A month or day out of range
                                    // throws ArgumentOutOfRangeException here, and nothing in
                                    // Check catches it.
                                    DateTime temp = new DateTime(expire_year, expire_month, expire_day, 1, 0, 0);
                                    // The dialog appears only when that date is later than the
                                    // maintenance expiry parsed from the license.
                                    if (temp > ed.Value)
                                    {
                                        Internal.a_b.LicenseDialog dlg = new Internal.a_b.LicenseDialog();
                                        dlg.Message1 = String.Format(StringDecryptor.Decrypt(new byte[] { }), BabelEncrypt.DecryptString("", 60446));
                                        dlg.Message2 = String.Format(StringDecryptor.Decrypt(new byte[] { }));
                                        dlg.ShowDialog();

                                        if (object.Equals(level, DebugLevel.Runtime))
                                        {
                                            Application.Exit();
                                        }

                                        return;
                                    }
                                }
                            }

                            // Developer-level licenses also start the mailslot listener, just as
                            // the missing-license path does.
                            if (object.Equals(LicenseLevel.Developer, LicenseValidator.ParseLicenseLevel(licenseSeed)))
                            {
                                LicenseMessageListener.EnsureStarted();
                            }

                            LicenseValidator.CheckLicenseRegistry(false);
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Returns null for a missing key, subkey or value, and also for a value that is not a
		/// string, because of the "as" cast. Any exception gives empty strings instead. Check
		/// treats null and empty the same way.
		/// </summary>
		internal static void ReadRegistry(out string licenseSeed, out string hostKeySeed)
		{
			try
			{
				using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringDecryptor.Decrypt(new byte[] { 98, 208, 68, 233, 19, 75, 85, 14, 56, 69, 128, 166, 33, 108, 34, 215 })))
				{
					using (RegistryKey sub = key != null ? key.OpenSubKey(StringDecryptor.Decrypt(new byte[] { 82, 126, 72, 172, 185, 80, 154, 249 })) : null)
					{
						licenseSeed = sub != null ? sub.GetValue(StringDecryptor.Decrypt(new byte[] { 165, 162, 59, 186, 179, 196, 244, 90, 255, 209, 230, 89, 238, 214, 152, 146 })) as string : null;
						hostKeySeed = sub != null ? sub.GetValue(StringDecryptor.Decrypt(new byte[] { 165, 162, 59, 186, 179, 196, 244, 90, 18, 200, 148, 148, 85, 215, 7, 48 })) as string : null;
					}
				}
			}
			catch
			{
				licenseSeed = String.Empty;
				hostKeySeed = String.Empty;
			}
		}
	}
}
