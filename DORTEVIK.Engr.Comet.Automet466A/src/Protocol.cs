/*
 * Runs the unit's command exchange as polled steps. Each DownloadAction returns Wait until its
 * condition is met, and DownloadManager keeps calling it while pumping Windows messages, so that
 * serial data events can append to serialRX in between. A send step writes a command, creates and
 * records the output file, sets the header marker and arms a deadline. Trim_Header then drops
 * received text before the marker, and Recieve_Data writes everything after it to the file until
 * the line falls silent. The steps share serialRX, dtTimeout, trim, CheckInfo and Cancel, while
 * DownloadInfo and DownloadItem carry the progress text.
 */
using System;
using System.Collections;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet {
  public enum ActionResponse {Wait, OK, Fail};

  public delegate ActionResponse DownloadAction();

  public class UnitProtocol {
    private SerialComm serial;

    /// <summary>
    /// TimeSpan ticks are 100 ns each, so this is a 10 second deadline.
    /// </summary>
    private const long TIMEOUT = 100000000;
    private DateTime dtTimeout;

    private string serialRX;

    private int CmdCnt;
    private string trim;
    private string parse;
    private bool CheckInfo;

    private bool Cancel;

    private FileIO fileIO;

    public ArrayList StoredFiles;
    public string version, id;

    public UnitProtocol(SerialComm sc, FileIO file) {
      serial = sc;
      version = "";
      id = "";
      CheckInfo = false;
      fileIO = file;
      StoredFiles = new ArrayList();
    }

    public void Clear() {
      CmdCnt = 0;
      serialRX = "";
      parse = "";
      Cancel = false;
      StoredFiles.Clear();
    }

    public void SerialEvent(string strRx) {
      serialRX += strRx;
      // 10,000,000 ticks is one second, so each received chunk resets the deadline, and receiving
      // ends after one second of silence.
      dtTimeout = DateTime.Now.Add(new TimeSpan(10000000));
    }

    public ActionResponse Send_AutoMet() {
      serial.Write("\r\r\r\r");

      dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
      // CmdCnt counts wake-up sends since the last Clear.
      CmdCnt++;
      return ActionResponse.OK;
    }

    /// <summary>
    /// Seeing '*' counts as a reply, and the buffer is dropped. On timeout, this throws only when
    /// it is the fourth send since Clear; at any other count a timeout still returns OK.
    /// </summary>
    public ActionResponse Response_AutoMet() {
      if (serialRX.IndexOf('*') != -1) {
        serialRX = "";
        return ActionResponse.OK;
      }

      if (DateTime.Now.Ticks > dtTimeout.Ticks) {
        if (CmdCnt == 4) {
          throw new ArgumentException("No response from 466a ");
        } else {
          return ActionResponse.OK;
        }
      }

      return ActionResponse.Wait;
    }

    /// <summary>
    /// The output file is created and recorded before the command is sent; CheckInfo stays off, so
    /// no unit info is parsed from data.
    /// </summary>
    public ActionResponse Send_AllData() {
      string filename = fileIO.Create("data", ".txt");
      StoredFiles.Add(filename);

      serial.Write("2");
      trim = "  Report";
      CheckInfo = false;
      dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
      return ActionResponse.OK;
    }

    public ActionResponse Send_NewData() {
      string filename = fileIO.Create("data", ".txt");
      StoredFiles.Add(filename);

      serial.Write("3");
      trim = "  Report";
      CheckInfo = false;
      dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
      return ActionResponse.OK;
    }

    public ActionResponse Send_Settings() {
      string filename = fileIO.Create("settings", ".txt");
      StoredFiles.Add(filename);

      serial.Write("4");
      trim = "-";
      // Turns on parsing of the firmware and station ID lines from the settings text.
      CheckInfo = true;
      dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
      return ActionResponse.OK;
    }

    /// <summary>
    /// Recieve_Data acts on Cancel only when its buffer is empty.
    /// </summary>
    public void Send_Cancel() {
      serial.Write("\r");
      Cancel = true;
    }

    /// <summary>
    /// Removes everything before the marker while keeping the marker itself: "xx  Report..."
    /// becomes "  Report...". On timeout the file is closed and the step still returns OK.
    /// </summary>
    public ActionResponse Trim_Header() {
      int pos = serialRX.IndexOf(trim);

      if (pos > -1) {
        serialRX = serialRX.Remove(0, pos);
        return ActionResponse.OK;
      }

      if (DateTime.Now.Ticks > dtTimeout.Ticks) {
        fileIO.Close();
        return ActionResponse.OK;
      } else {
        return ActionResponse.Wait;
      }
    }

    /// <summary>
    /// Each non-empty chunk is written and cleared. With an empty buffer, the deadline check comes
    /// before the cancel check, so a quiet line ends normally even if cancel was pressed.
    /// </summary>
    public ActionResponse Recieve_Data() {
      if (serialRX.Length > 0) {
        if (CheckInfo) {
          Parse_UnitInfo();
        }

        fileIO.Write(serialRX);
        serialRX = "";
      } else {
        if (DateTime.Now.Ticks > dtTimeout.Ticks) {
          fileIO.Close();
          return ActionResponse.OK;
        }

        if (Cancel) {
          fileIO.Close();
          throw new ArgumentException("Download aborted by user!");
        }
      }

      return ActionResponse.Wait;
    }

    /// <summary>
    /// Only complete lines are handled, and a partial line stays in parse for the next call. The
    /// value is taken after the first colon with its trailing CR removed, so "Station ID: AB\r"
    /// gives " AB", leading space kept. A firmware line stops any further parsing.
    /// </summary>
    private void Parse_UnitInfo() {
      parse += serialRX;
      int pos = parse.IndexOf('\n');

      while (pos != -1) {
        string data = parse.Substring(0, pos);

        if (data.IndexOf("Firmware:") != -1) {
          version = data.Remove(0, data.IndexOf(':') + 1);
          version = version.TrimEnd('\r');
          CheckInfo = false;
        } else if (data.IndexOf("Station ID:") != -1) {
          id = data.Remove(0, data.IndexOf(':') + 1);
          id = id.TrimEnd('\r');
        }

        parse = parse.Remove(0, pos + 1);
        pos = parse.IndexOf('\n');
      }
    }

    public delegate void CancelDownload();
  }

  /// <summary>
  /// item_total numbers the progress groups, and Items holds one entry per queued action.
  /// </summary>
  public class DownloadInfo {
    public int item_total;
    public Queue Items;
    
    public DownloadInfo() {
      Items = new Queue();
    }

    public void Clear() {
      item_total = 0;
      Items.Clear();
    }
  }
  
  class DownloadItem {
    public string description, status;
    public int item_num, status_num, status_total;

    public DownloadItem(string ItemDescription, string ItemStatus, int ItemNum, 
      int StatusNum, int StatusTotal) {
      description = ItemDescription;
      status = ItemStatus;
      item_num = ItemNum;
      status_num = StatusNum;
      status_total = StatusTotal;
    }
  }

  /// <summary>
  /// Calls each action repeatedly until it returns OK, advancing the status dialog before each
  /// action. An exception marks the dialog as failed and is rethrown as ArgumentException, so Done
  /// is reached only when every action succeeds.
  /// </summary>
  class DownloadManager {
    public static void ManageDownload(ArrayList queue, DownloadInfo info, 
      UnitProtocol.CancelDownload Send_Cancel) {
      DownloadStatus dlg = new DownloadStatus(info, Send_Cancel);
      dlg.Show();

      ActionResponse res = ActionResponse.Wait;

      foreach (DownloadAction act in queue) {
        dlg.Next();
        do {
          try {
            res = act();
          } catch (Exception err) {
            dlg.Error();
            throw new ArgumentException(err.Message);
          }
          System.Windows.Forms.Application.DoEvents();
        } while (res != ActionResponse.OK);
      }

      dlg.Done();
    }
  }
}
