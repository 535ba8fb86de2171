using System;
using System.Drawing;
using System.Xml.Serialization;

namespace GUICore
{
    /// <summary>
    /// A serializable version of System.Drawing.Color.
    /// 
    /// Strips serialization from the Color struct, and provides implicit conversion to simplify usage with code.
    /// Supports alpha transparency.
    /// Supports web colour strings with alpha transparency on setting
    /// </summary>
    public class XmlColor
    {
        private Color color_ = Color.Black;

        public XmlColor() { }

        public XmlColor(Color c)
        {
            color_ = c;
        }

        public Color ToColor()
        {
            return color_;
        }

        public void FromColor(Color c)
        {
            color_ = c;
        }

        public static implicit operator Color(XmlColor x)
        {
            return x.ToColor();
        }

        public static implicit operator XmlColor(Color c)
        {
            return new XmlColor(c);
        }

        /// <summary>
        /// Attribute order does not matter when loading: Web reuses the current Alpha, and Alpha
        /// keeps the current RGB. Example: Alpha 128 with Web "#FF0000" gives ARGB 128,255,0,0. An
        /// unparsable string gives opaque black.
        /// </summary>
        [XmlAttribute]
        public string Web
        {
            get { return ColorTranslator.ToHtml(color_); }
            set
            {
                try
                {
                    if (Alpha == 255)
                        color_ = ColorTranslator.FromHtml(value);
                    else
                        color_ = Color.FromArgb(Alpha, ColorTranslator.FromHtml(value));
                }
                catch (Exception) { color_ = Color.Black; }
            }
        }

        [XmlAttribute]
        public byte Alpha
        {
            get { return color_.A; }
            set
            {
                // Skipping an unchanged value keeps a named colour named, so Web still writes its
                // name.
                if (value != color_.A)
                    color_ = Color.FromArgb(value, color_);
            }
        }

        /// <summary>
        /// Opaque colours omit Alpha; a missing attribute leaves alpha at 255.
        /// </summary>
        public bool ShouldSerializeAlpha()
        {
            return Alpha < 255;
        }
    }
}
