/*
 * Decides whether the running process holds an acceptable license and stores the outcome on the
 * instance returned by Current, where GetLicenseKey and GetStatusMessage read it. ValidateLicense
 * runs its checks only when 180 seconds have passed since the last run or the clock has moved
 * back. It accepts a debug-time attribute license for DebugTime calls, otherwise a registry pair
 * chosen by ReadRegistryLicense, and otherwise an attribute license from FindAssemblyLicense. Each
 * source is checked for signature, expiry and build date, and a failing check shows a dialog and
 * sets licenseKey. The registry reader and HasDebugTimeLicense catch exceptions and return empty
 * or false instead.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
namespace Cysavan.Net.Internal.Licensing {
    internal sealed class LicenseManager {
        /// <summary>
        /// Created on the first read of Current and returned by every later read, so the license
        /// fields below are shared by all callers in the process.
        /// </summary>
        private static LicenseManager instance;
        /// <summary>
        /// Changed only by AcquireUsage and ReleaseUsage; nothing in this class reads it.
        /// </summary>
        private int usageCount;
        /// <summary>
        /// Starts empty, and ValidateLicense assigns it only on branches that also show a license
        /// dialog. While it is empty, GetLicenseKey returns the listener's expired text instead.
        /// </summary>
        private string licenseKey = string.Empty;
        /// <summary>
        /// Set only on the assembly-attribute path, once that license has passed its expiry and
        /// build-date checks.
        /// </summary>
        private string statusMessage = string.Empty;

        public static LicenseManager Current {get {
                if (instance == null)
                    instance = new LicenseManager();
                return instance;
            }}

        /// <summary>
        /// Static, unlike the result fields, so the 180-second throttle is per process. Starting at
        /// MinValue makes the first call's difference far larger than 180 seconds, so that call
        /// always runs the checks.
        /// </summary>
        private static DateTime lastCheckTime = DateTime.MinValue;

        /// <summary>
        /// Reports the key recorded by the last failing check, or the listener's expired text when
        /// none has been recorded.
        /// </summary>
        internal string GetLicenseKey()
        {
            if (string.IsNullOrEmpty(licenseKey))
                return LicenseMessageListener.GetExpiredText();
            return licenseKey;
        }

        internal string GetStatusMessage()
        {
            return statusMessage;
        }

        /// <summary>
        /// Runs the whole license decision for the given level. It returns early after the first
        /// failing check that shows a dialog, so later checks in the same pass are skipped.
        /// </summary>
        internal void ValidateLicense(DebugLevel sec)
        {
            // Placed before the throttle, so a RunTime call starts the listener even when the
            // checks themselves are skipped.
            if (sec == DebugLevel.RunTime)
                LicenseMessageListener.EnsureStarted();
            DateTime now = DateTime.UtcNow;
            // Example: a check at t=0 and a call at t=120s is skipped, and a call at t=181s runs.
            // The now < lastCheckTime clause makes a clock set backwards run the checks at once,
            // because otherwise the negative difference would block them until the clock caught
            // up.
            if (now < lastCheckTime || ((TimeSpan)(now - lastCheckTime)) > TimeSpan.FromSeconds(180))
            {
                // Stamped before any check, so a pass that returns early or shows a dialog still
                // counts toward the next 180-second wait.
                lastCheckTime = now;
                // Only a DebugTime call with a verified, unexpired debug-time attribute skips the
                // checks. Every other level goes on, and HasDebugTimeLicense is not even called
                // for those levels.
                if (!object.Equals(sec, DebugLevel.DebugTime) || !HasDebugTimeLicense())
                {
                    {
                        // Levels other than RunTime and DebugTime stop here, after only updating
                        // the timestamp.
                        if (object.Equals(sec, DebugLevel.RunTime) || object.Equals(sec, DebugLevel.DebugTime))
                        {
                            string localMachine;
                            string currentUser;
                            // Fills the two values from whichever registry pair
                            // ReadRegistryLicense prefers. Both come back empty when the key is
                            // absent or reading it throws.
                            ReadRegistryLicense(out localMachine, out currentUser);
                            // The registry path at the else below is taken as soon as either value
                            // is non-empty. The assembly attribute is consulted only when both are
                            // empty.
                            if (string.IsNullOrEmpty(localMachine) && string.IsNullOrEmpty(currentUser))
                            {
                                string byStatic = FindAssemblyLicense();
                                if (string.IsNullOrEmpty(byStatic))
                                {
                                    // No registry or attribute license was found. The outcome
                                    // depends on whether the encrypted writer opens: if it does
                                    // not, a dialog is shown; if it does, a record is written.
                                    using (EncryptedFileWriter user = new EncryptedFileWriter(StringDecryptor.Decrypt(new byte[]{158, 60, 23, 131, 140, 114, 157, 190, 161, 174, 175, 246, 205, 70, 34, 139, 245, 56, 207, 110, 81, 80, 238, 165})))
                                    {
                                        // The writer could not be opened, so the user gets the
                                        // license dialog and licenseKey is recorded.
                                        if (!user.IsOpen)
                                        {
                                            new Cysavan.Net.Internal.a_b.LicenseDialog()
                                            {
                                                Message1 = StringDecryptor.Decrypt(new byte[]{}),
                                                Message2 = StringDecryptor.Decrypt(new byte[]{})
                                            }.ShowDialog();
                                            licenseKey = StringDecryptor.Decrypt(new byte[]{});
                                        }
                                        else
                                        {
                                            LicenseMessageListener.EnsureStarted();
                                            StringBuilder sb = new StringBuilder();
                                            sb.Append(StringDecryptor.Decrypt(new byte[]{205, 123, 193, 46, 212, 236, 48, 74, 209, 130, 7, 45, 115, 215, 240, 243}));
                                            // A null ComputerName is written as empty text, so the
                                            // record always keeps its fixed prefix and suffix
                                            // around it.
                                            sb.Append(SystemInformation.ComputerName ?? string.Empty);
                                            sb.Append(StringDecryptor.Decrypt(new byte[]{102, 233, 72, 141, 85, 50, 146, 203}));
                                            user.WriteEncrypted(sb.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    // A null expiry means the attribute license carries no end
                                    // date and skips this check. DateTime.Now is local time,
                                    // unlike the UtcNow used for the throttle.
                                    DateTime? expiryDate = LicenseValidator.ParseExpiry(byStatic);
                                    if (expiryDate != null && DateTime.Now > expiryDate.Value)
                                    {
                                        Cysavan.Net.Internal.a_b.ExpiredLicenseDlg dlg = new Cysavan.Net.Internal.a_b.ExpiredLicenseDlg();
                                        dlg.ShowDialog();
                                        licenseKey = StringDecryptor.Decrypt(new byte[]{});
                                    }
                                    else
                                    {
                                        // The maintenance date is compared with the build date
                                        // below. A null maintenance date skips that comparison.
                                        DateTime? maintenanceExpiry = LicenseValidator.ParseMaintenanceExpiry(byStatic);
                                        if (maintenanceExpiry != null)
                                        {
                                            // The build date must be three integer parts joined by
                                            // '-', read with the invariant culture. Any other
                                            // shape skips the maintenance check silently rather
                                            // than failing.
                                            string buildDate = BabelEncrypt.DecryptString("", 0xf0b8).Trim();
                                            string[] buildParts = buildDate.Split(new char[]{'-'});
                                            int year, month, day;
                                            if (buildParts.Length == 3 && int.TryParse(buildParts[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out year) && int.TryParse(buildParts[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out month) && int.TryParse(buildParts[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out day))
                                            {
                                                // The build moment is taken as 01:00 on the build
                                                // day. A maintenance expiry earlier than that moment
                                                // rejects the build.
                                                DateTime dte = new DateTime(year, month, day, 1, 0, 0);
                                                if (dte > maintenanceExpiry)
                                                {
                                                    new Cysavan.Net.Internal.a_b.LicenseDialog()
                                                    {
                                                        Message1 = string.Format(StringDecryptor.Decrypt(new byte[]{}), BabelEncrypt.DecryptString("", 0xec1e)),
                                                        Message2 = string.Format(StringDecryptor.Decrypt(new byte[]{}))
                                                    }.ShowDialog();
                                                    // Returning here leaves statusMessage unchanged, so
                                                    // a build newer than the maintenance period never
                                                    // gets the status text.
                                                    licenseKey = string.Format(StringDecryptor.Decrypt(new byte[]{}), BabelEncrypt.DecryptString("", 0xec1e));
                                                    return;
                                                }
                                            }
                                        }

                                        // Base status text. The bracketed detail from the
                                        // license's second field is appended to it when present.
                                        string message = BabelEncrypt.DecryptString("", 0xf70b);
                                        {
                                            // Fields are ';'-separated. With fewer than two
                                            // fields, the base message is stored unchanged.
                                            string[] parts = byStatic.Split(new char[]{';'});
                                            if (parts.Length >= 2)
                                            {
                                                // Everything from the first '[' in the second field
                                                // is kept, then two fixed tokens are removed and the
                                                // result is trimmed. For example, a field
                                                // "owner[tag" yields "[tag" before the removals.
                                                int indexOfMac = parts[1].IndexOf('[');
                                                if (indexOfMac >= 0)
                                                {
                                                    string mac = parts[1].Substring(indexOfMac);
                                                    mac = mac.Replace(BabelEncrypt.DecryptString("", 0xf082), string.Empty);
                                                    mac = mac.Replace(BabelEncrypt.DecryptString("", 0xeb02), string.Empty);
                                                    mac = mac.Trim();
                                                    if (!string.IsNullOrEmpty(mac))
                                                    {
                                                        // The cleaned detail is formatted into a suffix only
                                                        // when something remains after trimming.
                                                        string macText = string.Format(BabelEncrypt.DecryptString("", 0xf1b4), mac);
                                                        message += macText;
                                                    }
                                                }
                                            }
                                            // Reached for every attribute license that passes the
                                            // expiry and build-date checks, with or without the
                                            // appended detail.
                                            statusMessage = message;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The registry pair must pass signature verification before it is
                                // checked for expiry. A failing pair shows a dialog that quotes
                                // the license text and records licenseKey.
                                if (!LicenseValidator.VerifyLicenseSignature(localMachine, currentUser))
                                {
                                    new Cysavan.Net.Internal.a_b.LicenseDialog()
                                    {
                                        Message1 = StringDecryptor.Decrypt(new byte[]{}),
                                        Message2 = string.Format(StringDecryptor.Decrypt(new byte[]{6, 181, 6, 102, 243, 214, 143, 9, 209, 41, 1, 38, 146, 95, 102, 162}), localMachine)
                                    }.ShowDialog();
                                    licenseKey = StringDecryptor.Decrypt(new byte[]{});
                                }
                                else
                                {
                                    // A registry license with an end date is rejected once local
                                    // time passes it. One without an end date starts the listener
                                    // only when its parsed level is Evaluation.
                                    DateTime? expiryDate = LicenseValidator.ParseExpiry(localMachine);
                                    if (expiryDate != null)
                                    {
                                        if (DateTime.Now > expiryDate.Value)
                                        {
                                            new Cysavan.Net.Internal.a_b.ExpiredLicenseDlg()
                                            {
                                                Message = string.Format(StringDecryptor.Decrypt(new byte[]{6, 181, 6, 102, 243, 214, 143, 9, 209, 41, 1, 38, 146, 95, 102, 162}), localMachine)
                                            }.ShowDialog();
                                            licenseKey = StringDecryptor.Decrypt(new byte[]{});
                                            return;
                                        }
                                    }
                                    else if (object.Equals(LicenseLevel.Evaluation, LicenseValidator.ParseLicenseLevel(localMachine)))
                                        LicenseMessageListener.EnsureStarted();

                                    // Entries are expected as "name|year-month-day". The name is
                                    // matched against the registry secret, and the date sets a
                                    // maintenance limit for that secret.
                                    string[] actualValidLicensesList = new string[]{
BabelEncrypt.DecryptString("", 0xf453),
BabelEncrypt.DecryptString("", 0xec4a),
BabelEncrypt.DecryptString("", 0xe7fb),
BabelEncrypt.DecryptString("", 0xea4d),
BabelEncrypt.DecryptString("", 0xe8bd),
BabelEncrypt.DecryptString("", 0xe032),
BabelEncrypt.DecryptString("", 0xf74d),
BabelEncrypt.DecryptString("", 0xec4b),
BabelEncrypt.DecryptString("", 0xee5a),
BabelEncrypt.DecryptString("", 0xf3c1),
BabelEncrypt.DecryptString("", 0xe994),
BabelEncrypt.DecryptString("", 0xf3e8),
BabelEncrypt.DecryptString("", 0xef16),
BabelEncrypt.DecryptString("", 0xea75),
BabelEncrypt.DecryptString("", 0xf400),
BabelEncrypt.DecryptString("", 0xf043),
BabelEncrypt.DecryptString("", 0xf6f2),
BabelEncrypt.DecryptString("", 0xe0a4),
BabelEncrypt.DecryptString("", 0xf717),
BabelEncrypt.DecryptString("", 0xecb0),
BabelEncrypt.DecryptString("", 0xeb21),
BabelEncrypt.DecryptString("", 0xea07),
BabelEncrypt.DecryptString("", 0xf243),
BabelEncrypt.DecryptString("", 0xe2d1),
BabelEncrypt.DecryptString("", 0xf8ed),
BabelEncrypt.DecryptString("", 0xe55b),
BabelEncrypt.DecryptString("", 0xe1ad),
BabelEncrypt.DecryptString("", 0xf760),
BabelEncrypt.DecryptString("", 0xf619),
BabelEncrypt.DecryptString("", 0xe3e1),
BabelEncrypt.DecryptString("", 0xe8cf),
BabelEncrypt.DecryptString("", 0xecb1),
BabelEncrypt.DecryptString("", 0xe129),
BabelEncrypt.DecryptString("", 0xe473),
BabelEncrypt.DecryptString("", 0xf813),
BabelEncrypt.DecryptString("", 0xe0f8),
BabelEncrypt.DecryptString("", 0xf11f),
BabelEncrypt.DecryptString("", 0xf84d),
BabelEncrypt.DecryptString("", 0xeec3),
BabelEncrypt.DecryptString("", 0xf756),
BabelEncrypt.DecryptString("", 0xe9db),
BabelEncrypt.DecryptString("", 0xe21b),
BabelEncrypt.DecryptString("", 0xe1b3),
BabelEncrypt.DecryptString("", 0xea28),
BabelEncrypt.DecryptString("", 0xe3c0),
BabelEncrypt.DecryptString("", 0xe837),
BabelEncrypt.DecryptString("", 0xf4a2),
BabelEncrypt.DecryptString("", 0xf44b),
BabelEncrypt.DecryptString("", 0xe4c3),
BabelEncrypt.DecryptString("", 0xe074),
BabelEncrypt.DecryptString("", 0xee2a),
BabelEncrypt.DecryptString("", 0xf667),
BabelEncrypt.DecryptString("", 0xf269),
BabelEncrypt.DecryptString("", 0xf751),
BabelEncrypt.DecryptString("", 0xe692),
BabelEncrypt.DecryptString("", 0xea4b),
BabelEncrypt.DecryptString("", 0xf306),
BabelEncrypt.DecryptString("", 0xe529),
BabelEncrypt.DecryptString("", 0xea5e),
BabelEncrypt.DecryptString("", 0xe362),
BabelEncrypt.DecryptString("", 0xf784),
};
                                    // Remains null unless some entry matches, and in that case the
                                    // license's own maintenance expiry is used below.
                                    DateTime? dexp;
                                    dexp = null;
                                    // The first matching entry with a parsable date wins. Entries
                                    // without exactly one '|', or with a date that fails to parse,
                                    // are passed over.
                                    foreach (string password in actualValidLicensesList)
                                    {
                                        string[] arr = password.Trim().Split(new char[] { '|' });
                                        // The names are compared trimmed and case-insensitively.
                                        // For example, " Abc " matches "abc".
                                        if (arr.Length == 2 && String.Compare(arr[0].Trim(), currentUser.Trim(), true) == 0)
                                        {
                                            string[] dateSegms = arr[1].Split(new char[] { '-' });
                                            int year, month, day;
                                            if (dateSegms.Length == 3 && int.TryParse(dateSegms[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out year) && int.TryParse(dateSegms[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out month) &&
                                                int.TryParse(dateSegms[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out day))
                                            {
                                                // The limit runs 367 days past the listed date, so a
                                                // build dated 366 days after that date still passes
                                                // the check below.
                                                dexp = new DateTime(year, month, day) + TimeSpan.FromDays(367);
                                                break;
                                            }
                                        }
                                    }
                                    // Only when no listed entry matched does the registry
                                    // license's own maintenance expiry apply. If both are null,
                                    // the build-date check is skipped.
                                    if (dexp == null)
                                        dexp = LicenseValidator.ParseMaintenanceExpiry(localMachine);
                                    if (dexp != null)
                                    {
                                        // Same build-date rule as on the attribute path: the build
                                        // moment is 01:00 on that day, and an unparsable build
                                        // date skips the check.
                                        string buildDate = BabelEncrypt.DecryptString("", 0xf0b8).Trim();
                                        string[] buildParts = buildDate.Split(new char[] { '-' });
                                        int year, month, day;
                                        if (buildParts.Length == 3 && int.TryParse(buildParts[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out year) && int.TryParse(buildParts[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out month) && int.TryParse(buildParts[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out day))
                                        {
                                            DateTime dte = new DateTime(year, month, day, 1, 0, 0);
                                            if (dte > dexp)
                                            {
                                                new Cysavan.Net.Internal.a_b.LicenseDialog()
                                                {
                                                    Message1 = string.Format(StringDecryptor.Decrypt(new byte[]{}), BabelEncrypt.DecryptString("", 0xec1e)),
                                                    Message2 = string.Format(StringDecryptor.Decrypt(new byte[]{})) 
                                                }.ShowDialog();
                                                licenseKey = string.Format(StringDecryptor.Decrypt(new byte[]{}), BabelEncrypt.DecryptString("", 0xec1e));
                                                return;
                                            }
                                        }
                                    }
                                    // Reached only when the registry license passed its signature,
                                    // expiry and build-date checks.
                                    LicenseValidator.CheckLicenseRegistry(false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every loaded assembly for debug-time attributes. An attribute counts only if its
        /// first ';' field contains a fixed marker, its signature verifies, and it has no expiry or
        /// an expiry still ahead. Any exception makes the result false.
        /// </summary>
        internal static bool HasDebugTimeLicense()
        {
            bool ret = false;
            try
            {
                foreach (Assembly assmy in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // The false argument means only attributes declared directly on each assembly
                    // are read.
                    NetGridDebugTimeLicenseAttribute[] attrs = (NetGridDebugTimeLicenseAttribute[])assmy.GetCustomAttributes(typeof(NetGridDebugTimeLicenseAttribute), false);
                    foreach (NetGridDebugTimeLicenseAttribute attr in attrs)
                    {
                        string lic = attr.License;
                        string key = attr.Key;
                        if (!string.IsNullOrEmpty(lic))
                        {
                            string[] licArr = lic.Split(new char[] { ';' });
                            if (licArr.Length > 0 && licArr[0].Trim().Contains(BabelEncrypt.DecryptString("", 0xf8ec)) && LicenseValidator.VerifyLicenseSignature(lic, key))
                            {
                                DateTime? licExpDt = ParseExpiryDate(lic);
                                // A null expiry counts as unlimited. An expired attribute ends
                                // only the inner loop, so with ret still false the scan moves on,
                                // and a later assembly can still return true.
                                if (licExpDt != null && licExpDt <= DateTime.Now)
                                    break;
                                ret = true;
                                break;
                            }
                        }
                    }
                    if (ret)
                        break;
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Increments and decrements the counter with no locking or lower bound.
        /// </summary>
        internal void AcquireUsage()
        {
            usageCount++;
        }

        internal void ReleaseUsage()
        {
            usageCount--;
        }
        /// <summary>
        /// Reads two candidate (license, key) pairs from one LocalMachine subkey and returns the
        /// preferred pair through the out values. The first pair is kept unless one of the rules
        /// below switches to the second, including when neither pair verifies.
        /// </summary>
        internal static void ReadRegistryLicense(out string localMachine, out string currentUser)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey objRoot = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringDecryptor.Decrypt(new byte[]{98, 208, 68, 233, 19, 75, 85, 14, 56, 69, 128, 166, 33, 108, 34, 215})))
                using (Microsoft.Win32.RegistryKey objLicDir = objRoot != null ? objRoot.OpenSubKey(StringDecryptor.Decrypt(new byte[]{82, 126, 72, 172, 185, 80, 154, 249})) : null)
                {
                    localMachine = objLicDir != null ? objLicDir.GetValue(StringDecryptor.Decrypt(new byte[]{172, 183, 36, 36, 20, 223, 223, 184, 158, 37, 141, 215, 13, 172, 164, 197})) as string : null;
                    currentUser = objLicDir != null ? objLicDir.GetValue(StringDecryptor.Decrypt(new byte[]{54, 193, 41, 164, 40, 143, 18, 33, 233, 208, 80, 242, 183, 145, 123, 63})) as string : null;
                    string currUser = objLicDir != null ? objLicDir.GetValue(StringDecryptor.Decrypt(new byte[]{165, 162, 59, 186, 179, 196, 244, 90, 255, 209, 230, 89, 238, 214, 152, 146})) as string : null;
                    string localMx = objLicDir != null ? objLicDir.GetValue(StringDecryptor.Decrypt(new byte[]{165, 162, 59, 186, 179, 196, 244, 90, 18, 200, 148, 148, 85, 215, 7, 48})) as string : null;

                    // When the first pair is entirely empty and the second is complete, the second
                    // pair is taken without checking its signature.
                    if (string.IsNullOrEmpty(currentUser) && string.IsNullOrEmpty(localMachine) && !string.IsNullOrEmpty(localMx) && !string.IsNullOrEmpty(currUser))
                    {
                        localMachine = currUser;
                        currentUser = localMx;
                    }
                    else
                    {
                        // Both pairs are verified. Switching happens only when the second pair
                        // verifies and the first either fails or loses on dates.
                        bool bCU = LicenseValidator.VerifyLicenseSignature(localMachine, currentUser);
                        bool bLM = LicenseValidator.VerifyLicenseSignature(currUser, localMx);
                        if (!bCU && bLM)
                        {
                            localMachine = currUser;
                            currentUser = localMx;
                        }
                        else if (bCU && bLM)
                        {
                            DateTime? cucheckDate = LicenseValidator.ParseExpiry(localMachine);
                            DateTime? lmcheckDate = LicenseValidator.ParseExpiry(currUser);
                            // With both pairs valid, a first pair with an end date loses to a
                            // second without one. When both have end dates, the later date wins.
                            if (cucheckDate != null && lmcheckDate == null)
                            {
                                localMachine = currUser;
                                currentUser = localMx;
                            }
                            else if (cucheckDate != null)
                            {
                                // For example, if the first expiry is earlier than the second, the
                                // second pair is returned. Equal dates keep the first pair.
                                if (cucheckDate < lmcheckDate)
                                {
                                    localMachine = currUser;
                                    currentUser = localMx;
                                }
                            }
                            else
                            {
                                // Reached whenever the first pair has no end date. The same rule
                                // is then applied to maintenance expiries: no date beats a date,
                                // and a later date beats an earlier one.
                                cucheckDate = LicenseValidator.ParseMaintenanceExpiry(localMachine);
                                lmcheckDate = LicenseValidator.ParseMaintenanceExpiry(currUser);
                                if (cucheckDate != null && lmcheckDate == null)
                                {
                                    localMachine = currUser;
                                    currentUser = localMx;
                                }
                                else if (cucheckDate != null && cucheckDate < lmcheckDate)
                                {
                                    localMachine = currUser;
                                    currentUser = localMx;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any registry or parsing exception yields two empty strings. ValidateLicense then
                // treats that as no registry license and falls back to the assembly attribute.
                localMachine = string.Empty;
                currentUser = string.Empty;
            }
        }

        /// <summary>
        /// Reads the registry again on each call and returns the preferred license text without
        /// verifying it.
        /// </summary>
        internal static string GetRegisteredKey()
        {
            string localMachine, currentUser;
            ReadRegistryLicense(out localMachine, out currentUser);
            return localMachine;
        }

        /// <summary>
        /// Reads the registry again on each call and returns the key that goes with the preferred
        /// license.
        /// </summary>
        internal static string GetRegisteredSecret()
        {
            string localMachine, currentUser;
            ReadRegistryLicense(out localMachine, out currentUser);
            return currentUser;
        }

        /// <summary>
        /// Returns the license from the first assembly whose first license attribute verifies, or
        /// empty when none does. Only index 0 of each assembly's attributes is examined.
        /// </summary>
        internal string FindAssemblyLicense()
        {
            string license = string.Empty;
            foreach (Assembly assmy in AppDomain.CurrentDomain.GetAssemblies())
            {
                NetGridLicenseAttribute[] attrs = (NetGridLicenseAttribute[])assmy.GetCustomAttributes(typeof(NetGridLicenseAttribute), false);
                if (attrs.Length > 0)
                {
                    string lic = attrs[0].License;
                    string key = attrs[0].Key;
                    if (LicenseValidator.VerifyLicenseSignature(lic, key))
                    {
                        license = lic;
                        break;
                    }
                }
            }

            return license;
        }

        /// <summary>
        /// Returns the preferred registry license only when its signature verifies, and an empty
        /// string otherwise.
        /// </summary>
        internal string GetValidLicense()
        {
            string localMachine, currentUser;
            ReadRegistryLicense(out localMachine, out currentUser);
            if (!LicenseValidator.VerifyLicenseSignature(localMachine, currentUser))
                return string.Empty;
            return localMachine;
        }

        /// <summary>
        /// Scans the ';'-separated fields for one that contains a fixed marker and neither of two
        /// excluding tokens. It reads the text after the marker as year-month-day and returns that
        /// day at 23:59:59. Null or empty input returns null.
        /// </summary>
        internal static DateTime? ParseExpiryDate(string licenseStr)
        {
            DateTime? expiryDate = null;
            if (!string.IsNullOrEmpty(licenseStr))
            {
                try
                {
                    string[] licStrs = licenseStr.Split(new char[] { ';' });
                    // There is no break, so when several fields qualify, the last one that parses
                    // determines the result.
                    foreach (string licStr in licStrs)
                    {
                        string strTrim = licStr.Trim();
                        if (strTrim.Contains(StringDecryptor.Decrypt(new byte[]{73, 187, 166, 228, 213, 38, 120, 209})) && !strTrim.Contains(StringDecryptor.Decrypt(new byte[]{133, 95, 212, 153, 196, 135, 216, 31})) && !strTrim.Contains(StringDecryptor.Decrypt(new byte[]{175, 254, 50, 22, 63, 99, 40, 144})))
                        {
                            int indexValidTill = strTrim.IndexOf(StringDecryptor.Decrypt(new byte[]{73, 187, 166, 228, 213, 38, 120, 209}));
                            if (indexValidTill >= 0)
                                strTrim = strTrim.Substring(indexValidTill + StringDecryptor.Decrypt(new byte[]{73, 187, 166, 228, 213, 38, 120, 209}).Length);
                            strTrim = strTrim.Trim();
                            string[] dts = strTrim.Split(new char[] { '-' });
                            int yr, mth, dt;
                            // TryParse checks only that each part is an integer. For example, a
                            // month of 13 passes here but makes the DateTime constructor throw,
                            // and the catch below then turns the whole result into null, even if
                            // an earlier field had parsed.
                            if (dts.Length == 3 && int.TryParse(dts[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out yr) && int.TryParse(dts[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out mth) && int.TryParse(dts[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dt))
                            {
                                expiryDate = new DateTime(yr, mth, dt, 23, 59, 59);
                            }
                        }
                    }
                }
                catch
                {
                    expiryDate = null;
                }
            }
            return expiryDate;
        }
    }
}
