/*
 * Holds one symbol's description, handle, index and type, the ref result of GetSymbolInfo, with
 * its description marshalled as a BSTR.
 */
using System;
using System.Runtime.InteropServices;

namespace SYROZA.SymbolFactory.API
{
    [ComVisible(true)]
    [Guid("066154C3-396C-47BF-AEC2-D10381CBE697")]
    public struct SymbolInformation
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        public long SymbolHandle;
        public int SymbolIndex;
        public int SymbolType;
    }
}
