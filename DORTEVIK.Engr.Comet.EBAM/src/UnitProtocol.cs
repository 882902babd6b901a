/*
 * Holds the state for one serial exchange with the unit: a receive buffer filled by SerialEvent, a
 * marker string to trim to, a deadline, a cancel flag and the list of created files. Each Send_
 * method writes a command, creates an output file through fileIO, records it in StoredFiles and
 * arms a deadline. Trim_Header and Recieve_Data are then polled, returning Wait until their data
 * or deadline arrives. All of these return ActionResponse so DownloadManager can run them as a
 * queue in the order send, trim, receive.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// UnitProtocol.
	/// </summary>
	public class UnitProtocol
	{
        /// <summary>
        /// Lets the progress window request a cancel; Plugin binds it to Send_Cancel.
        /// </summary>
        public delegate void CancelDownload();
        //---------------------------------------------------------------------
        #region Constants
        //---------------------------------------------------------------------
        // Timeout in 100 nanosecond intervals
		private const long TIMEOUT = 100000000;
		#endregion
        //---------------------------------------------------------------------
        #region Private members
        //---------------------------------------------------------------------
		private DORTEVIK.Engr.Serial.SerialComm serial;
		/// <summary>
		/// Deadline checked by the polling methods: 10 seconds after a command, then pushed to 1
		/// second after each received chunk.
		/// </summary>
		private System.DateTime dtTimeout;
		private string serialRX;
		/// <summary>
		/// Counts Send_AutoMet calls since the last Clear.
		/// </summary>
		private int CmdCnt;
		/// <summary>
		/// Marker text that Trim_Header looks for; set by each Send_ method.
		/// </summary>
		private string trim;
		/// <summary>
		/// Holds any incomplete line between Parse_UnitInfo calls.
		/// </summary>
		private string parse;
		/// <summary>
		/// Set only by Send_Settings, and cleared once the serial number line has been parsed.
		/// </summary>
		private bool CheckInfo;
		/// <summary>
		/// Set by Send_Cancel and reset by each Send_ method, so a cancel from a prior download
		/// does not carry over.
		/// </summary>
		private bool Cancel;
		private Interfaces.FileIO fileIO;
		#endregion
        //---------------------------------------------------------------------
        #region Public members
        //---------------------------------------------------------------------
		public System.Collections.ArrayList StoredFiles;
		public string version;
		public string id;
		#endregion
        //---------------------------------------------------------------------
		public UnitProtocol(SerialComm sc, DORTEVIK.Engr.Comet.Interfaces.FileIO file)
		{
			serial = sc;
			version = "";
			id = "";
			CheckInfo = false;
			fileIO = file;
			StoredFiles = new ArrayList();
		}
        //---------------------------------------------------------------------
		public void Clear()
		{
			// Resets the buffers and counters for a new download; version and id are kept.
			CmdCnt = 0;
			serialRX = "";
			parse = "";
			StoredFiles.Clear();
		}
        //---------------------------------------------------------------------
		public void SerialEvent(string strRx)
		{
			// While data keeps arriving the deadline keeps moving, so Recieve_Data only finishes
			// after one second with no new chunks (10,000,000 ticks of 100 ns).
			serialRX += strRx;
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(10000000));
		}
        //---------------------------------------------------------------------
		public ActionResponse Send_AutoMet()
		{
			// Always returns OK at once; Response_AutoMet then waits for the reply.
			serial.Write("\r\r\r\r");
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
			CmdCnt++;
			return ActionResponse.OK;
		}
        //---------------------------------------------------------------------
		public ActionResponse Response_AutoMet()
		{
			// Any '*' in the buffer counts as the reply, and the buffer is emptied so that text
			// does not reach the data file.
			if( serialRX.IndexOf('*') != -1 )
			{
				serialRX = "";
				return ActionResponse.OK;
			}
			else if( System.DateTime.Now.Ticks > dtTimeout.Ticks )
			{
				// On timeout this throws only when CmdCnt is 3; with any other count it returns OK
				// and the download moves on.
				if( CmdCnt == 3 )
				{
					throw new ArgumentException("No response from E-BAM ");
				}
				else
				{
					return ActionResponse.OK;
				}
			}
			else
			{
				return ActionResponse.Wait;
			}
		}
        //---------------------------------------------------------------------
		public ActionResponse Send_AllData()
		{
			// The file name is recorded before the command is sent, so it is listed even if the
			// download later fails.
			string file = fileIO.Create("data", ".csv");
			StoredFiles.Add(file);
			serial.Write("2");
			// Text before "Time" is dropped by Trim_Header.
			trim = "Time";
			CheckInfo = false;
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}
        //---------------------------------------------------------------------
		public ActionResponse Send_NewData()
		{
			string file = fileIO.Create("data", ".csv");
			StoredFiles.Add(file);
			serial.Write("3");
			trim = "Time";
			CheckInfo = false;
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}
        //---------------------------------------------------------------------
		public ActionResponse Send_Settings()
		{
			string file = fileIO.Create("settings", ".txt");
			StoredFiles.Add(file);
			serial.Write("\x001BPFE\r");
			trim = "E-BAM";
			// Only the settings download parses unit information as it arrives.
			CheckInfo = true;
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}
        //---------------------------------------------------------------------
		public ActionResponse Send_Alarm()
		{
			string file = fileIO.Create("alarm", ".txt");
			StoredFiles.Add(file);
			serial.Write("\x001BPF3 -9999\r");
			trim = "E-BAM";
			CheckInfo = false;
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}
        //---------------------------------------------------------------------
        public ActionResponse Send_Diagnostic()
        {
		    string file = fileIO.Create("diagnostic", ".csv");
			StoredFiles.Add(file);
			serial.Write("\x001BPF4 -9999\r");
			trim = "E-BAM";
			CheckInfo = false;
			dtTimeout = System.DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
        }
        //---------------------------------------------------------------------
        public void Send_Cancel()
        {
            // Sends the unit's cancel command at once; Recieve_Data acts on the flag only when its
            // buffer is empty and the deadline has not passed.
            serial.Write("\x001BPFS\r");
            Cancel = true;
        }
        //---------------------------------------------------------------------
        public ActionResponse Trim_Header()
        {
            // Keeps the marker itself: with buffer "xxE-BAM..." and trim "E-BAM", i is 2 and the
            // buffer then starts at "E-BAM".
            int i = serialRX.IndexOf(trim);
            if( i > -1 )
            {
                serialRX = serialRX.Remove(0, i);
                return ActionResponse.OK;
            }
            else if( System.DateTime.Now.Ticks > dtTimeout.Ticks )
            {
                // If the marker never appears before the deadline, the file is closed and OK lets
                // the queue move on to Recieve_Data.
                fileIO.Close();
                return ActionResponse.OK;
            }
            return ActionResponse.Wait;
        }
        //---------------------------------------------------------------------
		public ActionResponse Recieve_Data()
		{
			// Each chunk is written to the file as soon as the poll sees it, and the buffer is
			// emptied.
			if( serialRX.Length > 0 )
			{
				if( CheckInfo )
				{
					// Runs before the buffer is written and cleared, because it reads serialRX.
					Parse_UnitInfo();
				}
				fileIO.Write(serialRX);
				serialRX = "";
			}
			else
			{
				// An empty buffer past the deadline ends the receive normally; the cancel flag is
				// checked only while still inside the deadline.
				if( System.DateTime.Now.Ticks > dtTimeout.Ticks )
				{
					fileIO.Close();
					return ActionResponse.OK;
				}
				else if( Cancel == true )
				{
					fileIO.Close();
					throw new ArgumentException("Download aborted by user!");
				}
			}
			return ActionResponse.Wait;
		}
        //---------------------------------------------------------------------
        private void Parse_UnitInfo()
        {
            // Appends the chunk and handles every complete line; text after the last '\n' stays in
            // parse for the next call.
            parse += serialRX;
            int eol = parse.IndexOf('\n');
            while( eol != -1 )
            {
                string s = parse.Substring(0, eol);
                if( s.IndexOf("3610:") != -1 )
                {
                    // Keeps the text after the first colon without its trailing '\r'.
                    version = s.Remove(0, s.IndexOf(':')+1);
                    version = version.TrimEnd('\r');
                }
                else if( s.IndexOf("SerialNum:") != -1 )
                {
                    // For example "SerialNum:AB12\r" gives "AB12"; clearing CheckInfo stops
                    // parsing of later chunks.
                    id = s.Remove(0, s.IndexOf(':')+1);
                    id = id.TrimEnd('\r');
                    CheckInfo = false;
                }
                parse = parse.Remove(0, eol+1);
                eol = parse.IndexOf('\n');
            }
        }
	}
}
