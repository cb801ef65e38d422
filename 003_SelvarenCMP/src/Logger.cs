/*
 * ListBox showing white text on black, with a right-click menu whose single Clear item empties it;
 * Log puts each new line at the top, so the newest is shown first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;

namespace Selvaren.CMP
{
    public class Logger : ListBox
    {
        private ContextMenu contextMenu = new ContextMenu();
        public Logger()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            // The menu is built once here and reused on every right-click.
            MenuItem item = new MenuItem();
            item.Text = "Clear";
            item.Click += new EventHandler(click);
            contextMenu.MenuItems.Add(item);
            MouseDown += new System.Windows.Forms.MouseEventHandler(mouseDown);
        }
        void mouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only right-button presses open the menu, at the pointer's position.
            if (e.Button == MouseButtons.Right)
            {
                contextMenu.Show(this, e.Location);
            }
        }
        void click(object sender, EventArgs e)
        {
            Clear();
        }
        public void Log(string text)
        {
            Items.Insert(0, text);
        }
        public void Clear()
        {
            Items.Clear();
        }
    }
}
