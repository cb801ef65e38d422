/*
 * TextBox subclass whose constructor and lost-focus handler only pass through to the base TextBox
 * behaviour.
 */
using System;
using System.Windows.Forms;

namespace BrivoRia.Class
{
    public class TextBoxEx : TextBox
    {
        public TextBoxEx()
            : base()
        {
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
        }
    }
}
