using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// SHELLDETAILS: alignment (LVCFMT_*), width in characters and text of a column.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ShellDetails
    {
        public int fmt;
        public int cxChar;
        public STRRET str;
    }
}
