/*
 * Runs the main window of a desktop tool that manages networked workstations and shows a running
 * event log. The constructor wires a WorkstationController and a RequestDispatcher to the form. On
 * load, the form reads settings, loads the workstation list and hands that list to NetworkManager
 * and the dispatcher. It then starts a file drop watcher and a tray icon, and finally switches
 * reading on. Button and menu handlers run commands against the checked workstations and write
 * each result through Log. Log moves the work onto the UI thread and also writes to Serilog. A
 * user close only hides the window; any other close stops and disposes the background parts.
 */
using BrivoRia.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selvaren.Net;
using BrivoRia.DB.Classes;
using Global = BrivoRia.DB.Classes.Global;
using Selvaren.Service.Common;
using Selvaren.Model;
using System.Runtime.InteropServices;
using System.Drawing;
using Serilog;
using RegistrySettings;
using Invoicing;
using RequestDispatch;
using WorkstationFileSync;

namespace BrivoRia
{
    public class Form1 : Form
    {
        /// <summary>
        /// Owns the workstation list shown in lvWorkstations; the form listens to its error,
        /// invoice and refresh events, and the dispatcher reads invoices through it.
        /// </summary>
        private readonly WorkstationController _workstationManager;
        /// <summary>
        /// Gets its workstation list at start, then again after every Refreshed event, so it
        /// follows the controller's current list.
        /// </summary>
        private readonly RequestDispatcher _requestDispatcher;
        private System.ComponentModel.IContainer components;
        NotifyIcon sysTrayIcon = new NotifyIcon();
        System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
        /// <summary>
        /// Used only by UpdateDateLabel to turn the current date into year, month and day in the
        /// Persian calendar.
        /// </summary>
        PersianCalendar persianCalendar = new PersianCalendar();
        // The watcher lowercases the paths of new files, so on Linux its folder needs a lowercase path.
        FileDropWatcher fileDropWatcher = new FileDropWatcher(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "brivoria-drop"));
        public Form1()
        {
            // Must run first: lvWorkstations is null until the designer code creates it, and the
            // next lines give it to the controller.
            InitializeComponent();
            _requestDispatcher = new RequestDispatcher();
            _workstationManager = new WorkstationController();
            _workstationManager.WorkstationList = lvWorkstations;
            _workstationManager.ErrorRaised += new WorkstationController.ErrorHandler(OnWorkstationError);
            _workstationManager.InvoiceReceived += new WorkstationController.InvoiceReceivedHandler(OnInvoiceReceived);
        }

        private void     RestoreWindow_Click(object sender, EventArgs e){    WindowState = FormWindowState.Normal; this.BringToFront();}
        private void lvWorkstations_ItemChecked(object sender, ItemCheckedEventArgs e){    UpdateSelection();}

        private void    OnWorkstationError(string text){    Log(text);}
        /// <summary>
        /// Builds the form and then turns reading on; an exception that reaches this handler is
        /// shown in a message box rather than ending the app.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                InitializeForm();
                await _workstationManager.SetReadingAsync(true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Order matters here: settings load before the workstations, and the workstation list
        /// exists before NetworkManager and the dispatcher get it. The Refreshed handler is
        /// attached so later reloads reach the dispatcher too.
        /// </summary>
        private async void InitializeForm()
        {
            this.Visible = false;
            lblAppVersion.Text = "نسخه نرم افزار " + Application.ProductVersion;
            GLog.Attach(lbLog);

            UpdateDateLabel();
            SettingsStore.LoadSettings();
            _workstationManager.LoadWorkstations();
            NetworkManager.SetWorkStationList(WorkstationController.Workstations);
            _workstationManager.Refreshed += new WorkstationController.RefreshHandler(OnWorkstationsRefreshed);
            NetworkManager.ReadInvoice(true);
            lvWorkstations.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(lvWorkstations_ItemSelectionChanged);
            lvWorkstations.ItemChecked += lvWorkstations_ItemChecked;
            _requestDispatcher.InvoiceReader = _workstationManager;
            _requestDispatcher.Start(WorkstationController.Workstations);
            fileDropWatcher.AddMessageHandler(LogMessageCenter);
            fileDropWatcher.StartWatching();

            lbLog.MouseDown += new MouseEventHandler(lbLog_MouseDown);
            lbLog.SelectionMode = SelectionMode.One;

            sysTrayIcon.Icon = this.Icon;
            sysTrayIcon.Visible = true;
            sysTrayIcon.Click += new EventHandler(SysTrayIcon_Click);
            sysTrayIcon.Text = this.Text + " - " + Application.ProductVersion;
            sysTrayIcon.Visible = true;

            UpdateConnectionString();
            // Starts the USB label check on a pool thread; InvokeUsbImageUpdate moves the label
            // change back onto the UI thread.
            await Task.Factory.StartNew(new Action(RefreshUsbImage));

            BringToFront();
        }

        /// <summary>
        /// Logs through GLog with the workstation's address only while chkDoSync is checked, which
        /// is its starting state. For receipt 15 with serial 3, the message ends in "15-3".
        /// </summary>
        void OnInvoiceReceived(Selvaren.Net.Workstation ws, netReceiptHeader header, IList<netReceiptDetail> details, int lastReceiptNo)
        {
            if (chkDoSync.Checked)
            {
                string message = string.Format("پردازش فاکتور نیازمند اصلاح {0}-{1}", header.Receipt_no, header.Serial_no);
                Selvaren.Service.Common.GLog.Log(ws.IPAddress, message);
            }
        }

        /// <summary>
        /// Month and day are not zero-padded, so one-digit values give a shorter string; the label
        /// is only set when the text has changed.
        /// </summary>
        private void UpdateDateLabel()
        {
            string date = string.Format("{0}/{1}/{2}", persianCalendar.GetYear(DateTime.Now), persianCalendar.GetMonth(DateTime.Now), persianCalendar.GetDayOfMonth(DateTime.Now));
            if (lblDate.Text != date)
            {
                lblDate.Text = date;
            }
        }

        private void lbLog_MouseDown(object sender, MouseEventArgs e)
        {
            // ContextMenuStrip.Show(Point) takes screen coordinates, so the click point is
            // converted from list box coordinates.
            if (e.Button == MouseButtons.Right)
            {
                contextMenuStrip1.Show(lbLog.PointToScreen(e.Location));
            }
        }

        /// <summary>
        /// Undoes what a user close does in OnFormClosing: the window is shown again and its
        /// taskbar entry comes back.
        /// </summary>
        void SysTrayIcon_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
            this.Show();
            this.BringToFront();
        }
        /// <summary>
        /// Same restore steps as a tray click, plus Focus so the window takes keyboard input.
        /// </summary>
        void ShowFromTrayRoutine()
        {
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
            this.Show();
            this.Focus();
            this.BringToFront();
        }

        private void ShowMessage(string msg)
        {
            MessageBox.Show(msg, "پیام", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// A user close (the title bar button) is cancelled and the window hides to the tray.
        /// Application.Exit from miExit, and other reasons, fall through to teardown. Teardown
        /// disposes the dispatcher, stops the workstations, stops and disposes the watcher, and
        /// removes the tray icon.
        /// </summary>
        protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.ShowInTaskbar = false;
                this.Hide();
            }
            else
            {
            _requestDispatcher.Dispose();
            _workstationManager.StopAll();
            fileDropWatcher.StopWatching();
            fileDropWatcher.Dispose();
            // Disposing the tray icon takes it out of the tray.
            sysTrayIcon.Dispose();
            base.OnFormClosing(e);
        }
        }
        /// <summary>
        /// Adds a fixed prefix so watcher messages can be told apart in the log.
        /// </summary>
        private void LogMessageCenter(string text){    Log("مرکز پیام: " + text);}
        private void lvWorkstations_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        private void UpdateSelection()
        {
        }
        private void AddWorkstation_Click(object sender, EventArgs e)
         {
            frmScaleInfo f = new frmScaleInfo();
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                // The workstation list is only saved when the add succeeds; any other result is
                // logged by its enum name.
                CommandResult result = _workstationManager.AddWorkstation(f.IPAddress, f.Port, true);
                if (result == CommandResult.OK)
                {
                    _workstationManager.SaveWorkstationNodes();
                }
                else
                {
                    Log(result.ToString());
                }
            }
        }

        /// <summary>
        /// Can be called from any thread. Invoke blocks the caller until the UI thread has inserted
        /// the text. Index 0 keeps the newest entry at the top. Each entry is also written to
        /// Serilog at Information level.
        /// </summary>
        private void    Log(string text)
        {
            if (InvokeRequired)
            {
                lbLog.Invoke(new Action(() => Log(text)));
                return;
            }

            lbLog.Items.Insert(0, text);
            Serilog.Log.Information(text);
        }

        /// <summary>
        /// Puts the workstation's IPAddress in square brackets in front of the message.
        /// </summary>
        private void Log(Workstation ws, string msg)
        {
            Log(string.Format("[{0}] {1}", ws.IPAddress, msg));
        }

        private void RemoveWorkstation_Click(object sender, EventArgs e)
        {
            // Needs a selected row; MultiSelect is off, so there is at most one. The first
            // column's text is what identifies the workstation to remove.
            _workstationManager.RemoveWorkstation(lvWorkstations.SelectedItems[0].Text);
        }

        private void miExit_Click(object sender, EventArgs e){    Application.Exit();}
        /// <summary>
        /// Runs on the UI thread, so the window does not respond until every checked workstation
        /// has answered. A null list means there is nothing to ping.
        /// </summary>
        private void Ping_Click(object sender, EventArgs e)
        {
            string activeUserName = null, activeUserRole = null;
            int workstationNo = 0;

            IList<Selvaren.Net.Workstation> workstations = _workstationManager.GetCheckedWorkstations();
            if (workstations == null) return;

            foreach (Selvaren.Net.Workstation ws in workstations)
            {
                // workstationNo, activeUserName and activeUserRole are shared across iterations, so a
                // workstation that does not set them may log the previous workstation's values.
                CommandResult result = ws.SendPing(out workstationNo, out activeUserName, out activeUserRole);
                if (result == CommandResult.OK)
                {
                    Log(ws, string.Format("پاسخ پینگ از طرف ترازو {0} - کد {1} - عیب {2} - دستور {3}",
                        ws.IPAddress, workstationNo, activeUserName, activeUserRole));
                }
                else
                {
                    Log(ws, result.ToString());
                }
            }
        }

        private void SyncDateTime_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // Disabled until the send below ends, so a second click cannot start another one.
            button.Enabled = false;
            // The sends run on a pool thread; Log marshals its own output, and the button is
            // turned back on through Invoke on both the early return and the normal end.
            Task.Factory.StartNew(() =>
            {
                IList<Selvaren.Net.Workstation> workstations = _workstationManager.GetCheckedWorkstations();
                if (workstations == null) { Invoke(new Action(() => button.Enabled = true)); return; }

                foreach (Selvaren.Net.Workstation ws in workstations)
                {
                    // DateTime.Now is read for each workstation, so each one gets the time at the
                    // moment of its own send.
                    CommandResult result = ws.SendDateTime(DateTime.Now);
                    if (result == CommandResult.OK)
                    {
                        Log(ws, "ارسال تاریخ و ساعت با موفقیت انجام شد");
                    }
                    else
                    {
                        Log(ws, result.ToString());
                    }
                }
                Invoke(new Action(() => button.Enabled = true));
            });
        }

        private void miClear_Click(object sender, EventArgs e){    lbLog.Items.Clear();}

        /// <summary>
        /// Rebuilds the connection string only when the settings dialog returns OK.
        /// </summary>
        private void miSettings_Click(object sender, EventArgs e){    frmSettings f = new frmSettings();    if (f.ShowDialog(this) == DialogResult.OK)    {        UpdateConnectionString();    }}
        private void UpdateConnectionString()
        {
                // Reloads from the store so that values just saved by frmSettings are the ones
                // used to build Global.ConnectionString.
                SettingsStore.LoadSettings();
                Global.ConnectionString = DataAccess.UpdateConnectionString
                    (
                     SettingsStore.DatabaseServer
                   , SettingsStore.DatabaseName
                   , SettingsStore.UserId
                   , SettingsStore.Password
                   , SettingsStore.IsDirectConnectionString
                   , SettingsStore.DirectConnectionString
                   );
        }
        /// <summary>
        /// Asks each checked workstation in turn for its software version and version day on the UI
        /// thread, logging either the values or the failure result.
        /// </summary>
        private void FirmwareVersion_Click(object sender, EventArgs e)
        {
            int softwareVersion = 0, softwareVersionDay = 0;
            IList<Selvaren.Net.Workstation> workstations = _workstationManager.GetCheckedWorkstations();
            if (workstations == null) return;

            foreach (Selvaren.Net.Workstation ws in workstations)
            {
                CommandResult result = ws.GetWorkstationSoftwareVersion(out softwareVersion, out softwareVersionDay);
                if (result == CommandResult.OK)
                {
                    Log(ws, string.Format("شماره ورژن نرم افزار ترازو {0} - تاریخ ورژن نرم افزار {1}",
                        softwareVersion, softwareVersionDay));
                }
                else
                {
                    Log(ws, result.ToString());
                }
            }
        }

        /// <summary>
        /// Shows the USB label when any drive is removable and stops at the first one found. It
        /// touches a control, so it must run on the UI thread.
        /// </summary>
        private void UpdateUsbImage()
        {
            foreach (System.IO.DriveInfo local in System.IO.DriveInfo.GetDrives())
            {
                if (local.DriveType == System.IO.DriveType.Removable)
                {
                    lblUsbStatus.Visible = true;
                    return;
                }
            }

            lblUsbStatus.Visible = false;
        }

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(int hWnd);//bring a window to front

        /// <summary>
        /// When the message's wParam equals either value checked, the USB label is refreshed. The
        /// message is always passed on to base so normal handling continues.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            long wParam = m.WParam.ToInt64();
            if (wParam == 32768 || wParam == 32772)
            {
                InvokeUsbImageUpdate();
            }
            base.WndProc(ref m);
        }

        private void InvokeUsbImageUpdate()
        {
            // Any control on this form can marshal to the UI thread; from the UI thread itself
            // Invoke just runs the action directly.
            btnAddScale.Invoke(new Action(UpdateUsbImage));
        }

        private void RefreshUsbImage()
        {
            InvokeUsbImageUpdate();
        }

        /// <summary>
        /// Hands the controller's static list to the dispatcher after each refresh.
        /// </summary>
        private void OnWorkstationsRefreshed()
        {
            _requestDispatcher.Workstations = WorkstationController.Workstations;
        }

        private void PluList_Click(object sender, EventArgs e)
        {
            IList<Selvaren.Net.Workstation> workstations = _workstationManager.GetCheckedWorkstations();
            // A null list stops here with an error message box, and the PLU dialog is not opened.
            if (workstations == null)
            {
                ShowMessage("ابتدا مقدار آیپی ترازو را وارد کنید");
                return;
            }

            frmPluList frmPluList = new frmPluList();
            frmPluList.WorkstationList = workstations;
            frmPluList.ShowDialog();
        }

        private void lbLog_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowSelectedLog();
        }
        private void ShowSelectedLog()
        {
            // A SelectedIndex of -1 means nothing is selected, so no dialog opens.
            if (lbLog.SelectedIndex < 0) return;

            frmShowLog frm = new frmShowLog();
            frm.LogText = lbLog.SelectedItem.ToString();
            frm.ShowDialog();
        }
        /// <summary>
        /// Clears the event log, like the context menu's clear item.
        /// </summary>
        private void btnDeleteScale_Click(object sender, EventArgs e){    lbLog.Items.Clear();}
        /// <summary>
        /// Opens the selected log entry, like a double click on the list.
        /// </summary>
        private void    btnAddScale_Click(object sender, EventArgs e){    ShowSelectedLog();}
        private async void RefreshSelection(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        private void lblLogo_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// components holds contextMenuStrip1, which was built with it as its container. The tray
        /// icon is not in it and is disposed in OnFormClosing instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        
            /// <summary>
            /// Builds every control between SuspendLayout and ResumeLayout. lvWorkstations gets
            /// check boxes, whose ItemChecked event InitializeForm hooks. contextMenuStrip1 is not
            /// assigned to lbLog and is shown by lbLog_MouseDown instead. chkDoSync starts checked.
            /// Form1_Load is attached to Load.
            /// </summary>
            void InitializeComponent()
            {
            #region Code

                components = new System.ComponentModel.Container();
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
                this.menuStrip1 = new System.Windows.Forms.MenuStrip();
                this.miFile = new System.Windows.Forms.ToolStripMenuItem();
                this.miSettings = new System.Windows.Forms.ToolStripMenuItem();
                this.miSeparator = new System.Windows.Forms.ToolStripSeparator();
                this.miExit = new System.Windows.Forms.ToolStripMenuItem();
                this.statusStrip1 = new System.Windows.Forms.StatusStrip();
                this.lblAppVersion = new System.Windows.Forms.ToolStripStatusLabel();
                this.lblServerStatus = new System.Windows.Forms.ToolStripStatusLabel();
                this.lblDate = new System.Windows.Forms.ToolStripStatusLabel();
                this.lblUsbStatus = new System.Windows.Forms.ToolStripStatusLabel();
                this.lvWorkstations = new System.Windows.Forms.ListView();
                this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
                this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
                this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
                this.lbLog = new System.Windows.Forms.ListBox();
                this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
                this.miClear = new System.Windows.Forms.ToolStripMenuItem();
                this.chkDoSync = new System.Windows.Forms.CheckBox();
                this.lblLogo = new System.Windows.Forms.PictureBox();
                this.btnAddScale = new System.Windows.Forms.Button();
                this.btnDeleteScale = new System.Windows.Forms.Button();
                this.menuStrip1.SuspendLayout();
                this.statusStrip1.SuspendLayout();
                this.contextMenuStrip1.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.lblLogo)).BeginInit();
                this.SuspendLayout();

                this.menuStrip1.Font = new System.Drawing.Font("Yekan", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
                this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile});
                this.menuStrip1.Location = new System.Drawing.Point(0, 0);
                this.menuStrip1.Name = "menuStrip1";
                this.menuStrip1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.menuStrip1.Size = new System.Drawing.Size(666, 28);
                this.menuStrip1.TabIndex = 5;
                this.menuStrip1.Text = "menuStrip1";

                this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSettings,
            this.miSeparator,
            this.miExit});
                this.miFile.Name = "miFile";
                this.miFile.Size = new System.Drawing.Size(47, 24);
                this.miFile.Text = "فایل";

                this.miSettings.Image = global::BrivoRia.Properties.Resources.icons8_setting_301;
                this.miSettings.Name = "miSettings";
                this.miSettings.Size = new System.Drawing.Size(224, 26);
                this.miSettings.Text = "تنظیمات نرم افزار";
                this.miSettings.Click += new System.EventHandler(this.miSettings_Click);

                this.miSeparator.Name = "miSeparator";
                this.miSeparator.Size = new System.Drawing.Size(221, 6);

                this.miExit.Image = global::BrivoRia.Properties.Resources.icons8_shutdown_30;
                this.miExit.Name = "miExit";
                this.miExit.Size = new System.Drawing.Size(224, 26);
                this.miExit.Text = "خروج";
                this.miExit.Click += new System.EventHandler(this.miExit_Click);

                this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
                this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblAppVersion,
            this.lblServerStatus,
            this.lblDate,
            this.lblUsbStatus});
                this.statusStrip1.Location = new System.Drawing.Point(0, 406);
                this.statusStrip1.Name = "statusStrip1";
                this.statusStrip1.Size = new System.Drawing.Size(666, 32);
                this.statusStrip1.TabIndex = 6;
                this.statusStrip1.Text = "statusStrip1";

                this.lblAppVersion.Font = new System.Drawing.Font("Yekan", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.lblAppVersion.ForeColor = System.Drawing.Color.DimGray;
                this.lblAppVersion.Name = "lblAppVersion";
                this.lblAppVersion.Padding = new System.Windows.Forms.Padding(3);
                this.lblAppVersion.Size = new System.Drawing.Size(124, 26);
                this.lblAppVersion.Text = "نسخه نرم افزار";

                this.lblServerStatus.Name = "lblServerStatus";
                this.lblServerStatus.Size = new System.Drawing.Size(501, 26);
                this.lblServerStatus.Spring = true;


                this.lblDate.Font = new System.Drawing.Font("Yekan", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.lblDate.ForeColor = System.Drawing.Color.DimGray;
                this.lblDate.Name = "lblDate";
                this.lblDate.Padding = new System.Windows.Forms.Padding(3);
                this.lblDate.Size = new System.Drawing.Size(6, 26);

                this.lblUsbStatus.Image = global::BrivoRia.Properties.Resources.icons8_usb_30;
                this.lblUsbStatus.Name = "lblUsbStatus";
                this.lblUsbStatus.Size = new System.Drawing.Size(20, 26);


                this.lvWorkstations.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                            | System.Windows.Forms.AnchorStyles.Left)
                            | System.Windows.Forms.AnchorStyles.Right)));
                this.lvWorkstations.CheckBoxes = true;
                this.lvWorkstations.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
                this.lvWorkstations.FullRowSelect = true;
                this.lvWorkstations.HideSelection = false;
                this.lvWorkstations.Location = new System.Drawing.Point(12, 36);
                this.lvWorkstations.MultiSelect = false;
                this.lvWorkstations.Name = "lvWorkstations";
                this.lvWorkstations.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.lvWorkstations.Size = new System.Drawing.Size(497, 200);
                this.lvWorkstations.TabIndex = 8;
                this.lvWorkstations.UseCompatibleStateImageBehavior = false;
                this.lvWorkstations.View = System.Windows.Forms.View.Details;

                this.columnHeader1.Text = "آهنگ چاپگر های مجازی";
                this.columnHeader1.Width = 140;

                this.columnHeader2.Text = "IP Address";
                this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;

                this.columnHeader3.Text = "عنوان";
                this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
                this.columnHeader3.Width = 150;

                this.lbLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                            | System.Windows.Forms.AnchorStyles.Right)));
                this.lbLog.BackColor = System.Drawing.Color.Black;
                this.lbLog.ForeColor = System.Drawing.Color.White;
                this.lbLog.FormattingEnabled = true;
                this.lbLog.HorizontalScrollbar = true;
                this.lbLog.ItemHeight = 17;
                this.lbLog.Location = new System.Drawing.Point(12, 246);
                this.lbLog.Name = "lbLog";
                this.lbLog.Size = new System.Drawing.Size(642, 106);
                this.lbLog.TabIndex = 15;
                this.lbLog.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbLog_MouseDoubleClick);

                this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
                this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miClear});
                this.contextMenuStrip1.Name = "contextMenuStrip1";
                this.contextMenuStrip1.Size = new System.Drawing.Size(183, 30);

                this.miClear.Font = new System.Drawing.Font("Yekan", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.miClear.Image = ((System.Drawing.Image)(resources.GetObject("miClear.Image")));
                this.miClear.Name = "miClear";
                this.miClear.Size = new System.Drawing.Size(182, 26);
                this.miClear.Text = "پاکسازی رویداد ها";
                this.miClear.Click += new System.EventHandler(this.miClear_Click);

                this.chkDoSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
                this.chkDoSync.AutoSize = true;
                this.chkDoSync.Checked = true;
                this.chkDoSync.CheckState = System.Windows.Forms.CheckState.Checked;
                this.chkDoSync.Location = new System.Drawing.Point(12, 383);
                this.chkDoSync.Name = "chkDoSync";
                this.chkDoSync.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.chkDoSync.Size = new System.Drawing.Size(174, 21);
                this.chkDoSync.TabIndex = 18;
                this.chkDoSync.Text = "اعمال اطلاعات ستاده شده در دستگاه نسبت به اطلاعات سند گمرک";
                this.chkDoSync.UseVisualStyleBackColor = true;

                this.lblLogo.BackColor = System.Drawing.Color.White;
                this.lblLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                this.lblLogo.Image = global::BrivoRia.Properties.Resources.Icon6700;
                this.lblLogo.Location = new System.Drawing.Point(516, 36);
                this.lblLogo.Name = "lblLogo";
                this.lblLogo.Size = new System.Drawing.Size(138, 200);
                this.lblLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                this.lblLogo.TabIndex = 21;
                this.lblLogo.TabStop = false;
                this.lblLogo.Click += new System.EventHandler(this.lblLogo_Click);

                this.btnAddScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                this.btnAddScale.Image = ((System.Drawing.Image)(resources.GetObject("btnAddScale.Image")));
                this.btnAddScale.Location = new System.Drawing.Point(581, 383);
                this.btnAddScale.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
                this.btnAddScale.Name = "btnAddScale";
                this.btnAddScale.Size = new System.Drawing.Size(35, 26);
                this.btnAddScale.TabIndex = 20;
                this.btnAddScale.UseVisualStyleBackColor = true;
                this.btnAddScale.Click += new System.EventHandler(this.btnAddScale_Click);

                this.btnDeleteScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                this.btnDeleteScale.Image = global::BrivoRia.Properties.Resources.icons8_trash_can_16;
                this.btnDeleteScale.Location = new System.Drawing.Point(619, 383);
                this.btnDeleteScale.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
                this.btnDeleteScale.Name = "btnDeleteScale";
                this.btnDeleteScale.Size = new System.Drawing.Size(35, 26);
                this.btnDeleteScale.TabIndex = 19;
                this.btnDeleteScale.UseVisualStyleBackColor = true;
                this.btnDeleteScale.Click += new System.EventHandler(this.btnDeleteScale_Click);

                this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(666, 438);
                this.Controls.Add(this.lblLogo);
                this.Controls.Add(this.btnAddScale);
                this.Controls.Add(this.btnDeleteScale);
                this.Controls.Add(this.chkDoSync);
                this.Controls.Add(this.lbLog);
                this.Controls.Add(this.lvWorkstations);
                this.Controls.Add(this.statusStrip1);
                this.Controls.Add(this.menuStrip1);
                this.Font = new System.Drawing.Font("Yekan", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
                this.MainMenuStrip = this.menuStrip1;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "Form1";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = "نسخه تی اس";
                this.Load += new System.EventHandler(this.Form1_Load);
                this.menuStrip1.ResumeLayout(false);
                this.menuStrip1.PerformLayout();
                this.statusStrip1.ResumeLayout(false);
                this.statusStrip1.PerformLayout();
                this.contextMenuStrip1.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.lblLogo)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();
            #endregion Code
            }



        /// <summary>
        /// Controls created in InitializeComponent; each stays null until it runs.
        /// </summary>
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem miFile;
        private System.Windows.Forms.ToolStripMenuItem miSettings;
        private System.Windows.Forms.ToolStripSeparator miSeparator;
        private System.Windows.Forms.ToolStripMenuItem miExit;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ListView lvWorkstations;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ToolStripStatusLabel lblAppVersion;
        private System.Windows.Forms.ListBox lbLog;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem miClear;
        private System.Windows.Forms.ToolStripStatusLabel lblServerStatus;
        private System.Windows.Forms.ToolStripStatusLabel lblDate;
        private System.Windows.Forms.ToolStripStatusLabel lblUsbStatus;
        private System.Windows.Forms.CheckBox chkDoSync;
        private System.Windows.Forms.Button btnAddScale;
        private System.Windows.Forms.Button btnDeleteScale;
        private System.Windows.Forms.PictureBox lblLogo;

    }
}
