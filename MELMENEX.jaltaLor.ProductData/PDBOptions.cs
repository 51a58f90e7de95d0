/*
 * Ordered list of key/value options. Entries are added only through the string indexer's setter,
 * which appends a new Option made from the key and the assigned long. Options can be read back by
 * position, found by value, enumerated, or turned into an array of display names. Each Option gets
 * its display name by loading a string resource with its key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MELMENEX.jaltaLor.ProductData {
    public class Options:IEnumerable<Option> {
        #region Fields

        private List<Option> options;

        #endregion

        #region Constructors

        public Options() {
            this.options = new List<Option>();
        }
        #endregion

        /// <summary>
        /// Returns null rather than an empty array when the list is empty, so callers must check
        /// for null; otherwise it gives one name per option in insertion order.
        /// </summary>
        public string[] ToStringArray() {
            if (options.Count > 0) {
                return System.Array.ConvertAll<Option, string>(options.ToArray(), ItemToString);
            }
            return null;
        }
        
        public static string ItemToString(Option option) {
            return option.Name;
        }
        #region Properties

        /// <summary>
        /// Write-only and always appends. For example, opts["A"] = 5 followed by opts["A"] = 7
        /// leaves two entries, (A,5) and (A,7).
        /// </summary>
        public long this[string key] {
            set {
                options.Add(new Option(key, value));
            }
        }

        public Option this[int index] {
            get {
                // Only the upper bound is checked here; a negative index is passed on to the List
                // indexer.
                if (index >= options.Count) {
                    throw new IndexOutOfRangeException("{6C26D00F-AE5C-4d61-AFC4-F130CDBD8B18}The index exceeds the otion list.");
                }
                return options[index];
            }
        }

        #endregion

        #region IEnumerable<Option> Members

        IEnumerator<Option> IEnumerable<Option>.GetEnumerator() {
            return options.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Delegates to the generic enumerator so that both forms walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<Option>)this).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Returns index of value.
        /// </summary>
        /// <param name="value">option value</param>
        /// <returns>-1 = not found</returns>
        public int GetOptionIndexFromValue(long value) {
            // Linear scan that stops at the first match, so when values repeat the lowest index is
            // returned.
            for (int i = 0; i < options.Count; i++) {
                if (options[i].Value == value) {
                    return i;
                }
            }

            return -1;
        }

        #region Properties

        public int Count {
            get {
                return options.Count;
            }
        }
        #endregion

    }

    /// <summary>
    /// An Option Listitem with key and value.
    /// </summary>
    public class Option {
        #region Fields

        /// <summary>
        /// Set only by the constructor; the key also serves as the string resource ID that Name
        /// loads.
        /// </summary>
        private string key;
        private long val;

        #endregion

        #region Constructors

        public Option(string key, long val) {
            this.key = key;
            this.val = val;
        }
        #endregion

        #region Properties

        public string Key {
            get {
                return key;
            }
        }

        public long Value {
            get {
                return val;
            }
        }

        public string Name {
            get {
                // Looked up again on every read.
                return PDBStringResources.LoadString(this.Key);
            }
        }
        #endregion

    }
}
