/*
 * Carries a category file's decoded header values between readers and callers.
 */
namespace SYROZA.SymbolFactory.API
{
    internal class CategoryHeaderBase
    {
        internal char[] ID;
        internal byte Version;
        internal char[] Description;
        internal short Count;
    }
}
