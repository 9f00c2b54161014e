/*
 * Declares the internal enumerations for category kind, image format, call result and symbol type;
 * explicit numbers fix each member's integer value, with Fail as -1.
 */
namespace SYROZA.SymbolFactory.API
{
    internal enum CategoryTypeEnum
    {
        Enhanced = 0,
        Basic = 1
    }

    internal enum ImageFormat
    {
        BMP = 0,
        GIF = 1,
        JPG = 2,
        PNG = 3
    }

    internal enum ReturnValue
    {
        Success = 1,
        Fail = -1
    }

    internal enum SymbolTypeOptions
    {
        Null = -1,
        Xaml = 1,
        MetaFile = 2,
        MetaFile2 = 3,
        Bitmap = 4,
        Raster = 5,
        SVG = 6,
        Texture = 7
    }
}
