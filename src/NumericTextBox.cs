/*
 * Text box in which only digits, '.' and backspace can be typed; any other key press is marked
 * handled and dropped.
 */
using System.Windows.Forms;

namespace CallaFen
{
    public  class NumericTextBox :LyTextBox 
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if((e.KeyChar=='.')||(e.KeyChar==8)||( (e.KeyChar>=48)&&(e.KeyChar<=57)))
                e.Handled=false;
            else 
                e.Handled=true ;
            base.OnKeyPress(e);
        }
       }
}
