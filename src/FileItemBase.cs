/*
 * Adds FileName and overridable Open and Load hooks (null and true by default) to EffectItem; the
 * XmlInclude list lets XmlSerializer handle the derived item types through this base.
 */
using System.Xml.Serialization;
using System.Windows.Forms;

namespace CallaFen
{
    [XmlInclude(typeof(WordFileItem))]
    [XmlInclude(typeof(ImageFileItem))]
    [XmlInclude(typeof(MediaFileItem))]
    [XmlInclude(typeof(TextFileItem))]

    [XmlInclude(typeof(FlashFileItem))]
    [XmlInclude(typeof(PptFileItem))]
    public class FileItemBase : EffectItem
    {
        public string FileName { set; get; }

        public virtual Control Open()
        {
            return null;
        }

        public virtual bool Load()
        {
            return true;
        }
    }
}
