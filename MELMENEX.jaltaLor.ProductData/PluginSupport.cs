namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// A plug-in that a product supports.
    /// </summary>
    public class PluginSupport
    {
    }
}
