/*
 * Turns symbols stored in category data, read either from a file path or from a byte array through
 * EnhancedCategory or BasicCategory, into PNG-encoded images returned as ImageData records. The
 * constructors store the rendering settings and end with InitializeColors, which parses the color
 * strings and mode into targetColor, fillType and transformColor. Each load method reads the
 * category header, stores its description and count, and hands the symbol list to
 * RenderBasicSymbols or RenderEnhancedSymbols; GetFirstSymbol renders one symbol through
 * RenderSymbol. Every symbol becomes a Viewbox through CreateViewbox. It is recolored either
 * through SFGroup components or through the brush lists, then rasterized, wrapped as a
 * BitmapSource and converted to bytes. The components list and the four brush lists are instance
 * fields overwritten for each symbol, so one instance renders its symbols strictly one after
 * another.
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
    internal class DmiSymbolRenderer
    {
        #region Private & Protected Member Variables

        private string filePath;
        private string fileDirectory;
        private string fileName;
        /// <summary>
        /// Filled by the load methods from the category header's character array and replaced on
        /// every load.
        /// </summary>
        private string categoryDescription;
        private int symbolId;
        private bool flag;
        /// <summary>
        /// Passed unchanged to the category readers in every load method except GetFirstSymbol,
        /// which reads symbol data without it.
        /// </summary>
        private long symbolHandle;
        private int symbolCount;
        private int width;
        private int height;
        /// <summary>
        /// Values 0 to 3 are cast to FillColorModeOptions by InitializeColors and select the branch
        /// in ApplyColors; modes 1 and 2 also turn on stroke recoloring in ApplyStrokeColors.
        /// </summary>
        private int colorMode;
        private FillColorModeOptions fillType;
        /// <summary>
        /// Parsed by ColorConverter into targetColor; a non-empty value is also what enables
        /// component fill recoloring in the enhanced render paths.
        /// </summary>
        private string colorText;

        /// <summary>
        /// Converted to a SolidColorBrush for every rendered symbol; null or empty leaves the
        /// transparent background brush in place.
        /// </summary>
        private string backgroundColor;
        /// <summary>
        /// Stays default(Color), with all channels zero, when colorText is null or empty.
        /// </summary>
        private System.Windows.Media.Color targetColor;

        /// <summary>
        /// Rebuilt from the Viewbox's Canvas child by BindComponents for each symbol; an empty or
        /// null list sends rendering down the brush-list path instead.
        /// </summary>
        private List<SFGroup> components;
        private System.Windows.Media.Matrix matrix;
        /// <summary>
        /// Source data for LoadEnhancedCategoryFromBytes, LoadBasicCategoryFromBytes and
        /// GetFirstSymbol; the path-based loaders ignore it.
        /// </summary>
        private byte[] fileBytes;

        internal int maxColors = 200;

        /// <summary>
        /// Only set when transformColorText is non-empty, and applied to strokes by
        /// ApplyTransformColor and ApplyStrokeColors.
        /// </summary>
        private System.Windows.Media.Color transformColor;
        private string transformColorText;//transform color

        /// <summary>
        /// Snapshot of the components list taken by BindComponents just before that list is cleared
        /// and replaced.
        /// </summary>
        internal List<SFGroup> previousComponents;

        /// <summary>
        /// CollectFillBrushes fills both lists from the same canvas, so item v in each is the same
        /// brush object; ApplyColors reads the color through sourceFillBrushes and writes it
        /// through activeFillBrushes. The 20 is only an initial capacity and the lists grow past
        /// it.
        /// </summary>
        internal List<System.Windows.Media.SolidColorBrush> activeFillBrushes = new System.Collections.Generic.List<System.Windows.Media.SolidColorBrush>(20);
        internal List<System.Windows.Media.SolidColorBrush> sourceFillBrushes = new System.Collections.Generic.List<System.Windows.Media.SolidColorBrush>(20);

        /// <summary>
        /// Filled by CollectStrokeBrushes and recolored by ApplyStrokeColors; only RenderSymbol
        /// fills them, and only when a transform color text is set.
        /// </summary>
        internal List<System.Windows.Media.SolidColorBrush> strokeBrushes = new System.Collections.Generic.List<System.Windows.Media.SolidColorBrush>(20);
        internal List<System.Windows.Media.SolidColorBrush> sourceStrokeBrushes = new System.Collections.Generic.List<System.Windows.Media.SolidColorBrush>(20);

        private object placeholderBorder = new System.Windows.Controls.Border();
        #endregion

        #region Public Properties

        internal string GetFilePath()
        {
            return this.filePath;
        }

        internal void SetFilePath(string value)
        {
            filePath = value;
        }

        internal string GetFileDirectory()
        {
            return this.fileDirectory;
        }

        internal void SetFileDirectory(string value)
        {
            this.fileDirectory = value;
        }

        internal string GetFileName()
        {
            return this.fileName;
        }

        internal void SetFileName(string value)
        {
            this.fileName = value;
        }

        internal string GetCategoryDescription()
        {
            return this.categoryDescription;
        }

        internal void SetCategoryDescription(string value)
        {
            this.categoryDescription = value;
        }

        internal int GetSymbolId()
        {
            return this.symbolId;
        }

        internal void SetSymbolId(int value)
        {
            this.symbolId = value;
        }

        internal bool GetFlag()
        {
            return this.flag;
        }

        internal void SetFlag(bool value)
        {
            this.flag = value;
        }

        internal long GetSymbolHandle()
        {
            return this.symbolHandle;
        }

        internal void SetSymbolHandle(long value)
        {
            this.symbolHandle = value;
        }

        internal int GetSymbolCount()
        {
            return this.symbolCount;
        }

        internal void SetSymbolCount(int value)
        {
            this.symbolCount = value;
        }

        internal int GetWidth()
        {
            return this.width;
        }

        internal void SetWidth(int value)
        {
            this.width = value;
        }

        internal int GetHeight()
        {
            return this.height;
        }

        internal void SetHeight(int value)
        {
            this.height = value;
        }

        internal int GetColorMode()
        {
            return this.colorMode;
        }

        internal void SetColorMode(int value)
        {
            this.colorMode = value;
        }

        internal FillColorModeOptions GetFillType()
        {
            return this.fillType;
        }

        internal void SetFillType(FillColorModeOptions value)
        {
            this.fillType = value;
        }

        internal string GetColorText()
        {
            return this.colorText;
        }

        internal void SetColorText(string value)
        {
            this.colorText = value;
        }

        internal string GetBackgroundColor()
        {
            return backgroundColor;
        }

        internal void SetBackgroundColor(string value)
        {
            backgroundColor = value;
        }

        internal System.Windows.Media.Color GetTargetColor()
        {
            return targetColor;
        }

        internal void SetTargetColor(System.Windows.Media.Color value)
        {
            targetColor = value;
        }

        internal List<SFGroup> GetComponents()
        {
            return this.components;
        }

        internal void SetComponents(List<SFGroup> value)
        {
            this.components = value;
        }

        internal System.Windows.Media.Matrix GetMatrix()
        {
            return this.matrix;
        }

        internal void SetMatrix(System.Windows.Media.Matrix value)
        {
            this.matrix = value;
        }

        internal byte[] GetFileBytes()
        {
            return this.fileBytes;
        }

        internal void SetFileBytes(byte[] value)
        {
            this.fileBytes = value;
        }

        internal System.Windows.Media.Color GetTransformColor()
        {
            return this.transformColor;
        }

        internal void SetTransformColor(System.Windows.Media.Color value)
        {
            this.transformColor = value;
        }

        internal string GetTransformColorText()
        {
            return transformColorText;
        }

        internal void SetTransformColorText(string value)
        {
            this.transformColorText = value;
        }

        internal DmiSymbolRenderer()
        {
        }

        /// <summary>
        /// Sets up for the path-based loaders; InitializeColors runs last because it reads the
        /// color text and mode set above. No transform color text is given, so transformColor keeps
        /// its default.
        /// </summary>
        internal DmiSymbolRenderer(string path, string colors, int mode, string background, int id, bool flagValue, long symbolHandle, int symbolWidth, int symbolHeight)
        {
            SetFilePath(path);
            SetColorText(colors);
            SetColorMode(mode);
            SetBackgroundColor(background);
            SetSymbolId(id);
            SetFlag(flagValue);
            SetSymbolHandle(symbolHandle);
            SetWidth(symbolWidth);
            SetHeight(symbolHeight);
            InitializeColors();
        }

        /// <summary>
        /// Same as the path constructor but keeps raw category bytes for the byte-based loaders and
        /// GetFirstSymbol.
        /// </summary>
        internal DmiSymbolRenderer(byte[] data, string colors, int mode, string background, int id, bool flagValue, long symbolHandle, int symbolWidth, int symbolHeight)
        {
            SetFileBytes(data);
            SetColorText(colors);
            SetColorMode(mode);
            SetBackgroundColor(background);
            SetSymbolId(id);
            SetFlag(flagValue);
            SetSymbolHandle(symbolHandle);
            SetWidth(symbolWidth);
            SetHeight(symbolHeight);
            InitializeColors();
        }

        /// <summary>
        /// The only constructor that sets transform color text; SetTransformColorText has to come
        /// before InitializeColors, or transformColor would stay default and RenderSymbol would
        /// still apply it to strokes.
        /// </summary>
        internal DmiSymbolRenderer(byte[] data, string colors, int mode, string background, int id, bool flagValue, long symbolHandle, int symbolWidth, int symbolHeight, string transformColorValue)
        {
            SetColorText(colors);
            SetBackgroundColor(background);
            SetColorMode(mode);
            SetSymbolId(id);
            SetFlag(flagValue);
            SetSymbolHandle(symbolHandle);
            SetWidth(symbolWidth);
            SetHeight(symbolHeight);
            SetFileBytes(data);
            SetTransformColorText(transformColorValue);
            InitializeColors();
        }

        /// <summary>
        /// Sets only color settings, so file data, size and symbol handle keep their defaults until
        /// set through the accessors.
        /// </summary>
        internal DmiSymbolRenderer(string colors, int mode, bool flagValue)
        {
            SetFlag(flagValue);
            SetColorMode(mode);
            SetColorText(colors);
            InitializeColors();
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Derives the color fields from the stored strings and mode;
        /// ColorConverter.ConvertFromString throws FormatException on text it cannot parse, such as
        /// a misspelled color name, so a bad color string fails the constructor.
        /// </summary>
        private void InitializeColors()
        {
            if (!string.IsNullOrEmpty(GetColorText()))
                SetTargetColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(GetColorText()));

            // Only modes 0 to 3 are cast, so mode 2 becomes (FillColorModeOptions)2, while -1 or 7
            // leave fillType at its current value, the enum default on a new instance.
            if (GetColorMode() >= 0 && GetColorMode() < 4)
                SetFillType((FillColorModeOptions)GetColorMode());

            if (!string.IsNullOrEmpty(GetTransformColorText()))
                SetTransformColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(GetTransformColorText()));
        }

        /// <summary>
        /// Returns null when the category has no symbols or a null list, and otherwise one
        /// ImageData per symbol that CreateViewbox could build.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadEnhancedCategoryFromFile()
        {
            string file_dir, file_name, file_extension, file_path;

            file_extension = string.Empty;
            file_dir = string.Empty;
            file_name = string.Empty;
            file_path = string.Empty;
            // SplitPath fills the four locals through ref; only the directory and name are kept,
            // and the name is also handed to the category reader.
            NetToolKit.NetFile.SplitPath(GetFilePath(), ref file_extension, ref file_dir, ref file_name, ref file_path);

            SetFileDirectory(file_dir);
            SetFileName(file_name);
            EnhancedCategory category = new EnhancedCategory();
            category.CategoryPath = GetFilePath();
            category.FileName = file_name;
            // The file body is read before the header, and the header is then taken from
            // EnhancedCategoryFileHeader, so these two calls stay in this order.
            category.ReadCategoryFile(GetSymbolHandle());
            category.ReadCategoryHeader();
            CategoryHeaderBase header = category.EnhancedCategoryFileHeader;
            SetCategoryDescription(new string(header.Description));
            SetSymbolCount(header.Count);
            if (category.SymbolsInCategory != null)
            {
                if (category.SymbolsInCategory.Count >= 1)
                {
                    return RenderEnhancedSymbols(category.SymbolsInCategory);
                }
            }
            return null;
        }

        /// <summary>
        /// Works like LoadEnhancedCategoryFromFile but reads from fileBytes, so fileDirectory and
        /// fileName are left untouched.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadEnhancedCategoryFromBytes()
        {
            EnhancedCategory category = new EnhancedCategory();
            category.CategoryFileData = GetFileBytes();
            category.ReadCategoryFileData(GetSymbolHandle());
            category.ReadCategoryHeaderData();
            CategoryHeaderBase header = category.EnhancedCategoryFileHeader;
            SetCategoryDescription(new string(header.Description));
            SetSymbolCount(header.Count);
            if (category.SymbolsInCategory != null)
            {
                if (category.SymbolsInCategory.Count >= 1)
                {
                    return RenderEnhancedSymbols(category.SymbolsInCategory);
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the enhanced loaders, no separate header read is made; the header is taken from
        /// CategoryFileHeaderBase after ReadCategoryFileData.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadBasicCategoryFromBytes()
        {
            BasicCategory category = new BasicCategory();
            category.CategoryFileData = GetFileBytes();
            category.ReadCategoryFileData(GetSymbolHandle());
            CategoryHeaderBase header = category.CategoryFileHeaderBase;
            SetCategoryDescription(new string(header.Description));
            SetSymbolCount(header.Count);
            if (category.SymbolsInCategory != null)
            {
                if (category.SymbolsInCategory.Count >= 1)
                {
                    return RenderBasicSymbols(category.SymbolsInCategory);
                }
            }
            return null;
        }

        /// <summary>
        /// Path-based basic loader; it stores the split directory and name like the enhanced file
        /// loader, then renders through RenderBasicSymbols.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData[] LoadBasicCategoryFromFile()
        {
            string file_dir, file_name, file_extension, file_path;

            file_extension = string.Empty;
            file_dir = string.Empty;
            file_name = string.Empty;
            file_path = string.Empty;
            NetToolKit.NetFile.SplitPath(GetFilePath(), ref file_extension, ref file_dir, ref file_name, ref file_path);

            SetFileDirectory(file_dir);
            SetFileName(file_name);
            BasicCategory category = new BasicCategory();
            category.CategoryPath = GetFilePath();
            category.FileName = file_name;
            category.ReadCategoryFile(GetSymbolHandle());
            CategoryHeaderBase header = category.CategoryFileHeaderBase;
            SetCategoryDescription(new string(header.Description));
            SetSymbolCount(header.Count);
            if (category.SymbolsInCategory != null)
            {
                if (category.SymbolsInCategory.Count >= 1)
                {
                    return RenderBasicSymbols(category.SymbolsInCategory);
                }
            }
            return null;
        }

        /// <summary>
        /// Renders each basic symbol at the configured width and height and clamps tiny vector
        /// results to at least 2 pixels per side. Symbols for which CreateViewbox returns null are
        /// skipped, so the result can be shorter than the input and its indexes need not match.
        /// </summary>
        private SYROZA.SymbolFactory.API.ImageData[] RenderBasicSymbols(ObservableCollection<SymbolInformationDetails> symbols)
        {
            List<SYROZA.SymbolFactory.API.ImageData> PaImage = new List<SYROZA.SymbolFactory.API.ImageData>();
            Brush ibackBrush = System.Windows.Media.Brushes.Transparent;
            MemoryStream ms;
            ms = null;
            foreach (SymbolInformationDetails symbol in symbols)
            {
                SYROZA.SymbolFactory.API.ImageData PaImageInfo;
                PaImageInfo = new SYROZA.SymbolFactory.API.ImageData();
                Viewbox vwTest = CreateViewbox(symbol, CategoryTypeEnum.Basic);
                if (vwTest == null) continue;
                // Measure and Arrange are run at the configured size so that ActualWidth and
                // ActualHeight are valid when the encoder sizes are chosen below.
                vwTest.Height = GetHeight();
                vwTest.Width = GetWidth();
                vwTest.Stretch = Stretch.Uniform;
                vwTest.Tag = symbol.SymbolHandle;
                vwTest.Measure(new System.Windows.Size(GetWidth(), GetHeight()));
                vwTest.Arrange(new System.Windows.Rect(0, 0, GetWidth(), GetHeight()));

                SolidColorBrush mTargetColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(GetTargetColor().ToString());
                int intTargetColor = Convert.ToInt32(NetToolKit.NetMisc.ColorToHex(GetTargetColor()), 16);

                // Only a Canvas child is recolored; raster symbols have an Image child and keep
                // their pixels. Both lists are collected from the same canvas, which keeps their
                // counts equal so ApplyColors does not return early.
                Canvas canvas = new Canvas();
                if (vwTest.Child is Canvas)
                {
                    canvas = (Canvas)vwTest.Child;
                    CollectFillBrushes(canvas, activeFillBrushes, false);
                    CollectFillBrushes((Canvas)vwTest.Child, sourceFillBrushes, false);
                    ApplyColors();
                }

                // The brush is declared outside the loop, so it keeps its value between symbols; a
                // null or empty background leaves it transparent.
                if (!string.IsNullOrEmpty(GetBackgroundColor()))
                {
                    ibackBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(GetBackgroundColor());
                }

                vwTest.UpdateLayout();

                System.Drawing.Bitmap bmpLoader = null;
                // Types 4, 5 and 7 are the ones CreateViewbox loads as an Image from the symbol
                // bytes, so they are rasterized from those bytes rather than from the visual.
                if (symbol.SymbolType == 5 || symbol.SymbolType == 4 || symbol.SymbolType == 7)
                {
                    bmpLoader = GetEncodedImageFromByteArray(vwTest, symbol.Data,
                        "PNG",
                        new System.Windows.Size((double)vwTest.ActualWidth, (double)vwTest.ActualHeight),
                        ibackBrush, true, out ms);
                }
                else
                {
                    // Each side below 3 is raised to 2 before encoding; for example an ActualWidth
                    // of 1 and ActualHeight of 40 encodes at 2 by 40, and 1 by 1 encodes at 2 by
                    // 2.
                    if (vwTest.ActualWidth <= 2 && vwTest.ActualHeight <= 2)
                    {
                        bmpLoader = NetToolKit.NetMisc.GetEncodedImage(vwTest,
                        "PNG",
                        new System.Windows.Size(2, 2),
                        ibackBrush, true, out ms);
                    }
                    else if (vwTest.ActualWidth <= 2)
                    {
                        bmpLoader = NetToolKit.NetMisc.GetEncodedImage(vwTest,
                        "PNG",
                        new System.Windows.Size(2, (double)vwTest.ActualHeight),
                        ibackBrush, true, out ms);
                    }
                    else if (vwTest.ActualHeight <= 2)
                    {
                        bmpLoader = NetToolKit.NetMisc.GetEncodedImage(vwTest,
                        "PNG",
                        new System.Windows.Size((double)vwTest.ActualWidth, 2),
                        ibackBrush, true, out ms);
                    }
                    else
                    {
                        bmpLoader = NetToolKit.NetMisc.GetEncodedImage(vwTest,
                       "PNG",
                       new System.Windows.Size((double)vwTest.ActualWidth, (double)vwTest.ActualHeight),
                       ibackBrush, true, out ms);
                    }
                }

                // ImageSourceFromBitmap disposes bmpLoader, so it must not be used after this
                // line.
                BitmapSource ImageSource1 = ImageSourceFromBitmap(bmpLoader);
                Image IconImageSource = new Image();
                IconImageSource.Source = ImageSource1;

                PaImageInfo.SymbolData = NetToolKit.NetMisc.getImageBytesFromImage(IconImageSource);
                // Size is the byte length of the encoded image data, not a pixel dimension.
                PaImageInfo.Size = PaImageInfo.SymbolData.Length;
                PaImageInfo.Description = symbol.SymbolDescription;
                PaImage.Add(PaImageInfo);
            }
            return PaImage.ToArray();
        }

        /// <summary>
        /// Returns null for null input, returns markup that already begins with an XML declaration
        /// or a Viewbox element unchanged, and otherwise Base64-decodes the text and decrypts it
        /// with a fixed key and a fixed 16-byte initialization vector.
        /// </summary>
        internal string Decrypt(string encryptedText)
        {
            RijndaelManaged ARijndael = new RijndaelManaged();
            string decrypted = null;
            if (encryptedText == null) { return null; }
            if (encryptedText.StartsWith("<?xml") || encryptedText.StartsWith("<Viewbox"))
                return encryptedText;//plain markup is returned as it is

            byte[] rgbKey = Encoding.ASCII.GetBytes("<DECRYPTION-KEY>");

            byte[] bytes = new byte[16] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 16, 17, 18, 19, 20, 21, 22 };

            // CreateDecryptor is called before the try, so only failures in Base64 decoding and
            // stream reading are caught below.
            ICryptoTransform decryptor = ARijndael.CreateDecryptor(rgbKey, bytes);
            try
            {
                // Invalid Base64 throws FormatException here, which the catch turns into a null
                // result.
                byte[] inputBytes = Convert.FromBase64String(encryptedText);
                MemoryStream MyMemoryStream = new MemoryStream(inputBytes);
                CryptoStreamMode modeRead = CryptoStreamMode.Read;//rather than write since we're reading now.
                CryptoStream CryptoStreamObj = new CryptoStream(MyMemoryStream, decryptor, modeRead);
                StreamReader StreamReaderObj = new StreamReader(CryptoStreamObj);
                decrypted = StreamReaderObj.ReadToEnd();
                ARijndael.Clear();
                MyMemoryStream.Close();
                StreamReaderObj.Close();
                CryptoStreamObj.Close();
            }
            catch (Exception)
            {
                // decrypted is assigned only once ReadToEnd completes, so any failure inside the
                // try returns null.
                return decrypted;
            }
            return decrypted;
        }

        /// <summary>
        /// Clears inColors, then walks only the direct children of the canvas and matches on the
        /// exact runtime type name of four shape types; nested canvases, derived types and other
        /// elements are skipped. With forStroke false it adds the shapes' own SolidColorBrush
        /// instances, so changing a collected brush's Color recolors the shape; with forStroke true
        /// it replaces each fill with a new transparent brush and collects nothing.
        /// </summary>
        internal void CollectFillBrushes(Canvas iCanvas, List<SolidColorBrush> inColors, bool forStroke)
        {
            if (iCanvas == null)
                return;

            // Clearing first means each call replaces the list contents, which keeps the counts
            // that ApplyColors compares tied to a single canvas.
            inColors.Clear();
            if (iCanvas.Children != null)
            {
                int nCount = 0;
                while (nCount < iCanvas.Children.Count)
                {
                    UIElement ucElement = (UIElement)iCanvas.Children[nCount];
                    switch (ucElement.GetType().ToString())
                    {
                        case "System.Windows.Shapes.Polygon":
                            var p0 = (Polygon)ucElement;
                            if (p0 != null && p0.Fill != null)
                            {
                                if (forStroke == true)
                                    p0.Fill = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    // An exact type test, so gradient and other non-solid fills
                                    // are neither collected nor recolored.
                                    if (p0.Fill.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p0.Fill);
                                    }
                                }
                            }

                            break;
                        case "System.Windows.Shapes.Polyline":
                            var p1 = (Polyline)ucElement;
                            if (p1 != null && p1.Fill != null)
                            {
                                if (forStroke == true)
                                    p1.Fill = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p1.Fill.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p1.Fill);
                                    }
                                }
                            }

                            break;
                        case "System.Windows.Shapes.Ellipse":
                            var p2 = (Ellipse)ucElement;
                            if (p2 != null && p2.Fill != null)
                            {
                                if (forStroke == true)
                                    p2.Fill = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p2.Fill.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p2.Fill);
                                    }
                                }
                            }

                            break;
                        case "System.Windows.Shapes.Path":
                            var p3 = (System.Windows.Shapes.Path)ucElement;
                            if (p3 != null && p3.Fill != null)
                            {
                                if (forStroke == true)
                                    p3.Fill = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p3.Fill.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p3.Fill);
                                    }
                                }
                            }

                            break;
                    }
                    nCount++;
                }
            }
        }

        /// <summary>
        /// Mirrors CollectFillBrushes on the Stroke property: with forStroke false it collects the
        /// exact SolidColorBrush stroke instances of direct-child shapes, and with forStroke true
        /// it makes those strokes transparent.
        /// </summary>
        internal void CollectStrokeBrushes(Canvas iCanvas, List<SolidColorBrush> inColors, bool forStroke)
        {
            if (iCanvas == null)
                return;

            inColors.Clear();
            if (iCanvas.Children != null)
            {
                int nCount = 0;
                while (nCount < iCanvas.Children.Count)
                {
                    UIElement ucElement = (UIElement)iCanvas.Children[nCount];
                    switch (ucElement.GetType().ToString())
                    {
                        case "System.Windows.Shapes.Polygon":
                            var p0 = (Polygon)ucElement;
                            if (p0 != null && p0.Stroke != null)
                            {
                                if (forStroke == true)
                                    p0.Stroke = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p0.Stroke.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p0.Stroke);
                                    }
                                }
                            }

                            break;
                        case "System.Windows.Shapes.Polyline":
                            var p1 = (Polyline)ucElement;
                            if (p1 != null && p1.Stroke != null)
                            {
                                if (forStroke == true)
                                    p1.Stroke = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p1.Stroke.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p1.Stroke);
                                    }
                                }
                            }

                            break;
                        case "System.Windows.Shapes.Ellipse":
                            var p2 = (Ellipse)ucElement;
                            if (p2 != null && p2.Stroke != null)
                            {
                                if (forStroke == true)
                                    p2.Stroke = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p2.Stroke.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p2.Stroke);
                                    }
                                }
                            }

                            break;
                        case "System.Windows.Shapes.Path":
                            var p3 = (System.Windows.Shapes.Path)ucElement;
                            if (p3 != null && p3.Stroke != null)
                            {
                                if (forStroke == true)
                                    p3.Stroke = new SolidColorBrush(Colors.Transparent);
                                else
                                {
                                    if (p3.Stroke.GetType() == typeof(SolidColorBrush))
                                    {
                                        inColors.Add((SolidColorBrush)p3.Stroke);
                                    }
                                }
                            }

                            break;
                    }
                    nCount++;
                }
            }
        }

        /// <summary>
        /// Recolors the collected fill brushes in place according to colorMode; it does nothing
        /// when the two lists differ in length, which also covers the case where one was filled
        /// from a different canvas.
        /// </summary>
        internal void ApplyColors()
        {
            Color fromColor;
            SolidColorBrush fromBrushColor;
            Color refBrushColor;

            if (activeFillBrushes.Count != sourceFillBrushes.Count)
                return;

            for (int v = 0; v < activeFillBrushes.Count; v++)
            {
                // Mode 0 keeps the source color, mode 3 makes the fill transparent, and any mode
                // outside 0 to 3 matches no case, so fromColor stays default(Color) with all
                // channels zero.
                fromColor = default(Color);
                fromBrushColor = sourceFillBrushes[v];
                switch (GetColorMode())
                {
                    case 0:
                        fromColor = fromBrushColor.Color;
                        break;
                    case 1:
                        // Mode 1 first builds a reference color from the source color and the
                        // target color, then interpolates from the source toward it with argument
                        // 1000; mode 2 interpolates straight toward the target.
                        refBrushColor = NetToolKit.NetColorSL.GrayscaleToColorGradient(fromBrushColor.Color, GetTargetColor());
                        fromColor = NetToolKit.NetColorSL.GetInterpolatedColor(fromBrushColor.Color, refBrushColor, 1000);
                        break;
                    case 2:
                        fromColor = NetToolKit.NetColorSL.GetInterpolatedColor(fromBrushColor.Color, GetTargetColor(), 1000);
                        break;
                    case 3:
                        fromColor = System.Windows.Media.Colors.Transparent;
                        break;
                }

                // The list entries are the shapes' own brushes, so this write changes the rendered
                // color; it is skipped when the color is already equal.
                if (activeFillBrushes[v].Color != fromColor)
                {
                    activeFillBrushes[v].Color = fromColor;
                }
            }
        }

        /// <summary>
        /// In modes 1 and 2 each collected stroke brush takes transformColor; other modes leave
        /// strokes as they are. The source list is used only for the count check.
        /// </summary>
        internal void ApplyStrokeColors()
        {
            int nCount;
            int state;

            if (strokeBrushes.Count != sourceStrokeBrushes.Count)
                return;

            for (nCount = 0; nCount < strokeBrushes.Count; nCount++)
            {
                state = GetColorMode();
                switch (state)
                {
                    case 1:
                        strokeBrushes[nCount].Color = GetTransformColor();
                        break;
                    case 2:
                        strokeBrushes[nCount].Color = GetTransformColor();
                        break;
                }
            }
        }

        /// <summary>
        /// Like RenderBasicSymbols but with no minimum-size clamp. Vector symbols are first split
        /// into SFGroup components and recolored through them; only symbols with no components fall
        /// back to the brush-list recoloring.
        /// </summary>
        private SYROZA.SymbolFactory.API.ImageData[] RenderEnhancedSymbols(ObservableCollection<SymbolInformationDetails> symbols)
        {
            List<SYROZA.SymbolFactory.API.ImageData> PaImage = new List<SYROZA.SymbolFactory.API.ImageData>();
            Brush ibackBrush = System.Windows.Media.Brushes.Transparent;

            MemoryStream ms;
            ms = null;
            foreach (SymbolInformationDetails symbol in symbols)
            {
                SYROZA.SymbolFactory.API.ImageData PaImageInfo;
                PaImageInfo = new SYROZA.SymbolFactory.API.ImageData();
                Viewbox vwTest = CreateViewbox(symbol, CategoryTypeEnum.Enhanced);
                if (vwTest == null) continue;
                vwTest.Height = GetHeight();
                vwTest.Width = GetWidth();
                vwTest.Stretch = Stretch.Uniform;
                vwTest.Tag = symbol.SymbolHandle;
                vwTest.Measure(new System.Windows.Size(GetWidth(), GetHeight()));
                vwTest.Arrange(new System.Windows.Rect(0, 0, GetWidth(), GetHeight()));

                // Rebuilds the components for this symbol's canvas; the previous symbol's list is
                // cleared here, so results never mix between symbols.
                BindComponents(vwTest);

                if (!string.IsNullOrEmpty(GetColorText()) && GetComponents() != null)
                {
                    // Count is never negative, so only the colorText and null checks decide
                    // whether component fills are recolored.
                    if (GetComponents().Count >= 0)
                    {
                        ApplyFillColor(GetTargetColor(), GetFillType());
                    }
                }

                if (symbol.SymbolType != 5 && symbol.SymbolType != 4 && symbol.SymbolType != 7)
                {
                    // When components exist, the brush-list path is skipped; so with components
                    // but empty colorText no recoloring happens at all.
                    if (GetComponents() == null || GetComponents().Count == 0)
                    {
                        // If the child is not a Canvas, activeFillBrushes is filled from this
                        // empty Canvas while sourceFillBrushes keeps the previous symbol's
                        // brushes, so ApplyColors recolors nothing.
                        Canvas canvas = new Canvas();
                        if (vwTest.Child is Canvas)
                        {
                            canvas = (Canvas)vwTest.Child;
                        }

                        CollectFillBrushes(canvas, activeFillBrushes, false);
                        if (vwTest.Child is Canvas)
                        {
                            CollectFillBrushes((Canvas)vwTest.Child, sourceFillBrushes, false);
                        }

                        ApplyColors();
                    }
                }

                if (!string.IsNullOrEmpty(GetBackgroundColor()))
                {
                    ibackBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(GetBackgroundColor());
                }

                vwTest.UpdateLayout();

                System.Drawing.Bitmap bmpLoader;
                if (symbol.SymbolType == 5 || symbol.SymbolType == 4 || symbol.SymbolType == 7)
                {
                    bmpLoader = GetEncodedImageFromByteArray(vwTest, symbol.Data,
                        "PNG",
                        new System.Windows.Size((double)vwTest.ActualWidth, (double)vwTest.ActualHeight),
                        ibackBrush, true, out ms);
                }
                else
                {
                    bmpLoader = NetToolKit.NetMisc.GetEncodedImage(vwTest,
                       "PNG",
                       new System.Windows.Size((double)vwTest.ActualWidth, (double)vwTest.ActualHeight),
                       ibackBrush, true, out ms);
                }

                BitmapSource ImageSource1 = ImageSourceFromBitmap(bmpLoader);
                Image IconImageSource = new Image();
                IconImageSource.Source = ImageSource1;

                PaImageInfo.SymbolData = NetToolKit.NetMisc.getImageBytesFromImage(IconImageSource);
                PaImageInfo.Size = PaImageInfo.SymbolData.Length;
                PaImageInfo.Description = symbol.SymbolDescription;
                PaImage.Add(PaImageInfo);
            }
            return PaImage.ToArray();
        }

        /// <summary>
        /// Guards against a null visual, an empty format or Size.Empty by returning null with a
        /// null stream. Otherwise it renders the Viewbox through a VisualBrush into a
        /// DrawingVisual, decodes ImageBytes, and scales that decoded image to originalSize; with
        /// cleartype set the result is redrawn with smoothing into a new bitmap. The caller owns
        /// the returned bitmap and the stream.
        /// </summary>
        private System.Drawing.Bitmap GetEncodedImageFromByteArray(Visual visualToSave, byte[] ImageBytes, string format, System.Windows.Size originalSize, System.Windows.Media.Brush backgroundBrush, bool cleartype, out MemoryStream stream, int dpiX = 0, int dpiY = 0)
        {
            System.Drawing.Bitmap retVal;

            if (visualToSave == null || string.IsNullOrEmpty(format) || System.Windows.Size.Empty == originalSize)
            {
                stream = null;
                return null;
            }

            // The cast throws InvalidCastException if the visual is not a Viewbox; all callers
            // here pass the Viewbox from CreateViewbox.
            Viewbox viewbox = (Viewbox)visualToSave;
            DrawingVisual drawingVisual = new DrawingVisual();
            viewbox.SnapsToDevicePixels = true;
            viewbox.UpdateLayout();
            viewbox.Arrange(new System.Windows.Rect(0, 0, originalSize.Width, originalSize.Height));
            VisualBrush visualBrush = new VisualBrush(visualToSave);
            if (!cleartype)
            {
                RenderOptions.SetEdgeMode(visualToSave, EdgeMode.Aliased);
                RenderOptions.SetBitmapScalingMode(visualToSave, BitmapScalingMode.HighQuality);
            }
            NetToolKit.NetMisc.GetDrawingContext(drawingVisual, backgroundBrush, originalSize, visualBrush);

            using System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(new MemoryStream(ImageBytes));
            // Sizes are truncated to int, so 63.7 becomes 63; a side that truncates to 0 makes the
            // Bitmap constructor throw ArgumentException.
            System.Drawing.Bitmap bitmap0 = new System.Drawing.Bitmap((int)originalSize.Width, (int)originalSize.Height, bmp.PixelFormat);
            stream = new MemoryStream(ImageBytes);

            // GDI+ cannot create a Graphics object on an indexed pixel format, so these formats
            // are scaled with the Bitmap copy constructor, and the unused target bitmap is
            // disposed.
            if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format4bppIndexed ||
                bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed ||
                bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed ||
                bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Undefined ||
                bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppArgb1555 ||
                bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                retVal = new System.Drawing.Bitmap(bmp, new System.Drawing.Size((int)originalSize.Width, (int)originalSize.Height));
                bitmap0.Dispose();
            }
            else
            {
                using (System.Drawing.Graphics output = System.Drawing.Graphics.FromImage(bitmap0))
                {
                    output.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, bitmap0.Width, bitmap0.Height));
                }
                retVal = bitmap0;
            }

            if (cleartype)
            {
                // The two-argument Bitmap constructor uses 32bpp ARGB, so the smoothed output is
                // always in that format whatever the source format was.
                System.Drawing.Bitmap smoothBitmap = new System.Drawing.Bitmap((int)originalSize.Width, (int)originalSize.Height);
                using (System.Drawing.Graphics output = System.Drawing.Graphics.FromImage(smoothBitmap))
                {
                    output.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    output.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    output.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    output.DrawImage(retVal, new System.Drawing.Rectangle(0, 0, (int)originalSize.Width, (int)originalSize.Height));
                }
                // The intermediate bitmap is disposed once it has been drawn into the smoothed
                // copy, so only the returned bitmap stays alive.
                retVal.Dispose();
                return smoothBitmap;
            }

            return retVal;
        }

        /// <summary>
        /// Frees the GDI bitmap handle returned by Bitmap.GetHbitmap, which is not released by the
        /// garbage collector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies a GDI+ bitmap into a WPF BitmapSource, then frees the handle and disposes bmp in
        /// the finally block, so the method takes ownership of bmp. A null bmp, which
        /// GetEncodedImageFromByteArray returns when its guard fails, throws at GetHbitmap before
        /// the finally is reached.
        /// </summary>
        private BitmapSource ImageSourceFromBitmap(System.Drawing.Bitmap bmp)
        {
            var handle = bmp.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle, System.IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(handle);
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Builds a Viewbox for a symbol: types 4, 5 and 7 get an Image made from the symbol bytes,
        /// and other types have their bytes converted to a string and passed to GetViewbox. Any
        /// failure returns null, which the batch renderers skip and RenderSymbol reports through
        /// index -100.
        /// </summary>
        private Viewbox CreateViewbox(SymbolInformationDetails symbol, CategoryTypeEnum enType, bool IsNeedThumbnail = false)
        {
            try
            {
                int symbolType = symbol.SymbolType;
                if (symbolType == 5 || symbolType == 7 || symbolType == 4)
                {
                    System.Windows.Controls.Image ImageObject = null;
                    try
                    {
                        // Decoding errors are swallowed so that an unreadable raster symbol
                        // returns null instead of reaching the outer catch and its message box.
                        ImageObject = NetToolKit.NetMisc.GetImageFromBytes(symbol.Data);
                    }
                    catch (Exception)
                    {
                    }

                    if (ImageObject == null)
                        return null;

                    Viewbox vwTest = new Viewbox();
                    vwTest.Child = ImageObject;
                    // Outside thumbnail mode the Viewbox takes the image source's own size; in
                    // thumbnail mode the caller sets the size.
                    if (!IsNeedThumbnail)
                    {
                        vwTest.Width = ImageObject.Source.Width;
                        vwTest.Height = ImageObject.Source.Height;
                    }
                    return vwTest;
                }

                if (enType == CategoryTypeEnum.Enhanced)
                {
                    // Enhanced symbols are parsed while holding a lock on this instance; basic
                    // symbols take the same call without a lock.
                    lock (this)
                    {
                        return NetToolKit.NetMisc.GetViewbox(NetToolKit.NetString.ByteArrayToString(symbol.Data));
                    }
                }

                if (enType == CategoryTypeEnum.Basic)
                {
                    return NetToolKit.NetMisc.GetViewbox(NetToolKit.NetString.ByteArrayToString(symbol.Data));
                }
            }
            catch (Exception ex1)
            {
                // MessageBox.Show blocks until the message is dismissed, so a parse failure pauses
                // rendering before the method returns null.
                MessageBox.Show(ex1.Message.ToString());
            }

            return null;
        }

        /// <summary>
        /// Replaces the components list with SFGroup.CreateGroups for the Viewbox's Canvas child;
        /// an argument that is not a Viewbox leaves everything unchanged.
        /// </summary>
        internal void BindComponents(System.Windows.UIElement wElement)
        {
            if (!(wElement is Viewbox))
                return;

            // The snapshot is a new list, so the Clear below empties only the current list and
            // leaves previousComponents intact.
            previousComponents = GetComponents() == null ? null : new List<SFGroup>(GetComponents());

            if (GetComponents() != null)
            {
                GetComponents().Clear();
            }

            // When the child is not a Canvas, components stays as the now-empty list, or null,
            // which sends the render methods down the brush-list path.
            if (((Viewbox)wElement).Child is Canvas)
            {
                Canvas canvas = (Canvas)((Viewbox)wElement).Child;
                SetComponents(SFGroup.CreateGroups(canvas));
            }
        }

        /// <summary>
        /// Calls AddBorderToGroup on each current component; does nothing when no components have
        /// been bound.
        /// </summary>
        internal void ResetComponents()
        {
            if (GetComponents() == null)
                return;

            SFGroup availableNode;
            int i = 0;
            while (i < GetComponents().Count)
            {
                availableNode = GetComponents()[i];
                availableNode.AddBorderToGroup();
                i++;
            }
        }

        /// <summary>
        /// Recolors every component group's fill and writes a comma-separated tag on its root
        /// Canvas. For an opaque red fc in Solid mode the tag is
        /// "#00000000,#FFFF0000,Solid,0,None".
        /// </summary>
        internal void ApplyFillColor(System.Windows.Media.Color fc, FillColorModeOptions changeFillType)
        {
            string compositeCode;
            if (GetComponents() == null)
                return;

            // Solid and Shaded map to their own names, any other non-default value to Hollow, and
            // the enum's default value to Original; Solid or Shaded are matched first even if one
            // of them is the default.
            if (changeFillType == FillColorModeOptions.Solid)
                compositeCode = "Solid";
            else if (changeFillType == FillColorModeOptions.Shaded)
                compositeCode = "Shaded";
            else if (changeFillType != default(FillColorModeOptions))
                compositeCode = "Hollow";
            else
                compositeCode = "Original";

            int nCount = 0;
            while (nCount < GetComponents().Count)
            {
                // The cast throws InvalidCastException if a group's root is not a Canvas, before
                // that group's color is changed.
                Canvas parentVector = (Canvas)GetComponents()[nCount].GroupRoot;
                GetComponents()[nCount].ChangeGroupColor(fc, changeFillType);

                string tagData = "#00000000," + fc.ToString() + "," + compositeCode + ",0,None";
                parentVector.Tag = tagData;

                nCount++;
            }
        }

        /// <summary>
        /// Applies the transform color to the strokes of every component group; a null components
        /// list makes this a no-op.
        /// </summary>
        internal void ApplyTransformColor(System.Windows.Media.Color fc, FillColorModeOptions changeFillType)
        {
            int nCount;
            if (GetComponents() == null)
                return;

            for (nCount = 0; nCount < GetComponents().Count; nCount++)
            {
                // The discarded cast throws InvalidCastException for a group whose root is not a
                // Canvas, before its stroke is changed.
                _ = (Canvas)GetComponents()[nCount].GroupRoot;

                GetComponents()[nCount].ChangeGroupStrokeColor(fc, changeFillType);
            }
        }

        /// <summary>
        /// Reads symbols from fileBytes without a symbol handle or header read, so the stored
        /// description and count are left unchanged, and renders only the first symbol. An empty or
        /// missing symbol list returns an empty ImageData. A failed render also comes back as an
        /// empty ImageData, because the index that RenderSymbol sets is not returned to the caller.
        /// </summary>
        internal SYROZA.SymbolFactory.API.ImageData GetFirstSymbol(string symbolText, bool IsNeedThumbnail)
        {
            int index;
            SYROZA.SymbolFactory.API.ImageData wsFile;

            index = 0;
            wsFile = new SYROZA.SymbolFactory.API.ImageData();
            EnhancedCategory category = new EnhancedCategory();
            category.CategoryFileData = GetFileBytes();
            category.ReadSymbolData();
            if (category.SymbolsInCategory != null)
            {
                if (category.SymbolsInCategory.Count >= 1)
                {
                    return RenderSymbol(category.SymbolsInCategory[0], IsNeedThumbnail, ref index);
                }
            }

            return wsFile;
        }

        /// <summary>
        /// Renders one symbol and sets index to -100 when it cannot be rendered. Outside thumbnail
        /// mode a Canvas or Path child is fitted into the width by height box; any other child,
        /// including a raster symbol's Image, is rejected. Thumbnail mode uses the configured size
        /// directly.
        /// </summary>
        private SYROZA.SymbolFactory.API.ImageData RenderSymbol(SymbolInformationDetails symbol, bool IsNeedThumbnail, ref int index)
        {
            System.Drawing.Bitmap oBitmap;
            System.Windows.Media.Brush backBrush;
            backBrush = System.Windows.Media.Brushes.Transparent;

            MemoryStream ms = null;
            SYROZA.SymbolFactory.API.ImageData ImageTagData;
            ImageTagData = new SYROZA.SymbolFactory.API.ImageData();
            Viewbox vwTest = CreateViewbox(symbol, CategoryTypeEnum.Enhanced, IsNeedThumbnail);
            if (vwTest == null)
            {
                index = -100;
                return ImageTagData;
            }
            if (!IsNeedThumbnail)
            {
                if (vwTest.Child != null && vwTest.Child.GetType() == typeof(Canvas))
                {
                    System.Drawing.Rectangle currentBoundingBoxGbl = new System.Drawing.Rectangle(0, 0, GetWidth(), GetHeight());
                    // The canvas's declared Width and Height are fitted into the width by height
                    // box; a canvas without an explicit size has NaN there, which Convert.ToInt32
                    // rejects with OverflowException.
                    currentBoundingBoxGbl = NetToolKit.NetRectangle.NetBoundObjectInRect(currentBoundingBoxGbl, Convert.ToInt32(((Canvas)vwTest.Child).Width),
                           Convert.ToInt32(((Canvas)vwTest.Child).Height), IsNeedThumbnail);
                    vwTest.Width = currentBoundingBoxGbl.Width;
                    vwTest.Height = currentBoundingBoxGbl.Height;
                    vwTest.Measure(new System.Windows.Size(currentBoundingBoxGbl.Width, currentBoundingBoxGbl.Height));
                    vwTest.Arrange(new System.Windows.Rect(currentBoundingBoxGbl.X, currentBoundingBoxGbl.Y, currentBoundingBoxGbl.Width, currentBoundingBoxGbl.Height));
                }
                else if (vwTest.Child != null && vwTest.Child.GetType() == typeof(System.Windows.Shapes.Path))
                {
                    System.Drawing.Rectangle currentBoundingBoxGbl = new System.Drawing.Rectangle(0, 0, GetWidth(), GetHeight());
                    // A Path child is sized from the Viewbox's own Width and Height rather than
                    // from the child, and is always fitted with the last argument set to true.
                    currentBoundingBoxGbl = NetToolKit.NetRectangle.NetBoundObjectInRect(currentBoundingBoxGbl, Convert.ToInt32(vwTest.Width),
                           Convert.ToInt32(vwTest.Height), true);
                    vwTest.Width = currentBoundingBoxGbl.Width;
                    vwTest.Height = currentBoundingBoxGbl.Height;
                    vwTest.Measure(new System.Windows.Size(currentBoundingBoxGbl.Width, currentBoundingBoxGbl.Height));
                    vwTest.Arrange(new System.Windows.Rect(currentBoundingBoxGbl.X, currentBoundingBoxGbl.Y, currentBoundingBoxGbl.Width, currentBoundingBoxGbl.Height));
                }
                else
                {
                    index = -100;
                    return ImageTagData;
                }
            }
            else
            {
                vwTest.Height = GetHeight();
                vwTest.Width = GetWidth();
                vwTest.Measure(new System.Windows.Size(GetWidth(), GetHeight()));
                vwTest.Arrange(new System.Windows.Rect(0, 0, GetWidth(), GetHeight()));
            }
            vwTest.UseLayoutRounding = true;
            vwTest.Stretch = System.Windows.Media.Stretch.Uniform;
            vwTest.Tag = symbol.SymbolHandle;

            BindComponents(vwTest);

            // Component fills are recolored first and strokes after, both through the same
            // fillType; Count is never negative, so the null checks alone decide.
            if (!string.IsNullOrEmpty(GetColorText()))
            {
                if (GetComponents() != null)
                {
                    if (GetComponents().Count >= 0)
                    {
                        ApplyFillColor(GetTargetColor(), GetFillType());
                    }
                }
            }

            if (!string.IsNullOrEmpty(GetTransformColorText()))
            {
                if (GetComponents() != null)
                {
                    if (GetComponents().Count >= 0)
                    {
                        ApplyTransformColor(GetTransformColor(), GetFillType());
                    }
                }
            }

            if (symbol.SymbolType != 5 && symbol.SymbolType != 4 && symbol.SymbolType != 7)
            {
                // Without components the brush lists are used instead; stroke brushes are only
                // collected and recolored when a transform color text is set, so other renders
                // leave strokes as drawn.
                if (GetComponents() == null || GetComponents().Count == 0)
                {
                    Canvas canvas = new Canvas();
                    if (vwTest.Child is Canvas)
                    {
                        canvas = (Canvas)vwTest.Child;
                    }

                    CollectFillBrushes(canvas, activeFillBrushes, false);
                    if (vwTest.Child is Canvas)
                    {
                        CollectFillBrushes((Canvas)vwTest.Child, sourceFillBrushes, false);
                    }
                    ApplyColors();

                    if (!string.IsNullOrEmpty(GetTransformColorText()))
                    {
                        CollectStrokeBrushes(canvas, strokeBrushes, false);
                        if (vwTest.Child is Canvas)
                        {
                            CollectStrokeBrushes((Canvas)vwTest.Child, sourceStrokeBrushes, false);
                        }
                        ApplyStrokeColors();
                    }
                }
            }

            if (!string.IsNullOrEmpty(GetBackgroundColor()))
            {
                backBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(GetBackgroundColor());
            }

            vwTest.UpdateLayout();
            // The encoder size comes from the Viewbox's set Width and Height rather than its
            // ActualWidth and ActualHeight, unlike the batch renderers.
            if (symbol.SymbolType == 5 || symbol.SymbolType == 4 || symbol.SymbolType == 7)
            {
                oBitmap = GetEncodedImageFromByteArray(vwTest, symbol.Data,
                    "PNG",
                    new System.Windows.Size((double)vwTest.Width, (double)vwTest.Height),
                    backBrush, true, out ms);
            }
            else
            {
                oBitmap = NetToolKit.NetMisc.GetEncodedImage(vwTest,
                 "PNG",
                 new System.Windows.Size((double)vwTest.Width, (double)vwTest.Height),
                 backBrush, true, out ms);
            }

            // oBitmap is disposed inside ImageSourceFromBitmap, and the BitmapSource is wrapped in
            // an Image only so that getImageBytesFromImage can produce the encoded bytes.
            BitmapSource ImageSource1 = ImageSourceFromBitmap(oBitmap);
            Image IconImageSource = new Image();
            IconImageSource.Source = ImageSource1;

            ImageTagData.SymbolData = NetToolKit.NetMisc.getImageBytesFromImage(IconImageSource);
            ImageTagData.Size = ImageTagData.SymbolData.Length;
            ImageTagData.Description = symbol.SymbolDescription;
            return ImageTagData;
        }


        #endregion

    }

}
