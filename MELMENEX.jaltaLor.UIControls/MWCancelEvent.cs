/*
 * Declares the handler signature for events that carry MWCancelEventArgs.
 */
using SourceLibrary;
using SourceLibrary.Windows.Forms;
using SourceLibrary.Environment;
using MELMENEX.jaltaLor;

namespace MELMENEX.jaltaLor.UIControls
{
	public delegate void MWCancelEventHandler( object sender, MWCancelEventArgs e );
}
