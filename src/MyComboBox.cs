/*
 * Combo box that writes every data binding before SelectedValueChanged handlers run, so they see
 * the updated source.
 */
using System;
using System.Windows.Forms;

namespace CallaFen
{
    public class MyComboBox :ComboBox
    {
        protected override void OnSelectedValueChanged(EventArgs e)
        {
            foreach (Binding b in DataBindings)
            {
                b.WriteValue();
            } 
            base.OnSelectedValueChanged(e);
        }

    }
}
