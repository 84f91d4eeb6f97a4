// Stand-in for the host application's COM helpers and the Outlook object model's constants. There is no COM here,
// so no Outlook runs.
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>The running instance of the COM program: fails, as the system call does when none runs.</summary>
        public static object GetActiveObject(string progId) =>
            throw new COMException($"No {progId} is running.", MK_E_UNAVAILABLE);
    }
}

namespace ManicTime.Api
{
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
    }

    public enum OlItemType
    {
        olAppointmentItem = 1,
    }
}
