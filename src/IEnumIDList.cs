using System;
using System.Runtime.InteropServices;
// ReSharper disable InconsistentNaming
namespace RenneBex
{

    /// <summary>
    /// Next has a single pointer for rgelt, so call it with celt 1. A return of 0 (S_OK) means an
    /// item came back; any other value ends the loop. Each returned PIDL is allocated with the task
    /// allocator, and the caller must free it with Marshal.FreeCoTaskMem.
    /// </summary>
    [ComImport,
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("000214F2-0000-0000-C000-000000000046")]
    interface IEnumIDList
    {
        /// <summary>
        /// Retrieves the specified number of item identifiers in the enumeration sequence and advances the current position by the number of items retrieved.
        /// </summary>
        /// <param name="celt"> A count of the requested number of item identifiers to be returned in rgelt. This may be 1 or greater.</param>
        /// <param name="rgelt">The address of an array of ITEMIDLIST pointers that receives item identifiers in the enumeration sequence. The implementation is responsible for allocating this memory using the currently registered IMalloc interface. The calling application is responsible for freeing this memory using that (or another) IMalloc interface.A given ITEMIDLIST pointer is NULL if its associated item identifier was not retrieved.Space for the array must be allocated by the caller.</param>
        /// <param name="pceltFetched">The address of a count of item identifiers returned. This value can be less than the value specified in the celt parameter.It can also be 0 if the end of the sequence is reached. If celt is greater than 1, this parameter may be NULL</param>
        [PreserveSig]
        int Next(
            uint celt,
                    out IntPtr rgelt,
                    out UInt64 pceltFetched);
        /// <summary>
        /// Skips the specified number of elements in the enumeration sequence.
        /// </summary>
        /// <param name="celt">Number of element to skip</param>
        /// <returns>S_OK if the number of elements skipped equals celt; otherwise S_FALSE.</returns>
        [PreserveSig]
        uint Skip(
                    uint celt);
        /// <summary>
        /// Returns to the beginning of the enumeration sequence
        /// </summary>
        /// <returns>You should consider the results to be undefined because there are legacy implementations that have failure modes, and you should call 'Reset' only if you think it is absolutely necessary</returns>
        [PreserveSig]
        uint Reset();
        /// <summary>
        /// Produces a separate enumerator at the same position. It must be released independently
        /// of this one.
        /// </summary>
        [PreserveSig]
        uint Clone(
                    out IEnumIDList ppenum);
    };
}
