/*
 * A serializable base class with no members of its own.
 */
using System;
using System.Security.Permissions;

namespace melmenex.uab
{
    [Serializable]
    public class MgmtBase
    {
        #region Constructors

        public MgmtBase()
        { }

        #endregion
    }
}
