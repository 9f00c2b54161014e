using System;
using System.Runtime.InteropServices;

namespace SYROZA.SymbolFactory.API
{
    /// <summary>
    /// Field order and marshalling define the layout COM clients see, so fields must not be
    /// reordered.
    /// </summary>
    [ComVisible(true)]
    [Guid("AFB8B719-477A-4678-8E4F-A5B7DA150A6A")]
    public struct CategoryInformation
    {
        /// <summary>
        /// This value will have the description
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;

        /// <summary>
        /// This value tells us the number of symbols contained in the category.
        /// </summary>
        public int SymbolCount;
        public int CategoryType;
    }
}
