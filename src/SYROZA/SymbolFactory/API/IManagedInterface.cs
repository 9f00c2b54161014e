/*
 * Declares operations that read symbol categories and render symbols, each returning an int and
 * passing results back through ref parameters: ImageData arrays, descriptions, symbol counts,
 * symbol IDs or a recoloured XAML element.
 */
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace SYROZA.SymbolFactory.API
{
    [Guid("DBE0E8C4-1C61-41f3-B6A4-4E2F353D3D97")]
    public interface IManagedInterface
    {
        /// <summary>
        /// Same parameters as Getsymbol, except the category is named by a file path instead of
        /// passed as data.
        /// </summary>
        int GetsymbolFromFile(string categoryFilePath, string fillColor, int fillColorMode, string backgroundColor, ref ImageData[] imageData, [MarshalAs(UnmanagedType.BStr)] ref string categoryDescription, ref int symbolCount, int imageFormat, bool isEnhanced, long symbolID, int width, int height);
        // get the symbols using the file data
        int Getsymbol(string categoryFileData, string fillColor, int fillColorMode, string backgroundColor, ref ImageData[] imageData, [MarshalAs(UnmanagedType.BStr)] ref string categoryDescription, ref int symbolCount, int imageFormat, bool isEnhanced, long symbolID, int width, int height);
        /// <summary>
        /// The long IDs filled here have the same type as the symbolID taken by GetsymbolFromFile,
        /// Getsymbol and GetSymbolInfo.
        /// </summary>
        int GetSymbolList(string categoryFileData, ref long[] symbolID, bool isEnhanced);
        int GetSymbolInfo(string categoryFileData, long symbolID, ref SymbolInformation symbolInfo, bool isEnhanced);
        int GetCategoryInfo(string categoryFileData, ref CategoryInformation categoryInfo, bool isEnhanced);
        int GetSingleSymbol(string symbolData, string fillColor, int fillColorMode, string backgroundColor, ref ImageData imageData, int imageFormat, bool isEnhanced, int width, int height, bool isStretch, string strokeColor);
        int GetAllSymbolsInfo(string categoryFileData, ref ImageData[] imgData, bool isEnhanced);
        int GetRecoloredXamlElement(string fillColor, int fillColorMode, ref XElement xamlElement);
    }
}
