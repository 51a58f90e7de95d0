using System;
using System.Collections;

namespace melmenex.uab
{
    /// <summary>
    /// Values a task keeps by name.
    /// </summary>
    [Serializable]
    public class StateBag
    {
        private readonly Hashtable values = new Hashtable();

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }
    }
}
