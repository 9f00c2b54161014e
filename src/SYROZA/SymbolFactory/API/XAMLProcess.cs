/*
 * Recolors a XAML element tree toward a single fill color. The constructor stores the raw color
 * string and numeric mode, then SetColor parses them into FillColor and FillColorModeOptions,
 * which GetRecoloredXamlElement reads on every call. That method rewrites Color and Fill
 * attributes in place, trying a Stretch-guarded pass first and recoloring every Fill attribute
 * when that pass changes nothing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using NetToolKit;

namespace SYROZA.SymbolFactory.API
{
    /// <summary>
    /// Declaration order gives these members the values 0 to 3, matching the numeric FillColorMode
    /// cases that SetColor maps.
    /// </summary>
    internal enum FillColorModeOptions
    {
        Original,
        Shaded,
        Solid,
        Hollow

    }
    
    /// <summary>
    /// This class is used to process any xaml related symbols. Request service has been created to allow XAML 
    /// </summary>
    internal class XAMLProcess
    {

        #region Internal Properties ~ Window Properties
        /// <summary>
        /// Fill color mode as a number
        /// </summary>
        internal int FillColorMode { get; set; }
        /// <summary>
        /// Stays at its default, Original, when FillColorMode is outside 0 to 3, because SetColor
        /// then assigns nothing.
        /// </summary>
        internal FillColorModeOptions FillColorModeOptions { get; set; }

        /// <summary>
        /// Accomodates the specified color in its unprocessed/raw form got from the webservice call
        /// </summary>
        internal string FillColorHex { get; set; }
        /// <summary>
        /// Accomodates the specified color in its processed form
        /// </summary>
        internal Color FillColor { get; set; }

        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fillColor"></param>
        /// <param name="fillColorMode"></param>
        internal XAMLProcess(string fillColor, int fillColorMode)
        {
            FillColorHex = fillColor;
            FillColorMode = fillColorMode;
            // SetColor reads both properties, so it must run after they are assigned.
            SetColor();

        }
        /// <summary>
        /// To Get and Process the color specified for coloring XAML file
        /// </summary>
        private void SetColor()
        {
            // With a null or empty string FillColor keeps its default value; ColorConverter throws
            // for a string it cannot parse, so construction fails then.
            if (!string.IsNullOrEmpty(FillColorHex))
            {
                FillColor = (Color)ColorConverter.ConvertFromString(FillColorHex);
            }

            if (FillColorMode >= 0 && FillColorMode < 4)
            {
                switch (FillColorMode)
                {
                    case 0:
                        FillColorModeOptions = FillColorModeOptions.Original;
                        break;
                    case 1:
                        FillColorModeOptions = FillColorModeOptions.Shaded;
                        break;
                    case 2:
                        FillColorModeOptions = FillColorModeOptions.Solid;
                        break;
                    case 3:
                        FillColorModeOptions = FillColorModeOptions.Hollow;
                        break;
                }
            }
        }        
        /// <summary>
        /// To initiate color change for the symbol in XAML file modifies the XAML
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <returns></returns>
        public XElement GetRecoloredXamlElement(XElement xmlFile)
        {
            var groups = xmlFile.Descendants();
            var groupCount = xmlFile.Descendants().Count();
            bool returnValue = false;
            // More than one descendant element selects the two-pass path; a tree with zero or one
            // descendant goes straight to recoloring every Fill attribute.
            if (groupCount > 1)
            {
                foreach (var group in groups)
                {

                    // The path starts with //, so the search runs from the root of the tree rather
                    // than from this descendant, and one iteration covers every element with a
                    // Color attribute.
                    var Gstyle = group.XPathSelectElements("//*[@Color]");
                    foreach (var style in Gstyle)
                    {
                        ChangeColorForGradientsXAML(FillColor, FillColorModeOptions, style);
                    }
                    var Fstyle = group.XPathSelectElements("//*[@Fill]");
                    foreach (var style in Fstyle)
                    {
                        // returnValue becomes true only when at least one element passed the
                        // Stretch test and was recolored.
                        ChangeColorForElementsXAML(FillColor, FillColorModeOptions, style, ref returnValue);
                    }
                    // The break limits the work to a single pass, since the root-based queries
                    // would select the same elements on every iteration.
                    break;
                }
                // If the Stretch-guarded pass changed nothing, every Fill attribute is recolored
                // instead, with values normalized by ProcessFillValue; Color attributes changed
                // above stay changed.
                if (returnValue == false)
                {
                    var style = xmlFile.XPathSelectElements("//*[@Fill]");
                    foreach (var item in style)
                    {
                        ChangeColorForGroupNotFoundXAML(item, FillColorModeOptions, FillColor);
                    }
                }
            }
            else
            {
                var style = xmlFile.XPathSelectElements("//*[@Fill]");
                foreach (var item in style)
                {
                    ChangeColorForGroupNotFoundXAML(item, FillColorModeOptions, FillColor);
                }
            }
            return xmlFile;
        }

        #region GRADIENT TAG

        /// <summary>
        /// Method to Change the color of gradient tag for XAML file
        /// </summary>
        /// <param name="fillColor"></param>
        /// <param name="fillColorMode"></param>
        /// <param name="style"></param>
        private static void ChangeColorForGradientsXAML(Color fillColor, FillColorModeOptions fillColorMode, XElement style)
        {
            if (style.Attribute("Color") != null)
            {
                string styleData = style.Attribute("Color").Value;
                // Any exception in this block is caught and ignored, so a Color value that fails
                // to parse or convert is left as it was.
                try
                {
                    // The Color text is parsed with an explicit en-US culture rather than the
                    // thread's current culture.
                    object colorFrom = new ColorConverter().ConvertFrom(null, new CultureInfo("en-US"), styleData);
                    Color Grad1;
                    // Solid uses GetInterpolatedColor with 1000 as its third argument; Original,
                    // Shaded and Hollow all use GrayscaleToColorGradient.
                    if (FillColorModeOptions.Solid == fillColorMode)
                    {
                        Grad1 = NetColorSL.GetInterpolatedColor((Color)colorFrom, fillColor, 1000);
                    }
                    else
                    {
                        Grad1 = NetColorSL.GrayscaleToColorGradient((Color)colorFrom, fillColor);
                    }
                    // Color.ToString writes the result back as a hex string that ColorConverter
                    // can parse again.
                    style.Attribute("Color").Value = Grad1.ToString();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Change Color Methods

        #region Should contain only Solid,Shaded
        //Change Color for objects in XAML which are within Group tag
        private static void ChangeColorForElementsXAML(Color fillColor, FillColorModeOptions fillColorMode, XElement Fstyle, ref bool returnValue)
        {
            // Only elements named LinearGradientBrush fail this test; any other element name,
            // RadialGradientBrush included, goes on to the attribute checks.
            if (Fstyle.Name.LocalName != "LinearGradientBrush" || Fstyle.Name.LocalName == "RadialGradientBrush")
            {
                // Stretch only has to contain Fill, so Fill and UniformToFill both qualify; a Fill
                // of exactly none is skipped, and a Fill that does not parse throws to the caller.
                if (Fstyle.Attribute("Fill") != null && Fstyle.Attribute("Stretch") != null && Fstyle.Attribute("Stretch").Value.Contains("Fill") && Fstyle.Attribute("Fill").Value != "none")
                {
                    var styleValue = Fstyle.Attribute("Fill").Value;
                    Color Grad1;
                    if (FillColorModeOptions.Solid == fillColorMode)
                    {
                        Grad1 = NetColorSL.GetInterpolatedColor((Color)ColorConverter.ConvertFromString(styleValue), fillColor, 1000);
                    }
                    else
                    {
                        Grad1 = NetColorSL.GrayscaleToColorGradient((Color)ColorConverter.ConvertFromString(styleValue), fillColor);
                    }
                    Fstyle.Attribute("Fill").Value = Grad1.ToString();
                    returnValue = true;
                }
            }
        }

        //Change Color for objects in XAML which are not within Group tag
        private void ChangeColorForGroupNotFoundXAML(XElement style, FillColorModeOptions fillColorMode, Color fillColor)
        {
            if (style.Attribute("Fill") != null)
            {
                // Any Fill containing none, such as none or fill:none, is skipped; this is a
                // substring test, not equality.
                if (!style.Attribute("Fill").Value.Contains("none"))
                {
                    var styleValue = ProcessFillValue(style.Attribute("Fill").Value);
                    Color Grad;
                    if (FillColorModeOptions.Solid == fillColorMode)
                    {
                        Grad = NetColorSL.GetInterpolatedColor((Color)ColorConverter.ConvertFromString(styleValue), fillColor, 1000);
                    }
                    else
                    {
                        Grad = NetColorSL.GrayscaleToColorGradient((Color)ColorConverter.ConvertFromString(styleValue), fillColor);
                    }
                    style.Attribute("Fill").Value = Grad.ToString();
                }
            }
        }
        #endregion

        #endregion

        #region Methods To Process Style Elements

        private string ProcessFillValue(string StyleValue)
        {
            string tmpstyle = string.Empty;
            if (StyleValue.Contains(";"))
            {
                // For fill:#abc;stroke:red the first segment fill:#abc gives #abc; that first
                // segment must contain a colon or index 1 throws.
                tmpstyle = StyleValue.Split(';')[0].Split(':')[1];
            }
            else if (StyleValue.Contains(":"))
            {
                // For fill:#123456 this yields #123456; with several colons only the text between
                // the first and second is kept.
                tmpstyle = StyleValue.Split(':')[1];
            }
            else
            {
                tmpstyle = StyleValue;
            }
            string newStyle = string.Empty;
            // A four-character value such as "#abc" becomes "#aabbcc"; each digit is doubled.
            if (tmpstyle.Length == 4)
            {
                string strBA = tmpstyle.Substring(1, 3);
                newStyle = "#" + string.Concat(strBA.Select(digit => new string(digit, 2)));
            }
            else if (tmpstyle.Length == 7)
            {
                // A six-digit value gets an opaque alpha prefix, so #12ab34 becomes #FF12ab34.
                string strBA = tmpstyle.Replace("#", "");
                newStyle = "#FF" + strBA;
            }
            else
            {
                // Other lengths, such as a named color like Red or an eight-digit #AARRGGBB value,
                // pass through unchanged.
                newStyle = tmpstyle;
            }
            return newStyle;
        }
        #endregion
    }
}
