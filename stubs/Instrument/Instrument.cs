// Device stand-in: a console program that answers as one of the air-monitoring units, so the
// plugins can be run without one. socat gives it a serial port:
//   socat pty,raw,echo=0,link=/dev/ttyUSB0 EXEC:"mono bin/Instrument.exe EBAM"
// Usage: Instrument <EBAM|BAM1020|466A|GT526> [modem]
// Commands come on stdin and answers go to stdout. Answers are made from the clock: records
// one hour apart ending now, with values that change; "new" data is what came after the last
// data download. Data records go out with short pauses, and any input during them stops the
// answer. With "modem" it first answers as a Hayes modem (numeric result codes) until dialed,
// and "+++" brings it back to the modem's command mode.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace Instrument
{
	public class Program
	{
		private static string model;
		private static Stream output;
		private static Queue input = new Queue();
		private static bool modem;
		private static bool modemCommandMode;
		private static string line = "";
		private static int plus;
		private static DateTime lastDownload = DateTime.MinValue;

		public static int Main(string[] args)
		{
			if (args.Length < 1 || (args[0] != "EBAM" && args[0] != "BAM1020" && args[0] != "466A" && args[0] != "GT526"))
			{
				Console.Error.WriteLine("usage: Instrument <EBAM|BAM1020|466A|GT526> [modem]");
				return 2;
			}
			model = args[0];
			modem = args.Length > 1 && args[1] == "modem";
			modemCommandMode = modem;
			output = Console.OpenStandardOutput();
			Thread reader = new Thread(new ThreadStart(ReadInput));
			reader.IsBackground = true;
			reader.Start();
			while (true)
			{
				int c = Next();
				if (c < 0)
					return 0;
				if (modemCommandMode)
					Modem((char)c);
				else if (Escape((char)c))
					Unit((char)c);
			}
		}

		private static void ReadInput()
		{
			Stream stdin = Console.OpenStandardInput();
			byte[] buf = new byte[256];
			while (true)
			{
				int n = stdin.Read(buf, 0, buf.Length);
				lock (input)
				{
					if (n <= 0)
						input.Enqueue(-1);
					for (int i = 0; i < n; i++)
						input.Enqueue((int)buf[i]);
					Monitor.PulseAll(input);
				}
				if (n <= 0)
					return;
			}
		}

		/// <summary>
		/// The next input byte, waiting for it; -1 at the end.
		/// </summary>
		private static int Next()
		{
			lock (input)
			{
				while (input.Count == 0)
					Monitor.Wait(input);
				int c = (int)input.Peek();
				if (c != -1)
					input.Dequeue();
				return c;
			}
		}

		private static bool InputWaiting()
		{
			lock (input) { return input.Count > 0; }
		}

		private static void Send(string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(text);
			output.Write(data, 0, data.Length);
			output.Flush();
		}

		// ---- Hayes modem ----------------------------------------------------------------

		private static void Modem(char c)
		{
			Send(c.ToString());
			if (c != '\r')
			{
				line += c;
				return;
			}
			string command = line.Trim().ToUpper();
			line = "";
			if (command.StartsWith("ATDT"))
			{
				if (command.Length > 4)
				{
					Send("\n1\r");
					modemCommandMode = false;
				}
				else
					Send("\n3\r");
			}
			else if (command.StartsWith("AT"))
				Send("\n0\r");
		}

		/// <summary>
		/// Counts "+++" while connected; false while the character belongs to it.
		/// </summary>
		private static bool Escape(char c)
		{
			if (!modem || c != '+')
			{
				plus = 0;
				return true;
			}
			plus++;
			if (plus == 3)
			{
				plus = 0;
				modemCommandMode = true;
				line = "";
			}
			return false;
		}

		// ---- the units ------------------------------------------------------------------

		private static void Unit(char c)
		{
			if (model == "GT526")
			{
				if (c == '\r' || c == '\n')
				{
					GT526(line);
					line = "";
				}
				else
					line += c;
				return;
			}
			if (model == "EBAM" && (c == '\x1B' || line.Length > 0))
			{
				if (c != '\r')
				{
					line += c;
					return;
				}
				string command = line.Substring(1);
				line = "";
				EBAM(command);
				return;
			}
			switch (c)
			{
				case '\r':
					Send("\r\n*");
					break;
				case '2':
					Data(false);
					break;
				case '3':
					Data(true);
					break;
				case '4':
					if (model == "BAM1020")
						Send("4\r\nBAM 1020 Beta Attenuation Mass Monitor\r\nSettings\r\nFirmware: 3.2.4\r\nStation ID: 7\r\nCycle: 60 min\r\n");
					else if (model == "466A")
						Send("-------- Automet 466A --------\r\nStation ID: 12\r\nFirmware: 2.05\r\nLog interval: 60 min\r\n");
					break;
				case '6':
					if (model == "BAM1020")
						Send("\r\nOutput format: CSV >\r\n");
					break;
				case '7':
					if (model == "BAM1020")
						Send("7\r\nBAM 1020 Alarms\r\n" + Stamp(DateTime.Now.AddHours(-5)) + " Flow failure\r\n" + Stamp(DateTime.Now.AddHours(-2)) + " Power failure\r\n");
					break;
			}
		}

		private static void EBAM(string command)
		{
			if (command == "PFE")
				Send("E-BAM Settings\r\n3610: 4.1.2\r\nSerialNum: 20345\r\nConc Units: mg/m3\r\nSample Time: 60\r\n");
			else if (command == "PF3 -9999")
				Send("E-BAM Alarm Log\r\n" + Stamp(DateTime.Now.AddHours(-3)) + " Filter tape break\r\n" + Stamp(DateTime.Now.AddHours(-1)) + " Flow out of range\r\n");
			else if (command == "PF4 -9999")
				Send("E-BAM Diagnostics,Flow,AT,RH\r\n" + Stamp(DateTime.Now) + ",16.7,21.5,40\r\n");
		}

		private static void GT526(string text)
		{
			// Read from the end of the line, since stray characters may lead it.
			text = text.TrimEnd();
			int space = text.LastIndexOf(' ');
			if (space > 0 && text[space - 1] == '4')
			{
				int count;
				if (int.TryParse(text.Substring(space + 1), out count))
					Data(false, count);
				return;
			}
			if (text.EndsWith("1"))
				Send("GT-526 Particle Counter\r\n80203 1.4.0\r\nLocation,44\r\nSample Time,60\r\n");
			else if (text.EndsWith("2"))
				Data(false);
			else if (text.EndsWith("3"))
				Data(true);
		}

		private static void Data(bool onlyNew)
		{
			Data(onlyNew, 48);
		}

		/// <summary>
		/// The last count hourly records ending now (only those after the last data download when
		/// onlyNew), each record after a short pause; input during them stops the answer.
		/// </summary>
		private static void Data(bool onlyNew, int count)
		{
			DateTime now = DateTime.Now;
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			DateTime since = onlyNew ? lastDownload : DateTime.MinValue;
			lastDownload = now;
			if (model == "466A")
			{
				StringBuilder report = new StringBuilder("\r\n  Report of hourly averages\r\n  Time                 WS     WD     AT\r\n");
				for (int i = count - 1; i >= 0; i--)
				{
					DateTime t = now.AddHours(-i);
					if (t > since)
						report.Append("  " + Stamp(t) + "  " + Values(t, " ") + "\r\n");
				}
				Send(report.ToString());
				return;
			}
			string header;
			if (model == "EBAM")
				header = "Time,ConcRT(mg/m3),Flow(lpm),AT(C)";
			else if (model == "BAM1020")
				header = "Time,Conc(mg/m3),Qtot(m3),WS(M/S)";
			else
				header = "Time,0.3um,0.5um,5.0um";
			Send("\r\n" + header + "\r\n");
			for (int i = count - 1; i >= 0; i--)
			{
				DateTime t = now.AddHours(-i);
				if (t <= since)
					continue;
				Thread.Sleep(25);
				if (InputWaiting())
					return;
				Send(Stamp(t) + "," + Values(t, ",") + (model == "BAM1020" ? "," : "") + "\r\n");
			}
		}

		private static string Stamp(DateTime t)
		{
			return t.ToString("yyyy-MM-dd HH:mm:ss");
		}

		private static string Values(DateTime t, string separator)
		{
			double h = t.Ticks / (double)TimeSpan.TicksPerHour;
			return (0.020 + 0.015 * Math.Sin(h / 3.0)).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + separator
				+ (16.7 + 0.1 * Math.Cos(h)).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + separator
				+ (15.0 + 5.0 * Math.Sin(h / 4.0)).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
