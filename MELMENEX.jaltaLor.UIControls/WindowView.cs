namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Aktiviert den internen oder externen Adressierungsmodus.
	/// </summary>
	public enum WindowView
	{ ExternalGAView	= 0x0000,
		/// <summary>
		/// Zero is the external view, so a default-initialised value selects it.
		/// </summary>
		InternalGAView	= 0x0001,
		FavouritesGAView= 0x0002	}
}
