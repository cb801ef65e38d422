/*
 * A window that, once loaded, asks each scale in WorkstationList for its PLU list. It adds one
 * grid row per received product, with the scale's address first. A read that does not return OK
 * also adds a row holding that scale's address and the result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Selvaren.Net;

namespace BrivoRia.Forms
{
    /// <summary>
    /// Reads the PLU list of each given scale and shows it.
    /// </summary>
    public class frmPluList : Form
    {
        private readonly ListView lvPlus = new ListView();

        public IList<Workstation> WorkstationList { get; set; }

        public frmPluList()
        {
            lvPlus.View = View.Details;
            lvPlus.FullRowSelect = true;
            lvPlus.Dock = DockStyle.Fill;
            foreach (string column in new[] { "IP Address", "Memory", "Id", "Name", "Barcode", "Price" })
                lvPlus.Columns.Add(column, 90);
            Controls.Add(lvPlus);
            ClientSize = new System.Drawing.Size(560, 300);
            StartPosition = FormStartPosition.CenterParent;
            Text = "PLU";
            // Reading waits for Load, so WorkstationList can be set after construction and before
            // the form is shown.
            Load += (sender, e) => ReadPlus();
        }

        private void ReadPlus()
        {
            // Scales are read one after another on the UI thread, so the window stays empty until
            // every scale has answered.
            foreach (Workstation ws in WorkstationList)
            {
                // The count is not used; rows come from ReceivedPLUList after the call. Products
                // found there are listed even when the result is not OK.
                CommandResult result = ws.GetPLUList(out int count);
                foreach (var plu in ws.ReceivedPLUList)
                    lvPlus.Items.Add(new ListViewItem(new[] { ws.IPAddress, plu.memory.ToString(), plu.prod_id.ToString(), plu.name, plu.barcode, plu.price.ToString() }));
                if (result != CommandResult.OK)
                    lvPlus.Items.Add(new ListViewItem(new[] { ws.IPAddress, result.ToString() }));
            }
        }
    }
}
