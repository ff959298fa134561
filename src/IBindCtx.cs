/*
 * Declares the COM bind context interface so managed code can hold objects bound during an
 * operation, set and read bind options, reach the running object table and attach keyed object
 * parameters. Its members must stay in this order, because COM calls them by vtable slot after the
 * three IUnknown methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace RenneBex
{
    // ReSharper disable InconsistentNaming 
    [ComImport()]
    [Guid("0000000e-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBindCtx
    {
        void RegisterObjectBound(
            [MarshalAs(UnmanagedType.Interface)]
            object punk);

        void RevokeObjectBound(
            [MarshalAs(UnmanagedType.Interface)] object punk);

        void ReleaseBoundObjects();

        void SetBindOptions(
            [In] ref System.Runtime.InteropServices.ComTypes.BIND_OPTS pbindopts);

        void GetBindOptions(ref System.Runtime.InteropServices.ComTypes.BIND_OPTS pbindopts);

        void GetRunningObjectTable(out IRunningObjectTable pprot);

        void RegisterObjectParam(
            [MarshalAs(UnmanagedType.LPWStr)] string pszKey,
            [MarshalAs(UnmanagedType.Interface)] object punk);

        void GetObjectParam(
            [MarshalAs(UnmanagedType.LPWStr)] string pszKey,
            [MarshalAs(UnmanagedType.Interface)] out object ppunk);

        void EnumObjectParam(out IEnumString ppenum);

        /// <summary>
        /// Returns the HRESULT instead of throwing, so a caller can check the result code when the
        /// key is not registered.
        /// </summary>
        [PreserveSig]
        int RevokeObjectParam(
            [MarshalAs(UnmanagedType.LPWStr)] string pszKey);
    }

    // ReSharper restore InconsistentNaming
}
