/*
 * Loads a code database from XML and indexes its function entries by ID for lookup. The XML comes
 * from a resource embedded in the given assembly or, if that is absent, from CodeDb.xml in the
 * assembly's directory. Only the functions under the platform element whose name and version match
 * the constructor arguments are read. Each Function decodes its hex-encoded attributes and code
 * bytes once, at construction, and after that only exposes them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;

namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Read Code database, which contains function calls as byte array.
    /// </summary>
    public class CodeDb
    {
        /// <summary>
        /// Built once in the constructor and only read afterwards. It stays empty when no platform
        /// element matches.
        /// </summary>
        private Dictionary<ushort, Function> mapIdToFunction;

        /// <summary>
        /// Constructor reading code database.
        /// </summary>
        /// <param name="assembly">Assembly containing the database.</param>
        /// <param name="strPlatform">Platform of the ETS-app.</param>
        /// <param name="strVersion">Bcu version of the PD.</param>
        public CodeDb(Assembly assembly, string strPlatform, string strVersion)
        {
            this.mapIdToFunction = new Dictionary<ushort, Function>();
            XmlDocument xDoc= new XmlDocument();
            // The embedded resource is tried first, so a resource built into the assembly takes
            // precedence over a file on disk.
            Stream stream = assembly.GetManifestResourceStream("MELMENEX.jaltaLor.ProductDatabase.CodeDb.xml");
            if (stream != null)
            {
                xDoc.Load(stream);
                stream.Close();
            }
            else
            {
                // Fallback path. If the file cannot be found, XmlDocument.Load throws and the
                // CodeDb is never constructed.
                string strPath = Path.Combine(Path.GetDirectoryName(assembly.CodeBase), "CodeDb.xml");
                xDoc.Load(strPath);
            }
            // Exactly one platform element is selected. If none matches, the dictionary stays
            // empty and every GetFunction call returns null instead of throwing.
            XmlNode xnCodeDb = xDoc.SelectSingleNode(String.Format("/codeDB/platform[@name=\"{0}\" and @version=\"{1}\"]",strPlatform,strVersion));
            if (xnCodeDb != null)
            {
                foreach (XmlNode xn in xnCodeDb.SelectNodes("function"))
                {
                    Function f = new Function(xn);
                    // Dictionary.Add throws ArgumentException when two function elements under the
                    // same platform have the same ID.
                    this.mapIdToFunction.Add(f.ID, f);
                }
            }
        }

        /// <summary>
        /// Gets the referenced function, null if unknown ID;
        /// </summary>
        /// <param name="ID">Identifier of the reference.</param>
        public Function GetFunction(ushort ID)
        {
            Function f;
            // TryGetValue turns an unknown ID into null instead of a KeyNotFoundException.
            if (this.mapIdToFunction.TryGetValue(ID, out f))
            {
                return f;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Function call byte array.
        /// </summary>
        public class Function
        {
            private ushort _ID;
            private string _Name;
            private ushort _UsedHeap;
            private uint _OffsetInit;
            private uint _OffsetDestroy;
            private byte[] _Code;

            /// <summary>
            /// Comparison based on ID.
            /// </summary>
            /// <param name="obj">Other function.</param>
            public override bool Equals(object obj)
            {
                // Two Function objects are equal when their IDs match, even if their names or code
                // differ.
                return ((obj is Function) && (((Function)obj).ID == this.ID));
            }

            /// <summary>
            /// Overridden because of overridden Equals method.
            /// </summary>
            public override int GetHashCode()
            {
                // The ushort ID widens to int, so equal IDs always give equal hash codes, as
                // Equals requires.
                return this._ID;
            }

            public ushort ID
            {
                get { return this._ID; }
            }

            public string Name
            {
                get { return this._Name; }
            }

            public ushort UsedHeap
            {
                get { return this._UsedHeap; }
            }

            public uint OffsetInit
            {
                get { return this._OffsetInit; }
            }

            public uint OffsetDestroy
            {
                get { return this._OffsetDestroy; }
            }

            public byte[] Code
            {
                get { return this._Code; }
            }

            internal Function(XmlNode function)
            {
                // Every numeric attribute is parsed as hexadecimal; for example "1A" gives 26. A
                // missing attribute makes the indexer return null, and reading its Value then
                // throws.
                this._ID = Convert.ToUInt16(function.Attributes["ID"].Value, 16);
                this._Name = function.Attributes["name"].Value;
                this._UsedHeap = Convert.ToUInt16(function.Attributes["usedHeap"].Value, 16);
                this._OffsetInit = Convert.ToUInt32(function.Attributes["offsetInit"].Value, 16);
                this._OffsetDestroy = Convert.ToUInt32(function.Attributes["offsetDestroy"].Value, 16);
                uint codeSize = Convert.ToUInt32(function.Attributes["codeSize"].Value, 16);
                // The inner text must be a continuous run of hex digit pairs. Trim removes only
                // surrounding whitespace, so whitespace inside the text would shift the pairs.
                string s = function.InnerText.Trim();
                this._Code = new byte[codeSize];
                for (uint i = 0; i < codeSize; i++)
                {
                    // Byte i comes from characters 2i and 2i+1. For example, "0AFF" with codeSize
                    // 2 gives {0x0A, 0xFF}. Text shorter than 2*codeSize makes Substring throw,
                    // and characters beyond that length are ignored.
                    this.Code[i] = Convert.ToByte(s.Substring(2 * (int)i, 2), 16);
                }
            }
        }
    }
}
