/*
 * A read-only, word-wrapped window that shows one log text in full. Callers set LogText before
 * showing the window, and LogText reads and writes the text box directly.
 */
using System.Windows.Forms;

namespace BrivoRia.Forms
{
    /// <summary>
    /// Shows one log line in full.
    /// </summary>
    public class frmShowLog : Form
    {
        private readonly TextBox txtLog = new TextBox();

        public string LogText
        {
            get { return txtLog.Text; }
            set { txtLog.Text = value; }
        }

        public frmShowLog()
        {
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.WordWrap = true;
            // There is only a vertical bar, because word wrap keeps lines from running wider than
            // the box.
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Dock = DockStyle.Fill;
            Controls.Add(txtLog);
            ClientSize = new System.Drawing.Size(480, 160);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Log";
        }
    }
}
