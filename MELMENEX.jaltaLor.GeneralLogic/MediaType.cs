namespace MELMENEX.jaltaLor.GeneralLogic
{
    /// <summary>
    /// Media types
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// Twisted pair
        /// </summary>
        TwistedPair = 0,

        /// <summary>
        /// Powerline
        /// </summary>
        Powerline = 1
    }
}
