using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// A video or sound file played by a MyMediaBox; its PlayItem draws the box every frame.
    /// </summary>
    public class MediaFileItem : FileItemBase
    {
        protected MyMediaBox media_box;

        public override Control Open()
        {
            media_box = new MyMediaBox();
            return media_box;
        }

        /// <summary>
        /// Loads the file from its start and plays it; a file that cannot be played leaves the box
        /// stopped.
        /// </summary>
        public override bool Load()
        {
            if (media_box == null)
                return false;
            media_box.Stop();
            media_box.Load(FileName);
            if (media_box.bStop)
                return false;
            media_box.Play();
            return true;
        }

        /// <summary>
        /// The files the DirectShow stand-in can read: RIFF AVI and WAVE.
        /// </summary>
        public static string Ext()
        {
            return "*.avi;*.wav";
        }
    }
}
