/*
 * Opens an existing file or device by name for writing through the native CreateFile call, and
 * writes strings to it as DES-encrypted, Base64-encoded ASCII text. The constructor acquires the
 * handle, IsOpen reports whether that worked, WriteEncrypted sends one message, and Dispose closes
 * the handle, so callers wrap it in a using block.
 */
using System;
using System.Text;
using System.Threading;

namespace Cysavan.Net.Internal.Licensing
{
    internal sealed class EncryptedFileWriter : IDisposable
    {
        /// <summary>
        /// Win32 CreateFile arguments: write access, other processes may still read, fail unless
        /// the target already exists, and normal attributes.
        /// </summary>
        private const uint GenericWrite = 0x40000000;
        private const uint FileShareRead = 0x00000001;
        private const uint OpenExisting = 3;
        private const uint FileAttributeNormal = 0x00000080;

        /// <summary>
        /// Stays IntPtr.Zero when the name is null or empty, so IsOpen is false and no native call
        /// is made.
        /// </summary>
        private readonly IntPtr handle = IntPtr.Zero;

        public EncryptedFileWriter(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                this.handle = NativeUnsafeMethods.CreateFile(name, GenericWrite, FileShareRead, IntPtr.Zero, OpenExisting, FileAttributeNormal, IntPtr.Zero);
            }
        }

        public bool IsOpen
        {
            get
            {
                // CreateFile reports failure as INVALID_HANDLE_VALUE (-1), and zero is the
                // unopened default, so both count as not open.
                return (this.handle.ToInt32() != 0) && (this.handle.ToInt32() != -1);
            }
        }

        public int WriteEncrypted(string message)
        {
            try
            {
                // The key and IV are the same bytes that LicenseMessageListener uses to decrypt,
                // so it can read what this writes.
                byte[] key = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                byte[] iv = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

                System.Security.Cryptography.DESCryptoServiceProvider provider = new System.Security.Cryptography.DESCryptoServiceProvider();
                System.Security.Cryptography.ICryptoTransform encryptor = provider.CreateEncryptor(key, iv);

                byte[] buffer = Encoding.UTF8.GetBytes(message);
                // Base64 output is pure ASCII, which is why the bytes written below come from
                // ASCIIEncoding.
                message = System.Convert.ToBase64String(encryptor.TransformFinalBlock(buffer, 0, buffer.Length));

                // Zero is returned whenever nothing was written: the handle was never opened, the
                // write failed, or an exception occurred.
                int result = 0;
                if (!String.IsNullOrEmpty(message))
                {
                    if (this.handle.ToInt32() != 0)
                    {
                        ASCIIEncoding encoder = new ASCIIEncoding();
                        Byte[] buf = encoder.GetBytes(message);

                        // The handle was opened without an overlapped flag, so the write is
                        // synchronous and this empty structure only satisfies the signature.
                        NativeOverlapped lpOverlapped = new NativeOverlapped();
                        if (!NativeUnsafeMethods.WriteFile(this.handle, buf, buf.Length, out result, ref lpOverlapped))
                        {
                            result = 0;
                        }
                    }
                }

                return result;
            }
            catch
            {
                return 0;
            }
        }

        public void Dispose()
        {
            // Only a handle that actually opened is closed.
            if (this.IsOpen)
            {
                NativeUnsafeMethods.CloseHandle(this.handle);
            }
        }
    }
}
