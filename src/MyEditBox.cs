/*
 * Text box that writes its text to every data binding on each non-empty change, ignoring any
 * exception thrown by the write.
 */
using System;
using System.Windows.Forms;

namespace CallaFen
{
    public class MyEditBox : TextBox
    {
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (Text.Equals(string.Empty))
            {
                return;
            }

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
