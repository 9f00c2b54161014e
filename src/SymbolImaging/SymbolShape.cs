/*
 * Turns symbol categories, read from a file path or from an in-memory byte array, into PNG image
 * data, one ImageData per symbol that could be displayed. Each Load method fills a category object
 * and copies its header description and count into this instance. It then hands the symbol list to
 * a render loop that builds a Viewbox per symbol, recolors it and encodes it. Vector symbols are
 * recolored through layer groups built from their canvas or, when there are none, by rewriting the
 * shapes' solid fill and stroke brushes according to ShadeLevel; symbol types 4, 5 and 7 carry raw
 * image bytes and are scaled with GDI+ instead. Colors, shade level, target size, layer lists and
 * brush lists are instance state shared across calls, and the colors are parsed once in the
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SYROZA.SymbolFactory.API;
namespace SymbolImaging
{
    /// <summary>
    /// Each instance carries one set of render settings (colors, shade level, size, source path or
    /// bytes) plus working state, layers and brush lists, that every render call overwrites per
    /// symbol.
    /// </summary>
    internal class SymbolShape
    {
        #region "Variable Declaration"

        /// <summary>
        /// Source path read only by the two FromFile loaders; the FromBytes loaders and
        /// GetSymbolImage read ImageBytes instead.
        /// </summary>
        private string m_imageFilePath;
        private string m_fileName;
        private string m_fileExtension;
        private string m_categoryDescription;
        private int m_borderThickness;
        private bool m_isVisible;
        /// <summary>
        /// Passed unchanged to ReadCategoryFile or ReadCategoryFileData; GetSymbolImage does not
        /// use it and renders the first symbol instead.
        /// </summary>
        private long m_symbolHandle;
        /// <summary>
        /// Filled from the category header by every Load method, independent of how many symbols
        /// were actually rendered.
        /// </summary>
        private int m_symbolCount;
        /// <summary>
        /// Width and Height are the target box in device-independent units for Measure, Arrange and
        /// encoding; RenderSymbol may give the viewbox a smaller fitted size when not fixed-size.
        /// </summary>
        private int m_width;
        private int m_height;
        /// <summary>
        /// Raw shade value: UpdateFillColors switches on it directly, while the layer path uses
        /// Shading, which ApplyColorSettings derives from it only inside the constructors.
        /// </summary>
        private int m_shadeLevel;
        /// <summary>
        /// Derived from ShadeLevel in ApplyColorSettings; it keeps its previous value when
        /// ShadeLevel is outside 0..3.
        /// </summary>
        private FillColorModeOptions m_shading;
        /// <summary>
        /// Color strings are parsed by ColorConverter or BrushConverter, so names such as Red or
        /// hex forms such as #FF0000 are accepted; text they cannot parse throws.
        /// </summary>
        private string m_primaryColorText;
        private string m_backgroundColorText;
        /// <summary>
        /// Parsed form of PrimaryColorText; stays default(Color), all four channels zero, when no
        /// primary text was given.
        /// </summary>
        private Color _iconColor;
        /// <summary>
        /// Layer groups built from the most recent canvas by SyncLayersFromCanvas; null until the
        /// first layer sync, then replaced for each symbol with a Canvas child.
        /// </summary>
        private List<SFGroup> _layers;
        private Matrix _transform;
        /// <summary>
        /// Whole category file contents for the FromBytes loaders and GetSymbolImage.
        /// </summary>
        private byte[] _imageBytes;
        internal int Resolution;
        /// <summary>
        /// Parsed from SecondaryColorText; only the constructor that takes a secondaryColor sets
        /// that text before ApplyColorSettings runs, so with the other constructors it stays
        /// default(Color).
        /// </summary>
        private Color _secondaryColor;
        private string _secondaryColorText;
        /// <summary>
        /// Copy of the layer list taken just before SyncLayersFromCanvas replaces it, so it holds
        /// the groups of the previously synced symbol.
        /// </summary>
        internal List<SFGroup> CurrentLayers;
        /// <summary>
        /// The fill and child-fill lists are filled from the same canvas in the same order, so
        /// index i of both refers to the same brush object; UpdateFillColors reads the color from
        /// one and writes the result into the other.
        /// </summary>
        internal List<SolidColorBrush> FillBrushes;
        internal List<SolidColorBrush> ChildFillBrushes;
        /// <summary>
        /// The stroke pair works the same way and is filled only by RenderSymbol when a secondary
        /// color text is set.
        /// </summary>
        internal List<SolidColorBrush> StrokeBrushes;
        internal List<SolidColorBrush> ChildStrokeBrushes;
        private object _border;

        #endregion

        #region "Properties"

        #region "Image Path/File"

        /// <summary>
        /// Gets/Sets the full FilePath for the File
        /// </summary>
        internal string ImageFilePath
        {
            get
            {
                return m_imageFilePath;
            }

            set
            {
                m_imageFilePath = value;
            }
        }

        /// <summary>
        /// Gets/Sets the filename
        /// </summary>
        internal string FileName
        {
            get
            {
                return m_fileName;
            }

            set
            {
                m_fileName = value;
            }
        }

        /// <summary>
        /// Gets/Sets the FileExtension
        /// </summary>
        internal string FileExtension
        {
            get
            {
                return m_fileExtension;
            }

            set
            {
                m_fileExtension = value;
            }
        }

        /// <summary>
        /// Gets/Sets the description read from the category header
        /// </summary>
        internal string CategoryDescription
        {
            get
            {
                return m_categoryDescription;
            }

            set
            {
                m_categoryDescription = value;
            }
        }

        #endregion

        #region "FileStyleProperties"

        /// <summary>
        /// Gets/Sets the border thickness
        /// </summary>
        internal int BorderThickness
        {
            get
            {
                return m_borderThickness;
            }

            set
            {
                m_borderThickness = value;
            }
        }

        /// <summary>
        /// Gets/Sets a value whether the symbol is visible
        /// </summary>
        internal bool IsVisible
        {
            get
            {
                return m_isVisible;
            }

            set
            {
                m_isVisible = value;
            }
        }

        /// <summary>
        /// Gets/Sets the handle of the symbol to read, or 0 for every symbol
        /// </summary>
        internal long SymbolHandle
        {
            get
            {
                return m_symbolHandle;
            }

            set
            {
                m_symbolHandle = value;
            }
        }

        /// <summary>
        /// Gets/Sets the symbol count read from the category header
        /// </summary>
        internal int SymbolCount
        {
            get
            {
                return m_symbolCount;
            }

            set
            {
                m_symbolCount = value;
            }
        }

        /// <summary>
        /// Gets/Sets the width value
        /// </summary>
        internal int Width
        {
            get
            {
                return m_width;
            }

            set
            {
                m_width = value;
            }
        }

        /// <summary>
        /// Gets/Sets the height value
        /// </summary>
        internal int Height
        {
            get
            {
                return m_height;
            }

            set
            {
                m_height = value;
            }
        }

        /// <summary>
        /// Gets/Sets the shade level
        /// </summary>
        internal int ShadeLevel
        {
            get
            {
                return m_shadeLevel;
            }

            // A later change reaches UpdateFillColors at once but not Shading, which stays as
            // computed in the constructor.
            set
            {
                m_shadeLevel = value;
            }
        }

        /// <summary>
        /// Gets/Sets the fill style
        /// </summary>
        internal FillColorModeOptions Shading
        {
            get
            {
                return m_shading;
            }

            set
            {
                m_shading = value;
            }
        }

        /// <summary>
        /// Gets/Sets the primary color text
        /// </summary>
        internal string PrimaryColorText
        {
            get
            {
                return m_primaryColorText;
            }

            // Setting this after construction does not update IconColor, because
            // ApplyColorSettings is only called from the constructors.
            set
            {
                m_primaryColorText = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Background Color
        /// </summary>
        internal string BackgroundColorText
        {
            get
            {
                return m_backgroundColorText;
            }

            set
            {
                m_backgroundColorText = value;
            }
        }

        /// <summary>
        /// Gets/Sets the IconColor.
        /// </summary>
        internal Color IconColor
        {
            get
            {
                return _iconColor;
            }
            set
            {
                _iconColor = value;
            }
        }

        /// <summary>
        /// Gets/Sets the layers of the symbol.
        /// </summary>
        internal List<SFGroup> Layers
        {
            // Returns the live list; SyncLayersFromCanvas clears that same list object, so a
            // caller holding it sees it emptied.
            get
            {
                return _layers;
            }

            set
            {
                _layers = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Matrix
        /// </summary>
        internal Matrix Transform
        {
            get
            {
                return _transform;
            }

            set
            {
                _transform = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image bytes
        /// </summary>
        internal byte[] ImageBytes
        {
            get
            {
                return _imageBytes;
            }

            set
            {
                _imageBytes = value;
            }
        }

        /// <summary>
        /// Gets/Sets the secondary color
        /// </summary>
        internal Color SecondaryColor
        {
            get
            {
                return _secondaryColor;
            }

            set
            {
                _secondaryColor = value;
            }
        }

        /// <summary>
        /// Gets/Sets the secondary color text.
        /// </summary>
        internal string SecondaryColorText
        {
            get
            {
                return _secondaryColorText;
            }

            // As with the primary text, a later change does not reparse SecondaryColor.
            set
            {
                _secondaryColorText = value;
            }
        }

        #endregion

        #endregion

        #region "Constructor"

        /// <summary>
        /// Initializes a new instance of the SymbolShape class
        /// </summary>
        internal SymbolShape()
        {
            // Every constructor repeats this setup: the four brush lists start with room for 20
            // entries but grow as needed, and a WPF Border is created, which needs the calling
            // thread to be STA.
            Resolution = 200;
            FillBrushes = new List<SolidColorBrush>(20);
            ChildFillBrushes = new List<SolidColorBrush>(20);
            StrokeBrushes = new List<SolidColorBrush>(20);
            ChildStrokeBrushes = new List<SolidColorBrush>(20);
            _border = new Border();
        }

        /// <summary>
        /// Path-based form for the FromFile loaders; all text fields are assigned before
        /// ApplyColorSettings so it sees them.
        /// </summary>
        internal SymbolShape(string filePath, string primaryColor, int shadeLevel, string backgroundColor, int borderThickness, bool isVisible, long symbolHandle, int width, int height)
        {
            Resolution = 200;
            FillBrushes = new List<SolidColorBrush>(20);
            ChildFillBrushes = new List<SolidColorBrush>(20);
            StrokeBrushes = new List<SolidColorBrush>(20);
            ChildStrokeBrushes = new List<SolidColorBrush>(20);
            _border = new Border();
            ImageFilePath = filePath;
            BorderThickness = borderThickness;
            IsVisible = isVisible;
            SymbolHandle = symbolHandle;
            Width = width;
            Height = height;
            PrimaryColorText = primaryColor;
            ShadeLevel = shadeLevel;
            BackgroundColorText = backgroundColor;
            ApplyColorSettings();
        }

        /// <summary>
        /// Byte-based form for LoadEnhancedCategoryFromBytes, LoadBasicCategoryFromBytes and
        /// GetSymbolImage; SecondaryColorText stays null, so the stroke passes in RenderSymbol are
        /// skipped.
        /// </summary>
        internal SymbolShape(byte[] data, string primaryColor, int shadeLevel, string backgroundColor, int borderThickness, bool isVisible, long symbolHandle, int width, int height)
        {
            Resolution = 200;
            FillBrushes = new List<SolidColorBrush>(20);
            ChildFillBrushes = new List<SolidColorBrush>(20);
            StrokeBrushes = new List<SolidColorBrush>(20);
            ChildStrokeBrushes = new List<SolidColorBrush>(20);
            _border = new Border();
            ImageBytes = data;
            BorderThickness = borderThickness;
            IsVisible = isVisible;
            SymbolHandle = symbolHandle;
            Width = width;
            Height = height;
            PrimaryColorText = primaryColor;
            ShadeLevel = shadeLevel;
            BackgroundColorText = backgroundColor;
            ApplyColorSettings();
        }

        /// <summary>
        /// Same as the byte form above, but SecondaryColorText is set before parsing, which turns
        /// on ApplyLayerShading and the stroke-brush pass in RenderSymbol.
        /// </summary>
        internal SymbolShape(byte[] data, string primaryColor, int shadeLevel, string backgroundColor, int borderThickness, bool isVisible, long symbolHandle, int width, int height, string secondaryColor)
        {
            Resolution = 200;
            FillBrushes = new List<SolidColorBrush>(20);
            ChildFillBrushes = new List<SolidColorBrush>(20);
            StrokeBrushes = new List<SolidColorBrush>(20);
            ChildStrokeBrushes = new List<SolidColorBrush>(20);
            _border = new Border();
            ImageBytes = data;
            BorderThickness = borderThickness;
            IsVisible = isVisible;
            SymbolHandle = symbolHandle;
            Width = width;
            Height = height;
            PrimaryColorText = primaryColor;
            ShadeLevel = shadeLevel;
            BackgroundColorText = backgroundColor;
            SecondaryColorText = secondaryColor;
            ApplyColorSettings();
        }

        /// <summary>
        /// Initializes a new instance of the SymbolShape class
        /// </summary>
        internal SymbolShape(string primaryColor, int shadeLevel, bool isVisible)
        {
            // Color-only form: path, bytes, size and background stay unset, so Width and Height
            // are 0 and ImageBytes is null until assigned.
            Resolution = 200;
            FillBrushes = new List<SolidColorBrush>(20);
            ChildFillBrushes = new List<SolidColorBrush>(20);
            StrokeBrushes = new List<SolidColorBrush>(20);
            ChildStrokeBrushes = new List<SolidColorBrush>(20);
            _border = new Border();
            IsVisible = isVisible;
            PrimaryColorText = primaryColor;
            ShadeLevel = shadeLevel;
            ApplyColorSettings();
        }

        #endregion

        #region "Change Color"

        /// <summary>
        /// Converts the color texts into colors and the shade level into a fill style.
        /// </summary>
        private void ApplyColorSettings()
        {
            // Null or empty text leaves IconColor unchanged; a string ColorConverter cannot read
            // throws and aborts the constructor.
            if (!string.IsNullOrEmpty(PrimaryColorText))
            {
                IconColor = (Color)ColorConverter.ConvertFromString(PrimaryColorText);
            }

            // Only 0..3 map to a fill mode: ShadeLevel 2 becomes (FillColorModeOptions)2, while 7
            // or -1 leave Shading at its current value, default(FillColorModeOptions) on a new
            // instance.
            if (ShadeLevel >= 0 && ShadeLevel < 4)
            {
                Shading = (FillColorModeOptions)ShadeLevel;
            }

            if (!string.IsNullOrEmpty(SecondaryColorText))
            {
                SecondaryColor = (Color)ColorConverter.ConvertFromString(SecondaryColorText);
            }
        }

        #endregion

        #region "GetElements"

        /// <summary>
        /// Loads the enhanced category from the image file path and renders its items.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadEnhancedCategoryFromFile()
        {
            string dir = string.Empty;
            string filename = string.Empty;
            string extension = string.Empty;
            string fullpath = string.Empty;
            // SplitPath fills the four locals by reference; only the file name and extension are
            // kept on this instance.
            NetToolKit.NetFile.SplitPath(ImageFilePath, ref dir, ref filename, ref extension, ref fullpath);
            FileName = filename;
            FileExtension = extension;
            var category = new EnhancedCategory();
            category.CategoryPath = ImageFilePath;
            category.FileName = extension;
            // The header fields below are read only after ReadCategoryFile, which receives
            // SymbolHandle, and ReadCategoryHeader have both run.
            category.ReadCategoryFile(SymbolHandle);
            category.ReadCategoryHeader();
            // Header values are copied even when the category has no symbols, so
            // CategoryDescription and SymbolCount are set on a null return too.
            CategoryDescription = new string(category.EnhancedCategoryFileHeader.Description);
            SymbolCount = category.EnhancedCategoryFileHeader.Count;
            // A missing or empty symbol list gives null; an empty array only comes back when no
            // symbol yields a viewbox.
            if (category.SymbolsInCategory == null) return null;
            if (category.SymbolsInCategory.Count < 1) return null;
            return RenderEnhancedSymbols(category.SymbolsInCategory);
        }

        /// <summary>
        /// Loads the enhanced category from the image bytes and renders its items.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadEnhancedCategoryFromBytes()
        {
            // Same flow as the file loader but from ImageBytes, without setting FileName or
            // FileExtension.
            var category = new EnhancedCategory();
            category.CategoryFileData = ImageBytes;
            category.ReadCategoryFileData(SymbolHandle);
            category.ReadCategoryHeaderData();
            CategoryDescription = new string(category.EnhancedCategoryFileHeader.Description);
            SymbolCount = category.EnhancedCategoryFileHeader.Count;
            if (category.SymbolsInCategory != null && category.SymbolsInCategory.Count >= 1)
            {
                return RenderEnhancedSymbols(category.SymbolsInCategory);
            }
            return null;
        }

        /// <summary>
        /// Loads the basic category from the image bytes and renders its items.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadBasicCategoryFromBytes()
        {
            // Basic categories have no separate header read; the header is taken from
            // CategoryFileHeaderBase right after ReadCategoryFileData.
            var category = new BasicCategory();
            category.CategoryFileData = ImageBytes;
            category.ReadCategoryFileData(SymbolHandle);
            CategoryDescription = new string(category.CategoryFileHeaderBase.Description);
            SymbolCount = category.CategoryFileHeaderBase.Count;
            if (category.SymbolsInCategory != null && category.SymbolsInCategory.Count >= 1)
            {
                return RenderBasicSymbols(category.SymbolsInCategory);
            }
            return null;
        }

        /// <summary>
        /// Loads the basic category from the image file path and renders its items.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadBasicCategoryFromFile()
        {
            string dir = string.Empty;
            string filename = string.Empty;
            string extension = string.Empty;
            string fullpath = string.Empty;
            NetToolKit.NetFile.SplitPath(ImageFilePath, ref dir, ref filename, ref extension, ref fullpath);
            FileName = filename;
            FileExtension = extension;
            // Basic counterpart of LoadEnhancedCategoryFromFile: no ReadCategoryHeader step, with
            // header data from CategoryFileHeaderBase.
            var category = new BasicCategory();
            category.CategoryPath = ImageFilePath;
            category.FileName = extension;
            category.ReadCategoryFile(SymbolHandle);
            CategoryDescription = new string(category.CategoryFileHeaderBase.Description);
            SymbolCount = category.CategoryFileHeaderBase.Count;
            if (category.SymbolsInCategory != null && category.SymbolsInCategory.Count >= 1)
            {
                return RenderBasicSymbols(category.SymbolsInCategory);
            }
            return null;
        }

        /// <summary>
        /// Renders every symbol of a basic category into PNG image data.
        /// </summary>
        private SYROZA.SymbolFactory.API.ImageData[] RenderBasicSymbols(ObservableCollection<SymbolInformationDetails> items)
        {
            // Output follows the order of items, but symbols whose viewbox cannot be built are
            // skipped, so the array can be shorter than items and indexes need not match.
            var images = new List<SYROZA.SymbolFactory.API.ImageData>();
            // Starts transparent and is replaced per item when BackgroundColorText is set; the
            // same text gives the same brush each time.
            Brush backgroundcolor = Brushes.Transparent;
            MemoryStream stream = null;
            foreach (SymbolInformationDetails item in items)
            {
                var imgElem = default(SYROZA.SymbolFactory.API.ImageData);
                // Basic symbols are parsed without the lock that CreateViewbox takes for enhanced
                // ones.
                Viewbox viewbox = CreateViewbox(item, CategoryTypeEnum.Basic, false);
                if (viewbox == null) continue;
                // Forces every symbol into the Width x Height box; Measure and Arrange lay the
                // viewbox out without a window, which the ActualWidth and ActualHeight checks
                // below depend on.
                viewbox.Height = Height;
                viewbox.Width = Width;
                viewbox.Stretch = Stretch.Uniform;
                viewbox.Tag = item.SymbolHandle;
                viewbox.Measure(new Size(Width, Height));
                viewbox.Arrange(new Rect(0, 0, Width, Height));
                // Basic symbols have no layer pass; a Canvas child gets its solid fills recolored
                // directly.
                if (viewbox.Child is Canvas)
                {
                    var canvas = (Canvas)viewbox.Child;
                    // CollectFillBrushes clears each list first, so brushes from the previous
                    // symbol are not carried into this one.
                    CollectFillBrushes(canvas, FillBrushes, false);
                    CollectFillBrushes((Canvas)viewbox.Child, ChildFillBrushes, false);
                    UpdateFillColors();
                }
                if (!string.IsNullOrEmpty(BackgroundColorText))
                {
                    // A background text BrushConverter cannot parse throws and ends the whole
                    // loop.
                    backgroundcolor = (SolidColorBrush)(new BrushConverter().ConvertFrom(BackgroundColorText));
                }
                viewbox.UpdateLayout();
                System.Drawing.Bitmap encodedImage = null;
                // Types 5, 4 and 7 hold raw image bytes and are resampled from item.Data; the rest
                // are encoded from the laid-out visual.
                if (item.SymbolType == 5 || item.SymbolType == 4 || item.SymbolType == 7)
                {
                    encodedImage = RenderBitmap(viewbox, item.Data, "PNG", new Size(viewbox.ActualWidth, viewbox.ActualHeight), backgroundcolor, true, out stream, 0, 0);
                }
                else if (viewbox.ActualWidth <= 2 && viewbox.ActualHeight > 2)
                {
                    // For vector symbols each dimension at or below 2 is raised to exactly 2:
                    // ActualWidth 1.5 with ActualHeight 40 encodes at 2 x 40, and 0 x 0 at 2 x 2.
                    encodedImage = NetToolKit.NetMisc.GetEncodedImage(viewbox, "PNG", new Size(2, viewbox.ActualHeight), backgroundcolor, true, out stream, 0, 0);
                }
                else if (viewbox.ActualHeight <= 2 && viewbox.ActualWidth > 2)
                {
                    encodedImage = NetToolKit.NetMisc.GetEncodedImage(viewbox, "PNG", new Size(viewbox.ActualWidth, 2), backgroundcolor, true, out stream, 0, 0);
                }
                else if (viewbox.ActualWidth <= 2 && viewbox.ActualHeight <= 2)
                {
                    encodedImage = NetToolKit.NetMisc.GetEncodedImage(viewbox, "PNG", new Size(2, 2), backgroundcolor, true, out stream, 0, 0);
                }
                else
                {
                    encodedImage = NetToolKit.NetMisc.GetEncodedImage(viewbox, "PNG", new Size(viewbox.ActualWidth, viewbox.ActualHeight), backgroundcolor, true, out stream, 0, 0);
                }
                // ToBitmapSource disposes encodedImage, so it must not be used after this line.
                BitmapSource src = ToBitmapSource(encodedImage);
                var image = new System.Windows.Controls.Image();
                image.Source = src;
                // The PNG bytes come from the WPF Image wrapper, and Size is their byte count, not
                // a pixel dimension.
                imgElem.SymbolData = NetToolKit.NetMisc.getImageBytesFromImage(image);
                imgElem.Size = imgElem.SymbolData.Length;
                imgElem.Description = item.SymbolDescription;
                images.Add(imgElem);
            }
            return images.ToArray();
        }

        /// <summary>
        /// Renders every symbol of an enhanced category into PNG image data.
        /// </summary>
        private SYROZA.SymbolFactory.API.ImageData[] RenderEnhancedSymbols(ObservableCollection<SymbolInformationDetails> items)
        {
            // Enhanced counterpart of RenderBasicSymbols: same skip rule and background handling,
            // but layers take precedence over brush recoloring and there is no 2-pixel minimum.
            var images = new List<SYROZA.SymbolFactory.API.ImageData>();
            Brush backgroundcolor = Brushes.Transparent;
            MemoryStream stream = null;
            foreach (SymbolInformationDetails item in items)
            {
                var imgElem = default(SYROZA.SymbolFactory.API.ImageData);
                Viewbox viewbox = CreateViewbox(item, CategoryTypeEnum.Enhanced, false);
                if (viewbox == null) continue;
                viewbox.Height = Height;
                viewbox.Width = Width;
                viewbox.Stretch = Stretch.Uniform;
                viewbox.Tag = item.SymbolHandle;
                viewbox.Measure(new Size(Width, Height));
                viewbox.Arrange(new Rect(0, 0, Width, Height));
                // Rebuilds Layers from this symbol's canvas; for an Image child Layers ends up as
                // the previous list, now cleared, or null.
                SyncLayersFromCanvas(viewbox);
                // Runs whenever a primary color is set and Layers is not null; an empty list makes
                // TagLayersWithShading loop zero times.
                if (!string.IsNullOrEmpty(PrimaryColorText) && Layers != null && Layers.Count >= 0)
                {
                    TagLayersWithShading(IconColor, Shading);
                }
                if (item.SymbolType != 5 && item.SymbolType != 4 && item.SymbolType != 7)
                {
                    // Brush recoloring is the fallback for vector symbols that produced no layers;
                    // the cast below requires the viewbox child to be a Canvas.
                    if (Layers == null || Layers.Count == 0)
                    {
                        var canvas = (Canvas)viewbox.Child;
                        CollectFillBrushes(canvas, FillBrushes, false);
                        if (viewbox.Child is Canvas)
                            CollectFillBrushes((Canvas)viewbox.Child, ChildFillBrushes, false);
                        UpdateFillColors();
                    }
                }
                if (!string.IsNullOrEmpty(BackgroundColorText))
                {
                    backgroundcolor = (SolidColorBrush)(new BrushConverter().ConvertFrom(BackgroundColorText));
                }
                viewbox.UpdateLayout();
                System.Drawing.Bitmap encodedImage;
                // Bitmap types go through RenderBitmap at ActualWidth x ActualHeight, which it
                // truncates to whole pixels.
                if (item.SymbolType == 5 || item.SymbolType == 4 || item.SymbolType == 7)
                {
                    encodedImage = RenderBitmap(viewbox, item.Data, "PNG", new Size(viewbox.ActualWidth, viewbox.ActualHeight), backgroundcolor, true, out stream, 0, 0);
                }
                else
                {
                    encodedImage = NetToolKit.NetMisc.GetEncodedImage(viewbox, "PNG", new Size(viewbox.ActualWidth, viewbox.ActualHeight), backgroundcolor, true, out stream, 0, 0);
                }
                BitmapSource src = ToBitmapSource(encodedImage);
                var image = new System.Windows.Controls.Image();
                image.Source = src;
                imgElem.SymbolData = NetToolKit.NetMisc.getImageBytesFromImage(image);
                imgElem.Size = imgElem.SymbolData.Length;
                imgElem.Description = item.SymbolDescription;
                images.Add(imgElem);
            }
            return images.ToArray();
        }

        #endregion

        #region "HelperMethods"

        /// <summary>
        /// Returns the XAML of a symbol, decrypting it when it is not plain XAML.
        /// </summary>
        internal string DecryptXaml(string encoded)
        {
            // Returns null for null input, the input unchanged when it already starts like XAML,
            // and otherwise the decrypted text, or null when decryption fails.
            string xaml = null;
            if (encoded == null) return xaml;
            // Only these two prefixes count as plain XAML; text with leading whitespace before the
            // first angle bracket is treated as encrypted.
            if (encoded.StartsWith("<?xml") || encoded.StartsWith("<Viewbox"))
            {
                xaml = encoded;
                return xaml;
            }
            // RijndaelManaged defaults to CBC mode, PKCS7 padding and a 128-bit block; the key and
            // IV are the raw ASCII bytes of the two constants, and CreateDecryptor runs outside
            // the try, so an error there is not caught.
            var rijndael = new RijndaelManaged();
            byte[] key = Encoding.ASCII.GetBytes("KEY-PLACEHOLDER!");
            byte[] iv = Encoding.ASCII.GetBytes("IV-PLACEHOLDER!!");
            ICryptoTransform decryptor = rijndael.CreateDecryptor(key, iv);
            try
            {
                // Input must be the Base64 form of the ciphertext; bad Base64, a wrong key or bad
                // padding throws here or in ReadToEnd and lands in the catch.
                var memoryStream = new MemoryStream(Convert.FromBase64String(encoded));
                var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                var reader = new StreamReader(cryptoStream);
                xaml = reader.ReadToEnd();
                rijndael.Clear();
                memoryStream.Close();
                reader.Close();
                cryptoStream.Close();
            }
            catch
            {
                // Any exception is swallowed; xaml is still null unless the failure came after
                // ReadToEnd, in which case the decrypted text is returned.
                return xaml;
            }
            return xaml;
        }

        /// <summary>
        /// Gets the fill brushes of the canvas shapes, or makes them transparent.
        /// </summary>
        internal void CollectFillBrushes(Canvas cp, List<SolidColorBrush> d, bool clear)
        {
            // A null canvas returns before d is cleared, so the list keeps its previous contents.
            if (cp == null) return;
            d.Clear();
            if (cp.Children != null)
            {
                // Only direct children are examined; shapes inside nested panels are not reached.
                for (int i = 0; i < cp.Children.Count; i++)
                {
                    var x = cp.Children[i];
                    // Matching is by exact runtime type name, so a subclass of these four shapes,
                    // and other shapes such as Rectangle or Line, fall to default and are skipped.
                    switch (x.GetType().ToString())
                    {
                        case "System.Windows.Shapes.Polygon":
                            var poly = (Polygon)x;
                            if (poly != null && poly.Fill != null)
                            {
                                // With clear set, each fill is replaced by a new transparent brush
                                // and nothing is added to d; otherwise only fills of exactly
                                // SolidColorBrush type are collected, so gradient and derived
                                // brushes are left alone.
                                if (clear)
                                    poly.Fill = new SolidColorBrush(Colors.Transparent);
                                else if (poly.Fill.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(poly.Fill));
                            }
                            break;
                        case "System.Windows.Shapes.Polyline":
                            var polyline = (Polyline)x;
                            if (polyline != null && polyline.Fill != null)
                            {
                                if (clear)
                                    polyline.Fill = new SolidColorBrush(Colors.Transparent);
                                else if (polyline.Fill.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(polyline.Fill));
                            }
                            break;
                        case "System.Windows.Shapes.Ellipse":
                            var ellipse = (Ellipse)x;
                            if (ellipse != null && ellipse.Fill != null)
                            {
                                if (clear)
                                    ellipse.Fill = new SolidColorBrush(Colors.Transparent);
                                else if (ellipse.Fill.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(ellipse.Fill));
                            }
                            break;
                        case "System.Windows.Shapes.Path":
                            var path = (System.Windows.Shapes.Path)x;
                            if (path != null && path.Fill != null)
                            {
                                if (clear)
                                    path.Fill = new SolidColorBrush(Colors.Transparent);
                                else if (path.Fill.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(path.Fill));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the stroke brushes of the canvas shapes, or makes them transparent.
        /// </summary>
        internal void CollectStrokeBrushes(Canvas cp, List<SolidColorBrush> d, bool clear)
        {
            // Mirror of CollectFillBrushes for Stroke, with the same null, clearing, direct-child
            // and exact-type rules.
            if (cp == null) return;
            d.Clear();
            if (cp.Children != null)
            {
                for (int i = 0; i < cp.Children.Count; i++)
                {
                    var x = cp.Children[i];
                    switch (x.GetType().ToString())
                    {
                        case "System.Windows.Shapes.Polygon":
                            var poly = (Polygon)x;
                            if (poly != null && poly.Stroke != null)
                            {
                                if (clear)
                                    poly.Stroke = new SolidColorBrush(Colors.Transparent);
                                else if (poly.Stroke.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(poly.Stroke));
                            }
                            break;
                        case "System.Windows.Shapes.Polyline":
                            var polyline = (Polyline)x;
                            if (polyline != null && polyline.Stroke != null)
                            {
                                if (clear)
                                    polyline.Stroke = new SolidColorBrush(Colors.Transparent);
                                else if (polyline.Stroke.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(polyline.Stroke));
                            }
                            break;
                        case "System.Windows.Shapes.Ellipse":
                            var ellipse = (Ellipse)x;
                            if (ellipse != null && ellipse.Stroke != null)
                            {
                                if (clear)
                                    ellipse.Stroke = new SolidColorBrush(Colors.Transparent);
                                else if (ellipse.Stroke.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(ellipse.Stroke));
                            }
                            break;
                        case "System.Windows.Shapes.Path":
                            var path = (System.Windows.Shapes.Path)x;
                            if (path != null && path.Stroke != null)
                            {
                                if (clear)
                                    path.Stroke = new SolidColorBrush(Colors.Transparent);
                                else if (path.Stroke.GetType() == typeof(SolidColorBrush))
                                    d.Add((SolidColorBrush)(path.Stroke));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the fill colors according to the shade level.
        /// </summary>
        internal void UpdateFillColors()
        {
            // The two lists are paired by index, so a count mismatch leaves every brush unchanged.
            if (FillBrushes.Count != ChildFillBrushes.Count)
            {
                return;
            }
            for (int i = 0; i < FillBrushes.Count; i++)
            {
                Color newColor = default(Color);
                SolidColorBrush obj = ChildFillBrushes[i];
                // Shade 0 keeps the original color, 1 interpolates between the original and
                // GrayscaleToColorGradient of it and IconColor, 2 interpolates toward IconColor, 3
                // makes it transparent; any other value leaves newColor at default(Color),
                // transparent black, and writes that.
                switch (ShadeLevel)
                {
                    case 0:
                        newColor = obj.Color;
                        break;
                    case 1:
                        var gradient = NetToolKit.NetColorSL.GrayscaleToColorGradient(obj.Color, IconColor);
                        newColor = NetToolKit.NetColorSL.GetInterpolatedColor(obj.Color, gradient, 1000);
                        break;
                    case 2:
                        newColor = NetToolKit.NetColorSL.GetInterpolatedColor(obj.Color, IconColor, 1000);
                        break;
                    case 3:
                        newColor = Colors.Transparent;
                        break;
                }
                if (FillBrushes[i].Color != newColor)
                {
                    FillBrushes[i].Color = newColor;
                }
            }
        }

        /// <summary>
        /// Sets the stroke colors according to the shade level.
        /// </summary>
        internal void UpdateStrokeColors()
        {
            // Same index pairing as the fill version; only shades 1 and 2 recolor strokes, every
            // one to SecondaryColor, and other shades leave them as drawn.
            if (StrokeBrushes.Count != ChildStrokeBrushes.Count)
            {
                return;
            }
            for (int i = 0; i < StrokeBrushes.Count; i++)
            {
                switch (ShadeLevel)
                {
                    case 1:
                    case 2:
                        StrokeBrushes[i].Color = SecondaryColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the image bytes into a bitmap of the requested size.
        /// </summary>
        private System.Drawing.Bitmap RenderBitmap(Visual visual, byte[] imageBytes, string format, Size size, Brush background, bool highQuality, out MemoryStream stream, int offsetX = 0, int offsetY = 0)
        {
            // Size.Empty is the special negative-infinity size, not 0 x 0; a zero size passes this
            // check and fails later when the Bitmap is created.
            if (visual == null || string.IsNullOrEmpty(format) || Size.Empty == size)
            {
                stream = null;
                return null;
            }

            var drawingVisual = new DrawingVisual();
            // The visual must be a Viewbox; it is snapped and arranged at the target size before a
            // VisualBrush of it is handed to GetDrawingContext.
            var viewbox = (Viewbox)visual;
            viewbox.SnapsToDevicePixels = true;
            viewbox.UpdateLayout();
            viewbox.Arrange(new Rect(0, 0, size.Width, size.Height));
            var visualBrush = new VisualBrush(visual);
            // Aliased edges are set only on the lower-quality path; every caller in this class
            // passes true.
            if (!highQuality)
            {
                RenderOptions.SetEdgeMode(visual, EdgeMode.Aliased);
                RenderOptions.SetBitmapScalingMode(visual, BitmapScalingMode.HighQuality);
            }
            NetToolKit.NetMisc.GetDrawingContext(drawingVisual, background, size, visualBrush);

            // The returned pixels come from imageBytes decoded by GDI+, not from the WPF visual;
            // the source bitmap is disposed when the method returns.
            using var source = new System.Drawing.Bitmap(new MemoryStream(imageBytes));
            // Sizes are truncated to whole pixels, so 120.7 x 80.2 becomes 120 x 80, and a
            // dimension under 1 becomes 0, which the Bitmap constructor rejects.
            var target = new System.Drawing.Bitmap((int)size.Width, (int)size.Height, source.PixelFormat);
            // A fresh stream over the same bytes is handed to the caller through the out
            // parameter.
            stream = new MemoryStream(imageBytes);

            System.Drawing.Bitmap result;
            var pixelFormat = source.PixelFormat;
            // GDI+ cannot create a Graphics object on these pixel formats, so they are scaled with
            // the Bitmap(Image, Size) constructor, which yields a 32-bit ARGB copy, and the
            // preallocated target is disposed.
            if (pixelFormat == System.Drawing.Imaging.PixelFormat.Format4bppIndexed
                || pixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                || pixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed
                || pixelFormat == System.Drawing.Imaging.PixelFormat.Undefined
                || pixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppArgb1555
                || pixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                result = new System.Drawing.Bitmap(source, new System.Drawing.Size((int)size.Width, (int)size.Height));
                target.Dispose();
            }
            else
            {
                // Other formats are drawn stretched into target, which keeps the source pixel
                // format.
                using (var graphics = System.Drawing.Graphics.FromImage(target))
                {
                    graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, target.Width, target.Height));
                }
                result = target;
            }

            if (!highQuality)
            {
                return result;
            }

            // The high-quality pass redraws into a new bitmap in the default 32-bit ARGB format
            // with anti-aliasing, bicubic interpolation and half-pixel offset, then disposes the
            // intermediate; the caller owns the returned bitmap.
            var output = new System.Drawing.Bitmap((int)size.Width, (int)size.Height);
            using (var graphics = System.Drawing.Graphics.FromImage(output))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                graphics.DrawImage(result, new System.Drawing.Rectangle(0, 0, (int)size.Width, (int)size.Height));
            }
            result.Dispose();
            return output;
        }

        /// <summary>
        /// Frees the HBITMAP that GetHbitmap creates; ToBitmapSource does not check the returned
        /// bool.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts a GDI bitmap into a WPF bitmap source, then releases the bitmap and its handle.
        /// </summary>
        private BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap makes a new GDI bitmap the garbage collector does not track, so the
            // finally block deletes it; the input bitmap is disposed there too, even when the
            // conversion throws, so callers hand over ownership.
            IntPtr handle = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(handle);
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Creates the Viewbox that shows the symbol item.
        /// </summary>
        private Viewbox CreateViewbox(SymbolInformationDetails item, CategoryTypeEnum kind, bool fixedSize = false)
        {
            try
            {
                // Types 5, 7 and 4 are raw images wrapped in an Image control; every other type is
                // treated as XAML text from item.Data.
                int mode = item.SymbolType;
                if (mode == 5 || mode == 7 || mode == 4)
                {
                    System.Windows.Controls.Image image = null;
                    // Decode errors are swallowed so a bad image becomes a null viewbox, which the
                    // callers skip.
                    try
                    {
                        image = NetToolKit.NetMisc.GetImageFromBytes(item.Data);
                    }
                    catch (Exception)
                    {
                    }
                    if (image == null) return null;
                    var viewbox = new Viewbox();
                    viewbox.Child = image;
                    // Without fixedSize the viewbox takes the image's own size in
                    // device-independent units, which RenderSymbol later fits into Width x Height.
                    if (!fixedSize)
                    {
                        viewbox.Width = image.Source.Width;
                        viewbox.Height = image.Source.Height;
                    }
                    return viewbox;
                }
                if (kind == CategoryTypeEnum.Enhanced)
                {
                    // Enhanced XAML is parsed while holding this instance's monitor; the basic
                    // branch does the same parse without it.
                    lock (this)
                    {
                        return NetToolKit.NetMisc.GetViewbox(NetToolKit.NetString.ByteArrayToString(item.Data));
                    }
                }
                if (kind == CategoryTypeEnum.Basic)
                {
                    return NetToolKit.NetMisc.GetViewbox(NetToolKit.NetString.ByteArrayToString(item.Data));
                }
            }
            catch (Exception ex)
            {
                // Any other exception shows its message in a modal box, which blocks until
                // dismissed, and the symbol is then skipped by the caller.
                MessageBox.Show(ex.Message.ToString());
            }
            // Reached for a kind other than Enhanced or Basic or after the message box, so each
            // failure path yields null.
            return null;
        }

        #region "Layers"

        /// <summary>
        /// Rebuilds the layers from the canvas shown in the Viewbox.
        /// </summary>
        internal void SyncLayersFromCanvas(UIElement uie)
        {
            // Non-Viewbox elements leave Layers and CurrentLayers untouched.
            if (!(uie is Viewbox))
            {
                return;
            }
            // CurrentLayers is a new list holding the old groups, so it survives the Clear below,
            // while the old list object itself is emptied.
            CurrentLayers = Layers == null ? null : new List<SFGroup>(Layers);
            if (Layers != null)
            {
                Layers.Clear();
            }
            // Only a Canvas child yields new groups. Example: symbol A with a canvas sets Layers
            // to A's groups; a following image symbol copies them into CurrentLayers and leaves
            // Layers as the emptied list.
            if (((Viewbox)uie).Child is Canvas)
            {
                var canvas = (Canvas)((Viewbox)uie).Child;
                Layers = SFGroup.CreateGroups(canvas);
            }
        }

        /// <summary>
        /// Resets every layer.
        /// </summary>
        internal void ResetLayers()
        {
            if (Layers == null)
            {
                return;
            }
            // Calls AddBorderToGroup on each group in list order; a null list is a no-op.
            for (int i = 0; i < Layers.Count; i++)
            {
                Layers[i].AddBorderToGroup();
            }
        }

        /// <summary>
        /// Applies the color and fill style to every layer and tags its canvas.
        /// </summary>
        internal void TagLayersWithShading(Color colorToApply, FillColorModeOptions fillMode)
        {
            if (Layers == null)
            {
                return;
            }
            // Solid, Shaded and Original get their own names; every other fill mode is written as
            // Hollow.
            string hatchstyle;
            if (fillMode == FillColorModeOptions.Solid)
            {
                hatchstyle = "Solid";
            }
            else if (fillMode == FillColorModeOptions.Shaded)
            {
                hatchstyle = "Shaded";
            }
            else if (fillMode == FillColorModeOptions.Original)
            {
                hatchstyle = "Original";
            }
            else
            {
                hatchstyle = "Hollow";
            }
            for (int i = 0; i < Layers.Count; i++)
            {
                // Each group root must be a Canvas; the cast throws otherwise.
                var canvas = (Canvas)(Layers[i].GroupRoot);
                Layers[i].ChangeGroupColor(colorToApply, fillMode);
                // The tag is a five-field comma list; for red and Solid it reads
                // "#00000000,#FFFF0000,Solid,0,None", since Color.ToString gives the #AARRGGBB
                // form.
                canvas.Tag = "#00000000," + colorToApply.ToString() + "," + hatchstyle + ",0,None";
            }
        }

        /// <summary>
        /// Applies the color and fill style to every layer.
        /// </summary>
        internal void ApplyLayerShading(Color colorToApply, FillColorModeOptions fillMode)
        {
            if (Layers == null)
            {
                return;
            }
            // Unlike TagLayersWithShading this changes only stroke color and writes no tag;
            // RenderSymbol calls it after the fill pass, passing SecondaryColor.
            for (int i = 0; i < Layers.Count; i++)
            {
                Layers[i].ChangeGroupStrokeColor(colorToApply, fillMode);
            }
        }

        #endregion

        #region "CanvasColor"

        /// <summary>
        /// Renders the first symbol of the enhanced category held in the image bytes.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData GetSymbolImage(string name, bool fixedSize)
        {
            int offset = 0;
            SYROZA.SymbolFactory.API.ImageData img = default(SYROZA.SymbolFactory.API.ImageData);
            // Reads through ReadSymbolData, which takes no handle, and renders only the first
            // symbol, so SymbolHandle plays no part.
            var category = new EnhancedCategory();
            category.CategoryFileData = ImageBytes;
            category.ReadSymbolData();
            if (category.SymbolsInCategory != null && category.SymbolsInCategory.Count >= 1)
            {
                // The offset written by RenderSymbol is discarded here.
                return RenderSymbol(category.SymbolsInCategory[0], fixedSize, ref offset);
            }
            // With no symbols the default ImageData is returned rather than an error.
            return img;
        }

        /// <summary>
        /// Renders one symbol item with the current colors into PNG image data.
        /// </summary>
        private SYROZA.SymbolFactory.API.ImageData RenderSymbol(SymbolInformationDetails element, bool fixedSize, ref int offset)
        {
            Brush backgroundcolor = Brushes.Transparent;
            MemoryStream stream = null;
            var imgElem = default(SYROZA.SymbolFactory.API.ImageData);
            // A failed viewbox sets offset to -100 and returns the default ImageData.
            Viewbox viewbox = CreateViewbox(element, CategoryTypeEnum.Enhanced, fixedSize);
            if (viewbox == null)
            {
                offset = -100;
                return imgElem;
            }
            // Without fixedSize, the symbol's own size is fitted into the Width x Height rectangle
            // and the viewbox is arranged at the returned position and size.
            if (!fixedSize)
            {
                System.Drawing.Rectangle bounds;
                if (viewbox.Child != null && viewbox.Child.GetType() == typeof(Canvas))
                {
                    var child = (Canvas)viewbox.Child;
                    // Convert.ToInt32 rounds half to even (10.5 becomes 10, 11.5 becomes 12), and
                    // a canvas whose Width is unset reports NaN, which makes it throw
                    // OverflowException.
                    bounds = NetToolKit.NetRectangle.NetBoundObjectInRect(new System.Drawing.Rectangle(0, 0, Width, Height), Convert.ToInt32(child.Width), Convert.ToInt32(child.Height), fixedSize);
                }
                else if (viewbox.Child != null && viewbox.Child.GetType() == typeof(System.Windows.Controls.Image))
                {
                    // Image children use the viewbox size set in CreateViewbox and pass true as
                    // the last argument, unlike the canvas branch.
                    bounds = NetToolKit.NetRectangle.NetBoundObjectInRect(new System.Drawing.Rectangle(0, 0, Width, Height), Convert.ToInt32(viewbox.Width), Convert.ToInt32(viewbox.Height), true);
                }
                else
                {
                    // Any other child type is rejected the same way as a failed viewbox.
                    offset = -100;
                    return imgElem;
                }
                viewbox.Width = bounds.Width;
                viewbox.Height = bounds.Height;
                viewbox.Measure(new Size(bounds.Width, bounds.Height));
                viewbox.Arrange(new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height));
            }
            else
            {
                // Fixed size skips fitting and fills the whole Width x Height box.
                viewbox.Height = Height;
                viewbox.Width = Width;
                viewbox.Measure(new Size(Width, Height));
                viewbox.Arrange(new Rect(0, 0, Width, Height));
            }
            viewbox.UseLayoutRounding = true;
            viewbox.Stretch = Stretch.Uniform;
            viewbox.Tag = element.SymbolHandle;
            // From here the flow matches RenderEnhancedSymbols plus a stroke pass: layers get
            // IconColor on fills, then SecondaryColor on strokes, both with the
            // constructor-derived Shading.
            SyncLayersFromCanvas(viewbox);
            if (!string.IsNullOrEmpty(PrimaryColorText) && Layers != null && Layers.Count >= 0)
            {
                TagLayersWithShading(IconColor, Shading);
            }
            if (!string.IsNullOrEmpty(SecondaryColorText) && Layers != null && Layers.Count >= 0)
            {
                ApplyLayerShading(SecondaryColor, Shading);
            }
            bool isBitmap = element.SymbolType == 5 || element.SymbolType == 4 || element.SymbolType == 7;
            // Brush fallback for vector symbols without layers; strokes are collected and
            // recolored only when a secondary color text exists.
            if (!isBitmap && (Layers == null || Layers.Count == 0))
            {
                var canvas = (Canvas)viewbox.Child;
                CollectFillBrushes(canvas, FillBrushes, false);
                if (viewbox.Child is Canvas)
                    CollectFillBrushes((Canvas)viewbox.Child, ChildFillBrushes, false);
                UpdateFillColors();
                if (!string.IsNullOrEmpty(SecondaryColorText))
                {
                    CollectStrokeBrushes(canvas, StrokeBrushes, false);
                    if (viewbox.Child is Canvas)
                        CollectStrokeBrushes((Canvas)viewbox.Child, ChildStrokeBrushes, false);
                    UpdateStrokeColors();
                }
            }
            if (!string.IsNullOrEmpty(BackgroundColorText))
            {
                backgroundcolor = (SolidColorBrush)(new BrushConverter().ConvertFrom(BackgroundColorText));
            }
            viewbox.UpdateLayout();
            System.Drawing.Bitmap encodedImage;
            // Unlike the batch loops, the output size uses the assigned Width and Height, the
            // fitted bounds or the fixed box, not ActualWidth and ActualHeight.
            if (isBitmap)
            {
                encodedImage = RenderBitmap(viewbox, element.Data, "PNG",
                    new Size(viewbox.Width, viewbox.Height),
                    backgroundcolor, true, out stream, 0, 0);
            }
            else
            {
                encodedImage = NetToolKit.NetMisc.GetEncodedImage(viewbox,
                    "PNG",
                    new Size(viewbox.Width, viewbox.Height),
                    backgroundcolor, true, out stream, 0, 0);
            }
            BitmapSource src = ToBitmapSource(encodedImage);
            var image = new System.Windows.Controls.Image();
            image.Source = src;
            // Size is the PNG byte count, and Description is copied from the symbol.
            imgElem.SymbolData = NetToolKit.NetMisc.getImageBytesFromImage(image);
            imgElem.Size = imgElem.SymbolData.Length;
            imgElem.Description = element.SymbolDescription;
            return imgElem;
        }

        #endregion

        #endregion
    }
}
