/*
 * Starts the main window with the given settings and each path turned into a play item; the
 * settings sit in a static field, so the tests here run one at a time.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CallaFen.Tests
{
    /// <summary>
    /// Starts the program's windows as Program.Main does, with the given settings and items.
    /// </summary>
    public static class TestLed
    {
        public static MainForm Start(LspConfig cfg, params string[] items)
        {
            MainForm.lspcfg = cfg;
            MainForm main_form = new MainForm();
            PlayItem[] list = new PlayItem[items.Length];
            for (int i = 0; i < items.Length; ++i)
            {
                list[i] = Program.MakeItem(main_form.led_window, items[i]);
            }
            main_form.led_window.AddItems(list);
            main_form.Show();
            // Lets the shown form handle its queued messages before the caller reads it.
            Application.DoEvents();
            return main_form;
        }
    }
}
