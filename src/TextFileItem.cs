/*
 * Shows a .txt or .rtf file in a multiline MyTextBox. Open must come before Load, since Load does
 * nothing without the box. Load reads RTF as is, and plain text with this item's color and font
 * and the parent's background. It then resets paging and sends the effect to the parent. TextColor
 * and TextFont changes are applied to a live box and followed by SaveImage and a refresh of the
 * parent's parent. Both are serialized as attributes, the color as an HTML string.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;

namespace CallaFen
{
    public class TextFileItem : FileItemBase
    {
		protected MyTextBox text_box;

		// keep the matchted set @jigsaw.text.color <-> instance.xml.text_color
		protected Color _TextColor;

		// keep the matchted set @jigsaw.text.font	 <-> instance.xml.text_font
        protected string _TextFont = ZjStr.str_Songti12;

		/// <summary>
		/// The color is set through the property while text_box is still null, so nothing is
		/// redrawn.
		/// </summary>
		public TextFileItem()
		{
			TextColor = Color.White;
		}

        public override Control Open()
        {
            text_box = new MyTextBox();
            text_box.bMultiline = true;
            text_box.bNoSpace = false;
            return text_box;
        }

        /// <summary>
        /// Tries up to three times, 100 ms apart, when reading throws IOException, and returns
        /// false if the third try also fails. It returns true when there is no box or no file.
        /// </summary>
        public override bool Load()
        {
			bool bRet = true;
			int retrycount = 0;
			do
            {
                try
                {
                    bRet = true;
                    if (text_box != null && File.Exists(FileName))
                    {
                        // 载入内容
                        if (Path.GetExtension(FileName).ToLower() == ".rtf")
                        {
                            text_box.LoadFile(FileName, RichTextBoxStreamType.RichText);
                        }
                        else
                        {
                            //用TextFileItem.TextColor/Font设置
                            text_box.LoadFile(FileName, RichTextBoxStreamType.PlainText);
                            text_box.BackColor = _parent.BgColor;
                            text_box.ForeColor = _TextColor;
                            text_box.Font = GetFont(_TextFont);
                        }
                        text_box.ResetPos();
                        _parent.SetEffect(_EffectName, EffectSeconds());
                    }
                }
                catch (IOException)
                {
                    bRet = false;
                    ++retrycount;
                    // "file:///%PP_ROOT_DIR%/textbox_temp/out_ch.rtf" 文件被锁定了.
                    // 临时出现不能用，所以要重试
                    System.Threading.Thread.Sleep(100);
                }
            } while (!bRet && retrycount < 3);
			return bRet;
        }

        public static string Ext()
        {
            return "*.txt;*.rtf";
        }

        public static string Describe()
        {
            return ZjStr.str_FileFilter_Text;
        }

        [XmlIgnore]
        public Color TextColor
        {
            get { return _TextColor; }
            set
            {
                _TextColor = value;

                //保存点击颜色
                if (text_box != null && Path.GetExtension(FileName).ToLower() != ".rtf")//非RTF格式
                {
                    text_box.ForeColor = _TextColor;
                    _parent.SaveImage();
                    _parent.GetParent().Refresh();
                }
            }
        }

        //序列化文字控件的颜色
        [XmlAttribute("TextColor")]
        public string TextColorHtml
        {
            // A color made with FromArgb(255, 0, 0) is written as #FF0000. The setter writes the
            // field directly, so deserializing causes no redraw.
            get { return ColorTranslator.ToHtml(_TextColor); }
            set { _TextColor = ColorTranslator.FromHtml(value); }
        }

        [XmlAttribute]
        public string TextFont
        {
            get { return _TextFont; }
            set
            {
                _TextFont = value;
                if (text_box != null)
                {
                    if (Path.GetExtension(FileName).ToLower() != ".rtf")//非RTF格式
                        text_box.Font = GetFont(_TextFont);
					// The color is taken from the font entry even for RTF files, where the
					// TextColor setter then leaves the box alone.
					TextColor = GetFontColor(_TextFont);
                    
                    //保存点击字体
                    _parent.SaveImage();
                    _parent.GetParent().Refresh();
                }
            }
        }
    }
}
