/*
 * Collects a workstation ID, IP address and port, then registers them through
 * DataAccess.AddWorkstation. The dialog closes with OK only when that call returns true; callers
 * then read Id, IPAddress and Port.
 */
using System;
using System.Windows.Forms;
using Selvaren.CMP;
using Selvaren.Service.Common;

namespace BrivoRia.Forms
{
	public class frmScaleInfo
		: Form
	{
		int _id;
		int _port;
		string _ipAddress;

		private System.ComponentModel.IContainer components;
		private Panel panel1;
		private Button btnOk;
		private Button btnCancel;
		private NumberTextBox txtPort;
		private TextBoxIP txtIp;
		private Label lblPort;
		private Label lblIp;
		private NumberTextBox txtId;
		private Label lblId;

		public frmScaleInfo()
		{
			InitializeComponent();
		}

		private void frmScaleInfo_Load(object sender, EventArgs e)
		{
            txtIp.TextChanged += new EventHandler(txtIp_TextChanged);
			txtPort.TextChanged += new EventHandler(txtPort_TextChanged);
			// Wired here in addition to the designer's empty button1_Click handler. The designer
			// starts btnOk disabled.
			btnOk.Click += new EventHandler(btnOk_Click);
		}

		private void txtPort_TextChanged(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		/// <summary>
		/// Enables OK only when the IP box reports valid and the port is above 10. A port of 10
		/// stays disabled and 11 enables. The ID box does not affect this.
		/// </summary>
		private void UpdateOkButton()
		{
			if (txtIp.IsValid &&
				txtPort.NumberValue > 10)
				btnOk.Enabled = true;
			else
				btnOk.Enabled = false;
		}

        private void txtIp_TextChanged(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// ID is checked only here. An empty box shows a message and leaves the dialog open.
			if ((txtIp.TextLength == 0) || (txtPort.TextLength == 0) || (txtId.TextLength == 0))
				MessageBox.Show("Tüm Değerler Girilmelidir !");
			else
			{
				IPAddress = txtIp.Text;
				Port = txtPort.NumberValue;
				Id = txtId.NumberValue;
				// Values are stored before the call. If it returns false, they stay set,
				// DialogResult is untouched and the form stays open.
				if (DataAccess.AddWorkstation(Id, IPAddress, Port))
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		public string IPAddress
		{
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		private void button1_Click(object sender, EventArgs e)
		{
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
			panel1 = new Panel();
			btnOk = new Button();
			btnCancel = new Button();
			txtPort = new NumberTextBox();
			txtIp = new TextBoxIP();
			lblPort = new Label();
			lblIp = new Label();
			txtId = new NumberTextBox();
			lblId = new Label();
			panel1.SuspendLayout();
			SuspendLayout();
			panel1.BackColor = System.Drawing.Color.White;
			panel1.Controls.Add(btnOk);
			panel1.Controls.Add(btnCancel);
			panel1.Dock = DockStyle.Bottom;
			panel1.Location = new System.Drawing.Point(0, 152);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(328, 44);
			panel1.TabIndex = 1;
			btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnOk.Enabled = false;
			btnOk.Image = BrivoRia.Properties.Resources.accept;
			btnOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnOk.Location = new System.Drawing.Point(223, 10);
			btnOk.Margin = new Padding(1);
			btnOk.Name = "btnOk";
			btnOk.Size = new System.Drawing.Size(95, 24);
			btnOk.TabIndex = 0;
			btnOk.Text = "Tamam";
			btnOk.UseVisualStyleBackColor = true;
			btnOk.Click += new EventHandler(button1_Click);
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Image = BrivoRia.Properties.Resources.cancel;
			btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnCancel.Location = new System.Drawing.Point(126, 10);
			btnCancel.Margin = new Padding(1);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(95, 24);
			btnCancel.TabIndex = 1;
			btnCancel.Text = "İptal";
			btnCancel.UseVisualStyleBackColor = true;
			txtPort.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			txtPort.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			txtPort.ForeColor = System.Drawing.Color.Black;
			txtPort.Location = new System.Drawing.Point(81, 93);
			txtPort.Name = "txtPort";
			txtPort.Size = new System.Drawing.Size(58, 24);
			txtPort.TabIndex = 7;
			txtPort.Text = "0";
			txtIp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			txtIp.BackColor = System.Drawing.Color.Red;
			txtIp.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			txtIp.ForeColor = System.Drawing.Color.Black;
			txtIp.IsValid = false;
			txtIp.Location = new System.Drawing.Point(81, 63);
			txtIp.Name = "txtIp";
			txtIp.Size = new System.Drawing.Size(204, 24);
			txtIp.TabIndex = 6;
			lblPort.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			lblPort.AutoSize = true;
			lblPort.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			lblPort.ForeColor = System.Drawing.Color.Black;
			lblPort.Location = new System.Drawing.Point(41, 96);
			lblPort.Name = "lblPort";
			lblPort.Size = new System.Drawing.Size(34, 17);
			lblPort.TabIndex = 9;
			lblPort.Text = "Port";
			lblIp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			lblIp.AutoSize = true;
			lblIp.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			lblIp.ForeColor = System.Drawing.Color.Black;
			lblIp.Location = new System.Drawing.Point(41, 66);
			lblIp.Name = "lblIp";
			lblIp.Size = new System.Drawing.Size(20, 17);
			lblIp.TabIndex = 8;
			lblIp.Text = "IP";
			txtId.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			txtId.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			txtId.ForeColor = System.Drawing.Color.Black;
			txtId.Location = new System.Drawing.Point(81, 33);
			txtId.Name = "txtId";
			txtId.Size = new System.Drawing.Size(58, 24);
			txtId.TabIndex = 10;
			txtId.Text = "0";
			lblId.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			lblId.AutoSize = true;
			lblId.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			lblId.ForeColor = System.Drawing.Color.Black;
			lblId.Location = new System.Drawing.Point(41, 36);
			lblId.Name = "lblId";
			lblId.Size = new System.Drawing.Size(20, 17);
			lblId.TabIndex = 11;
			lblId.Text = "ID";
			AcceptButton = btnOk;
			AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(328, 196);
			Controls.Add(txtId);
			Controls.Add(lblId);
			Controls.Add(txtPort);
			Controls.Add(txtIp);
			Controls.Add(lblPort);
			Controls.Add(lblIp);
			Controls.Add(panel1);
			Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(178)));
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "frmScaleInfo";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Terazi Bilgisi";
			Load += new EventHandler(frmScaleInfo_Load);
			panel1.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
