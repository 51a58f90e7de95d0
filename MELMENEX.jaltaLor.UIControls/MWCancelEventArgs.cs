/*
 * Cancelable event data that carries the current and the proposed value of a change, so a handler
 * can compare the two and set Cancel to reject the change.
 */
namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for CancelEventArgs.
	/// </summary>
	public class MWCancelEventArgs : System.ComponentModel.CancelEventArgs
	{
		private object oCurrent;
		private object oProposed;

		public MWCancelEventArgs ()
		{
		}

		public MWCancelEventArgs (object current, object proposed)
		{
			this.oCurrent = current;
			this.oProposed = proposed;
		}
 
		public object Current
		{
			get
			{
				return oCurrent;
			}
		}
	
		public object Proposed
		{
			get
			{
				return oProposed;
			}
		}
	}
}
