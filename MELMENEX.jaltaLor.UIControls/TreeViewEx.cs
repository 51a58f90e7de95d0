namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for TreeViewEx.
	/// </summary>
	internal class TreeViewEx
	{
		/// <summary>
		/// The class holds no state, and this constructor does nothing.
		/// </summary>
		public TreeViewEx()
		{
		}
	}
}
