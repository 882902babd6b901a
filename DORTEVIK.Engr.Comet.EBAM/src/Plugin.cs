/*
 * Lets a host form talk to the unit over a serial link, download its records to files and show
 * those files. Init wires the serial port, display and options panels, and the UnitProtocol, so it
 * must run before the other members are used. A retrieval fills a queue of UnitProtocol actions,
 * with one matching DownloadItem for each action, and DownloadManager runs that queue while serial
 * events feed received text into the protocol. Afterwards LoadFiles reads the names in
 * protocol.StoredFiles and shows each file as text or as a grid. Opening earlier files skips the
 * download and goes straight to LoadFiles.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet.Interfaces;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Comet
{
	//*****************************************************************************
	[DLL((int)DLLAttribute.DLL_ID.EBAM, "E-BAM", "\x1BPFE\r", "E-BAM")]
	public class Plugin : Interfaces.Plugin
	{
		// plugin members
		private SerialComm serial;
		/// <summary>
		/// Created in Init, so members that touch it fail if used before Init.
		/// </summary>
		private Display ucDisplay;
		private DataOptions ucOptions;
		private System.Windows.Forms.Form form;
		
		// protocol members
		private System.Collections.ArrayList queue;
		/// <summary>
		/// Assigned only in Init; serial_Data_Available and the version and ID properties check it
		/// for null.
		/// </summary>
		private UnitProtocol protocol;
		private DownloadInfo info;

		// System interfaces
		private DORTEVIK.Engr.Comet.Interfaces.FileIO fileIO;
		private DORTEVIK.Engr.Comet.Interfaces.Station station;
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public Plugin()
		{
			serial = new SerialComm();
			// Every chunk read from the port reaches both the terminal window and the protocol
			// buffer through this handler.
			serial.Data_Available += new SerialComm.Data_AvailableEventHandler(serial_Data_Available);

			queue = new System.Collections.ArrayList();
			info = new DownloadInfo();
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public void Init(System.Windows.Forms.Form frm, Interfaces.FileIO file, Interfaces.Station station)
		{
			form = frm;
			serial.PortName = station.Port;
			serial.BaudRate = station.Baud;
			// Modem links also turn on DSR/DTR flow control; direct links keep the port's default.
			if( station.Modem )
			{
				serial.FlowDsrDtr = true;
			}

			ucDisplay = new Display(serial, station);
			ucDisplay.Location = new System.Drawing.Point(220, 50);
			// The width keeps a 10 pixel right margin: the 220 pixel left offset plus 10 is
			// subtracted from the form width.
			ucDisplay.Size = new System.Drawing.Size(frm.Size.Width-230, frm.Size.Height-79);
			ucDisplay.Visible = true;

			ucOptions = new DataOptions();
			ucOptions.Location = new System.Drawing.Point(12, 305);
			ucOptions.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			ucOptions.btnRetrieve.Click += new System.EventHandler(this.btnRetrieve_Click);
	
			form.Controls.Add(ucDisplay);
			form.Controls.Add(ucOptions);
		
			protocol = new UnitProtocol(serial, file);
			fileIO = file;
			this.station = station;
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public void Cleanup()
		{
			form.Controls.Remove(ucDisplay);
			form.Controls.Remove(ucOptions);
			// The port is closed only if it is open, so Cleanup can run after a retrieval has
			// already closed it.
			if( serial.IsOpen() )
			{
				serial.Close();
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public bool Visible
		{
			// Only the display panel is toggled; the options panel stays as it is.
			set
			{
				ucDisplay.Visible = value;
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void serial_Data_Available()
		{
			string str = serial.Read();
			ucDisplay.terminalWindow.AppendText( str );
			if( protocol != null )
			{
				// Protocol methods poll serialRX, which this call fills and whose deadline it
				// resets.
				protocol.SerialEvent(str);
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public void OpenPreviousData(string[] Filenames)
		{
			// Clear also empties the receive buffers, so leftover serial text cannot mix with the
			// new view.
			protocol.Clear();
			foreach( string name in Filenames )
			{
				protocol.StoredFiles.Add(name);
			}
			LoadFiles();
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public void RetrieveData()
		{
			Retrieve dlg = new Retrieve();
			DialogResult result = dlg.ShowDialog();
			if( result == DialogResult.OK )
			{
				try
				{
					// LoadFiles runs only if the whole download succeeded; any exception skips it
					// and is logged and shown instead.
					SetupRetrieval(dlg);
					LoadFiles();
				}
				catch( Exception ex )
				{
					fileIO.Write_SystemLog(ex.Message);
					MessageBox.Show(ex.Message, "Data Retrieve Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// The dialog is disposed whether the user confirmed or cancelled it.
			dlg.Dispose();
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void SetupRetrieval(Retrieve dlg)
		{
			ucDisplay.terminalWindow.Clear();
			protocol.Clear();
			info.Clear();
			queue.Clear();
			// The order of these checks sets the download order: settings, then data, then alarm,
			// then diagnostic.
			if( dlg.cbSettings.Checked )
			{
				Add_Settings();
			}
			if( dlg.cbData.Checked )
			{
				Add_Data(dlg.rbAll.Checked);
			}
			if( dlg.cbAlarm.Checked )
			{
				Add_Alarm();
			}
			// cbAll selects the diagnostic download.
			if( dlg.cbAll.Checked )
			{
				Add_Diagnostic();
			}
			// With nothing selected the queue stays empty and the port is never touched; the
			// caller still calls LoadFiles, which then shows an empty display because StoredFiles
			// was cleared.
			if( queue.Count > 0 )
			{
				Retrieve();
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void Retrieve()
		{
			// Remembers whether the port was already open, so this method only dials, hangs up and
			// closes a connection it opened itself.
			bool isOpen = serial.IsOpen();
			try
			{
				if( !isOpen )
				{
					serial.Open();
					ucDisplay.RefreshConnection();
					if( station.Modem  )
					{
						serial.DisplayModemBusy(station.Phone);
						Application.DoEvents();
						// The half-second pauses around Dial block the UI thread; the earlier
						// DoEvents lets the busy display paint first.
						Thread.Sleep(500);
						serial.Dial(station.Phone);
						Thread.Sleep(500);
						serial.ModemBusyDone();
					}
				}
				DownloadManager.ManageDownload(queue, info,
					new UnitProtocol.CancelDownload(protocol.Send_Cancel));
				// Hang-up runs only after a successful download; on failure the finally block just
				// closes the port.
				if( !isOpen && station.Modem  )
				{
					Application.DoEvents();
					serial.DisplayModemBusy();
					serial.HangUp();
					serial.ModemBusyDone();
				}
			}
			catch(Exception ex)
			{
				if( station.Modem  )
				{
					serial.ModemBusyDone();
				}
				// Rewrapped as ArgumentException so RetrieveData shows the message; the original
				// type and stack trace are not kept.
				throw new ArgumentException(ex.Message);
			}
			finally
			{
				// Closes a port this method opened, whether the download succeeded or threw, and
				// leaves an already-open port open.
				if( !isOpen && serial.IsOpen() )
				{
					serial.Close();
					ucDisplay.RefreshConnection();
				}
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void Add_Settings()
		{
			// Each action added here has exactly one DownloadItem enqueued below, so the counts of
			// actions and steps stay equal; DownloadManager calls status.Next once per action.
			queue.Add(new DownloadAction(protocol.Send_Settings));
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));

			// Counts one more retrieval item; every step enqueued below carries this number as
			// item_num.
			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving settings", "Sending command", info.item_total, 1, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving settings", "Trimming header data", info.item_total, 2, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving settings", "Recieving data", info.item_total, 3, 3));
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void Add_Data(bool all)
		{
			// Four actions are queued in all, matched by four DownloadItems: the two AutoMet steps
			// both show as step 1 of 4.
			queue.Add(new DownloadAction(protocol.Send_AutoMet));
			queue.Add(new DownloadAction(protocol.Response_AutoMet));

			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Placing in AutoMet command mode", info.item_total, 1, 4));
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Placing in AutoMet command mode", info.item_total, 1, 4));

			// all comes from the dialog's rbAll choice; either branch adds one command action and
			// one matching step.
			if( all )
			{
				queue.Add(new DownloadAction(protocol.Send_AllData));
				info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending all data command", info.item_total, 2, 4));
			}
			else
			{
				queue.Add(new DownloadAction(protocol.Send_NewData));
				info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending new data command", info.item_total, 2, 4));
			}

			// Data downloads reuse the same header trim and receive steps as the other downloads;
			// Send_AllData and Send_NewData set the trim marker to "Time".
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));
			
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Trimming header data", info.item_total, 3, 4));
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Recieving data", info.item_total, 4, 4));
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void Add_Alarm()
		{ 
			// Same three-step shape as Add_Settings: send a command, trim to the marker, then
			// receive until the line goes quiet.
			queue.Add(new DownloadAction(protocol.Send_Alarm));
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));
	
			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving alarm data", "Sending command", info.item_total, 1, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving alarm data", "Trimming header data", info.item_total, 2, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving alarm data", "Recieving data", info.item_total, 3, 3));
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void Add_Diagnostic()
		{
			queue.Add(new DownloadAction(protocol.Send_Diagnostic));
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));

			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving diagnostic data", "Sending command", info.item_total, 1, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving diagnostic data", "Trimming header data", info.item_total, 2, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving diagnostic data", "Recieving data", info.item_total, 3, 3));
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public void LoadFiles()
		{
			// Clears what is on the display first, so the loaded files replace what was shown
			// before.
			ucDisplay.Clear();
			foreach( string file in protocol.StoredFiles )
			{
				// Contains, not an extension check, picks the viewer: a name holding ".txt"
				// anywhere goes to text first, and names with neither string are skipped.
				if( file.Contains(".txt") )
				{
					LoadText(file);
				}
				else if( file.Contains(".csv") )
				{
					LoadData(file);
				}
			}
			// Refreshes once after all files are added rather than once for each file.
			ucDisplay.RefreshData();
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void LoadText(string filename)
		{
			// The tab type comes from the file name; see GetFileType.
			string type = GetFileType(filename);
			DataDisplay dd = new DataDisplay(filename, ucDisplay.tcDisplay.Size);
			ucDisplay.Add_TextBox(dd, type);
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void LoadData(string filename)
		{
			try
			{
				// The first line is a header that sets the column count; every later line is one
				// record.
				int i;
				// data keeps every field as text for display, while table holds typed values with
				// column 0 as DateTime and the other columns as double.
				DataTable data = new DataTable();
				DataTable table = new DataTable();
				fileIO.Open(filename);
				string str = fileIO.Read();
				if( str != null )
				{
					string[] strarr = str.Split(',');
					for( i=0; i<strarr.Length; i++ )
					{
						// Columns are named by index ("0", "1", ...) because the header text is
						// passed separately as strarr.
						data.Columns.Add(i.ToString());
						if( i == 0 )
						{
							table.Columns.Add(i.ToString(), typeof(DateTime));
						}
						else
						{
							table.Columns.Add(i.ToString(), typeof(double));
						}
					}
					str = fileIO.Read();
					while( str != null )
					{
						DataRow data_row = data.NewRow();
						DataRow table_row = table.NewRow();
						string[] parse = str.Split(',');
						i=0;
						foreach( string element in parse )
						{
							// A line with more fields than the header throws IndexOutOfRange here,
							// which the catch reports as a corrupt file.
							data_row[i] = element;
							if( i == 0 )
							{
								// The first field must parse as a date, and later numbers as
								// doubles, under the current culture; any failure ends the whole
								// load in the catch.
								table_row[i] = Convert.ToDateTime(element);
							}
							else if( element.Length > 0 )
							{
								// Empty fields are skipped, so that cell stays DBNull instead of
								// failing to convert.
								table_row[i] = Convert.ToDouble(element);
							}
							i++;
						}
						data.Rows.Add(data_row);
						table.Rows.Add(table_row);
						str = fileIO.Read();
					}
					{
						string type = GetFileType(filename);
						DataDisplay dd = new DataDisplay(strarr, data, table, ucDisplay.tcDisplay.Size);
						ucDisplay.Add_DataGrid(dd, type);
					}
				}
				else
				{
					// A file with no lines at all gives this warning and no tab.
					MessageBox.Show(filename + " does not contain any data!", "Empty File",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				// Not reached when an exception is thrown; the catch closes the file on that path.
				fileIO.Close();
			}
			catch(Exception ex)
			{
				// Closes the file on the error path; nothing from this file is added to the
				// display.
				fileIO.Close();
				MessageBox.Show("Data File " + filename + " Corrupt!", "Data File Load Failure",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				fileIO.Write_SystemLog("Data load failure in " + filename + ": " + ex.Message);
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private string GetFileType(string filename)
		{
			// FileInfo is used only for Name, which drops the directory part.
			FileInfo fi = new FileInfo(filename);
			string[] strArr = fi.Name.Split('_');
			if( strArr.Length > 2 )
			{
				// With three or more '_' parts the third part from the end is taken:
				// "site_alarm_a_b.txt" splits into four parts, and index 1 gives "alarm".
				return strArr[strArr.Length-3];
			}
			else
			{
				// With fewer than three parts the first is taken: "alarm_x.txt" gives "alarm", and
				// a name with no '_' gives the whole name with its extension.
				return strArr[0];
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public System.Drawing.Size Size
		{
			get
			{
				return ucDisplay.Size;
			}
			set
			{
				ucDisplay.Size = value;
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public string PluginVersion
		{
			get
			{
				// Empty until a settings download has parsed a version line.
				if( protocol != null )
				{
					return protocol.version;
				}
				return "";
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public string PluginID
		{
			get
			{
				if( protocol != null )
				{
					// Empty until a settings download has parsed the SerialNum line.
					return protocol.id;
				}
				return "";
			}
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void btnRetrieve_Click(object sender, System.EventArgs e)
		{
			RetrieveData();
			// Repaints the host form after the dialog and the download have finished.
			form.Refresh();
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		private void btnOpen_Click(object sender, System.EventArgs e)
		{
			string[] Filenames = fileIO.GetOpenFilenames();
			// A null result means no file list was returned, and nothing changes.
			if( Filenames != null )
			{
				OpenPreviousData(Filenames);
			}
		}
	}
}
