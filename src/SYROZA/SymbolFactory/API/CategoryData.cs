/*
 * Turns a category file's raw bytes into a CategoryInformation summary by reading only the header,
 * through EnhancedCategory for XML files or BasicCategory for ResX files. The caller picks the
 * method; neither method reads IsEnhance.
 */
using System.IO;
using System.Resources;

namespace SYROZA.SymbolFactory.API
{
    internal class CategoryData
    {
        internal CategoryData(byte[] categoryFileData, bool isEnhanced)
        {
            this.CategoryFileData = categoryFileData;
            IsEnhance = isEnhanced;
        }

        internal byte[] CategoryFileData { get; set; }
        internal bool IsEnhance { get; set; }

        /// <summary>
        /// This method used for GetCategoryInfo..for Symbol File
        /// </summary>
        /// <returns></returns>
        internal CategoryInformation LoadEnhancedCategoryInfo()
        {
            CategoryInformation categoryInfoToReturn = new CategoryInformation();
            EnhancedCategory enhancedCat = new ();
            enhancedCat.CategoryFileData = CategoryFileData;
            enhancedCat.ReadCategoryHeaderData();            
            // Header is null when the read failed or did not find exactly one CategoryHeader
            // element; that case and a count below 1 both return default values.
            if (enhancedCat.EnhancedCategoryFileHeader != null && enhancedCat.EnhancedCategoryFileHeader.Count >= 1)
            {
                categoryInfoToReturn.Description = new string(enhancedCat.EnhancedCategoryFileHeader.Description);
                categoryInfoToReturn.SymbolCount = enhancedCat.EnhancedCategoryFileHeader.Count;
                categoryInfoToReturn.CategoryType = enhancedCat.EnhancedCategoryFileHeader.CategoryType;
            }
            return categoryInfoToReturn;
        }

		/// <summary>
		/// This method used for GetCategoryInfo..for Symbol File
		/// </summary>
		/// <returns></returns>
		internal CategoryInformation LoadBasicCategoryInfo()
		{
			CategoryInformation categoryInfoToReturn = new CategoryInformation();
			BasicCategory BasicCat = new();
			BasicCat.CategoryFileData = CategoryFileData;
			BasicCat.ReadCategoryHeaderData();
			// Count stays 0 when no header entry decoded, so the summary keeps its defaults.
			if (BasicCat.CategoryFileHeaderBase.Count >= 1)
			{
				categoryInfoToReturn.Description = new string(BasicCat.CategoryFileHeaderBase.Description);
				categoryInfoToReturn.SymbolCount = BasicCat.CategoryFileHeaderBase.Count;
				// The ResX header has no category type field, so every basic category is reported
				// as type 4.
				categoryInfoToReturn.CategoryType = 4; 
			}
			return categoryInfoToReturn;
		}
	}
}
