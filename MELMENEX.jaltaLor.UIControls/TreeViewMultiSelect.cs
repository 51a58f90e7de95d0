namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Specifies the behaviour of the selection status on an individual item.
	/// </summary>
	public enum TreeViewMultiSelect
	{ Classic					=0x0000,
		/// <summary>
		/// Values are sequential from 0 to 9; only one mode applies at a time.
		/// </summary>
		NoMulti					=0x0001,
		Multi					=0x0002,
		MultiSameBranchAndLevel	=0x0003,
		MultiSameBranch			=0x0004,
		MultiSameLevel			=0x0005,
		MultiPathToParent		=0x0006,
		MultiPathToParents		=0x0007,
		SinglePathToParent		=0x0008,
		SinglePathToParents		=0x0009	}
}
