/*
 * Makes symbol reading and rendering available to COM and .NET callers through stateless methods.
 * Each method builds a fresh SymbolShape, SymbolData, CategoryData or XAMLProcess from its
 * arguments and picks the enhanced or basic loader by isEnhanced. It returns its results through
 * ref parameters and an int status taken from ReturnValue. No state is kept between calls, so they
 * may be made in any order. The two category renderers both end in ReturnImages, which, like
 * GetSingleSymbol, passes each image through ChangeImageFormat.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using NetToolKit;
using SymbolImaging;
using DrawingImageFormat = System.Drawing.Imaging.ImageFormat;

namespace SYROZA.SymbolFactory.API
{
    /// <summary>
    /// The library's entry class: each method turns the caller's text into bytes and hands it on to
    /// the category readers, the renderer or the XAML recolouring. The category-reading methods touch
    /// no WPF type, so they also run where WPF does not.
    /// </summary>
    [ComVisible(true)]
    [Guid("E072B372-97A4-4D0F-8C2E-5F9CF33459C1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ManagedInterface : IManagedInterface
    {
        /// <summary>
        /// Reads the category from a path, whereas Getsymbol takes the file's content as text and
        /// turns it into UTF-8 bytes first.
        /// </summary>
        public int GetsymbolFromFile(string categoryFilePath, string fillColor, int fillColorMode, string backgroundColor, ref ImageData[] imageData, [MarshalAs(UnmanagedType.BStr)] ref string categoryDescription, ref int symbolCount, int imageFormat, bool isEnhanced, long symbolID, int width, int height)
        {
            SymbolShape symbolShape = new SymbolShape(categoryFilePath, fillColor, fillColorMode, backgroundColor, 0, true, symbolID, width, height);
            ImageData[] images = isEnhanced ? symbolShape.LoadEnhancedCategoryFromFile() : symbolShape.LoadBasicCategoryFromFile();
            return ReturnImages(symbolShape, images, ref imageData, ref categoryDescription, ref symbolCount, imageFormat);
        }

        public int Getsymbol(string categoryFileData, string fillColor, int fillColorMode, string backgroundColor, ref ImageData[] imageData, [MarshalAs(UnmanagedType.BStr)] ref string categoryDescription, ref int symbolCount, int imageFormat, bool isEnhanced, long symbolID, int width, int height)
        {
            SymbolShape symbolShape = new SymbolShape(NetString.StringToByteArray(categoryFileData), fillColor, fillColorMode, backgroundColor, 0, true, symbolID, width, height);
            ImageData[] images = isEnhanced ? symbolShape.LoadEnhancedCategoryFromBytes() : symbolShape.LoadBasicCategoryFromBytes();
            return ReturnImages(symbolShape, images, ref imageData, ref categoryDescription, ref symbolCount, imageFormat);
        }

        /// <summary>
        /// Only a null list counts as failure; an empty array is returned with Success.
        /// </summary>
        public int GetSymbolList(string categoryFileData, ref long[] symbolID, bool isEnhanced)
        {
            SymbolData symbolData = new SymbolData(NetString.StringToByteArray(categoryFileData), isEnhanced);
            symbolID = isEnhanced ? symbolData.LoadEnhancedSymbolhandleList() : symbolData.LoadBasicSymbolhandleList();
            return symbolID == null ? (int)ReturnValue.Fail : (int)ReturnValue.Success;
        }

        /// <summary>
        /// Success depends on a non-zero handle, so a symbol whose handle is 0 is reported as Fail.
        /// </summary>
        public int GetSymbolInfo(string categoryFileData, long symbolID, ref SymbolInformation symbolInfo, bool isEnhanced)
        {
            SymbolData symbolData = new SymbolData(NetString.StringToByteArray(categoryFileData), symbolID, isEnhanced);
            symbolInfo = isEnhanced ? symbolData.LoadEnhancedSymbolInfo() : symbolData.LoadBasicSymbolInfo();
            // The loaders leave every field at its default when no single symbol matched.
            return symbolInfo.SymbolHandle == 0 ? (int)ReturnValue.Fail : (int)ReturnValue.Success;
        }

        /// <summary>
        /// categoryInfo is filled in even on Fail; a header whose count is 0 or less gives Fail.
        /// </summary>
        public int GetCategoryInfo(string categoryFileData, ref CategoryInformation categoryInfo, bool isEnhanced)
        {
            CategoryData categoryData = new CategoryData(NetString.StringToByteArray(categoryFileData), isEnhanced);
            categoryInfo = isEnhanced ? categoryData.LoadEnhancedCategoryInfo() : categoryData.LoadBasicCategoryInfo();
            return categoryInfo.SymbolCount >= 1 ? (int)ReturnValue.Success : (int)ReturnValue.Fail;
        }

        /// <summary>
        /// Renders the data of one symbol rather than a whole category; the format is converted
        /// only when rendering produced bytes, so on Fail imageData stays as the renderer returned
        /// it.
        /// </summary>
        public int GetSingleSymbol(string symbolData, string fillColor, int fillColorMode, string backgroundColor, ref ImageData imageData, int imageFormat, bool isEnhanced, int width, int height, bool isStretch, string strokeColor)
        {
            SymbolShape symbolShape = new SymbolShape(NetString.StringToByteArray(symbolData), fillColor, fillColorMode, backgroundColor, 0, true, 0, width, height, strokeColor);
            imageData = symbolShape.GetSymbolImage(null, isStretch);
            if (imageData.SymbolData == null)
                return (int)ReturnValue.Fail;
            ChangeImageFormat(ref imageData, imageFormat);
            return (int)ReturnValue.Success;
        }

        /// <summary>
        /// imgData is handed back even on Fail; only an array with at least one element counts as
        /// Success.
        /// </summary>
        public int GetAllSymbolsInfo(string categoryFileData, ref ImageData[] imgData, bool isEnhanced)
        {
            SymbolData symbolData = new SymbolData(NetString.StringToByteArray(categoryFileData), isEnhanced);
            imgData = isEnhanced ? symbolData.LoadAllEnhancedSymbolInfo() : symbolData.LoadAllBasicSymbolInfo();
            return imgData.Length > 0 ? (int)ReturnValue.Success : (int)ReturnValue.Fail;
        }

        /// <summary>
        /// Always reports Success, and the caller's element is replaced by the one that XAMLProcess
        /// returns.
        /// </summary>
        public int GetRecoloredXamlElement(string fillColor, int fillColorMode, ref XElement xamlElement)
        {
            xamlElement = new XAMLProcess(fillColor, fillColorMode).GetRecoloredXamlElement(xamlElement);
            return (int)ReturnValue.Success;
        }

        /// <summary>
        /// Hands the rendered images and the category header's description and count to the caller.
        /// </summary>
        private static int ReturnImages(SymbolShape symbolShape, ImageData[] images, ref ImageData[] imageData, ref string categoryDescription, ref int symbolCount, int imageFormat)
        {
            // The header values are passed out before the null check, so the caller gets the
            // description and count even when no images came back.
            categoryDescription = symbolShape.CategoryDescription;
            symbolCount = symbolShape.SymbolCount;
            // imageData refers to the same array, so the caller sees the conversions made in place
            // below.
            imageData = images;
            if (images == null)
                return (int)ReturnValue.Fail;
            for (int i = 0; i < images.Length; i++)
            {
                // Passing the element by ref lets ChangeImageFormat replace its bytes and size
                // inside the array.
                ChangeImageFormat(ref images[i], imageFormat);
            }
            return (int)ReturnValue.Success;
        }

        /// <summary>
        /// The renderer makes PNG; any other format asked for is re-encoded from it.
        /// </summary>
        private static void ChangeImageFormat(ref ImageData image, int imageFormat)
        {
            // For example, the JPG code maps to Jpeg; the PNG code and any unknown value map to
            // null and leave the PNG bytes as they are.
            DrawingImageFormat format = imageFormat switch
            {
                (int)ImageFormat.BMP => DrawingImageFormat.Bmp,
                (int)ImageFormat.GIF => DrawingImageFormat.Gif,
                (int)ImageFormat.JPG => DrawingImageFormat.Jpeg,
                _ => null
            };
            if (format == null)
                return;
            // Decodes the rendered PNG into a GDI bitmap and then saves it again in the chosen
            // format.
            using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(image.SymbolData)))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, format);
                image.SymbolData = stream.ToArray();
                // Size is updated to the new byte count, because re-encoding changes the length.
                image.Size = image.SymbolData.Length;
            }
        }
    }
}
