/*
 * Fills the product box with the plugin classes found beside the program, and the port box with
 * the serial ports. Open Station builds a Station from the fields, calls Cleanup on the active
 * plugin, and calls Init on a new instance of the chosen type. The plugin list and the product
 * items are filled in the same order, so one index serves both. Auto Scan copies a found unit into
 * the fields and opens it at once. Resizing and closing are passed on to the active plugin.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// The main window: the station fields on the left, and the display of the plugin that talks
	/// to the station on the right.
	/// </summary>
	public class frmMain : Form
	{
		private FileIO fileIO;
		private ArrayList plugins;
		/// <summary>
		/// The active plugin, or null before the first open, after a failed open and after closing.
		/// </summary>
		private Interfaces.Plugin plugin;

		private Label lblProduct;
		private ComboBox cboProduct;
		private Label lblPort;
		private ComboBox cboPort;
		private Label lblBaud;
		private ComboBox cboBaud;
		private CheckBox cbModem;
		private Label lblPhone;
		private TextBox txtPhone;
		private Button btnAutoScan;
		private Button btnOpenStation;
		private Label lblVersion;
		private Label lblID;

		public frmMain(FileIO file)
		{
			InitializeComponent();
			fileIO = file;
			plugins = FindPlugins();
			foreach (Type type in plugins)
				cboProduct.Items.Add(GetDLLAttribute(type).Name);
			if (cboProduct.Items.Count > 0)
				cboProduct.SelectedIndex = 0;
			cboPort.Items.AddRange(SerialPort.GetPortNames());
			if (cboPort.Items.Count > 0)
				cboPort.SelectedIndex = 0;
		}

		/// <summary>
		/// The plugin classes in the *.dll files beside this program: those with a DLLAttribute
		/// of Type Plugin. A file that fails to load is skipped.
		/// </summary>
		public static ArrayList FindPlugins()
		{
			ArrayList found = new ArrayList();
			string[] files = Directory.GetFiles(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "*.dll");
			// Sorting fixes the plugin order, and with it the product list that OpenStation
			// indexes into.
			Array.Sort(files);
			foreach (string file in files)
			{
				// A file that is not a loadable assembly, or has a type that fails to load, is
				// dropped whole, with no log entry.
				try
				{
					foreach (Type type in Assembly.LoadFrom(file).GetTypes())
					{
						DLLAttribute attr = GetDLLAttribute(type);
						if (attr != null && attr.Type == DLLAttribute.DLLType.Plugin)
							found.Add(type);
					}
				}
				catch (Exception)
				{
				}
			}
			return found;
		}

		public static DLLAttribute GetDLLAttribute(Type type)
		{
			// Only attributes declared on the type itself count, and the first one is used.
			object[] attrs = type.GetCustomAttributes(typeof(DLLAttribute), false);
			if (attrs.Length == 0)
				return null;
			return (DLLAttribute)attrs[0];
		}

		/// <summary>
		/// Also shows the firmware version and ID the plugin read from the unit.
		/// </summary>
		public override void Refresh()
		{
			if (plugin != null)
			{
				lblVersion.Text = "Firmware: " + plugin.PluginVersion;
				lblID.Text = "ID: " + plugin.PluginID;
			}
			base.Refresh();
		}

		/// <summary>
		/// Closes the station in use, then opens the chosen plugin on a station built from the
		/// fields.
		/// </summary>
		private void OpenStation()
		{
			if (cboProduct.SelectedIndex < 0)
				return;
			if (plugin != null)
				plugin.Cleanup();
			// Cleared before anything below can throw, so a failed open leaves no plugin that has
			// already had Cleanup.
			plugin = null;
			Type type = (Type)plugins[cboProduct.SelectedIndex];
			Station station = new Station();
			station.PluginName = cboProduct.Text;
			station.PluginID = GetDLLAttribute(type).PluginID;
			station.Port = cboPort.Text;
			// A baud that is not a number throws here, and btnOpenStation_Click shows the message.
			station.Baud = Convert.ToInt32(cboBaud.Text);
			station.Modem = cbModem.Checked;
			station.Phone = txtPhone.Text;
			plugin = (Interfaces.Plugin)Activator.CreateInstance(type);
			plugin.Init(this, fileIO, station);
			Refresh();
		}

		private void btnOpenStation_Click(object sender, EventArgs e)
		{
			try
			{
				OpenStation();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Open Station", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnAutoScan_Click(object sender, EventArgs e)
		{
			frmAutoScan dlg = new frmAutoScan(fileIO);
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// A name not in the list gives -1, which clears the selection, so OpenStation
				// returns without opening.
				cboProduct.SelectedIndex = cboProduct.Items.IndexOf(dlg.station.PluginName);
				cboPort.Text = dlg.station.Port;
				cboBaud.Text = dlg.station.Baud.ToString();
				cbModem.Checked = false;
				btnOpenStation_Click(sender, e);
			}
		}

		private void frmMain_Resize(object sender, EventArgs e)
		{
			if (plugin != null)
				plugin.Size = new Size(this.Width - 230, this.Height - 79);
		}

		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (plugin != null)
				plugin.Cleanup();
			plugin = null;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblProduct = new System.Windows.Forms.Label();
			this.cboProduct = new System.Windows.Forms.ComboBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.cboPort = new System.Windows.Forms.ComboBox();
			this.lblBaud = new System.Windows.Forms.Label();
			this.cboBaud = new System.Windows.Forms.ComboBox();
			this.cbModem = new System.Windows.Forms.CheckBox();
			this.lblPhone = new System.Windows.Forms.Label();
			this.txtPhone = new System.Windows.Forms.TextBox();
			this.btnAutoScan = new System.Windows.Forms.Button();
			this.btnOpenStation = new System.Windows.Forms.Button();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblID = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblProduct
			// 
			this.lblProduct.Location = new System.Drawing.Point(12, 12);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(190, 16);
			this.lblProduct.Text = "Product";
			// 
			// cboProduct
			// 
			this.cboProduct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboProduct.Location = new System.Drawing.Point(12, 30);
			this.cboProduct.Name = "cboProduct";
			this.cboProduct.Size = new System.Drawing.Size(190, 21);
			this.cboProduct.TabIndex = 0;
			// 
			// lblPort
			// 
			this.lblPort.Location = new System.Drawing.Point(12, 58);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(190, 16);
			this.lblPort.Text = "Port";
			// 
			// cboPort
			// 
			this.cboPort.Location = new System.Drawing.Point(12, 76);
			this.cboPort.Name = "cboPort";
			this.cboPort.Size = new System.Drawing.Size(190, 21);
			this.cboPort.TabIndex = 1;
			// 
			// lblBaud
			// 
			this.lblBaud.Location = new System.Drawing.Point(12, 104);
			this.lblBaud.Name = "lblBaud";
			this.lblBaud.Size = new System.Drawing.Size(190, 16);
			this.lblBaud.Text = "Baud";
			// 
			// cboBaud
			// 
			this.cboBaud.Items.AddRange(new object[] {
			"1200",
			"2400",
			"4800",
			"9600",
			"19200",
			"38400",
			"57600",
			"115200"});
			this.cboBaud.Location = new System.Drawing.Point(12, 122);
			this.cboBaud.Name = "cboBaud";
			this.cboBaud.Size = new System.Drawing.Size(190, 21);
			this.cboBaud.TabIndex = 2;
			this.cboBaud.Text = "9600";
			// 
			// cbModem
			// 
			this.cbModem.Location = new System.Drawing.Point(12, 150);
			this.cbModem.Name = "cbModem";
			this.cbModem.Size = new System.Drawing.Size(190, 20);
			this.cbModem.TabIndex = 3;
			this.cbModem.Text = "Modem";
			// 
			// lblPhone
			// 
			this.lblPhone.Location = new System.Drawing.Point(12, 174);
			this.lblPhone.Name = "lblPhone";
			this.lblPhone.Size = new System.Drawing.Size(190, 16);
			this.lblPhone.Text = "Phone";
			// 
			// txtPhone
			// 
			this.txtPhone.Location = new System.Drawing.Point(12, 192);
			this.txtPhone.Name = "txtPhone";
			this.txtPhone.Size = new System.Drawing.Size(190, 20);
			this.txtPhone.TabIndex = 4;
			// 
			// btnAutoScan
			// 
			this.btnAutoScan.Location = new System.Drawing.Point(12, 222);
			this.btnAutoScan.Name = "btnAutoScan";
			this.btnAutoScan.Size = new System.Drawing.Size(90, 23);
			this.btnAutoScan.TabIndex = 5;
			this.btnAutoScan.Text = "Auto Scan";
			this.btnAutoScan.UseVisualStyleBackColor = true;
			this.btnAutoScan.Click += new System.EventHandler(this.btnAutoScan_Click);
			// 
			// btnOpenStation
			// 
			this.btnOpenStation.Location = new System.Drawing.Point(112, 222);
			this.btnOpenStation.Name = "btnOpenStation";
			this.btnOpenStation.Size = new System.Drawing.Size(90, 23);
			this.btnOpenStation.TabIndex = 6;
			this.btnOpenStation.Text = "Open Station";
			this.btnOpenStation.UseVisualStyleBackColor = true;
			this.btnOpenStation.Click += new System.EventHandler(this.btnOpenStation_Click);
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(12, 248);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(190, 16);
			this.lblVersion.Text = "Firmware:";
			// 
			// lblID
			// 
			this.lblID.Location = new System.Drawing.Point(12, 264);
			this.lblID.Name = "lblID";
			this.lblID.Size = new System.Drawing.Size(190, 16);
			this.lblID.Text = "ID:";
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.cboProduct);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.cboPort);
			this.Controls.Add(this.lblBaud);
			this.Controls.Add(this.cboBaud);
			this.Controls.Add(this.cbModem);
			this.Controls.Add(this.lblPhone);
			this.Controls.Add(this.txtPhone);
			this.Controls.Add(this.btnAutoScan);
			this.Controls.Add(this.btnOpenStation);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblID);
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Comet";
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
