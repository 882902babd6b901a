/*
 * Drives a download from the unit over a serial link: it writes one command, then buffers whatever
 * text comes back and writes it to a file. Each Send_ method creates a new file through fileIO,
 * adds its path to StoredFiles, writes the command, sets the header marker to look for and arms a
 * deadline. Trim_Header returns Wait until that marker arrives or the deadline passes.
 * Recieve_Data then returns Wait while data keeps coming and OK once nothing arrives before the
 * deadline. Each chunk passed to SerialEvent moves the deadline one second ahead, so a transfer
 * ends after a second of silence.
 */
using System;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet
{
  public class UnitProtocol
  {
    /// <summary>
    /// TimeSpan counts ticks of 100 ns, so this is 10 seconds to wait for the first reply.
    /// </summary>
    private const long TIMEOUT = 100000000;
    private DORTEVIK.Engr.Serial.SerialComm serial;
    private DateTime dtTimeout;
    private string serialRX;
    private int CmdCnt;
    private string trim;
    private string parse;
    private bool CheckInfo;
    private bool Cancel;
    private DORTEVIK.Engr.Comet.Interfaces.FileIO fileIO;
    public System.Collections.ArrayList StoredFiles;
    public string version, id;
    public int records;

    public UnitProtocol(DORTEVIK.Engr.Serial.SerialComm sc, DORTEVIK.Engr.Comet.Interfaces.FileIO file)
    {
      serial = sc;
      version = "";
      id = "";
      CheckInfo = false;
      fileIO = file;

      StoredFiles = new System.Collections.ArrayList();
    }
    /// <summary>
    /// Resets the buffers and forgets stored file paths. CheckInfo, version, id and records are
    /// left as they are.
    /// </summary>
    public void Clear()
    {
      CmdCnt = 0;
      serialRX = "";
      parse = "";
      StoredFiles.Clear();
    }

    public void SerialEvent(string strRx)
    {
      serialRX += strRx;
      // 10000000 ticks is one second past the latest chunk.
      dtTimeout = System.DateTime.Now.Add(new TimeSpan(10000000));
    }

    public ActionResponse Send_AllData()
    {
      string infile = fileIO.Create("data", ".csv");
      this.StoredFiles.Add(infile);

      serial.Write("2\r");
      trim = "Time";
      CheckInfo = false;
      dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
      this.Cancel = false;
      return ActionResponse.OK;
    }

    public ActionResponse Send_NewData()
    {
      string infile = fileIO.Create("data", ".csv");
      this.StoredFiles.Add(infile);

      serial.Write("3\r");
      trim = "Time";
      CheckInfo = false;
      dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
      this.Cancel = false;
      return ActionResponse.OK;
    }

    public ActionResponse Send_LastData()
    {
      string infile = fileIO.Create("data", ".csv");
      this.StoredFiles.Add(infile);

      // Sends "4 " followed by records, so records must be set before this call.
      serial.Write("4 " + records.ToString() + "\r");
      trim = "Time";
      CheckInfo = false;
      dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
      this.Cancel = false;
      return ActionResponse.OK;
    }

    public ActionResponse Send_Settings()
    {
      string infile = fileIO.Create("settings", ".txt");
      this.StoredFiles.Add(infile);

      serial.Write("1\r");
      // The settings reply is trimmed up to "GT-526" rather than "Time".
      trim = "GT-526";
      CheckInfo = true; //Request settings for Info
      dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
      this.Cancel = false;
      return ActionResponse.OK;
    }

    /// <summary>
    /// Recieve_Data acts on Cancel only when its buffer is empty and the deadline has not yet
    /// passed.
    /// </summary>
    public void Send_Cancel()
    {
      serial.Write("\r");
      this.Cancel = true;
    }

    public ActionResponse Trim_Header()
    {
      //Serial Read
      //Search for header text
      int index = serialRX.IndexOf(trim);
      // Remove(0, index) drops only the text before the marker and keeps the marker itself.
      if (index > -1)
      {
        //Remove header
        serialRX = serialRX.Remove(0, index);

        return ActionResponse.OK;
      }
      else if (System.DateTime.Now.Ticks > dtTimeout.Ticks)
      {
        fileIO.Close();

        return ActionResponse.OK;
      }
      else
        return ActionResponse.Wait;
    }

    /// <summary>
    /// Pending data is handled before the deadline and Cancel are checked, so data that keeps
    /// arriving holds off both.
    /// </summary>
    public ActionResponse Recieve_Data()
    {
      //Serial Read

      if (serialRX.Length > 0)
      {
        //If we are waiting for unit info
        if (CheckInfo)
          Parse_UnitInfo();

        fileIO.Write(serialRX);
        serialRX = "";
      }
      else if (System.DateTime.Now.Ticks > dtTimeout.Ticks)
      {
        fileIO.Close();

        return ActionResponse.OK;
      }
      else if (Cancel)
      {
        fileIO.Close();
        throw new ArgumentException("Download aborted by user!");
      }

      return ActionResponse.Wait;
    }

    /// <summary>
    /// Adds the chunk to parse and consumes only complete lines, so a partial last line waits for
    /// the next chunk. The version is the text after the first '3' in the line: for example, "80203
    /// 1.2\r" gives " 1.2". The id is the text after the first comma. Finding the id clears
    /// CheckInfo, so later chunks are no longer parsed.
    /// </summary>
    private void Parse_UnitInfo()
    {
      //Save recieved bytes
      parse += serialRX;

      //Break apart any lines
      int index = parse.IndexOf('\n');
      while (index != -1)
      {
        //Get/Save info about firmware and current IDs
        string line = parse.Substring(0, index);
        if (line.IndexOf("80203") != -1)
        {
          this.version = line.Remove(0, line.IndexOf('3') + 1);
          this.version = this.version.TrimEnd('\r');
        }
        else if (line.IndexOf("Location,") != -1)
        {
          this.id = line.Remove(0, line.IndexOf(',') + 1);
          this.id = this.id.TrimEnd('\r');

          this.CheckInfo = false;
        }

        //Shorten line
        parse = parse.Remove(0, index + 1);
        index = parse.IndexOf('\n');
      }
    }

    public delegate void CancelDownload();
  }
}
