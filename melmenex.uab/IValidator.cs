using System;
using System.Xml;

namespace melmenex.uab
{
    /// <summary>
	/// This interface defines a method for validation.
	/// If used to validate a manifest, take a signature of a file or url.
	/// </summary>
	public interface IValidator : IDisposable
    {
        /// <summary>
        /// Init function
        /// </summary>
        /// <param name="config">The configuration element</param>
        void Init(System.Xml.XmlNode config);

        /// <summary>
        /// Validate signature with file, then return if signature was valid (or was no check done)
        /// </summary>
        /// <param name="filePath">Path to file for validation</param>
        /// <param name="signature">The signature</param>
        bool Validate(string filePath, string signature);
        /// <summary>
        /// Node form of the file overload. True also means no check was done, so true alone does
        /// not prove a valid signature.
        /// </summary>
        bool Validate(XmlNode xml, string signature);

        /// <summary>
        /// Create a signature with filePath, then return the signature
        /// </summary>
        /// <param name="filePath">The path of file to sign</param>
        /// <param name="key">The key for signing</param>
        /// <returns>Signature as base-64 string</returns>
        string Sign(string filePath, string key);
        /// <summary>
        /// Returns a base-64 signature for the node, suitable as the signature argument of
        /// Validate.
        /// </summary>
        string Sign(XmlNode xml, string key);
    }
}
