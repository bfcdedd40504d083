/*
 * Named-key cryptography: creates an asymmetric key of a given size, or imports one by name from a
 * file or a string, and exports it to a file with or without the private part. It also encrypts or
 * decrypts files asynchronously, returning strings, while PublicOnly and HasKey report the key
 * state.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Diagnostic.Common.Services.Abstract
{
    public interface ICryptoService
    {
        bool PublicOnly { get; }

        bool HasKey { get; }

        string GetValue(string name);

        void SetValue(string name);

        void CreateAsymmetric(string name, int size);

        Task Import(string name, string filePath, CancellationToken token);

        void Import(string name, string content);

        Task Export(string filePath, bool includePrivate, CancellationToken token);

        Task<string> DecryptFile(FileInfo file, CancellationToken token);

        Task<string> EncryptFile(FileInfo file, CancellationToken token);
    }
}
