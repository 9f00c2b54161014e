/*
 * Both overloads collect descendants of type T, optionally filtered by a condition, by handing a
 * new list to a three-argument overload and returning that list.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SYROZA.SymbolFactory.API
{
    internal static partial class ExtensionMethods
    {
        #region 符合条件类型的递归检索
        //符合条件类型的递归检索
        internal static List<T> GetChildrenByType<T>(this UIElement element) where T : UIElement
        {
            return GetChildrenByType<T>(element, null);
        }
        internal static List<T> GetChildrenByType<T>(this UIElement element, Func<T, bool> condition) where T : UIElement
        {
            List<T> results = new List<T>();
            GetChildrenByType<T>(element, condition, results);
            return results;
        }
        #endregion
    }
}
