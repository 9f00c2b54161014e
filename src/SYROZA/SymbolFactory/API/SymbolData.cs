using NetToolKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYROZA.SymbolFactory.API
{
    /// <summary>
    /// Wraps one category file's bytes and reads symbols from it through BasicCategory or
    /// EnhancedCategory, which one being chosen by the caller through the method it calls.
    /// </summary>
    internal class SymbolData
    {
        /// <summary>
        /// Zero is passed to ReadCategoryFileData by the list methods, so SymbolId matters only to
        /// the single-symbol lookups.
        /// </summary>
        private long _symbolId;
        /// <summary>
        /// Gets or sets the category file data.
        /// </summary>
        /// <value>The category file data.</value>
        internal byte[] CategoryFileData { get; set; }
        
        /// <summary>
        /// Gets or sets is enhance category.
        /// </summary>
        /// <value>The is enhance.</value>
        internal bool IsEnhance { get; set; }
        /// <summary>
        /// Gets or sets the symbol id.
        /// </summary>
        /// <value>The symbol id.</value>
        internal long SymbolId
        {
            get
            {
                return _symbolId;
            }

            set
            {
                _symbolId = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolData"/> class.
        /// </summary>
        /// <param name="categoryFileData">The category file data.</param>
        /// <param name="isEnhanced">if set to <c>true</c> [is enhanced].</param>
        internal SymbolData(byte[] categoryFileData, bool isEnhanced)
        {
            CategoryFileData = categoryFileData;
            IsEnhance = isEnhanced;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolData"/> class.
        /// </summary>
        /// <param name="categoryFileData">The category file data.</param>
        /// <param name="symbolId">The symbol id.</param>
        /// <param name="isEnhanced">if set to <c>true</c> [is enhanced].</param>
        internal SymbolData(byte[] categoryFileData, long symbolId, bool isEnhanced)
        {
            CategoryFileData = categoryFileData;
            IsEnhance = isEnhanced;
            SymbolId = symbolId;
        }
        /// <summary>
        /// Loads the enhanced symbolhandle list. Symbol Handle list from Category File
        /// </summary>
        /// <returns></returns>
        internal long[] LoadEnhancedSymbolhandleList()
        {
            // Stays null when the category holds no symbols, so callers get null rather than an
            // empty array.
            long[] symbolHandles = null;
            EnhancedCategory enhancedCategory = new EnhancedCategory();
            enhancedCategory.CategoryFileData = CategoryFileData;
            // Reads with zero, unlike LoadEnhancedSymbolInfo which passes SymbolId; every symbol
            // read here is listed.
            enhancedCategory.ReadCategoryFileData(0);
            if (enhancedCategory.SymbolsInCategory.Count >= 1)
            {
                symbolHandles = new long[enhancedCategory.SymbolsInCategory.Count];
                for (int count = 0; count < enhancedCategory.SymbolsInCategory.Count; count++)
                {
                    symbolHandles[count] = enhancedCategory.SymbolsInCategory[count].SymbolHandle;
                }
            }
            return symbolHandles;
        }

        /// <summary>
        /// Loads the enhanced symbol information.
        /// </summary>
        /// <returns></returns>
        internal SymbolInformation LoadEnhancedSymbolInfo()
        {
            // Returned with default fields unless exactly one symbol was read, so zero or several
            // matches both give an empty result.
            SymbolInformation symbolInformation = new SymbolInformation();
            EnhancedCategory enhancedCategory = new EnhancedCategory();

            enhancedCategory.CategoryFileData = CategoryFileData;
            enhancedCategory.ReadCategoryFileData(SymbolId);
            // Exactly one symbol is expected after reading by SymbolId; any other count leaves the
            // defaults in place.
            if (enhancedCategory.SymbolsInCategory.Count == 1)
            {
                symbolInformation.Description = enhancedCategory.SymbolsInCategory[0].SymbolDescription;
                symbolInformation.SymbolIndex = enhancedCategory.SymbolsInCategory[0].SymbolIndexInCategory;
                symbolInformation.SymbolType = enhancedCategory.SymbolsInCategory[0].SymbolType;
                symbolInformation.SymbolHandle = enhancedCategory.SymbolsInCategory[0].SymbolHandle;
            }
            return symbolInformation;
        }

        /// <summary>
        /// Loads the basic symbol information (Description, Index, Type, Handle).
        /// </summary>
        /// <returns>Symbol Information containing Description, Index, Type and Handle for the symbol</returns>
        internal SymbolInformation LoadBasicSymbolInfo()
        {
            SymbolInformation symbolInformation = new SymbolInformation();
            BasicCategory basicCategory = new BasicCategory();
            basicCategory.CategoryFileData = CategoryFileData;
            basicCategory.ReadCategoryFileData(SymbolId);
            // Same rule as the enhanced lookup: only a single match fills the result.
            if (basicCategory.SymbolsInCategory.Count == 1)
            {
                symbolInformation.Description = basicCategory.SymbolsInCategory[0].SymbolDescription;
                symbolInformation.SymbolIndex = basicCategory.SymbolsInCategory[0].SymbolIndexInCategory;
                symbolInformation.SymbolType = basicCategory.SymbolsInCategory[0].SymbolType;
                symbolInformation.SymbolHandle = basicCategory.SymbolsInCategory[0].SymbolHandle;
            }
            return symbolInformation;
        }

        /// <summary>
        /// Loads the basic symbolhandle list. Symbol Handle list from Category File
        /// </summary>
        /// <returns></returns>
        internal long[] LoadBasicSymbolhandleList()
        {
            // Null, not an empty array, when the basic category has no symbols.
            long[] symbolHandles = null;
            BasicCategory basicCategory = new BasicCategory();
            basicCategory.CategoryFileData = CategoryFileData;
            basicCategory.ReadCategoryFileData(0);
            if (basicCategory.SymbolsInCategory.Count >= 1)
            {
                symbolHandles = new long[basicCategory.SymbolsInCategory.Count];
                for (int count = 0; count < basicCategory.SymbolsInCategory.Count; count++)
                {
                    symbolHandles[count] = basicCategory.SymbolsInCategory[count].SymbolHandle;
                }
            }
            return symbolHandles;
        }
        ///<summary>
        ///Load all Symbol
        /// </summary>
        /// 
        internal ImageData[] LoadAllEnhancedSymbolInfo()
        {
            // Starts empty so an empty category yields an empty array, not null as the handle
            // lists do.
            List<ImageData> imgList = new List<ImageData>();
            EnhancedCategory enhancedCategory = new EnhancedCategory();

            enhancedCategory.CategoryFileData = CategoryFileData;
            enhancedCategory.ReadCategoryFileData(0);

            if (enhancedCategory.SymbolsInCategory.Count > 0)
            {
                imgList = GetImageDataObject(enhancedCategory.SymbolsInCategory);
            }
            return imgList.ToArray();

        }

        /// <summary>
        /// Loads the all basic symbol info.
        /// </summary>
        /// <returns></returns>
        internal ImageData[] LoadAllBasicSymbolInfo()
        {
            List<ImageData> imgList = new List<ImageData>();
            // Holds a BasicCategory despite its name; this path reads the basic form.
            BasicCategory enhancedCategory = new BasicCategory();

            enhancedCategory.CategoryFileData = CategoryFileData;
            enhancedCategory.ReadCategoryFileData(0);

            if (enhancedCategory.SymbolsInCategory.Count > 0)
            {
                imgList = GetImageDataObject(enhancedCategory.SymbolsInCategory);
            }
            return imgList.ToArray();
        }

        /// <summary>
        /// Copies each symbol's fields into an ImageData in collection order; the byte array is
        /// assigned, so both objects refer to the same Data.
        /// </summary>
        internal List<ImageData> GetImageDataObject(ObservableCollection<SymbolInformationDetails> symbolsInCategory)
        {
            List<ImageData> imgList = new List<ImageData>();
            symbolsInCategory.ToList().ForEach(l =>
            {
                imgList.Add(new ImageData()
                {
                    Description = l.SymbolDescription,
                    Size = l.DataSize,
                    SymbolData = l.Data,
                    SymbolHandle = l.SymbolHandle,
                    SymbolType = l.SymbolType,
                    SymbolIndex = l.SymbolIndexInCategory
                });
            });
            return imgList;
        }
    }
}
