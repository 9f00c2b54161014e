/*
 * Reads the category file named on the command line and prints its header, then one line per
 * symbol, choosing the basic or the enhanced reader by extension. The whole file goes as one
 * string to every ManagedInterface call, and each call parses it afresh.
 */
using System;
using System.IO;
using SYROZA.SymbolFactory.API;

namespace SymbolFactory.Example
{
    /// <summary>
    /// Prints a category file's information and its symbols through ManagedInterface: a .cat2 file
    /// is read as a basic category, any other as an enhanced one.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Exits with 2 on a wrong argument count, with 1 when the header or the symbol list can't
        /// be read, and with 0 otherwise.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <category file>");
                return 2;
            }
            // For example "signs.CAT2" gives ".CAT2", which matches when case is ignored, so that
            // file is read as a basic category.
            bool isEnhanced = !string.Equals(Path.GetExtension(args[0]), ".cat2", StringComparison.OrdinalIgnoreCase);
            string categoryFileData = File.ReadAllText(args[0]);
            IManagedInterface api = new ManagedInterface();

            var categoryInfo = new CategoryInformation();
            if (api.GetCategoryInfo(categoryFileData, ref categoryInfo, isEnhanced) != 1)
            {
                Console.Error.WriteLine("No category information in " + args[0]);
                return 1;
            }
            Console.WriteLine("Category: {0}, {1} symbols, type {2}", categoryInfo.Description, categoryInfo.SymbolCount, categoryInfo.CategoryType);

            long[] symbolIDs = null;
            if (api.GetSymbolList(categoryFileData, ref symbolIDs, isEnhanced) != 1)
                return 1;
            foreach (long symbolID in symbolIDs)
            {
                var symbolInfo = new SymbolInformation();
                api.GetSymbolInfo(categoryFileData, symbolID, ref symbolInfo, isEnhanced);
                Console.WriteLine("Symbol {0}: index {1}, type {2}, {3}", symbolInfo.SymbolHandle, symbolInfo.SymbolIndex, symbolInfo.SymbolType, symbolInfo.Description);
            }
            return 0;
        }
    }
}
