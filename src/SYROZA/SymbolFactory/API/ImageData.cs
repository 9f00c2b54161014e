using System;
using System.Runtime.InteropServices;

namespace SYROZA.SymbolFactory.API
{
    /// <summary>
    /// The Guid and field order form the COM contract for this struct.
    /// </summary>
    [ComVisible(true)]
    [Guid("FE37FC87-1E1B-4262-B720-1E6503B3E964")]
    public struct ImageData
    {
        /// <summary>
        /// This is the size of the symbol.
        /// </summary>
        public long Size;

        /// <summary>
        /// This holds the description of the symbol.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;

        /// <summary>
        /// Used for external implementation.
        /// </summary>
        public byte[] SymbolData;

        /// <summary>
        /// This is the numeric key(handle) for the symbol.
        /// </summary>
        public long SymbolHandle;

        /// <summary>
        /// This is the positional value of the symbol.
        /// </summary>
        public int SymbolIndex;

        public int SymbolType;
    }
}
