/*
 * Check box that writes its checked state to every data binding before CheckedChanged handlers
 * run, so they see the updated source.
 */
using System;
using System.Windows.Forms;

namespace CallaFen
{
    public class MyCheckBox : CheckBox
    {
        protected override void OnCheckedChanged(EventArgs e)
        {
            foreach (Binding b in DataBindings)
            {
                b.WriteValue();
            } 
            base.OnCheckedChanged(e);
        }
    }
}
