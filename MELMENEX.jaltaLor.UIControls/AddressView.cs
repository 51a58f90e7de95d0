namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Beschreibt wie im Dialog Objekte hinzugefügt werden sollen. RoomMode bedeutet, dass zur üblichen
	/// Vorgehensweise bei der Adressierung von Raumbediengeräten gewechselt werden soll. Hierzu zählt, dass
	/// im nächsten Modus die zusammengehörigen Objekte nur einmal erscheinen und die Kommunikationsobjektnummer
	/// aus der Parameteradresse errechnet wird. Der Raummodus wird automatisch bei Auswahl der BasicUI aktiviert.
	/// </summary>
	public enum AddressView
	{
		/// <summary>
		/// Values 0 and 1 select room mode and function mode.
		/// </summary>
		Room    = 0x0000,
		Function= 0x0001
	};
}
