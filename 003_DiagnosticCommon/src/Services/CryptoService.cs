/*
 * Wraps an RSA key held in a named key container and uses it for hybrid file encryption: each file
 * gets a fresh AES key, which is RSA-encrypted with PKCS#1 v1.5 padding and stored in a header
 * ahead of the AES-encrypted data. CreateAsymmetric or Import must run first, because they set the
 * shared rsa field that Export, EncryptFile and DecryptFile all read, and both store the container
 * name in the shared cspp object. The file layout is a 4-byte key length, a 4-byte IV length, the
 * encrypted key, the IV, then ciphertext. EncryptFile writes that layout and DecryptFile parses it
 * back into a timestamped copy.
 */
#region Usings

using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

#endregion

namespace Diagnostic.Common.Services
{
    public class CryptoService : ICryptoService
    {
        #region Private Variables

        /// <summary>
        /// Shared container parameters; CreateAsymmetric and Import overwrite KeyContainerName on
        /// each call, so the last call decides which container rsa is bound to.
        /// </summary>
        private readonly CspParameters cspp = new CspParameters();

        /// <summary>
        /// Null until CreateAsymmetric or Import runs; each of those calls replaces it with a new
        /// provider.
        /// </summary>
        private RSACryptoServiceProvider rsa;

        #endregion

        #region Properties

        /// <summary>
        /// Mirrors rsa.PublicOnly after Import; a public-only key can encrypt files but cannot
        /// decrypt them.
        /// </summary>
        public bool PublicOnly { get; private set; }

        /// <summary>
        /// Set true by a successful CreateAsymmetric or Import; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool HasKey { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the named container, which creates a key there if none exists, and returns the
        /// full key, private parameters included, as XML. It does not touch rsa or cspp.
        /// </summary>
        public string GetValue(string name)
        {
            using (var provider = new RSACryptoServiceProvider(new CspParameters {KeyContainerName = name}))
            {
                return provider.ToXmlString(includePrivateParameters: true);
            }
        }

        /// <summary>
        /// Constructing a provider for a named container is enough to create and persist a key
        /// there if none exists; the provider is disposed at once and nothing is returned.
        /// </summary>
        public void SetValue(string name) => new RSACryptoServiceProvider(new CspParameters {KeyContainerName = name}).Dispose();

        /// <summary>
        /// A null or empty name, or a size of zero or less, throws ArgumentException before any
        /// state changes; otherwise cspp and rsa are both replaced.
        /// </summary>
        public void CreateAsymmetric(string name, int size)
        {
            if (!string.IsNullOrEmpty(name) && size > 0)
            {
                cspp.KeyContainerName = name;
                // size is the RSA key length in bits; PersistKeyInCsp keeps the key in the
                // container after the provider is released.
                rsa = new RSACryptoServiceProvider(size, cspp) {PersistKeyInCsp = true};
                HasKey = true;
            }
            else
            {
                throw new ArgumentException("Invalid parameters!");
            }
        }

        /// <summary>
        /// Reads the whole file on a task-pool thread and hands the text to the synchronous Import
        /// overload; the token only stops the task if it is cancelled before the task starts.
        /// </summary>
        public Task Import(string name, string filePath, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
                                         {
                                             string content;
                                             using (StreamReader stringReader = new StreamReader(filePath))
                                             {
                                                 content = stringReader.ReadToEnd();
                                                 Import(name, content);
                                             }
                                         },
                                         token);
        }

        /// <summary>
        /// Expects XML in the ToXmlString format, such as the output of GetValue or Export. If
        /// FromXmlString throws on bad XML, cspp and rsa have already been replaced, but HasKey and
        /// PublicOnly keep their old values.
        /// </summary>
        public void Import(string name, string content)
        {
            cspp.KeyContainerName = name;
            rsa = new RSACryptoServiceProvider(cspp);

            rsa.FromXmlString(content);
            // Set after loading so that the imported key is the one kept in the named container.
            rsa.PersistKeyInCsp = true;
            PublicOnly = rsa.PublicOnly;
            HasKey = true;
        }

        public Task Export(string filePath, bool includePrivate, CancellationToken token)
        {
            // The XML is built on the calling thread before the task starts, so an unset rsa
            // throws here rather than inside the returned task; includePrivate false writes only
            // the public key.
            string content = rsa.ToXmlString(includePrivate);

            return Task.Factory.StartNew(() => { File.WriteAllText(filePath, content); }, token);
        }

        /// <summary>
        /// Reverses EncryptFile: reads the two length fields, the RSA-encrypted AES key and the IV,
        /// then streams the remaining bytes through an AES decryptor into a new file whose path is
        /// returned.
        /// </summary>
        public Task<string> DecryptFile(FileInfo file, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
                                         {
                                             Aes                   aes      = Aes.Create();
                                             byte[]                algorithmIDBYTES = new byte[4];
                                             byte[]                hashIDBYTES    = new byte[4];
                                             // Removes every ".enc" occurrence in the full path,
                                             // not only a trailing one; for example
                                             // C:\data\log.txt.enc becomes C:\data\log.txt before
                                             // the timestamp is added.
                                             string saveFilePath = file.FullName.Replace(".enc", string.Empty) ?? "";

                                             // add datetime to the original file name that was saved
                                             string fName = Path.GetFileNameWithoutExtension(saveFilePath);
                                             string fExt  = Path.GetExtension(saveFilePath);
                                             // Inserts the local time before the extension, giving
                                             // C:\data\log<yyyyMMddHHmmss>.txt, so an earlier
                                             // decrypted copy is not overwritten by
                                             // FileMode.Create unless two runs fall in the same
                                             // second.
                                             saveFilePath = Path.Combine(Path.GetDirectoryName(saveFilePath), fName + DateTime.Now.ToString("yyyyMMddHHmmss") + fExt);
                                             using (FileStream fsCrypt = new FileStream(file.FullName, FileMode.Open))
                                             {
                                                 fsCrypt.Seek(0, SeekOrigin.Begin);
                                                 fsCrypt.Read(algorithmIDBYTES, 0, 3);

                                                 fsCrypt.Seek(4, SeekOrigin.Begin);
                                                 fsCrypt.Read(hashIDBYTES, 0, 3);

                                                 // BitConverter uses the machine byte order, the same
                                                 // order EncryptFile used when it wrote these fields.
                                                 int                                LenK          = BitConverter.ToInt32(algorithmIDBYTES, 0);     // length of the RSA-encrypted key
                                                 int                                LenIV         = BitConverter.ToInt32(hashIDBYTES, 0);
                                                 // The header is 8 bytes of lengths plus the key and
                                                 // the IV; for example, a 2048-bit RSA key gives LenK
                                                 // 256 and AES gives LenIV 16, so the data starts at
                                                 // 256 + 16 + 8 = 280.
                                                 int                                startFileData = LenK + LenIV + 8;        // start position of data in the encrypted file
                                                 long                               lenFile       = fsCrypt.Length;

                                                 // Rejects non-positive lengths and headers that
                                                 // claim more bytes than the file holds; the sum is
                                                 // taken as a long so two large ints cannot overflow
                                                 // past the check.
                                                 if (LenK <= 0 || LenIV <= 0 || (long) LenK + LenIV + 8 > lenFile)
                                                 {
                                                     throw new InvalidDataException("The encrypted file header is invalid.");
                                                 }

                                                 byte[]                             keyEncrypted  = new byte[LenK];
                                                 byte[]                             ivEncrypted = new byte[LenIV];

                                                 fsCrypt.Seek(8, SeekOrigin.Begin);
                                                 fsCrypt.Read(keyEncrypted, 0, LenK);

                                                 fsCrypt.Seek(8 + LenK, SeekOrigin.Begin);
                                                 fsCrypt.Read(ivEncrypted, 0, LenIV);

                                                 // Needs the private key in rsa; false selects PKCS#1
                                                 // v1.5 padding, which must match the padding
                                                 // EncryptFile used.
                                                 byte[]          accessKey  = rsa.Decrypt(keyEncrypted, false);
                                                 // Only the key and IV are stored in the file, so the
                                                 // mode and padding defaults of Aes.Create must match
                                                 // the ones used in EncryptFile.
                                                 ICryptoTransform iCrypterAs = aes.CreateDecryptor(accessKey, ivEncrypted);

                                                 using (FileStream fsOut = new FileStream(saveFilePath, FileMode.Create))
                                                 {
                                                     int               numBytesRead      = 0;
                                                     int               numBytesProcessed = 0;
                                                     // The AES block is 128 bits, so each read takes up
                                                     // to 16 bytes.
                                                     int               blockSizeBytes    = aes.BlockSize / 8;
                                                     byte[]             aesBlockBytes      = new byte[blockSizeBytes];

                                                     fsCrypt.Seek(startFileData, SeekOrigin.Begin);
                                                     using (CryptoStream cs = new CryptoStream(fsOut, iCrypterAs, CryptoStreamMode.Write))
                                                     {
                                                         // The loop runs until Read returns 0; the last pass
                                                         // writes zero bytes, which changes nothing.
                                                         do
                                                         {
                                                             numBytesRead =  fsCrypt.Read(aesBlockBytes, 0, blockSizeBytes);
                                                             numBytesProcessed += numBytesRead;

                                                                 cs.Write(aesBlockBytes, 0, numBytesRead);

                                                         }
                                                         while (numBytesRead > 0);

                                                         // Decrypts and unpads the last block; a wrong key or
                                                         // damaged data usually surfaces here as a
                                                         // CryptographicException.
                                                         cs.FlushFinalBlock();
                                                     }
                                                 }

                                                 return saveFilePath;
                                             }
                                         },
                                         token);
        }

        /// <summary>
        ///   Encrypts the file with a new AES key and writes the RSA-encrypted key and
        ///   the IV in front of the encrypted data.
        /// </summary>
        /// <param name="file">The file to encrypt.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The path of the encrypted file.</returns>
        public Task<string> EncryptFile(FileInfo file, CancellationToken token)
        {
            return Task.Factory.StartNew(() =>
                                         {
                                             // Aes.Create generates a random key and IV on each
                                             // call, so every file gets its own key.
                                             Aes aes         = Aes.Create();
                                             ICryptoTransform iCrypter    = aes.CreateEncryptor();
                                             // Only the AES key goes through RSA; a 2048-bit RSA
                                             // key yields 256 bytes, which becomes lenK.
                                             byte[]            accessKey     = rsa.Encrypt(aes.Key, false);
                                             int               lenK          = accessKey.Length;
                                             byte[]            lenKbytes      = BitConverter.GetBytes(lenK);
                                             int               lenIV         = aes.IV.Length;
                                             byte[]            LenIVbytes      = BitConverter.GetBytes(lenIV);
                                             // Appends .enc to the full name, so log.txt becomes
                                             // log.txt.enc; FileMode.Create overwrites any
                                             // existing file with that name.
                                             string saveFilePath = file.FullName + ".enc";
                                             using (FileStream fsCrypt = new FileStream(saveFilePath, FileMode.Create))
                                             {
                                                 // This header order must stay in step with the
                                                 // offsets DecryptFile reads: lenK at 0, lenIV at 4,
                                                 // the key at 8 and the IV at 8 + lenK.
                                                 fsCrypt.Write(lenKbytes,   0, 4);
                                                 fsCrypt.Write(LenIVbytes,  0, 4);
                                                 fsCrypt.Write(accessKey,   0, lenK);
                                                 fsCrypt.Write(aes.IV,      0, lenIV);
                                                 // The plaintext is encrypted straight into fsCrypt,
                                                 // right after the header bytes already written.
                                                 using (CryptoStream cs = new CryptoStream(fsCrypt, iCrypter, CryptoStreamMode.Write))
                                                 {
                                                     int               bytesread = 0;
                                                     int               numBytes = 0;
                                                     int               blockSizeBytes = aes.BlockSize / 8;
                                                     byte[]            aesBlockBytes = new byte[blockSizeBytes];
                                                     int               aesBlocks = 0;

                                                     try
                                                     {
                                                         using (FileStream fsIn = new FileStream(file.FullName, FileMode.Open))
                                                         {
                                                             do
                                                             {
                                                                 bytesread = fsIn.Read(aesBlockBytes, 0, blockSizeBytes);
                                                                 numBytes  += bytesread;
                                                                 cs.Write(aesBlockBytes, 0, bytesread);
                                                                 aesBlocks += blockSizeBytes;
                                                             }
                                                             while (bytesread > 0);
                                                         }
                                                         }
                                                         catch (Exception ex)
                                                     {
                                                         // Read failures are logged and rethrown, so the
                                                         // returned task faults instead of finishing.
                                                         string msg = "Error reading the file to encrypt.";
                                                         LogFile.LogError("In EncryptFile", msg, ex, true);
                                                         throw;
                                                     }

                                                     // Pads and writes the final block; without this step
                                                     // the ciphertext would end early and DecryptFile
                                                     // would fail on it.
                                                     cs.FlushFinalBlock();
                                                 }
                                                 return saveFilePath;
                                             }
                                         },
                                         token);
        }

        #endregion
    }
}
