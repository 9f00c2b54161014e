using SYROZA.SymbolFactory.API;
using X5Fpma4sDSJpeV7ZJ0;
using QcQMIjJO9Ab5SKhu5h;
using tkn5d8wdXY2lA8Pt9q;
using SIb0Wa3xYTN1meav8f;

namespace SYROZA.SymbolFactory.API.Internal;

internal class CategoryData
{
    /// <summary>
    /// Holds the caller's array itself, not a copy.
    /// </summary>
    private byte[] data;

    private bool flag;

    internal byte[] GetData()
    {
        return data;
    }

    internal void SetData(byte[] d)
    {
        data = d;
    }

    internal bool GetFlag()
    {
        return flag;
    }

    internal void SetFlag(bool d)
    {
        flag = d;
    }

    internal CategoryData(byte[] d, bool l)
    {
        SetFlag(l);
        SetData(d);
    }

    internal CategoryInformation ReadCategoryInformation()
    {
        CategoryInformation result = default(CategoryInformation);
        MwDNe4gcli3BxH7Ku6 reader = new MwDNe4gcli3BxH7Ku6();
        reader.gleKM0Eyc0(GetData());
        reader.RtkzHr0xu();
        // Description stays null when the count is below 1, yet count and type are still copied.
        if (((TsBZ4U8ZxjffwPLDCb)reader.mtRKbOLl3K).f5gGQCbSW >= 1)
        {
            result.Description = new string(((TsBZ4U8ZxjffwPLDCb)reader.mtRKbOLl3K).asTD01wno);
        }
        result.SymbolCount = ((TsBZ4U8ZxjffwPLDCb)reader.mtRKbOLl3K).f5gGQCbSW;
        result.CategoryType = ((kArCXKssMJbAq60SI2)reader.mtRKbOLl3K).Tm5TvWdQY;
        return result;
    }

    /// <summary>
    /// With a count below 1, every field keeps its default: null description, zero count and zero
    /// type.
    /// </summary>
    internal CategoryInformation ReadAlternateCategoryInformation()
    {
        IZoWUyl7gY6e5u3weG reader;
        CategoryInformation result = default(CategoryInformation);
        reader = new IZoWUyl7gY6e5u3weG();
        reader.FZijdyOlX(GetData());
        reader.gbciSvNgx();
        if (((TsBZ4U8ZxjffwPLDCb)reader.a5A70GtIC).f5gGQCbSW >= 1)
        {
            result.Description = new string(((TsBZ4U8ZxjffwPLDCb)reader.a5A70GtIC).asTD01wno);
            result.SymbolCount = ((TsBZ4U8ZxjffwPLDCb)reader.a5A70GtIC).f5gGQCbSW;
            // This format always reports category type 4, and only when the count is at least 1.
            result.CategoryType = 4;
        }
        return result;
    }
}
