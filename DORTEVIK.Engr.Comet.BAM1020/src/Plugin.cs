/*
 * Hosts the BAM 1020 plugin in the main form: it wires the serial port, display and option
 * controls, and on Retrieve builds a list of protocol steps plus matching progress items and runs
 * them through DownloadManager. Serial data goes both to the terminal window and to UnitProtocol,
 * which buffers it for the polling steps. Files the download creates, or files the user opens, are
 * listed in protocol.StoredFiles, and LoadFiles turns each .txt or .csv among them into a display
 * tab. Init must run before most members, since the protocol and controls are created there.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using DORTEVIK.Engr.Comet.Interfaces;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Comet
{
	[DLL((int)DLLAttribute.DLL_ID.BAM1020, "BAM 1020", "4", "BAM 1020")]
	public class Plugin : DORTEVIK.Engr.Comet.Interfaces.Plugin
	{
		SerialComm serial;
		Display ucDisplay;
		DataOptions ucOptions;
		Form form;
		/// <summary>
		/// Parallel to info.Items: one DownloadAction here for each DownloadItem there, in the same
		/// order.
		/// </summary>
		ArrayList queue;
		UnitProtocol protocol;
		DownloadInfo info;
		FileIO fileIO;
		Station station;

		public Plugin()
		{		
			serial = new SerialComm();
			serial.Data_Available += new SerialComm.Data_AvailableEventHandler(serial_Data_Available);
		
			queue = new ArrayList();
			info = new DownloadInfo();
		}

		public void Init(Form frm, FileIO file, Station station)
		{
			form = frm;

			serial.PortName = station.Port;
			serial.BaudRate = station.Baud;
			if(station.Modem)
				serial.FlowDsrDtr  = true;

			ucDisplay = new Display(serial, station);
			ucDisplay.Location = new Point(220,50);
			ucDisplay.Size = new Size(frm.Size.Width - 230, frm.Size.Height - 79);
			ucDisplay.Visible = true;
			
			ucOptions = new DataOptions();
			ucOptions.Location = new Point(12,305);

			ucOptions.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			ucOptions.btnRetrieve.Click += new System.EventHandler(this.btnRetrieve_Click);

			form.Controls.Add(ucDisplay);
			form.Controls.Add(ucOptions);

			protocol = new UnitProtocol(serial, file);

			fileIO = file; //for use in plugin.
			this.station = station;
		}

		public void Cleanup()
		{
			form.Controls.Remove(ucDisplay);
			form.Controls.Remove(ucOptions);

			if(serial.IsOpen())
				serial.Close();
		}

		public bool Visible
		{
			set {ucDisplay.Visible = value;}
		}

		/// <summary>
		/// Runs for each serial data event; protocol is null until Init, so it is checked.
		/// </summary>
		private void serial_Data_Available()
		{
			string data = serial.Read();
			ucDisplay.terminalWindow.AppendText(data);

			if(protocol != null)
				protocol.SerialEvent(data);
				
		}

		/// <summary>
		/// Replaces the file list with the chosen files and shows them without talking to the unit.
		/// </summary>
		public void OpenPreviousData(string[] Filenames)
		{
			protocol.Clear();
			foreach(string f in Filenames)
				protocol.StoredFiles.Add(f);
			
			LoadFiles();
		}

		public void RetrieveData()
		{
			Retrieve r = new Retrieve();
			
			DialogResult result = r.ShowDialog();
			
			if(result == DialogResult.OK)
			{
				// Errors from setup or the download are logged and shown here rather than passed
				// up.
				try
				{				
					SetupRetrieval(r);			
					LoadFiles();
				}
				catch(Exception ex)
				{
					fileIO.Write_SystemLog(ex.Message);
					MessageBox.Show(ex.Message,"Data Retrieve Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			r.Dispose();
		}

		/// <summary>
		/// Clears all buffers and lists first so the action queue and progress items start in step.
		/// Each selected section is preceded by its own AutoMet send/response pair; with none
		/// selected the queue stays empty and no transfer happens.
		/// </summary>
		private void SetupRetrieval(Retrieve dlg)
		{
			ucDisplay.terminalWindow.Clear();

			protocol.Clear();
			info.Clear();
			queue.Clear();

			if(dlg.cbSettings.Checked)
			{
				Add_Automet();
				Add_Settings();
			}
			if(dlg.cbData.Checked)
			{
				Add_Automet();
				Add_Data(dlg.rbAll.Checked);
			}

			if(dlg.cbAlarm.Checked)
			{
				Add_Automet();
				Add_Alarm();
			}

			if(queue.Count > 0)
				this.Retrieve();
		}

		private void Retrieve()
		{
			// Only when the port was closed beforehand does this call open and dial it, and later
			// hang up and close it, so a connection the user already opened stays as it was.
			bool intendedOpenState = serial.IsOpen();
			
			try
			{
				if(!intendedOpenState)
				{
					serial.Open();
					ucDisplay.RefreshConnection();

					if(station.Modem)
					{
						serial.DisplayModemBusy(station.Phone);
						Application.DoEvents();
						System.Threading.Thread.Sleep(500);
						serial.Dial(station.Phone);
						System.Threading.Thread.Sleep(500);
						serial.ModemBusyDone();
					}
					
				}

				// Blocks until every step returns OK or one throws; the status window's button
				// calls protocol.Send_Cancel while downloading.
				DownloadManager.ManageDownload(queue, info, new UnitProtocol.CancelDownload(protocol.Send_Cancel));

				if(!intendedOpenState)
					if(station.Modem)
					{
						Application.DoEvents();
						serial.DisplayModemBusy();
						serial.HangUp();
						serial.ModemBusyDone();
					}
			}
			catch(Exception ex)
			{
				if(station.Modem)
					serial.ModemBusyDone();

				// Clears the modem busy display and rethrows with only the message; the finally
				// block still closes a port this call opened.
				throw new ArgumentException(ex.Message);
			}
			finally
			{
				if(!intendedOpenState && serial.IsOpen())
				{
					serial.Close();
					ucDisplay.RefreshConnection();
				}
			}
		}

		private void Add_Automet()
		{
			// Two actions and two items: the send step and the step that waits for a '*' reply.
			// item_total is raised once, so the pair counts as one group.
			queue.Add(new DownloadAction(protocol.Send_AutoMet));
			queue.Add(new DownloadAction(protocol.Response_AutoMet));
			
			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Placing in AutoMet command mode", info.item_total, 1, 1));
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Placing in AutoMet command mode", info.item_total, 1, 1));					
		}

		private void Add_Settings()
		{
			// Three actions matched by three items numbered 1 to 3 of 3 within one new group.
			queue.Add(new DownloadAction(protocol.Send_Settings));
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));

			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving settings", "Sending command", info.item_total, 1, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving settings", "Trimming header data", info.item_total, 2, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving settings", "Recieving data", info.item_total, 3, 3));		
		}

		/// <summary>
		/// Queues five actions with items 1 to 5 of 5; the all flag picks the all-data or new-data
		/// command for step 3. item_total is not raised here, so these items share the group number
		/// of the preceding AutoMet pair.
		/// </summary>
		private void Add_Data(bool all)
		{
			queue.Add(new DownloadAction(protocol.Send_CSV));
			queue.Add(new DownloadAction(protocol.Trim_Header));

			info.Items.Enqueue(new DownloadItem("Retrieving data", "Setting to CSV", info.item_total, 1, 5));
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Trimming menu",	info.item_total, 2, 5));
			
			if(all)
			{
				queue.Add(new DownloadAction(protocol.Send_AllData));
				info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending all data command", info.item_total, 3, 5));
			}
			else
			{
				queue.Add(new DownloadAction(protocol.Send_NewData));
				info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending new data command", info.item_total, 3, 5));
			}
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));

			info.Items.Enqueue(new DownloadItem("Retrieving data", "Trimming header data", info.item_total, 4, 5));
			info.Items.Enqueue(new DownloadItem("Retrieving data", "Recieving data", info.item_total, 5, 5));
		}

		private void Add_Alarm()
		{
			queue.Add(new DownloadAction(protocol.Send_Alarm));
			queue.Add(new DownloadAction(protocol.Trim_Header));
			queue.Add(new DownloadAction(protocol.Recieve_Data));

			info.item_total++;
			info.Items.Enqueue(new DownloadItem("Retrieving alarm data", "Sending command", info.item_total, 1, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving alarm data", "Trimming header data", info.item_total, 2, 3));
			info.Items.Enqueue(new DownloadItem("Retrieving alarm data", "Recieving data", info.item_total, 3, 3));	
		}

		public void LoadFiles()
		{
			ucDisplay.Clear();

			// Files are chosen by whether the path contains .txt or .csv anywhere; others are
			// skipped.
			foreach(string file in protocol.StoredFiles)
			{
				if (file.Contains(".txt"))
					LoadText(file);
				else if (file.Contains(".csv"))
					LoadData(file);
			}

			ucDisplay.RefreshData();
		}

		private void LoadText(string filename)
		{
			string type = GetFileType(filename);
			DataDisplay dd = new DataDisplay(filename, ucDisplay.tcDisplay.Size);
			ucDisplay.Add_TextBox(dd, type);
		}

		/// <summary>
		/// Reads a CSV into two tables with the same columns: text for display, and typed values
		/// (DateTime first, double after) for processing.
		/// </summary>
		private void LoadData(string filename)
		{
			try
			{
				DataTable dt_display = new DataTable();
				DataTable dt_process = new DataTable();
				fileIO.Open(filename);

				string data = fileIO.Read();

				if(data != null)
				{
					// Empty header fields get no column, and columns are named by their index k,
					// e.g. header 'Time,A,B,' gives columns 0, 1 and 2.
					string[] columns = data.Split(',');
					for(int k = 0; k < columns.Length; k ++)
					{
						if(columns[k].Length > 0)
						{
							dt_display.Columns.Add(k.ToString());
							if(k == 0)
								dt_process.Columns.Add(k.ToString(), typeof(System.DateTime));
							else
								dt_process.Columns.Add(k.ToString(), typeof(double));
						}
					}

					data = fileIO.Read();

					while(data != null)
					{
						string[] CurrentRow = data.Split(',');
					
						int j = 0;

						// Only rows with one field more than the column count are kept, e.g.
						// 't,1,2,' for three columns; other rows are dropped without notice.
						if(CurrentRow.Length == (dt_display.Columns.Count + 1))
						{
							DataRow dr_display = dt_display.NewRow();
							DataRow dr_process = dt_process.NewRow();

							foreach(string d in CurrentRow)
							{
								if(j < dt_display.Columns.Count)
								{
									dr_display[j] = d;
									if(j == 0)
									{											
										dr_process[j] = Convert.ToDateTime(d);
									}
									else
									{
										// Empty numeric cells are left null in the processing
										// table.
										if(d.Length > 0)
											dr_process[j] = Convert.ToDouble(d);
									}
								}
								j++;
							}

							dt_display.Rows.Add(dr_display);
							dt_process.Rows.Add(dr_process);
						}

						data = fileIO.Read();
					}
							
					string type = GetFileType(filename);
					DataDisplay dd = new DataDisplay(columns, dt_display, dt_process, ucDisplay.tcDisplay.Size);
					ucDisplay.Add_DataGrid(dd,type);
				}
				else
					MessageBox.Show(filename + " does not contain any data!", "Empty File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					
				fileIO.Close();
			}

			catch(Exception e)
			{
				// Any read or conversion failure abandons the whole file: it is closed, reported
				// and logged, and no tab is added.
				fileIO.Close();
				MessageBox.Show("Data File " + filename + " Corrupt!", "Data File Load Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
				fileIO.Write_SystemLog("Data load failure in " + filename + ": " + e.Message);
			}
		}

		/// <summary>
		/// Takes the third-from-last underscore-separated part of the file name, or the first part
		/// when there are fewer than three, e.g. site_data_a_b.csv gives data and settings.txt
		/// gives settings.
		/// </summary>
		string GetFileType(string filename)
		{
			FileInfo fi = new FileInfo(filename);
			string[] split = fi.Name.Split('_');
			
			if(split.Length > 2)
				return split[split.Length - 3];
			else
				return split[0];
		}

		public Size Size
		{
			get{return ucDisplay.Size;}
			set{ucDisplay.Size = value;}
		}

		/// <summary>
		/// Empty until a settings download parses a firmware line.
		/// </summary>
		public string PluginVersion
		{
			get
			{
				 if(protocol != null)
					return protocol.version;
				 else return "";
			}
		}

		public string PluginID
		{
			get
			{
				 if(protocol != null)
					return protocol.id;
				 else return "";
			}
		}

		private void btnRetrieve_Click(object sender, System.EventArgs e)
		{
			RetrieveData();
			form.Refresh();
		}

		private void btnOpen_Click(object sender, System.EventArgs e)
		{
			string[] files = fileIO.GetOpenFilenames();
			if(files != null)
				OpenPreviousData(files);
		}
	}
}
