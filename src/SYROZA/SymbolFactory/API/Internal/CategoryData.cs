/*
 * Keeps a category file's raw bytes and a format flag, and reads the file's header into a
 * CategoryInformation through a reader for the matching format. The constructor stores both
 * values, and the caller picks the enhanced or the basic read method, since neither method checks
 * the flag.
 */
using SYROZA.SymbolFactory.API;

namespace SYROZA.SymbolFactory.API.Internal;

internal class CategoryData
{
    private byte[] data;

    private bool isEnhanced;

    internal byte[] GetData()
    {
        return data;
    }

    internal void SetData(byte[] value)
    {
        data = value;
    }

    internal bool GetIsEnhanced()
    {
        return isEnhanced;
    }

    internal void SetIsEnhanced(bool value)
    {
        isEnhanced = value;
    }

    internal CategoryData(byte[] categoryFileData, bool isEnhanced)
    {
        SetIsEnhanced(isEnhanced);
        SetData(categoryFileData);
    }

    internal CategoryInformation ReadEnhancedCategoryInformation()
    {
        CategoryInformation result = default(CategoryInformation);
        EnhancedCategory reader = new EnhancedCategory();
        reader.CategoryFileData = GetData();
        reader.ReadCategoryHeaderData();
        // The description is copied only when the header lists at least one symbol, but the count
        // and type are set either way, so an empty enhanced category still reports its type.
        if (reader.EnhancedCategoryFileHeader.Count >= 1)
        {
            result.Description = new string(reader.EnhancedCategoryFileHeader.Description);
        }
        result.SymbolCount = reader.EnhancedCategoryFileHeader.Count;
        result.CategoryType = reader.EnhancedCategoryFileHeader.CategoryType;
        return result;
    }

    internal CategoryInformation ReadBasicCategoryInformation()
    {
        BasicCategory reader;
        CategoryInformation result = default(CategoryInformation);
        reader = new BasicCategory();
        reader.CategoryFileData = GetData();
        reader.ReadCategoryHeaderData();
        // An empty basic category leaves every field at its default, including CategoryType, which
        // is set to 4 only when there are symbols.
        if (reader.CategoryFileHeaderBase.Count >= 1)
        {
            result.Description = new string(reader.CategoryFileHeaderBase.Description);
            result.SymbolCount = reader.CategoryFileHeaderBase.Count;
            result.CategoryType = 4;
        }
        return result;
    }
}
