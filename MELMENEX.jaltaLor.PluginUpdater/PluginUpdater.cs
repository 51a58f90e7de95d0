/*
 * Declares enumerations naming update categories and subcategories, plus file-move options whose
 * values match the Windows MoveFileEx flag constants.
 */
using System.Timers;
using System.Windows.Forms;

namespace MELMENEX.jaltaLor.PluginUpdater
{
    public enum UpdateInfo
    {
        /// <summary>
        /// Zero makes All the default value of an uninitialized UpdateInfo.
        /// </summary>
        All = 0,
        ProductDatabase = 1,
        PowerTool = 2,
        FirmwareDisplay6344 = 3,
        FirmwarePriOnHardware = 4
    }
    public enum UpdateSubInfo
    {
        ToolDatabase = 0,
        DatabasePowerProject = 1,
        DatabaseETS = 2,
        MacroModule = 3
    }

    /// <summary>
    /// Each value is a separate bit, so options combine with bitwise OR.
    /// </summary>
    public enum MoveFileFlags
    {
        MOVEFILE_REPLACE_EXISTING = 0x00000001,
        MOVEFILE_COPY_ALLOWED = 0x00000002,
        MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
        MOVEFILE_WRITE_THROUGH = 0x00000008,
        MOVEFILE_CREATE_HARDLINK = 0x00000010,
        MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020
    }
}
