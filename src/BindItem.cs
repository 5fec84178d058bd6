using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace CallaFen
{
    /// <summary>
    /// Base of the items whose values the editing controls bind to.
    /// </summary>
    public class BindItem
    {
        public enum State
        {
            Idle,
            Looping
        }

        [XmlIgnore]
        public State state = State.Idle;

        /// <summary>
        /// A font string is "family,size,style,colour", for example "宋体,12,Regular,White"; the
        /// style and the colour may be left out (Regular, White).
        /// </summary>
        public static Font GetFont(string str)
        {
            string[] parts = str.Split(',');
            float size = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 12f;
            FontStyle style = parts.Length > 2 ? (FontStyle)Enum.Parse(typeof(FontStyle), parts[2]) : FontStyle.Regular;
            return new Font(parts[0], size, style);
        }

        public static Color GetFontColor(string str)
        {
            string[] parts = str.Split(',');
            return parts.Length > 3 ? ColorTranslator.FromHtml(parts[3]) : Color.White;
        }
    }
}
