/*
 * Shows a borderless wait box that fills with one bordered, centred label and centres itself over
 * its owner when loaded. Setting Text changes that label's text.
 */
using System;
using System.Windows.Forms;

namespace BrivoRia.Forms
{
	public class frmProgress
		: Form
	{
		private System.ComponentModel.IContainer components;
		private Label label1;

		/// <summary>
		/// Hides Form.Text with a setter only, so inside this class the designer's Text assignment
		/// also goes to the label.
		/// </summary>
		public string Text
		{
			set
			{
				label1.Text = value;
			}
		}

		public frmProgress()
		{
			InitializeComponent();
		}

		private void frmProgress_Load(object sender, EventArgs e)
		{
			// Owner must be set before the form loads, because it is read directly. Example:
			// Owner.Left 100 and Owner.Width 500 give Left = 100 + (500 - 207) / 2 = 246, using
			// integer division.
			Left = Owner.Left + (Owner.Width - Width) / 2;
			Top = Owner.Top + (Owner.Height - Height) / 2;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			SuspendLayout();
			label1.BorderStyle = BorderStyle.FixedSingle;
			label1.Dock = DockStyle.Fill;
			label1.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			label1.Location = new System.Drawing.Point(0, 0);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(207, 90);
			label1.TabIndex = 0;
			label1.Text = "Lütfen Bekleyiniz ...";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(207, 90);
			Controls.Add(label1);
			FormBorderStyle = FormBorderStyle.None;
			Name = "frmProgress";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Lütfen Bekleyiniz !";
			Load += new EventHandler(frmProgress_Load);
			ResumeLayout(false);
		}

	}
}
