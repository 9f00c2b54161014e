namespace SYROZA.SymbolFactory.API
{
    /// <summary>
    /// Class holding the details of a symbol in a category
    /// </summary>
    internal class SymbolInformationDetails
    {
        /// <summary>
        /// NOTE-: If a change to SymbolInformationDetails is done, it must also be done to SymbolInformation in SymbolFactoryAPIServiceReference
        /// </summary>
        internal long SymbolHandle;
        /// <summary>
        /// Image bytes of the symbol, passed unchanged into ImageData.SymbolData.
        /// </summary>
        internal byte[] Data;
        /// <summary>
        /// Carried beside Data as its own value and copied into ImageData.Size.
        /// </summary>
        internal int DataSize;
        internal byte SymbolType;
        internal int SymbolIndexInCategory;
        internal string SymbolDescription;
        internal string SourceCategoryName;
        internal string FileName;
    }
}
