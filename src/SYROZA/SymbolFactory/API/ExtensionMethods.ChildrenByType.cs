/*
 * Gathers, depth first, the UIElement descendants of one type that pass an optional filter, adding
 * them to a list that the caller owns and may have filled already.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SYROZA.SymbolFactory.API
{
    internal static partial class ExtensionMethods
    {
        //符合条件类型的递归检索
        internal static void GetChildrenByType<T>(this UIElement element, Func<T, bool> condition, List<T> results) where T : UIElement
        {
            // Walks every descendant; a null condition takes each one of type T.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                // A child that is not a UIElement is skipped, and nothing beneath it is searched.
                if (VisualTreeHelper.GetChild(element, i) is UIElement child)
                {
                    // A match is added before its own children are searched, so the results come
                    // in pre-order.
                    if (child is T match && (condition == null || condition(match)))
                        results.Add(match);
                    GetChildrenByType<T>(child, condition, results);
                }
            }
        }
    }
}
