/*
 * Index values for the collapsed and expanded states, zero and one.
 */
namespace MELMENEX.jaltaLor.UIControls
{
	internal enum Images
	{ 
		collapsed	= 0x0000,
		expanded	= 0x0001
	};
}
