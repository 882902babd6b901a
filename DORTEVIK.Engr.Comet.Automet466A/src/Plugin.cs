/*
 * A station plugin that joins the host form to one serial link and to a UnitProtocol. Init must
 * run first: it configures the port, builds and attaches the Display and DataOptions controls, and
 * creates the protocol. A retrieval builds a queue of DownloadAction steps together with matching
 * DownloadItem progress entries in info, and DownloadManager runs that queue. The protocol records
 * each file it creates in StoredFiles, and LoadFiles then shows them: .txt files as text views,
 * and .csv files parsed into tables. Every chunk of serial data is echoed to the terminal and also
 * passed to the protocol.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using System.IO;
using DORTEVIK.Engr.Attributes;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet {
  [DLL((int)DLLAttribute.DLL_ID.Automet_466A, "Automet 466A", "4", "466A")]
  public class Plugin : Interfaces.Plugin {
    SerialComm serial;
    Display ucDisplay;
    DataOptions ucOptions;
    Form form;

    /// <summary>
    /// queue and info.Items are kept in step, with one progress entry per queued action in the same
    /// order.
    /// </summary>
    ArrayList queue;
    UnitProtocol protocol;
    DownloadInfo info;
    FileIO fileIO;

    Station station;
    
    public Plugin() {
      serial = new SerialComm();
      serial.Data_Available += new SerialComm.Data_AvailableEventHandler(serial_Data_Available);

      queue = new ArrayList();
      info = new DownloadInfo();
    }

    #region Interfaces

    public void Init(Form frm, FileIO file, Station station) {
      form = frm;
      serial.PortName = station.Port;
      serial.BaudRate = station.Baud;
      // DSR/DTR flow control is turned on only for modem stations.
      if (station.Modem) {
        serial.FlowDsrDtr = true;
      }
      
      ucDisplay = new Display(serial, station);
      ucDisplay.Location = new System.Drawing.Point(220,50);
      // Fills the host form less fixed margins; a form of 800 by 600 gives 570 by 521.
      ucDisplay.Size = new System.Drawing.Size(frm.Size.Width - 230, frm.Size.Height - 79);
      ucDisplay.Visible = true;
                
      ucOptions = new DataOptions();
      ucOptions.Location = new System.Drawing.Point(12, 305);
      ucOptions.btnOpen.Click += new System.EventHandler(btnOpen_Click);
      ucOptions.btnRetrieve.Click += new System.EventHandler(btnRetrieve_Click);

      //attach plugin ucDisplay to main form
      form.Controls.Add(ucDisplay);
      form.Controls.Add(ucOptions);

      protocol = new UnitProtocol(serial, file);
      fileIO = file;

      this.station = station;
    }

    public void Cleanup() {
      //remove plugin ucDisplay from main form
      form.Controls.Remove(ucDisplay);
      form.Controls.Remove(ucOptions);

      if (serial.IsOpen()) {
        serial.Close();
      }
    }

    public bool Visible {
      set {
        ucDisplay.Visible = value;
      }
    }

    /// <summary>
    /// Incoming text is shown in the terminal first, then appended to the protocol buffer, which
    /// also moves its receive deadline forward.
    /// </summary>
    private void serial_Data_Available() {
      string inData;
      
      inData = serial.Read();
      ucDisplay.terminalWindow.AppendText(inData);

      if (protocol != null) {
        protocol.SerialEvent(inData);
      }
    }

    /// <summary>
    /// Replaces the protocol's file list with the chosen files and shows them without any download.
    /// </summary>
    public void OpenPreviousData(string[] Filenames) {
      protocol.Clear();

      foreach (string filename in Filenames) {
        protocol.StoredFiles.Add(filename);
      }

      LoadFiles();
    }

    /// <summary>
    /// Errors from setup or from the download are written to the system log and shown; the dialog
    /// is disposed on both paths.
    /// </summary>
    public void RetrieveData() {
      //Get Options
      Retrieve dlg = new Retrieve();
      DialogResult res = dlg.ShowDialog();

      if (res == DialogResult.OK) {
        try {
          SetupRetrieval(dlg);
          LoadFiles();
        } catch (Exception err) {
          fileIO.Write_SystemLog(err.Message);
          MessageBox.Show(err.Message, "Data Retrieve Error", 
            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      dlg.Dispose();
    }

    /// <summary>
    /// The protocol, progress info and queue are reset before anything is queued, so StoredFiles
    /// holds only files created by this run. Settings are queued before data, and an AutoMet
    /// wake-up step precedes each group, so checking both options queues two wake-ups.
    /// </summary>
    private void SetupRetrieval(Retrieve dlg) {
      ucDisplay.terminalWindow.Clear();
      protocol.Clear();

      info.Clear();      
      queue.Clear();

      //Get Settings and Automet Responses
      if (dlg.cbSettings.Checked) {
        Add_Automet();
        Add_Settings(); 
      }

      //Get Data and Automet Responses
      if (dlg.cbData.Checked) {
        Add_Automet();
        Add_Data(dlg.rbAll.Checked);
      }

      if (queue.Count > 0) {
        this.Retrieve();
      }
    }

    /// <summary>
    /// port_open records whether the port was already open, for example from the terminal. Only
    /// when this method opens the port does it dial, hang up afterwards, and close the port in
    /// finally. DoEvents lets the busy display paint before the blocking sleeps. Errors are
    /// rethrown as ArgumentException carrying only the message, which RetrieveData catches.
    /// </summary>
    private void Retrieve() {
      bool port_open = serial.IsOpen();

      try {
        // open port
        if (port_open == false) {
          serial.Open();
          ucDisplay.RefreshConnection();

          if (station.Modem) {
            serial.DisplayModemBusy(station.Phone);
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(500);
            serial.Dial(station.Phone);
            System.Threading.Thread.Sleep(500);
            serial.ModemBusyDone();
          }
        } 
        
        
        // Blocks until every action returns OK or one throws; Send_Cancel is handed to the status
        // dialog so the user can abort.
        DownloadManager.ManageDownload(queue, info, protocol.Send_Cancel);

        if (port_open == false && station.Modem) {
          System.Windows.Forms.Application.DoEvents();
          serial.DisplayModemBusy();
          serial.HangUp();
          serial.ModemBusyDone();
        }
      } catch(Exception err) {
        if (station.Modem) {
          serial.ModemBusyDone();
        }
        throw new ArgumentException(err.Message);
      } finally {
        if (port_open == false && 
          serial.IsOpen() == true) {
          serial.Close();
          ucDisplay.RefreshConnection();
        }
      }
    }

    /// <summary>
    /// Queues a send and then a wait for the reply, each with a progress entry of step 1 of 1 under
    /// a new item number.
    /// </summary>
    private void Add_Automet() {
      queue.Add(new DownloadAction(protocol.Send_AutoMet));
      queue.Add(new DownloadAction(protocol.Response_AutoMet));
      
      info.item_total++;
      info.Items.Enqueue(new DownloadItem("Retrieving data", 
        "Placing in AutoMet command mode", info.item_total, 1, 1));
      info.Items.Enqueue(new DownloadItem("Retrieving data", 
        "Placing in AutoMet command mode", info.item_total, 1, 1));
    }

    /// <summary>
    /// The three steps are matched by progress entries numbered 1 to 3 of 3 under one new item
    /// number.
    /// </summary>
    private void Add_Settings() {
      queue.Add(new DownloadAction(protocol.Send_Settings));
      queue.Add(new DownloadAction(protocol.Trim_Header));
      queue.Add(new DownloadAction(protocol.Recieve_Data));
      
      info.item_total++;
      info.Items.Enqueue(new DownloadItem("Retrieving settings",
        "Sending command", info.item_total, 1, 3));
      info.Items.Enqueue(new DownloadItem("Retrieving settings",
        "Trimming header data", info.item_total, 2, 3));
      info.Items.Enqueue(new DownloadItem("Retrieving settings", 
        "Recieving data", info.item_total, 3, 3));
    }

    /// <summary>
    /// Adds no item number of its own and reuses item_total from the Add_Automet call that always
    /// precedes it in SetupRetrieval; all selects the all-data command over the new-data one.
    /// </summary>
    private void Add_Data(bool all) {
      if (all) {
        queue.Add(new DownloadAction(protocol.Send_AllData));
        info.Items.Enqueue(new DownloadItem("Retrieving data",
          "Sending all data command", info.item_total, 1, 3));
      } else {
        queue.Add(new DownloadAction(protocol.Send_NewData));
        info.Items.Enqueue(new DownloadItem("Retrieving data",
          "Sending new data command", info.item_total, 1, 3));
      }

      queue.Add(new DownloadAction(protocol.Trim_Header));
      queue.Add(new DownloadAction(protocol.Recieve_Data));

      info.Items.Enqueue(new DownloadItem("Retrieving data",
        "Trimming header data", info.item_total, 2, 3));
      info.Items.Enqueue(new DownloadItem("Retrieving data",
        "Recieving data", info.item_total, 3, 3));
    }

    /// <summary>
    /// Rebuilds every view from StoredFiles. Names are matched by substring, so ".txt" or ".csv"
    /// anywhere in a name counts, and other files are skipped. RefreshData at the end shows the
    /// view of the selected tab.
    /// </summary>
    public void LoadFiles() {
      ucDisplay.Clear();

      foreach (string filename in protocol.StoredFiles) {
        if (filename.Contains(".txt")) {
          LoadText(filename);
        } else if (filename.Contains(".csv")) {
          LoadData(filename);
        }
      }

      ucDisplay.RefreshData();
    }

    //add loaded logs to the main form
    private void LoadText(string filename) {
      string file_type;
      file_type = GetFileType(filename);
      //file is valid to show data
      if (file_type != null) {
        //create data view control
        DataDisplay dd = new DataDisplay(filename, ucDisplay.tcDisplay.Size);
        ucDisplay.Add_TextBox(dd, file_type);
      }
    }

    /// <summary>
    /// The header line fixes the column count. tabstr keeps the raw text, while tabreal holds
    /// column 0 as DateTime and the rest as double. Any conversion failure, or a row with more
    /// fields than the header, lands in the catch, which closes the file, reports it as corrupt and
    /// logs it.
    /// </summary>
    private void LoadData(string filename) {
      try {
        string line;
        string[] columnHeader = null;
        int i;

        DataTable tabstr = new DataTable();
        DataTable tabreal = new DataTable();
        DataRow rowstr, rowreal;
        string[] strval;
        string file_type;

        //get column headers
        fileIO.Open(filename);
        line = fileIO.Read();
        if (line != null) {
          columnHeader = line.Split(',');
          //create column headers
          for (i = 0; i < columnHeader.Length; i++) {
            tabstr.Columns.Add(i.ToString());
            //convert data to useful data
            if (i == 0) {
              tabreal.Columns.Add(i.ToString(), typeof(System.DateTime));
            } else {
              tabreal.Columns.Add(i.ToString(), typeof(double));
            }
          }

          //create data rows
          line = fileIO.Read();
          while (line != null) {
            //create empty row
            rowstr = tabstr.NewRow();
            rowreal = tabreal.NewRow();

            //populate rows
            strval = line.Split(',');

            //set column values
            i = 0;
            foreach (string str in strval) {
              rowstr[i] = str;

              //convert data to useful data
              if (i == 0) {
                rowreal[i] = Convert.ToDateTime(str);
              } else {
                // Empty fields stay unset in tabreal; for a line "t,,3.5", column 1 is left empty
                // and column 2 gets 3.5.
                if (str.Length > 0) {
                  rowreal[i] = Convert.ToDouble(str);
                }
              }

              i++;
            }

            //add row to table
            tabstr.Rows.Add(rowstr);
            tabreal.Rows.Add(rowreal);
            line = fileIO.Read();
          }

          //create view controls
          file_type = GetFileType(filename);
          {
            DataDisplay dd = new DataDisplay(columnHeader, tabstr, tabreal, ucDisplay.tcDisplay.Size);
            ucDisplay.Add_DataGrid(dd, file_type);
          }
        } else {
          MessageBox.Show(filename + " does not contain any data!", 
            "Empty File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        fileIO.Close();
      } catch (Exception err) {
        fileIO.Close();
        MessageBox.Show("Data File " + filename + " Corrupt!", 
          "Data File Load Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
        fileIO.Write_SystemLog("Data load failure in " + filename + ": " + err.Message);
      }
    }

    /// <summary>
    /// Splits the bare file name on '_'. With three or more parts, it returns the third part from
    /// the end: "wind_data_01_02.csv" gives "data". Otherwise it returns the first part: "a_b.csv"
    /// gives "a", and "settings.txt" is returned whole.
    /// </summary>
    private string GetFileType(string filename) {
      FileInfo fi = new FileInfo(filename);
      string[] split =  fi.Name.Split(new char[] {'_'});

      if (split.Length > 2) {
        return split[split.Length - 3];
      } else {
        return split[0];
      }
    }

    public System.Drawing.Size Size {
      set {
        ucDisplay.Size = value;
      }
      get {
        return ucDisplay.Size;
      }
    }

    /// <summary>
    /// Filled only by the protocol's parsing of a settings download; it is empty before Init or
    /// before any settings retrieval.
    /// </summary>
    public string PluginVersion {
      get {
        if (protocol != null) {
          return protocol.version;
        } else {
          return "";
        }
      }
    }

    public string PluginID {
      get {
        if (protocol != null) {
          return protocol.id;
        } else {
          return "";
        }
      }
    }
    #endregion

    #region Event Handlers

    private void btnRetrieve_Click(object sender, System.EventArgs e) {
      RetrieveData();
      // Repaints the host form after the modal dialogs close.
      form.Refresh();
    }

    private void btnOpen_Click(object sender, EventArgs e) {
      //Get Filenames
      string[] filename = fileIO.GetOpenFilenames();
      
      //If user selects files
      if (filename != null) {
        OpenPreviousData(filename);
      }
    }

    #endregion
  }
}
