/*
 * TextBox that accepts only typed digits and backspace, and exposes an Error flag whose setter
 * turns the background red-orange or white.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BrivoRia.Class
{
    public class TextBoxNumber : TextBox
    {
        Color errorColor = Color.FromArgb(255, 035, 000);
        bool error;
        public bool Error
        {
            get { return error; }
            private set
            {
                error = value;
                if (error)
                {
                    BackColor = errorColor;
                }
                else
                {
                    BackColor = Color.White;
                }
            }
        }
        public TextBoxNumber()
            : base()
        {
        }
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // (char)8 is backspace, so deleting still works; any other key is marked Handled,
            // which stops the TextBox from inserting it.
            if ((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == (char)8)
            {
                base.OnKeyPress(e);
            }
            else
            {
                e.Handled = true;
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
    }
}
