/*
 * Drives the BAM 1020 serial exchange as pollable steps: Send_* methods write a command, create
 * the target file and arm a timeout, and the Trim_Header and Recieve_Data steps then consume the
 * text that SerialEvent accumulates in serialRX. Each step returns Wait until its condition or the
 * deadline is met. Settings downloads also pass the received text through Parse_UnitInfo to fill
 * version and id.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet
{
	public class UnitProtocol
	{
		/// <summary>
		/// In TimeSpan ticks of 100 ns: 100000000 ticks is 10 seconds for a command reply, and a
		/// tenth of it, 1 second, after each received chunk.
		/// </summary>
		const long TIMEOUT = 100000000;

		SerialComm serial;
		DateTime dtTimeout;

		public string version;
		public string id;

		string serialRX;
		/// <summary>
		/// Counts AutoMet sends since Clear; the response step throws on timeout only for the third
		/// one.
		/// </summary>
		int CmdCnt;
		
		string trim;
		string parse;
		bool CheckInfo;

		bool Cancel;

		FileIO fileIO;

		public ArrayList StoredFiles;

		public UnitProtocol(SerialComm sc, FileIO file)
		{
			serial = sc;
			version = "";
			id = "";

			CheckInfo = false;

			fileIO = file;
			StoredFiles = new ArrayList();
		}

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
			// Each chunk pushes the deadline to one second from now, so a receive step finishes
			// after one quiet second.
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT/10));
		}
		
		public ActionResponse Send_AutoMet()
		{
			serial.Write("\r\r\r\r");
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
			CmdCnt++;
			return ActionResponse.OK;
		}

		public ActionResponse Response_AutoMet()
		{
			//see if terminal replied.
			if(serialRX.IndexOf('*') != -1)
			{
				serialRX = "";
				return ActionResponse.OK;
			}

			//check for timeout, if 3rd command
			if(DateTime.Now.Ticks > dtTimeout.Ticks)
			{
				if(CmdCnt == 3)
					throw new ArgumentException("No response from BAM 1020 ");
				else
					return ActionResponse.OK;
			}
			return ActionResponse.Wait;
		}

		public ActionResponse Send_CSV()
		{
			serial.Write("6");
			trim = ">";
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}

		public ActionResponse Send_AllData()
		{
			string fn = fileIO.Create("data",".csv");
			StoredFiles.Add(fn);

			serial.Write("2");
			trim = "Time";
			CheckInfo = false;
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}

		public ActionResponse Send_NewData()
		{
			string fn = fileIO.Create("data",".csv");
			StoredFiles.Add(fn);

			serial.Write("3");
			trim = "Time";
			CheckInfo = false;
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}

		public ActionResponse Send_Settings()
		{
			string fn = fileIO.Create("settings",".txt");
			StoredFiles.Add(fn);
			
			serial.Write("4");
			trim = "4";
			CheckInfo = true;
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}

		public ActionResponse Send_Alarm()
		{
			string fn = fileIO.Create("alarm",".txt");
			StoredFiles.Add(fn);

			serial.Write("7");
			trim = "7";
			CheckInfo = false;
			dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
			Cancel = false;
			return ActionResponse.OK;
		}

		public delegate void CancelDownload();

		public void Send_Cancel()
		{
			serial.Write("\r");
			Cancel = true;
		}

		public ActionResponse Trim_Header()
		{	
			// Drops everything before the marker but keeps the marker itself, e.g. marker 'Time'
			// on 'menu>Time,...' leaves 'Time,...'.
			int index = serialRX.IndexOf(trim);
			if(index > -1)
			{
				serialRX = serialRX.Remove(0, index);
				return ActionResponse.OK;
			}
			// No marker before the deadline still counts as OK after closing the file, so the
			// sequence carries on.
			if(DateTime.Now.Ticks > dtTimeout.Ticks)
			{
				fileIO.Close();
				return ActionResponse.OK;
			}

			return ActionResponse.Wait;
		}

		public ActionResponse Recieve_Data()
		{
			// Buffered text is written and cleared on each poll; the step ends only once the
			// buffer is empty and the deadline from the last chunk has passed.
			if(serialRX.Length > 0)
			{
				if(CheckInfo)
					Parse_UnitInfo();

				fileIO.Write(serialRX);
				serialRX = "";
			}
			else
			{
				if(DateTime.Now.Ticks > dtTimeout.Ticks)
				{
					fileIO.Close();
					return ActionResponse.OK;
				}
				// Cancel is checked only when no text is waiting, and after the timeout check.
				if(Cancel)
				{
					fileIO.Close();
					throw new ArgumentException("Download aborted by user!");
				}
			}

			return ActionResponse.Wait;
		}

		private void Parse_UnitInfo()
		{
			// Appends to parse so a line split across chunks is completed on a later call; text
			// after the last newline stays in parse.
			parse += serialRX;

			int LineLoc = parse.IndexOf('\n');

			//parse by newline
			while(LineLoc != -1)
			{
				string line = parse.Substring(0,LineLoc);
				//see if this line has the info we need
				if(line.IndexOf("Firmware") != -1)
				{
					int FirmwareLoc = line.IndexOf(":");
					if(FirmwareLoc == -1)
					{
						// A firmware line without a colon takes the text after the first comma and
						// stops further parsing.
						version = line.Remove(0,line.IndexOf(',')+1);
						CheckInfo = false;
					}
					else
						version = line.Remove(0,FirmwareLoc+1);

					version = version.TrimEnd('\r');

				}
				else if(line.IndexOf("Station ID") != -1)
				{
					int StationLoc = line.IndexOf(":");
					// For Station ID it is the colon form that stops further parsing.
					if(StationLoc == -1)
    					id = line.Remove(0,line.IndexOf(',')+1);
    				else
    				{
    					id = line.Remove(0,StationLoc+1);
    					CheckInfo = false;
    				}
    				
    				id = id.TrimEnd('\r');
				}

				//remove the line and search for more
				parse = parse.Remove(0,LineLoc+1);
				LineLoc = parse.IndexOf('\n');
			}
		}
	}
}
