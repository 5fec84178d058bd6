/*
 * Text box that writes its text to every data binding on each change, so the bound source updates
 * while typing instead of on validation.
 */
using System;
using System.Windows.Forms;

namespace CallaFen
{
    public   class LyTextBox :TextBox
    {
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Empty text is not written, so clearing the box leaves the bound value as it was.
            if (Text.Equals(string.Empty))
            {
                return;
            }

            // Exceptions from WriteValue, such as text that cannot be converted, are ignored so
            // typing can continue.
            try
            {
                foreach (Binding b in DataBindings)
                {
                    b.WriteValue();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
