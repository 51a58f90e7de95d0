namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Spezifiziert die ausgeführte Aktion
	/// </summary>
	public enum DlgAction
	{
		/// <summary>
		/// Hinzufügen von neuen Objekten.
		/// </summary>
		AddNew = 0,
		/// <summary>
		/// Ändern der Eigenschaften eines Objektes.
		/// </summary>
		Change = 1
	}
}
