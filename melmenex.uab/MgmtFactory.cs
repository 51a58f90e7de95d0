/*
 * Creates the configuration object on first access and hands back that same object on every later
 * call.
 */
namespace melmenex.uab
{
    /// <summary>
    /// Gives the application's updater configuration.
    /// </summary>
    public static class MgmtFactory
    {
        private static MgmtAppConfiguration mgmtAppConfiguration;

        public static MgmtAppConfiguration MgmtAppConfiguration
        {
            get
            {
                if (mgmtAppConfiguration == null)
                {
                    mgmtAppConfiguration = new MgmtAppConfiguration();
                }
                return mgmtAppConfiguration;
            }
        }
    }
}
