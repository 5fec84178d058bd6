using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CallaFen
{
    public class ImageFileItem : FileItemBase
    {
        /// <summary>
        /// True while the item keeps the options it was created with; EffectItem clears it when
        /// one of them is changed.
        /// </summary>
        public bool sameOpt;

        protected MyImageBox image_box;
        protected Bitmap image;

        public ImageFileItem()
        {
            sameOpt = true;
        }

        /// <summary>
        /// A picture file shown in a MyImageBox.
        /// </summary>
        public override Control Open()
        {
            image_box = new MyImageBox();
            return image_box;
        }

        /// <summary>
        /// Loads a copy of the picture, so the file stays unlocked, tiled at its own size (平铺,
        /// the box's DisplayMode).
        /// </summary>
        public override bool Load()
        {
            if (image_box == null || !File.Exists(FileName))
            {
                return false;
            }
            Bitmap old = image;
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (Image img = Image.FromStream(fs))
            {
                image = new Bitmap(img);
            }
            image_box.BackColor = _parent.BgColor;
            image_box.BackgroundImageLayout = ImageLayout.Tile;
            image_box.BackgroundImage = image;
            if (old != null)
            {
                old.Dispose();
            }
            return true;
        }

        public static string Ext()
        {
            return "*.bmp;*.jpg;*.jpeg;*.png;*.gif";
        }
    }
}
