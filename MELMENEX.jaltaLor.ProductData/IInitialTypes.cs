namespace MELMENEX.jaltaLor.ProductData {
	/// <summary>
	/// Interface für die Pluginklassse des ProductDatenbank-Plugins.
	/// Wird benötigt, um Produkt-Plugins und allgemeine Welt zu entkoppeln.
	/// </summary>
	/// <see cref="DeviceConfiguration"/>
	/// <stereotype>interface</stereotype> 
	public interface IInitialTypes
	{
		/// <summary>
		/// Sets up the product database that the other members read from.
		/// </summary>
		void InitializeProductDB();
		Product InitDeviceConfiguration();
		Product[] GetProducts();
		Product GetGeneralFunction();
	} // IInitialTypes

    public interface IPluginMacroApplication
    {
        /// <summary>
        /// Gives the macro applications that a plugin provides.
        /// </summary>
        MacroApplication[] GetMacroApplications();
    }


}
