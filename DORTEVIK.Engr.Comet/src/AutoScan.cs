using System;
using System.Collections;
using System.IO.Ports;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// Looks for units: each port at each baud rate is sent each plugin's identify command, and
	/// a port that answers with the plugin's identify reply is listed in the data set.
	/// </summary>
	public class AutoScan
	{
		public enum ScanState { Scanning, Done }

		private static readonly int[] BaudRates = { 9600, 19200, 38400 };
		// Ticks of 100 ns: one second for a unit to answer.
		private const long TIMEOUT = 10000000;

		private DataSet_AutoScan dsAutoScan;
		private FileIO fileIO;
		private ArrayList probes;
		private int next;
		private SerialComm serial;
		private Probe probe;
		private string received;
		private DateTime dtTimeout;
		private string skipPort;

		private class Probe
		{
			public string Port;
			public int Baud;
			public DLLAttribute Plugin;
		}

		public AutoScan(DataSet_AutoScan ds, FileIO file)
		{
			dsAutoScan = ds;
			fileIO = file;
			probes = new ArrayList();
		}

		/// <summary>
		/// Lines up the probes: each port, at each baud rate (9600 first), with each plugin that
		/// has an identify command.
		/// </summary>
		public void StartAutoScan()
		{
			probes.Clear();
			next = 0;
			skipPort = null;
			ArrayList plugins = frmMain.FindPlugins();
			foreach (string port in SerialPort.GetPortNames())
			{
				foreach (int baud in BaudRates)
				{
					foreach (Type type in plugins)
					{
						DLLAttribute attr = frmMain.GetDLLAttribute(type);
						if (attr.ID_Command.Length == 0)
							continue;
						Probe p = new Probe();
						p.Port = port;
						p.Baud = baud;
						p.Plugin = attr;
						probes.Add(p);
					}
				}
			}
		}

		/// <summary>
		/// One step of the scan: starts the next probe, or reads what the unit sent to the
		/// current one until its reply shows or a second passes.
		/// </summary>
		public ScanState doAutoScan()
		{
			if (serial == null)
			{
				if (next >= probes.Count)
					return ScanState.Done;
				probe = (Probe)probes[next];
				next++;
				// A port where a unit was found, or that will not open, is not probed again.
				if (probe.Port == skipPort)
					return ScanState.Scanning;
				serial = new SerialComm(probe.Port, probe.Baud, false);
				try
				{
					serial.Open();
					serial.Write(probe.Plugin.ID_Command);
				}
				catch (ArgumentException ex)
				{
					fileIO.Write_SystemLog("Auto Scan: " + probe.Port + ": " + ex.Message);
					skipPort = probe.Port;
					if (serial.IsOpen())
						serial.Close();
					serial = null;
					return ScanState.Scanning;
				}
				received = "";
				dtTimeout = DateTime.Now.Add(new TimeSpan(TIMEOUT));
				return ScanState.Scanning;
			}
			received += serial.Read();
			if (received.IndexOf(probe.Plugin.ID_Response) != -1)
			{
				dsAutoScan.AutoScan.AddAutoScanRow(probe.Plugin.Name, probe.Port, probe.Baud, probe.Plugin.PluginID);
				skipPort = probe.Port;
			}
			else if (DateTime.Now.Ticks <= dtTimeout.Ticks)
				return ScanState.Scanning;
			serial.Close();
			serial = null;
			return ScanState.Scanning;
		}
	}
}
