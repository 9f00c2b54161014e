/*
 * Checks the category-reading methods of ManagedInterface against categories built in memory.
 * Enhanced categories are built as XML text; basic ones are written as a ResX file to a temporary
 * path and read back as text. Each sample pairs a XAML symbol with a type-5 symbol that holds raw
 * bytes. This lets the tests check that XAML comes back as its UTF-8 text and the other data as
 * the bytes stored. Empty categories and an unknown handle test the failure path and the default
 * values it leaves.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml.Linq;
using SYROZA.SymbolFactory.API;
using Xunit;

namespace SymbolFactory.Tests
{
    public class ManagedInterfaceTests
    {
        private const int Success = 1;
        private const int Fail = -1;
        private const string Xaml = "<Viewbox xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Canvas Width=\"10\" Height=\"10\" /></Viewbox>";
        /// <summary>
        /// Six opaque bytes used as type-5 symbol data; their length matches the DataSize of 6 that
        /// BasicSymbol records.
        /// </summary>
        private static readonly byte[] Bitmap = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A };

        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own
        /// ManagedInterface.
        /// </summary>
        private readonly ManagedInterface api = new ManagedInterface();

        /// <summary>
        /// count is written into the header as given, however many symbols follow, so Enhanced(0)
        /// with no symbols gives an empty category.
        /// </summary>
        private static string Enhanced(short count, params XElement[] symbols)
        {
            return new XElement("Category",
                new XElement("CategoryHeader",
                    new XAttribute("Description", "Arrows"), new XAttribute("Count", count), new XAttribute("ID", "CAT3"),
                    new XAttribute("Version", 3), new XAttribute("CategoryType", 2)),
                symbols).ToString();
        }

        /// <summary>
        /// The description is stored as Base64 of its UTF-16 bytes, and the tests expect the plain
        /// text back; DataSize is the character count of data.
        /// </summary>
        private static XElement EnhancedSymbol(long handle, int index, int type, string data, string description)
        {
            return new XElement("Value",
                new XAttribute("SymbolType", type), new XAttribute("SymbolHandle", handle), new XAttribute("SymbolIndex", index),
                new XAttribute("Description", Convert.ToBase64String(Encoding.Unicode.GetBytes(description))),
                new XAttribute("Data", data), new XAttribute("DataSize", data.Length));
        }

        private static string EnhancedSample()
        {
            // Handle 102 stores its bytes as Base64 text, which GetAllSymbolsInfo is expected to
            // return decoded.
            return Enhanced(2,
                EnhancedSymbol(101, 0, 1, Xaml, "Up"),
                EnhancedSymbol(102, 1, 5, Convert.ToBase64String(Bitmap), "Logo"));
        }

        private static string Basic(short count, params Hashtable[] symbols)
        {
            // A new GUID name gives every call its own file, and the finally block deletes that
            // file even when writing fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cat2");
            try
            {
                using (var writer = new ResXResourceWriter(path))
                {
                    // The header is a Hashtable under its own key, with Count as a short and
                    // Version as a byte; the symbols follow as Symbol0, Symbol1 and so on.
                    writer.AddResource("001CategoryHeader", new Hashtable
                    {
                        ["ID"] = "CAT2", ["Version"] = (byte)2, ["Count"] = count, ["Description"] = "Signs"
                    });
                    for (int i = 0; i < symbols.Length; i++)
                        writer.AddResource("Symbol" + i, symbols[i]);
                }
                return File.ReadAllText(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// DataSize is fixed at 6 whatever data holds, and the Size check in
        /// BasicCategory_AnswersEveryCategoryJob expects that value back.
        /// </summary>
        private static Hashtable BasicSymbol(long handle, int index, byte type, object data)
        {
            return new Hashtable
            {
                ["SymbolType"] = type, ["SymbolIndex"] = index, ["SymbolHandle"] = handle, ["Data"] = data, ["DataSize"] = 6
            };
        }

        private static string BasicSample()
        {
            // Unlike the enhanced sample, the type-5 symbol here stores the bytes themselves
            // rather than Base64 text.
            return Basic(2, BasicSymbol(201, 0, 1, Xaml), BasicSymbol(202, 1, 5, Bitmap));
        }

        [Fact]
        public void GetCategoryInfo_ReadsTheEnhancedHeader()
        {
            var info = new CategoryInformation();
            Assert.Equal(Success, api.GetCategoryInfo(EnhancedSample(), ref info, true));
            Assert.Equal("Arrows", info.Description);
            Assert.Equal(2, info.SymbolCount);
            Assert.Equal(2, info.CategoryType);
        }

        [Fact]
        public void GetSymbolList_ListsEveryHandle()
        {
            long[] handles = null;
            Assert.Equal(Success, api.GetSymbolList(EnhancedSample(), ref handles, true));
            Assert.Equal(new long[] { 101, 102 }, handles);
        }

        [Fact]
        public void GetSymbolInfo_FindsTheSymbolByHandle()
        {
            var info = new SymbolInformation();
            Assert.Equal(Success, api.GetSymbolInfo(EnhancedSample(), 102, ref info, true));
            Assert.Equal(102, info.SymbolHandle);
            Assert.Equal(1, info.SymbolIndex);
            Assert.Equal(5, info.SymbolType);
            Assert.Equal("Logo", info.Description);
        }

        [Fact]
        public void GetAllSymbolsInfo_GivesXamlAsTextBytesAndType5AsDecodedBytes()
        {
            ImageData[] images = null;
            Assert.Equal(Success, api.GetAllSymbolsInfo(EnhancedSample(), ref images, true));
            Assert.Equal(2, images.Length);
            Assert.Equal(Xaml, Encoding.UTF8.GetString(images[0].SymbolData));
            Assert.Equal("Up", images[0].Description);
            Assert.Equal(Bitmap, images[1].SymbolData);
            Assert.Equal(102, images[1].SymbolHandle);
        }

        [Fact]
        public void BasicCategory_AnswersEveryCategoryJob()
        {
            string category = BasicSample();
            var categoryInfo = new CategoryInformation();
            Assert.Equal(Success, api.GetCategoryInfo(category, ref categoryInfo, false));
            Assert.Equal("Signs", categoryInfo.Description);
            Assert.Equal(2, categoryInfo.SymbolCount);
            // The header written by Basic sets no CategoryType, yet 4 is expected for a basic
            // category.
            Assert.Equal(4, categoryInfo.CategoryType);

            long[] handles = null;
            Assert.Equal(Success, api.GetSymbolList(category, ref handles, false));
            // The handles are sorted first, so the test doesn't depend on the order in which the
            // basic reader lists them.
            Assert.Equal(new long[] { 201, 202 }, handles.OrderBy(h => h));

            var symbolInfo = new SymbolInformation();
            Assert.Equal(Success, api.GetSymbolInfo(category, 202, ref symbolInfo, false));
            Assert.Equal(1, symbolInfo.SymbolIndex);
            Assert.Equal(5, symbolInfo.SymbolType);

            ImageData[] images = null;
            Assert.Equal(Success, api.GetAllSymbolsInfo(category, ref images, false));
            // The images are looked up by handle for the same reason; ToDictionary would throw if
            // two images shared a handle.
            var byHandle = images.ToDictionary(i => i.SymbolHandle);
            Assert.Equal(Xaml, Encoding.UTF8.GetString(byHandle[201].SymbolData));
            Assert.Equal(Bitmap, byHandle[202].SymbolData);
            Assert.Equal(6, byHandle[202].Size);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetSymbolInfo_FailsForAHandleNoSymbolHas(bool isEnhanced)
        {
            var info = new SymbolInformation();
            // No sample symbol has handle 999, so the call fails and the returned info keeps its
            // default values.
            Assert.Equal(Fail, api.GetSymbolInfo(isEnhanced ? EnhancedSample() : BasicSample(), 999, ref info, isEnhanced));
            Assert.Null(info.Description);
            Assert.Equal(0, info.SymbolHandle);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EmptyCategory_FailsEveryCategoryJob(bool isEnhanced)
        {
            string category = isEnhanced ? Enhanced(0) : Basic(0);
            var categoryInfo = new CategoryInformation();
            Assert.Equal(Fail, api.GetCategoryInfo(category, ref categoryInfo, isEnhanced));
            Assert.Null(categoryInfo.Description);

            long[] handles = null;
            Assert.Equal(Fail, api.GetSymbolList(category, ref handles, isEnhanced));
            // With no symbols, the list loader gives null rather than an empty array.
            Assert.Null(handles);

            ImageData[] images = null;
            Assert.Equal(Fail, api.GetAllSymbolsInfo(category, ref images, isEnhanced));
            // Here the failure comes with an empty array, not with null.
            Assert.Empty(images);
        }
    }
}
