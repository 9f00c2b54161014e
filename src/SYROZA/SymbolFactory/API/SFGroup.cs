/*
 * Splits a symbol drawn on a WPF Canvas into groups, one for the root canvas and one for each
 * nested canvas the search finds, and recolours the fills and strokes of the Path elements
 * directly inside each group. CreateGroups must run first. For each group it fills four parallel
 * lists: the live brushes attached to the paths, and clones holding their starting colours.
 * ChangeGroupColor and ChangeGroupStrokeColor rewrite the live brushes in place and always read
 * source colours from the clones, so applying several colours in turn does not compound.
 * AddBorderToGroup separately attaches a transparent Border to a group's canvas.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NetToolKit;

namespace SYROZA.SymbolFactory.API
{
    internal class SFGroup
    {
        /// <summary>
        /// Live brushes assigned to each Path.Fill in child order; these are the objects that get
        /// recoloured.
        /// </summary>
        internal List<Brush>? OriginalGroupBrushes { get; set; }
        /// <summary>
        /// Clones of the fill brushes taken at creation, index-aligned with OriginalGroupBrushes;
        /// this class only reads them, so they keep the starting colours.
        /// </summary>
        internal List<Brush>? CacheGroupBrushes { get; set; }
        internal UIElement? GroupRoot { get; set; }
        internal string? GroupName { get; set; }
        /// <summary>
        /// The stroke lists are aligned with each other but not with the fill lists: a path with a
        /// fill and no stroke adds only to the fill lists, so a fill index and a stroke index need
        /// not refer to the same path.
        /// </summary>
        internal List<Brush>? OriginalGroupStrokeBrushes { get; set; }
        internal List<Brush>? CacheGroupStrokeBrushes { get; set; }

        /// <summary>
        /// Each group owns one Border, which AddBorderToGroup reuses.
        /// </summary>
        internal Border BorderAroundGroup = new();
        internal SFGroup()
        { }
        #region Group原色与变更一次之后的颜色同时保存，始终按原色基础上做相应的颜色变换后再输出，避免二次变化产生的偏差
        //Group原色与变更一次之后的颜色同时保存，始终按原色基础上做相应的颜色变换后再输出，避免二次变化产生的偏差
        internal static List<SFGroup>? CreateGroups(Canvas? mainCanvas)
        {
            // The exact type comparison rejects classes derived from Canvas as well as null.
            if (mainCanvas == null || mainCanvas.GetType() != typeof(Canvas))
                return null;

            var children = mainCanvas.GetChildrenByType<Canvas>();
            // A canvas with no nested canvas gives null rather than a single group for the root.
            if (children == null || children.Count <= 0)
                return null;

            // The root is inserted first, so groups[0] is the whole-symbol canvas and the rest
            // follow in the order the search returned them.
            children.Insert(0, mainCanvas);
            var groups = new List<SFGroup>(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                SFGroup sfGroup = new SFGroup();
                sfGroup.GroupName = children[i].Name;
                sfGroup.GroupRoot = children[i];
                sfGroup.OriginalGroupBrushes = new List<Brush>(10);
                sfGroup.CacheGroupBrushes = new List<Brush>(10);
                sfGroup.OriginalGroupStrokeBrushes = new List<Brush>(20);
                sfGroup.CacheGroupStrokeBrushes = new List<Brush>(20);
                Canvas subCanvas = children[i];
                if (subCanvas != null && subCanvas.Children != null && subCanvas.Children.Count > 0)
                {
                    for (int j = 0; j < subCanvas.Children.Count; j++)
                    {
                        // Only direct children whose type is exactly Path are collected; other
                        // shapes are skipped, and paths under a nested canvas are reached only if
                        // that canvas is itself one of the groups.
                        if (subCanvas.Children[j].GetType() == typeof(System.Windows.Shapes.Path))
                        {
                            System.Windows.Shapes.Path path = (System.Windows.Shapes.Path)subCanvas.Children[j];
                            if (path.Fill != null)
                            {
                                // A frozen brush cannot be modified, so an unfrozen clone replaces
                                // it on the path before it is stored; later recolouring then
                                // changes only this path's own brush.
                                if (path.Fill.IsFrozen) path.Fill = path.Fill.Clone();
                                sfGroup.OriginalGroupBrushes.Add(path.Fill);
                                // The second clone is detached from the live brush, so it keeps
                                // the starting colours after the live one is edited; both lists
                                // grow together, keeping index i paired.
                                sfGroup.CacheGroupBrushes.Add(path.Fill.Clone());
                            }
                            if (path.Stroke != null)
                            {
                                if (path.Stroke.IsFrozen) path.Stroke = path.Stroke.Clone();
                                sfGroup.OriginalGroupStrokeBrushes.Add(path.Stroke);
                                sfGroup.CacheGroupStrokeBrushes.Add(path.Stroke.Clone());
                            }
                        }
                    }
                }
                // Every canvas yields a group, even one with no paths, whose brush lists then stay
                // empty.
                groups.Add(sfGroup);
            }

            return groups;
        }
        #endregion
        #region 更改每一个Group的颜色
        //更改每一个Group的颜色
        internal void ChangeGroupColor(Color newColor, FillColorModeOptions fillMode)
        {
            // Requires the lists built by CreateGroups; a group made with the bare constructor has
            // null lists here.
            for (int i = 0; i < OriginalGroupBrushes.Count; i++)
            {
                // The cached clone's exact runtime type name picks the branch, so any other brush
                // type, such as an image brush, is left as it is. The live brush at i is what gets
                // edited, while i lets the helper find the cached colours.
                switch (CacheGroupBrushes[i].GetType().ToString())
                {
                    case "System.Windows.Media.LinearGradientBrush":
                    case "System.Windows.Media.RadialGradientBrush":
                        ChangeGradientBrush(((GradientBrush)OriginalGroupBrushes[i]).GradientStops,
                            newColor, fillMode.ToString(), i);
                        break;
                    case "System.Windows.Media.SolidColorBrush":
                        ChangeSolidColorBrush((SolidColorBrush)OriginalGroupBrushes[i],
                            newColor, fillMode.ToString(), i);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #region 为了避免DockPanel和StackPanel的子元素添加Border后出现错位，这里不再做页面元素的宽高调整。在这里应该直接报错，需要提醒报表开发人员注意，改规范
        //为了避免DockPanel和StackPanel的子元素添加Border后出现错位，这里不再做页面元素的宽高调整。在这里应该直接报错，需要提醒报表开发人员注意，改规范
        internal void AddBorderToGroup()
        {
            // Acts only when the group root is exactly a Canvas whose parent is exactly a Canvas;
            // otherwise nothing is added.
            if (GroupRoot.GetType() == typeof(Canvas))
            {
                Canvas theCanvas = (Canvas)GroupRoot;
                if (theCanvas.Parent.GetType() == typeof(Canvas))
                {
                    // Width and Height are copied as set on the canvas; an unset canvas size is
                    // NaN, which leaves the Border to size itself.
                    BorderAroundGroup!.Width = theCanvas.Width;
                    BorderAroundGroup!.Height = theCanvas.Height;
                    BorderAroundGroup.BorderThickness = new Thickness(2);
                    BorderAroundGroup.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    // The tag distinguishes this Border from the symbol's own elements.
                    BorderAroundGroup.Tag = "AddedBySF";
                    // Because the same Border instance is reused, repeated calls add it only once.
                    if (!theCanvas.Children.Contains(BorderAroundGroup))
                        theCanvas.Children.Add(BorderAroundGroup);
                }
            }
        }
        #endregion
        #region 按Group为主体进行处理，根据Group中所有的组件集中进行处理，Group外的组件无需处理
        //按Group为主体进行处理，根据Group中所有的组件集中进行处理，Group外的组件无需处理
        private void ChangeGradientBrush(GradientStopCollection? gradientStopCollection,
            Color newColor, string fillMode, int brushIndex)
        {
            // A missing or empty stop collection leaves the brush unchanged.
            if (gradientStopCollection == null || gradientStopCollection.Count <= 0)
                return;

            // Stop i of the live brush pairs with stop i of the cached clone; in every mode except
            // Hollow, stops past the clone's count are skipped.
            for (int i = 0; i < gradientStopCollection.Count; i++)
            {
                // The mode arrives as the enum name and is compared with each option's name; a
                // name matching none of the four changes nothing.
                if (fillMode == FillColorModeOptions.Hollow.ToString())
                    gradientStopCollection[i].Color = Colors.Transparent;
                else if (fillMode == FillColorModeOptions.Original.ToString())
                {
                    // Example: a stop cached as red is set by Solid with blue to
                    // GetInterpolatedColor(red, blue, 1000); Original copies red back, and a later
                    // Solid with green starts again from red, not from the earlier result.
                    if (this.CacheGroupBrushes != null && this.CacheGroupBrushes.Count > brushIndex &&
                        ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops != null &&
                        ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops.Count > i)
                    {
                        Color theColor =
                            ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops[i].Color;
                        gradientStopCollection[i].Color = theColor;
                    }
                }
                else if (fillMode == FillColorModeOptions.Shaded.ToString())
                {
                    if (this.OriginalGroupBrushes != null && this.CacheGroupBrushes.Count > brushIndex &&
                        ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops != null &&
                        ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops.Count > i)
                    {
                        Color originalColor =
                            ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops[i].Color;
                        // Shaded maps the cached colour through GrayscaleToColorGradient with
                        // newColor, then passes the cached and shaded colours to
                        // GetInterpolatedColor with 1000; since the input is always the cached
                        // colour, calling twice gives the same result.
                        Color shadedColor = NetColorSL.GrayscaleToColorGradient(originalColor, newColor);
                        gradientStopCollection[i].Color = NetColorSL.GetInterpolatedColor(originalColor, shadedColor, 1000);
                    }
                }
                else if (fillMode == FillColorModeOptions.Solid.ToString() && this.CacheGroupBrushes != null &&
                    this.CacheGroupBrushes.Count > brushIndex &&
                    ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops != null
                    && ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops.Count > i)
                {
                    // Solid passes the cached colour and newColor straight to GetInterpolatedColor
                    // with the same 1000.
                    Color originalColor = ((GradientBrush)this.CacheGroupBrushes[brushIndex]).GradientStops[i].Color;
                    gradientStopCollection[i].Color = NetColorSL.GetInterpolatedColor(originalColor, newColor, 1000);
                }
            }
        }
        //按Group为主体进行处理，根据Group中所有的组件集中进行处理，Group外的组件无需处理
        private void ChangeSolidColorBrush(SolidColorBrush? solidColorBrush,
            Color newColor, string fillMode, int brushIndex)
        {
            // Hollow does not consult the cache, so it applies even when brushIndex has no cached
            // entry.
            if (fillMode == FillColorModeOptions.Hollow.ToString())
                solidColorBrush!.Color = Colors.Transparent;
            else if (fillMode == FillColorModeOptions.Original.ToString())
            {
                // The other modes do nothing when brushIndex is beyond the cached list.
                if (this.CacheGroupBrushes != null && this.CacheGroupBrushes.Count > brushIndex)
                {
                    solidColorBrush!.Color = ((SolidColorBrush)this.CacheGroupBrushes[brushIndex]).Color;
                }
            }
            else if (fillMode == FillColorModeOptions.Shaded.ToString())
            {
                if (this.CacheGroupBrushes != null && this.CacheGroupBrushes.Count > brushIndex)
                {
                    Color originalColor = ((SolidColorBrush)this.CacheGroupBrushes[brushIndex]).Color;
                    // As with gradient stops, the shaded colour is computed from the cached
                    // colour, never from the brush's current one.
                    Color shadedColor = NetColorSL.GrayscaleToColorGradient(originalColor, newColor);
                    solidColorBrush!.Color = NetColorSL.GetInterpolatedColor(originalColor, shadedColor, 1000);
                }
            }
            else if (fillMode == FillColorModeOptions.Solid.ToString())
            {
                if (this.CacheGroupBrushes != null && this.CacheGroupBrushes.Count > brushIndex)
                {
                    Color originalColor = ((SolidColorBrush)this.CacheGroupBrushes[brushIndex]).Color;
                    solidColorBrush!.Color = NetColorSL.GetInterpolatedColor(originalColor, newColor, 1000);
                }
            }
        }
        #endregion

        #region 更改线颜色
        /// <summary>
        /// Mirrors ChangeGroupColor over the stroke lists; Hollow and Original behave the same, but
        /// Shaded and Solid put newColor on strokes directly, with no shading or interpolation.
        /// </summary>
        internal void ChangeGroupStrokeColor(Color newColor, FillColorModeOptions fillMode)
        {
            for (int i = 0; i < OriginalGroupStrokeBrushes.Count; i++)
            {
                // Dispatch again uses the cached clone's exact type name, and edits the live
                // stroke brush at the same index.
                switch (CacheGroupStrokeBrushes[i].GetType().ToString())
                {
                    case "System.Windows.Media.LinearGradientBrush":
                    case "System.Windows.Media.RadialGradientBrush":
                        ChangeGradientStrokeBrush(((GradientBrush)OriginalGroupStrokeBrushes[i]).GradientStops,
                            newColor, fillMode.ToString(), i);
                        break;
                    case "System.Windows.Media.SolidColorBrush":
                        ChangeSolidStrokeColorBrush((SolidColorBrush)OriginalGroupStrokeBrushes[i],
                            newColor, fillMode.ToString(), i);
                        break;
                    default:
                        break;
                }
            }
        }

        private void ChangeSolidStrokeColorBrush(SolidColorBrush? solidColorBrush,
      Color newColor, string fillMode, int brushIndex)
        {
            if (fillMode == FillColorModeOptions.Hollow.ToString())
                solidColorBrush!.Color = Colors.Transparent;
            else if (fillMode == FillColorModeOptions.Original.ToString())
            {
                if (this.CacheGroupStrokeBrushes != null && this.CacheGroupStrokeBrushes.Count > brushIndex)
                {
                    // Original restores the stroke colour captured by CreateGroups.
                    solidColorBrush!.Color = ((SolidColorBrush)this.CacheGroupStrokeBrushes[brushIndex]).Color;
                }
            }
            else if (fillMode == FillColorModeOptions.Shaded.ToString())
            {
                if (this.CacheGroupStrokeBrushes != null && this.CacheGroupStrokeBrushes.Count > brushIndex)
                {
                    // For strokes, Shaded and Solid give identical results: the cache serves only
                    // as an index bound, and its colour is not used.
                    solidColorBrush!.Color = newColor;
                }
            }
            else if (fillMode == FillColorModeOptions.Solid.ToString())
            {
                if (this.CacheGroupStrokeBrushes != null && this.CacheGroupStrokeBrushes.Count > brushIndex)
                {
                    solidColorBrush!.Color = newColor;
                }
            }
        }
        //按Group为主体进行处理，根据Group中所有的组件集中进行处理，Group外的组件无需处理
        private void ChangeGradientStrokeBrush(GradientStopCollection? gradientStopCollection,
            Color newColor, string fillMode, int brushIndex)
        {
            // A missing or empty stop collection leaves the stroke unchanged.
            if (gradientStopCollection == null || gradientStopCollection.Count <= 0)
                return;

            for (int i = 0; i < gradientStopCollection.Count; i++)
            {
                if (fillMode == FillColorModeOptions.Hollow.ToString())
                    gradientStopCollection[i].Color = Colors.Transparent;
                else if (fillMode == FillColorModeOptions.Original.ToString())
                {
                    // Original copies each cached stop colour back, restoring the gradient as it
                    // was at creation.
                    if (this.CacheGroupStrokeBrushes != null && this.CacheGroupStrokeBrushes.Count > brushIndex &&
                        ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops != null &&
                        ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops.Count > i)
                    {
                        Color theColor =
                            ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops[i].Color;
                        gradientStopCollection[i].Color = theColor;
                    }
                }
                else if (fillMode == FillColorModeOptions.Shaded.ToString())
                {
                    if (this.CacheGroupStrokeBrushes != null && this.CacheGroupStrokeBrushes.Count > brushIndex &&
                        ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops != null &&
                        ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops.Count > i)
                    {
                        // newColor is written unchanged on every stop within the cached stop
                        // count, so in Shaded or Solid a gradient stroke becomes one flat colour.
                        gradientStopCollection[i].Color = newColor;
                    }
                }
                else if (fillMode == FillColorModeOptions.Solid.ToString() && this.CacheGroupStrokeBrushes != null &&
                    this.CacheGroupStrokeBrushes.Count > brushIndex &&
                    ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops != null
                    && ((GradientBrush)this.CacheGroupStrokeBrushes[brushIndex]).GradientStops.Count > i)
                {
                    gradientStopCollection[i].Color = newColor;
                }
            }
        } 
        #endregion
    }
}
