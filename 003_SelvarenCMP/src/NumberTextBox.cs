/*
 * Text box that takes only typed digits and Backspace, and reads its text as an int.
 */
using System;
using System.Windows.Forms;

namespace Selvaren.CMP
{
    public class NumberTextBox : TextBox
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if ((e.KeyChar >= '0'  & e.KeyChar <= '9') | e.KeyChar == (char)Keys.Back)
                base.OnKeyPress(e);
            else
                e.Handled = true;
        }
        public int NumberValue{
            get{
                // Empty text is rewritten to "0" by this getter, so the box then shows 0.
                if (this.Text == string.Empty)
                    this.Text = "0";
                return Convert.ToInt32(Text);
            }
        }

    }
}
