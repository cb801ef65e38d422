/*
 * Lists the scales stored through DataAccess. LoadScales clears the grid and refills it from
 * ReadWorkstations on load and after every add or delete, and it stores each row's id in its Tag
 * so delete can pass it back. Adding opens frmScaleInfo modally and reloads only when that dialog
 * returns OK.
 */
using System;
using System.Windows.Forms;
using Selvaren.Service.Common;

namespace BrivoRia.Forms
{
    /// <summary>
    /// The scale nodes stored in the database: lists them, adds one through frmScaleInfo and
    /// deletes the one chosen.
    /// </summary>
    public class frmScaleList : Form
    {
        internal readonly ListView lvScales = new ListView();
        private readonly Button btnAdd = new Button();
        private readonly Button btnDelete = new Button();

        public frmScaleList()
        {
            lvScales.View = View.Details;
            lvScales.FullRowSelect = true;
            // Only one row can be selected, since delete acts on SelectedItems[0] alone.
            lvScales.MultiSelect = false;
            // Keeps the chosen row highlighted after focus moves to the buttons.
            lvScales.HideSelection = false;
            lvScales.Dock = DockStyle.Fill;
            lvScales.Columns.Add("Id", 60);
            lvScales.Columns.Add("IP Address", 160);
            lvScales.Columns.Add("Port", 80);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            btnAdd.Name = "btnAdd";
            btnAdd.Text = "+";
            btnDelete.Name = "btnDelete";
            btnDelete.Text = "-";
            btnAdd.Click += btnAdd_Click;
            btnDelete.Click += btnDelete_Click;
            buttons.Controls.Add(btnAdd);
            buttons.Controls.Add(btnDelete);
            Controls.Add(lvScales);
            // The panel is added after the list, so it is docked to the bottom first and the Fill
            // list takes only the space above it.
            Controls.Add(buttons);
            ClientSize = new System.Drawing.Size(320, 240);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Scales";
            Load += (sender, e) => LoadScales();
        }

        internal void LoadScales()
        {
            lvScales.Items.Clear();
            foreach (var node in DataAccess.ReadWorkstations())
            {
                // Item1 is the id, Item2 the address and Item3 the port, matching the column order
                // set in the constructor.
                var item = new ListViewItem(new[] { node.Item1.ToString(), node.Item2, node.Item3.ToString() });
                // Delete casts this Tag back to int, so every row must carry its id here.
                item.Tag = node.Item1;
                lvScales.Items.Add(item);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            using (var f = new frmScaleInfo())
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                    LoadScales();
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (lvScales.SelectedItems.Count == 0)
                return;
            // After deleting by stored id, the grid is reloaded instead of just dropping the row,
            // so it shows what the database now holds.
            DataAccess.DeleteWorkstation((int)lvScales.SelectedItems[0].Tag);
            LoadScales();
        }
    }
}
