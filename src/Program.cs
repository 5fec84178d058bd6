/*
 * Builds the play list from the command line and starts the user interface. Main loads lspcfg.xml
 * from the program's folder into MainForm.lspcfg before the form is created. It then turns each
 * argument into a PlayItem through MakeItem, hands them all at once to the form's LED window, and
 * runs the message loop. MakeItem tests the prefixes first, then an existing file whose extension
 * some type in FileItemTypes claims, and otherwise shows the argument itself as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace CallaFen
{
    static class Program
    {
        /// <summary>
        /// The file items; each takes the extensions its Ext() lists.
        /// </summary>
        static readonly Type[] FileItemTypes = new Type[] {
            typeof(TextFileItem), typeof(ImageFileItem), typeof(MediaFileItem),
            typeof(WordFileItem), typeof(FlashFileItem), typeof(PptFileItem)
        };

        /// <summary>
        /// CallaFen.exe ITEM...: a file, screen:X,Y,W,H, window:TITLE, seamless:TEXT
        /// (a text that scrolls round without a gap), or a text to show.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            MainForm.lspcfg = LspConfig.Load(Path.Combine(Application.StartupPath, "lspcfg.xml"));
            MainForm main_form = new MainForm();
            List<PlayItem> items = new List<PlayItem>();
            foreach (string arg in args)
            {
                items.Add(MakeItem(main_form.led_window, arg));
            }
            main_form.led_window.AddItems(items.ToArray());
            Application.Run(main_form);
        }

        public static PlayItem MakeItem(LEDWindow led, string arg)
        {
            // The prefixes are tested before the file check, so an argument starting with
            // "screen:" or "window:" is never opened as a file, even if a file of that name
            // exists.
            if (arg.StartsWith("screen:") || arg.StartsWith("window:"))
            {
                return new LspCopyBox(led, arg);
            }
            if (arg.StartsWith("seamless:"))
            {
                TextItemItem text = new TextItemItem(arg.Substring("seamless:".Length));
                text.NoSpace = true;
                return new PlayItem(led, text);
            }
            // An existing file whose extension no listed type claims falls through, and its path
            // is shown as plain text.
            if (File.Exists(arg))
            {
                FileItemBase file = MakeFileItem(arg);
                if (file != null)
                {
                    return new PlayItem(led, file);
                }
            }
            return new PlayItem(led, new TextItemItem(arg));
        }

        static FileItemBase MakeFileItem(string fileName)
        {
            // Example: "Clip.DOCX" gives "*.docx", which matches an entry of "*.doc;*.docx" split
            // at ';'. Types are tried in FileItemTypes order, and the first that lists the
            // extension wins.
            string ext = "*" + Path.GetExtension(fileName).ToLower();
            foreach (Type type in FileItemTypes)
            {
                // Each listed type must declare a public static Ext() with no parameters; it is
                // found and called by reflection, with no instance.
                string exts = (string)type.GetMethod("Ext").Invoke(null, null);
                if (Array.IndexOf(exts.Split(';'), ext) >= 0)
                {
                    FileItemBase file = (FileItemBase)Activator.CreateInstance(type);
                    // The path is made absolute here, resolved against the current directory at
                    // the time of the call.
                    file.FileName = Path.GetFullPath(fileName);
                    return file;
                }
            }
            return null;
        }
    }
}
