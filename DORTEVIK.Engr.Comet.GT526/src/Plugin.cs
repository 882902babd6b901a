/*
 * Connects one GT-526 station's serial port to a terminal display and to a UnitProtocol that
 * writes the unit's replies into files. Every chunk the port reports is shown in the terminal and
 * also handed to the protocol. A retrieve request fills a queue of protocol steps and a matching
 * list of progress items, opens the port (dialling it for a modem), lets DownloadManager run the
 * steps, and then loads every file the protocol created into the display. Opening earlier files
 * skips the port and sends the chosen names through the same loading path. Init must run before
 * any member that uses the display, protocol or station.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet.Interfaces;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Comet
{
  /// <summary>
  /// The GT-526's plugin: ties the serial port, its UnitProtocol, the download queue and the
  /// display together for one station.
  /// </summary>
  [DLL((int)DLLAttribute.DLL_ID.GT_526, "GT-526", "1\r", "GT-526")]
  public class Plugin : Interfaces.Plugin
  {
    /// <summary>
    /// The one port used by this plugin, its Display and its UnitProtocol, which are all handed
    /// this instance in Init.
    /// </summary>
    private SerialComm serial;
    private Display ucDisplay;
    private DataOptions ucOptions;
    private Form form;

    /// <summary>
    /// Holds the DownloadAction steps in run order; info.Items gets one DownloadItem for each
    /// queued step, in the same order.
    /// </summary>
    private ArrayList queue;
    private UnitProtocol protocol;
    private DownloadInfo info;

    private Interfaces.FileIO fileIO;
    private Interfaces.Station station;

    public Plugin()
    {
      serial = new SerialComm();
      // Subscribed before Init runs, but the handler writes to the display that Init creates.
      serial.Data_Available += new SerialComm.Data_AvailableEventHandler(serial_Data_Available);

      queue = new ArrayList();
      info = new DownloadInfo();
    }

    public void Init(Form frm, Interfaces.FileIO file, Interfaces.Station station)
    {
      form = frm;
      serial.PortName = station.Port;
      serial.BaudRate = station.Baud;
      if (station.Modem)
      {
        serial.FlowDsrDtr = true;
      }

      ucDisplay = new Display(serial, station);
      ucDisplay.Location = new System.Drawing.Point(220, 50);
      // For example, an 800x600 form gives a 570x521 display.
      ucDisplay.Size = new System.Drawing.Size(frm.Size.Width - 230, frm.Size.Height - 79);
      ucDisplay.Visible = true;

      ucOptions = new DataOptions();
      ucOptions.Location = new System.Drawing.Point(12, 305);
      ucOptions.btnOpen.Click += new EventHandler(this.btnOpen_Click);
      ucOptions.btnRetrieve.Click += new EventHandler(this.btnRetrieve_Click);

      form.Controls.Add(ucDisplay);
      form.Controls.Add(ucOptions);

      // Built last, so until Init runs PluginVersion and PluginID return "" and incoming data
      // skips the protocol.
      protocol = new UnitProtocol(serial, file);
      fileIO = file;
      this.station = station;
    }

    public void Cleanup()
    {
      form.Controls.Remove(ucDisplay);
      form.Controls.Remove(ucOptions);
      if (serial.IsOpen())
      {
        serial.Close();
      }
    }

    public bool Visible
    {
      set { ucDisplay.Visible = value; }
    }

    private void serial_Data_Available()
    {
      string str = serial.Read();
      ucDisplay.terminalWindow.AppendText(str);
      if (protocol != null)
      {
        protocol.SerialEvent(str);
      }
    }

    public void OpenPreviousData(string[] Filenames)
    {
      // Clear empties StoredFiles, so only the files chosen here are loaded.
      protocol.Clear();
      foreach (string name in Filenames)
      {
        protocol.StoredFiles.Add(name);
      }
      LoadFiles();
    }

    public void RetrieveData()
    {
      Retrieve dlg = new Retrieve();
      if (dlg.ShowDialog() == DialogResult.OK)
      {
        // Setup and loading failures are logged and shown here, so the dialog is still disposed
        // after a failed download.
        try
        {
          SetupRetrieval(dlg);
          LoadFiles();
        }
        catch (Exception ex)
        {
          fileIO.Write_SystemLog(ex.Message);
          MessageBox.Show(ex.Message, "Data Retrieve Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      dlg.Dispose();
    }

    private void SetupRetrieval(Retrieve dlg)
    {
      // Clears terminal, protocol, progress and queue so nothing from an earlier retrieval is
      // reused.
      ucDisplay.terminalWindow.Clear();
      protocol.Clear();
      info.Clear();
      queue.Clear();
      if (dlg.cbSettings.Checked)
      {
        Add_Settings();
      }
      if (dlg.cbData.Checked)
      {
        // Send_LastData sends this count, so it must be set before the data steps are queued and
        // run.
        protocol.records = (int)dlg.nudRecords.Value;
        Add_Data(dlg.rbAll.Checked, dlg.rbLast.Checked);
      }
      // With neither box ticked nothing is queued and the port is left alone; LoadFiles then shows
      // an empty display, since StoredFiles was just cleared.
      if (queue.Count > 0)
      {
        Retrieve();
      }
    }

    private void Retrieve()
    {
      // Only a connection opened here is dialled, hung up and closed here.
      bool isOpen = serial.IsOpen();
      try
      {
        if (!isOpen)
        {
          serial.Open();
          ucDisplay.RefreshConnection();
          if (station.Modem)
          {
            // ModemBusyDone must follow so the Dialing window's thread ends; the catch below also
            // calls it when Dial throws.
            serial.DisplayModemBusy(station.Phone);
            Application.DoEvents();
            Thread.Sleep(500);
            serial.Dial(station.Phone);
            Thread.Sleep(500);
            serial.ModemBusyDone();
          }
        }
        DownloadManager.ManageDownload(queue, info, new UnitProtocol.CancelDownload(protocol.Send_Cancel));
        if (!isOpen && station.Modem)
        {
          Application.DoEvents();
          serial.DisplayModemBusy();
          serial.HangUp();
          serial.ModemBusyDone();
        }
      }
      catch (Exception ex)
      {
        if (station.Modem)
        {
          serial.ModemBusyDone();
        }
        // Every failure leaves as an ArgumentException carrying only the message, which
        // RetrieveData logs and shows; the finally block still runs first.
        throw new ArgumentException(ex.Message);
      }
      finally
      {
        // Closes only a port this call opened, so a connection the user opened beforehand stays
        // open.
        if (!isOpen && serial.IsOpen())
        {
          serial.Close();
          ucDisplay.RefreshConnection();
        }
      }
    }

    private void Add_Settings()
    {
      queue.Add(new DownloadAction(protocol.Send_Settings));
      queue.Add(new DownloadAction(protocol.Trim_Header));
      queue.Add(new DownloadAction(protocol.Recieve_Data));

      // item_total numbers each group of steps; each DownloadItem carries that number, its step
      // and the step count 3.
      info.item_total++;
      info.Items.Enqueue(new DownloadItem("Retrieving settings", "Sending command", info.item_total, 1, 3));
      info.Items.Enqueue(new DownloadItem("Retrieving settings", "Trimming header data", info.item_total, 2, 3));
      info.Items.Enqueue(new DownloadItem("Retrieving settings", "Recieving data", info.item_total, 3, 3));
    }

    private void Add_Data(bool all, bool last)
    {
      info.item_total++;
      // all wins over last, and when neither is set the new-data command is sent; for example all
      // false and last true queues Send_LastData.
      if (all)
      {
        queue.Add(new DownloadAction(protocol.Send_AllData));
        info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending all data command", info.item_total, 1, 3));
      }
      else if (last)
      {
        queue.Add(new DownloadAction(protocol.Send_LastData));
        info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending last data command", info.item_total, 1, 3));
      }
      else
      {
        queue.Add(new DownloadAction(protocol.Send_NewData));
        info.Items.Enqueue(new DownloadItem("Retrieving data", "Sending new data command", info.item_total, 1, 3));
      }
      // Each data command is followed by the same trim and receive steps as the settings download.
      queue.Add(new DownloadAction(protocol.Trim_Header));
      queue.Add(new DownloadAction(protocol.Recieve_Data));

      info.Items.Enqueue(new DownloadItem("Retrieving data", "Trimming header data", info.item_total, 2, 3));
      info.Items.Enqueue(new DownloadItem("Retrieving data", "Recieving data", info.item_total, 3, 3));
    }

    public void LoadFiles()
    {
      ucDisplay.Clear();
      // The type is picked by finding ".txt" or ".csv" anywhere in the name, ".txt" first; any
      // other file is skipped.
      foreach (string file in protocol.StoredFiles)
      {
        if (file.Contains(".txt"))
        {
          LoadText(file);
        }
        else if (file.Contains(".csv"))
        {
          LoadData(file);
        }
      }
      // Refreshed once after all files are added.
      ucDisplay.RefreshData();
    }

    private void LoadText(string filename)
    {
      DataDisplay text = new DataDisplay(filename, ucDisplay.tcDisplay.Size);
      ucDisplay.Add_TextBox(text, GetFileType(filename));
    }

    /// <summary>
    /// The first line gives the headers and the column count; column 0 is read as a DateTime and
    /// the rest as doubles. A file that fails to parse is reported as corrupt.
    /// </summary>
    private void LoadData(string filename)
    {
      try
      {
        // data keeps every cell as text and table the parsed values, row for row; both go to
        // DataDisplay.
        DataTable data = new DataTable();
        DataTable table = new DataTable();
        fileIO.Open(filename);
        string str = fileIO.Read();
        if (str != null)
        {
          string[] headers = str.Split(',');
          for (int i = 0; i < headers.Length; i++)
          {
            data.Columns.Add(i.ToString());
            if (i == 0)
            {
              table.Columns.Add(i.ToString(), typeof(DateTime));
            }
            else
            {
              table.Columns.Add(i.ToString(), typeof(double));
            }
          }
          str = fileIO.Read();
          while (str != null)
          {
            DataRow data_row = data.NewRow();
            DataRow table_row = table.NewRow();
            // A line with more fields than the header row throws and the file is reported corrupt;
            // a shorter line leaves its last cells empty.
            int i = 0;
            foreach (string element in str.Split(','))
            {
              data_row[i] = element;
              if (i == 0)
              {
                // An empty or unparsable time cell throws, so the whole file is reported corrupt.
                table_row[i] = Convert.ToDateTime(element);
              }
              else if (element.Length > 0)
              {
                table_row[i] = Convert.ToDouble(element);
              }
              i++;
            }
            data.Rows.Add(data_row);
            table.Rows.Add(table_row);
            str = fileIO.Read();
          }
          DataDisplay dd = new DataDisplay(headers, data, table, ucDisplay.tcDisplay.Size);
          ucDisplay.Add_DataGrid(dd, GetFileType(filename));
        }
        else
        {
          MessageBox.Show(filename + " does not contain any data!", "Empty File",
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        // Closed on both branches, and again in the catch, so the reader never stays open after a
        // load.
        fileIO.Close();
      }
      catch (Exception ex)
      {
        fileIO.Close();
        MessageBox.Show("Data File " + filename + " Corrupt!", "Data File Load Failure",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
        fileIO.Write_SystemLog("Data load failure in " + filename + ": " + ex.Message);
      }
    }

    /// <summary>
    /// The third '_'-separated part from the end of the name, or the first part when there are
    /// fewer than three: "data_yyMMdd_HHmmss.csv" gives "data".
    /// </summary>
    private string GetFileType(string filename)
    {
      string[] strArr = new FileInfo(filename).Name.Split('_');
      if (strArr.Length > 2)
      {
        return strArr[strArr.Length - 3];
      }
      return strArr[0];
    }

    public System.Drawing.Size Size
    {
      get { return ucDisplay.Size; }
      set { ucDisplay.Size = value; }
    }

    public string PluginVersion
    {
      get
      {
        // The protocol fills version when it parses a settings reply, so this stays "" until
        // settings have been downloaded.
        if (protocol != null)
        {
          return protocol.version;
        }
        return "";
      }
    }

    public string PluginID
    {
      get
      {
        // Set from the "Location," line of a settings reply; "" until then.
        if (protocol != null)
        {
          return protocol.id;
        }
        return "";
      }
    }

    private void btnRetrieve_Click(object sender, EventArgs e)
    {
      RetrieveData();
      // Repaints the host form after the retrieval and loading have finished.
      form.Refresh();
    }

    private void btnOpen_Click(object sender, EventArgs e)
    {
      string[] Filenames = fileIO.GetOpenFilenames();
      // Null means the user cancelled the dialog, and the current display is kept.
      if (Filenames != null)
      {
        OpenPreviousData(Filenames);
      }
    }
  }
}
