/*
 * Adds the category type read from XML headers to the shared header values.
 */
namespace SYROZA.SymbolFactory.API
{
    internal class EnhancedCategoryHeader : CategoryHeaderBase
    {        
        internal short CategoryType;                
    }
}
