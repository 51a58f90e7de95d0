/*
 * Bit flags for file moves: each value is a distinct power of two, so flags combine with "|".
 */
using System;

namespace melmenex.uab.Utilities
{
    [Flags]
	public enum MoveFileFlag
	{
		None = 0,
		ReplaceExisting = 1,
		CopyAllowed = 2,
		DelayUntilReboot = 4,
		WriteThrough = 8,
		CreateHardLink = 16,
		FailIfNotTrackable = 32
	}
}
