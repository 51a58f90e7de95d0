/*
 * Numbers seven communication-object flags from zero, with Priority at six.
 */
namespace MELMENEX.jaltaLor.UIControls
{
	internal enum ObjectFlagType
	{ 
		CommunicationEnable	= 0x0000,
		ReadEnable			= 0x0001,
		WriteEnable			= 0x0002,
		TransmitEnable		= 0x0003,
		ResponseUpdateEnable= 0x0004,
		ReadOnInitEnable	= 0x0005,
		Priority			= 0x0006
	};
}
