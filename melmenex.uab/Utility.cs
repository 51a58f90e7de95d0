using System;
using System.IO;
using System.Security.Cryptography;

namespace melmenex.uab
{
    /// <summary>
    /// File signatures: the SHA-256 of a file's bytes as hex. A file is signed by its signature in the
    /// manifest, or by a "&lt;file&gt;.sig" beside it.
    /// </summary>
    public static class Utility
    {
        public static string CurrentDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static bool ValidateSignature(string path, string signature)
        {
            if (!File.Exists(path) || string.IsNullOrEmpty(signature))
            {
                return false;
            }
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                string actual = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                return string.Equals(actual, signature.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool ValidateSignatureOfFile(string path)
        {
            string signatureFile = path + ".sig";
            return File.Exists(signatureFile) && ValidateSignature(path, File.ReadAllText(signatureFile));
        }
    }
}
