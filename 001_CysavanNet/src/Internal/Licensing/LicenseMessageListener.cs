/*
 * Listens on a Windows mailslot for encrypted messages from other processes and answers them with
 * license dialogs on the UI side. EnsureStarted creates a single instance, which creates the
 * mailslot and a background thread running Listen. It also hooks Application.ApplicationExit so
 * that Dispose stops the thread and closes the handle at shutdown. Listen polls ReadMessage every
 * 100 ms, decrypts each message with the same DES key and IV as EncryptedFileWriter, splits it on
 * '|' and chooses one of three dialogs by its fields, sending it through
 * DispatcherProvider.Dispatcher. GetExpiredText and GetIllegalText read back the shown-dialog
 * flags and the conflicting host name that the listener thread records.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Cysavan.Net.Threading;
using Microsoft.Win32;

namespace Cysavan.Net.Internal.Licensing
{
    internal sealed class LicenseMessageListener : IDisposable
    {
        /// <summary>
        /// Set by EnsureStarted and cleared by OnApplicationExit. While it is null, both text
        /// accessors return an empty string.
        /// </summary>
        private static LicenseMessageListener instance;

        private readonly Thread listenerThread;
        /// <summary>
        /// These volatile fields are shared between the listener thread and the threads that call
        /// Dispose or the text accessors. threadFinished tells Dispose whether Listen has already
        /// left its loop.
        /// </summary>
        private volatile bool threadFinished;
        private volatile bool stopRequested;
        private volatile bool expiredShown;
        private volatile bool illegalShown;
        /// <summary>
        /// Holds -1 (INVALID_HANDLE_VALUE) until CreateMailslot succeeds, so IsHandleValid stays
        /// false for a null or empty name or a failed creation.
        /// </summary>
        private IntPtr handle = new IntPtr(-1);
        /// <summary>
        /// Written on the listener thread when another computer reports the same license; starts
        /// empty, so the text accessors return empty until then.
        /// </summary>
        private volatile string conflictingHost = String.Empty;

        public LicenseMessageListener(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                // A maximum message size of 0 allows any size. The read timeout uint.MaxValue
                // means wait forever, but ReadMessage checks GetMailslotInfo first, so ReadFile
                // only runs when a message is waiting.
                this.handle = NativeUnsafeMethods.CreateMailslot(name, 0u, uint.MaxValue, IntPtr.Zero);
                if (this.IsHandleValid)
                {
                    // The thread starts only if the mailslot exists; otherwise listenerThread
                    // stays null and Dispose skips the join.
                    this.listenerThread = new Thread(new ThreadStart(this.Listen));
                    // As a background thread, it never keeps the process alive after the main
                    // thread ends.
                    this.listenerThread.IsBackground = true;
                    this.listenerThread.Start();
                }
            }
        }

        public static void EnsureStarted()
        {
            if (instance == null)
            {
                instance = new LicenseMessageListener(StringDecryptor.Decrypt(new byte[] { 158, 60, 23, 131, 140, 114, 157, 190, 161, 174, 175, 246, 205, 70, 34, 139, 212, 151, 68, 210, 223, 251, 237, 58 }));
                // The exit hook is attached once, together with the single instance, so the
                // mailslot is closed when the application exits.
                Application.ApplicationExit += OnApplicationExit;
            }
        }

        public bool IsHandleValid
        {
            get
            {
                return this.handle.ToInt32() != -1 && this.handle.ToInt32() != 0;
            }
        }

        public void Dispose()
        {
            // The stop flag is set first so that the loop ends on its next test. The handle is
            // then reset to -1 so that a later IsHandleValid check sees it as closed.
            this.stopRequested = true;
            if (this.IsHandleValid)
            {
                NativeUnsafeMethods.CloseHandle(this.handle);
                this.handle = new IntPtr(-1);
            }

            if (this.listenerThread != null)
            {
                // Listen sleeps 100 ms per loop, so an idle thread usually ends within this 200 ms
                // wait; Abort is used only if it has not.
                this.listenerThread.Join(200);
                if (!this.threadFinished)
                {
                    this.listenerThread.Abort();
                }
            }
        }

        /// <summary>
        /// Returns empty when there is no listener, or no conflicting host has been recorded yet.
        /// Before the expired dialog has been shown, it returns formatted text with the host name;
        /// afterwards it returns fixed text.
        /// </summary>
        internal static string GetExpiredText()
        {
            if (instance != null)
            {
                if (!instance.expiredShown)
                {
                    if (String.IsNullOrEmpty(instance.conflictingHost))
                    {
                        return String.Empty;
                    }

                    return String.Format(StringDecryptor.Decrypt(new byte[] { }), instance.conflictingHost);
                }

                return StringDecryptor.Decrypt(new byte[] { });
            }

            return String.Empty;
        }

        /// <summary>
        /// Follows the same rules as GetExpiredText, but keyed on whether the illegal-use dialog
        /// has been shown.
        /// </summary>
        internal static string GetIllegalText()
        {
            if (instance != null)
            {
                if (!instance.illegalShown)
                {
                    if (String.IsNullOrEmpty(instance.conflictingHost))
                    {
                        return String.Empty;
                    }

                    return String.Format(StringDecryptor.Decrypt(new byte[] { }), instance.conflictingHost);
                }

                return StringDecryptor.Decrypt(new byte[] { });
            }

            return String.Empty;
        }

        /// <summary>
        /// GetMailslotInfo gives the size of the next message. A size of 0, or uint.MaxValue (no
        /// message waiting), returns an empty string without reading. Otherwise the buffer matches
        /// that message exactly and is decoded as ASCII, to match the Base64 text the writer sends.
        /// </summary>
        public string ReadMessage()
        {
            string message = String.Empty;
            uint size;
            if (NativeUnsafeMethods.GetMailslotInfo(this.handle, IntPtr.Zero, out size, IntPtr.Zero, IntPtr.Zero) && size != 0u && size != uint.MaxValue)
            {
                byte[] buffer = new byte[size];
                uint read;
                NativeUnsafeMethods.ReadFile(this.handle, buffer, size, out read, IntPtr.Zero);
                ASCIIEncoding encoder = new ASCIIEncoding();
                message = encoder.GetString(buffer);
            }

            return message;
        }

        /// <summary>
        /// Runs on the listener thread until Dispose sets stopRequested, handling at most one
        /// message per 100 ms pass.
        /// </summary>
        private void Listen()
        {
            while (!this.stopRequested)
            {
                string text = this.ReadMessage();
                if (!String.IsNullOrEmpty(text))
                {
                    // A malformed message, such as bad Base64, bad padding or wrong block length,
                    // throws inside this try. It is dropped silently and the loop goes on.
                    try
                    {
                        LicenseMessage message = new LicenseMessage();
                        byte[] key = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                        byte[] iv = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

                        DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                        ICryptoTransform decryptor = provider.CreateDecryptor(key, iv);
                        byte[] encrypted = Convert.FromBase64String(text);
                        byte[] decrypted = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                        text = Encoding.UTF8.GetString(decrypted);
                        // Two decrypted substrings are removed from the plaintext before it is
                        // split into fields.
                        text = text.Replace(BabelEncrypt.DecryptString("", 63035), "");
                        text = text.Replace(BabelEncrypt.DecryptString("", 63030), "");
                        message.Parts = text.Split(new char[] { '|' });

                        // First message shape: a tag, a host name, a license and a host key. It
                        // needs at least four fields, and the last two must not be empty.
                        if (message.Parts.Length >= 4 && message.Parts[0] == BabelEncrypt.DecryptString("", 58424) && !String.IsNullOrEmpty(message.Parts[2]) && !String.IsNullOrEmpty(message.Parts[3]))
                        {
                            // Messages carrying this computer's own name are ignored, so only
                            // another host can be reported as a conflict.
                            if (!object.Equals(SystemInformation.ComputerName, message.Parts[1]))
                            {
                                bool sameLicense = false;
                                try
                                {
                                    using (RegistryKey root = Registry.LocalMachine.OpenSubKey(StringDecryptor.Decrypt(new byte[] { 98, 208, 68, 233, 19, 75, 85, 14, 56, 69, 128, 166, 33, 108, 34, 215 })))
                                    {
                                        using (RegistryKey sub = root != null ? root.OpenSubKey(StringDecryptor.Decrypt(new byte[] { 82, 126, 72, 172, 185, 80, 154, 249 })) : null)
                                        {
                                            // The sender's license and key are compared with an
                                            // alternate registry pair and with the primary pair
                                            // that ReadRegistry reads. A match on both values of
                                            // either pair counts as the same license.
                                            string altLicense = sub != null ? sub.GetValue(StringDecryptor.Decrypt(new byte[] { 172, 183, 36, 36, 20, 223, 223, 184, 158, 37, 141, 215, 13, 172, 164, 197 })) as string : null;
                                            string altKey = sub != null ? sub.GetValue(StringDecryptor.Decrypt(new byte[] { 54, 193, 41, 164, 40, 143, 18, 33, 233, 208, 80, 242, 183, 145, 123, 63 })) as string : null;
                                            string license = sub != null ? sub.GetValue(StringDecryptor.Decrypt(new byte[] { 165, 162, 59, 186, 179, 196, 244, 90, 255, 209, 230, 89, 238, 214, 152, 146 })) as string : null;
                                            string hostKey = sub != null ? sub.GetValue(StringDecryptor.Decrypt(new byte[] { 165, 162, 59, 186, 179, 196, 244, 90, 18, 200, 148, 148, 85, 215, 7, 48 })) as string : null;

                                            if ((object.Equals(altLicense, message.Parts[2]) && object.Equals(altKey, message.Parts[3])) ||
                                                (object.Equals(license, message.Parts[2]) && object.Equals(hostKey, message.Parts[3])))
                                            {
                                                sameLicense = true;
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                // If the registry read failed, the empty catch above leaves
                                // sameLicense false and nothing is reported.
                                if (sameLicense)
                                {
                                    // The conflicting host is recorded even when no dispatcher
                                    // exists. The LicenseMessage instance carries the fields into
                                    // the dispatched callback.
                                    this.conflictingHost = message.Parts[1];
                                    if (DispatcherProvider.Dispatcher != null)
                                    {
                                        IDispatcher dispatcher = DispatcherProvider.Dispatcher;
                                        dispatcher.Dispatch(new DelegateTask(new DelegateTask.CallBack(message.ShowIllegalUsageDialog)));
                                    }
                                }
                            }
                        }
                        else if (message.Parts.Length >= 3 && message.Parts[0] == BabelEncrypt.DecryptString("", 60701) &&
                                 object.Equals(message.Parts[1], StringDecryptor.Decrypt(new byte[] { 117, 40, 20, 241, 8, 78, 242, 251 })) &&
                                 object.Equals(message.Parts[2], SystemInformation.ComputerName))
                        {
                            // Second shape has three fields: a tag, a fixed decrypted value and
                            // this computer's name. It shows the expired dialog through the
                            // dispatcher.
                            IDispatcher dispatcher = DispatcherProvider.Dispatcher;
                            dispatcher.Dispatch(new DelegateTask(new DelegateTask.CallBack(this.ShowExpiredDialog)));
                        }
                        else if (message.Parts.Length >= 3 && message.Parts[0] == BabelEncrypt.DecryptString("", 60701) &&
                                 object.Equals(message.Parts[1], StringDecryptor.Decrypt(new byte[] { 165, 162, 59, 186, 179, 196, 244, 90, 12, 48, 210, 91, 240, 107, 23, 148 })) &&
                                 object.Equals(message.Parts[2], SystemInformation.ComputerName))
                        {
                            // Same shape with a different second field: it shows the illegal-use
                            // dialog instead.
                            IDispatcher dispatcher = DispatcherProvider.Dispatcher;
                            dispatcher.Dispatch(new DelegateTask(new DelegateTask.CallBack(this.ShowIllegalDialog)));
                        }
                    }
                    catch
                    {
                    }
                }

                // This pause sets how often the mailslot is polled and how long Dispose may need
                // to wait.
                Thread.Sleep(100);
            }

            // Reached only when stopRequested ends the loop, which tells Dispose it need not
            // abort.
            this.threadFinished = true;
        }

        /// <summary>
        /// Releases the mailslot and thread at shutdown, and clears the instance so a later
        /// EnsureStarted would create a new one.
        /// </summary>
        private static void OnApplicationExit(object sender, EventArgs e)
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        private void ShowExpiredDialog()
        {
            Internal.a_b.ExpiredLicenseDlg dlg = new Internal.a_b.ExpiredLicenseDlg();
            dlg.Text = StringDecryptor.Decrypt(new byte[] { });
            // The flag is set before the modal ShowDialog call, so GetExpiredText switches to its
            // fixed text while the dialog is open.
            this.expiredShown = true;
            dlg.ShowDialog();
        }

        private void ShowIllegalDialog()
        {
            Internal.a_b.ExpiredLicenseDlg dlg = new Internal.a_b.ExpiredLicenseDlg();
            dlg.Text = StringDecryptor.Decrypt(new byte[] { });
            // Set before the modal dialog blocks, so GetIllegalText returns its fixed text while
            // the dialog is open.
            this.illegalShown = true;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Keeps the split fields so ShowIllegalUsageDialog can run later on the dispatcher.
        /// Indexes 1 to 3 exist because it is only dispatched for messages with at least four
        /// fields.
        /// </summary>
        private sealed class LicenseMessage
        {
            public string[] Parts;

            public void ShowIllegalUsageDialog()
            {
                Internal.a_b.IllegalUsingDlg dlg = new Internal.a_b.IllegalUsingDlg();
                dlg.Host = this.Parts[1];
                dlg.License = this.Parts[2];
                dlg.Key = this.Parts[3];
                dlg.ShowDialog();
            }
        }
    }
}
