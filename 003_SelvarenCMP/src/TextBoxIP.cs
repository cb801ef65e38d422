using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Selvaren.CMP
{
    /// <summary>
    /// A TextBox for a dotted IPv4 address; red while the text is not one.
    /// </summary>
    public class TextBoxIP : TextBox
    {
        private bool isValid;

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                BackColor = value ? Color.White : Color.Red;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            string[] parts = Text.Split('.');
            IsValid = parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(c => c >= '0' && c <= '9') && int.Parse(p) <= 255);
            base.OnTextChanged(e);
        }
    }
}
