/*
 * Drives the host program end to end on real window objects: the main form's product list and
 * station opening, the Terminal plugin talking over a socat-linked pseudo-terminal, FileIO's data
 * and log files, and an Auto Scan with no unit attached. Private controls are reached through
 * Helpers.Field and pressed with PerformClick, so each step runs on the test thread. Answers
 * watches for the windows the code opens, recording message boxes and handing other forms to a
 * handler, which is how modal dialogs get closed without a user.
 */
extern alias Terminal;
extern alias EBAM;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DORTEVIK.Engr;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet;
using Xunit;

namespace Tests
{
	public class HostTests
	{
		/// <summary>
		/// Looks only at the main form's direct children and matches by type name, so it finds the
		/// display of either plugin assembly; gives null while no plugin is open.
		/// </summary>
		private static Control PluginDisplay(frmMain main)
		{
			foreach (Control c in main.Controls)
				if (c.GetType().Name == "Display")
					return c;
			return null;
		}

		[Fact]
		public void StartsAndOpensStation()
		{
			frmMain main = new frmMain(new FileIO(Helpers.TempFolder()));
			main.Show();
			ComboBox product = (ComboBox)Helpers.Field(main, "cboProduct");
			Assert.Contains("Terminal", product.Items.Cast<string>());
			Assert.Contains("E-BAM", product.Items.Cast<string>());
			Assert.DoesNotContain("Serial", product.Items.Cast<string>());

			product.SelectedItem = "Terminal";
			((ComboBox)Helpers.Field(main, "cboPort")).Text = "/dev/ttyUSB0";
			((Button)Helpers.Field(main, "btnOpenStation")).PerformClick();
			Control terminal = PluginDisplay(main);
			Assert.IsType<Terminal::DORTEVIK.Engr.Comet.Display>(terminal);
			// The display sits at (220, 50) and follows the form's size with a fixed margin: at
			// 900 by 700 it is 670 by 621, that is 230 and 79 less.
			Assert.Equal(new Point(220, 50), terminal.Location);

			main.Size = new Size(900, 700);
			Assert.Equal(new Size(900 - 230, 700 - 79), terminal.Size);

			product.SelectedItem = "E-BAM";
			((Button)Helpers.Field(main, "btnOpenStation")).PerformClick();
			// Opening a second product removes the first display from the form instead of stacking
			// them.
			Assert.False(main.Controls.Contains(terminal));
			Assert.IsType<EBAM::DORTEVIK.Engr.Comet.Display>(PluginDisplay(main));
			main.Close();
		}

		[Fact]
		public void TerminalTalksToStation()
		{
			// The same exchange runs twice, once on a direct line and once with the Instrument in
			// modem mode and the station set to dial, so both connect paths are covered.
			foreach (bool modem in new bool[] { false, true })
			{
				using (Unit unit = new Unit("GT526", Helpers.TempFolder() + "/tty", modem))
				{
					Terminal::DORTEVIK.Engr.Comet.Plugin plugin = new Terminal::DORTEVIK.Engr.Comet.Plugin();
					using (Rig rig = new Rig(plugin, unit.Port))
					using (Answers answers = new Answers(null))
					{
						// These are set after Init on the Station the Rig shared with the plugin,
						// so the connect click has to read them from that shared object.
						rig.Station.Modem = modem;
						rig.Station.Phone = "5551234";
						TerminalWindow terminal = ((Terminal::DORTEVIK.Engr.Comet.Display)rig.Display).terminalWindow;
						Button connect = (Button)Helpers.Field(terminal, "btnConection");
						SerialComm serial = (SerialComm)Helpers.Field(plugin, "serial");

						connect.PerformClick();
						Assert.True(serial.IsOpen());
						Assert.Equal("Disconnect", connect.Text);
						// Each key goes through the ASCII box's window procedure as a typed
						// character, the same way a real keystroke arrives.
						foreach (char c in "1\r")
							Helpers.Type((Control)Helpers.Field(terminal, "stbASCII"), c);
						RichTextBox ascii = (RichTextBox)Helpers.Field(terminal, "stbASCII");
						RichTextBox hex = (RichTextBox)Helpers.Field(terminal, "stbHex");
						// The reply comes back later, so the message loop is pumped for up to five
						// seconds; on failure the assert shows what did arrive.
						Assert.True(Helpers.Pump(delegate { return ascii.Text.Contains("Location,44"); }, 5000), ascii.Text);
						// The hex pane carries the same reply as space-separated hex pairs.
						Assert.Contains(" 47 54 2D 35 32 36", hex.Text);

						connect.PerformClick();
						Assert.False(serial.IsOpen());
						Assert.Equal("Connect", connect.Text);
						// Neither the connect nor the disconnect may have opened any message box.
						Assert.Empty(answers.Messages);
					}
				}
			}
		}

		[Fact]
		public void FileIOWritesAndReadsDataFiles()
		{
			string folder = Helpers.TempFolder();
			FileIO file = new FileIO(folder);
			// Create builds the name from the prefix, an underscore, two six-digit groups and the
			// extension inside the FileIO folder, and the following Writes go to that file.
			string path = file.Create("data", ".csv");
			Assert.Equal(folder, Path.GetDirectoryName(path));
			Assert.Matches(@"^data_\d{6}_\d{6}\.csv$", Path.GetFileName(path));
			file.Write("Time,A\r\n");
			file.Write("2026-12-14 10:00:00,1.5\r\n");
			file.Close();
			file.Open(path);
			Assert.Equal("Time,A", file.Read());
			Assert.Equal("2026-12-14 10:00:00,1.5", file.Read());
			// Read gives each line without its line ending and null once the file is exhausted.
			Assert.Null(file.Read());
			file.Close();

			file.Write_SystemLog("Port closed");
			// Write_SystemLog appends to SystemLog.txt in the same folder, putting a timestamp in
			// front of the message.
			Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d Port closed\r?\n$", File.ReadAllText(Path.Combine(folder, "SystemLog.txt")));

			// The handler presses Cancel through a posted call, so it runs once the file dialog's
			// modal loop is going; a cancelled dialog makes GetOpenFilenames give null.
			using (new Answers(delegate(Form f)
			{
				if (f.CancelButton == null)
					return false;
				f.BeginInvoke(new MethodInvoker(delegate { ((Button)f.CancelButton).PerformClick(); }));
				return true;
			}))
			{
				Assert.Null(file.GetOpenFilenames());
			}
		}

		[Fact]
		public void AutoScanWithNothingAttached()
		{
			frmAutoScan scan = new frmAutoScan(new FileIO(Helpers.TempFolder()));
			scan.Show();
			bool working = false;
			using (Answers answers = new Answers(delegate(Form f)
			{
				// Notes that the busy window appeared at all and takes it, so the handler is not
				// asked about it again.
				working |= f is frmWorking;
				return f is frmWorking;
			}))
			{
				((Button)Helpers.Field(scan, "btnScan")).PerformClick();
				Assert.True(working);
				// With nothing on any port the scan ends in a message box, and Select stays
				// disabled afterwards.
				Assert.Contains("No products were found", answers.AllMessages);
			}
			Assert.False(((Button)Helpers.Field(scan, "btnSelect")).Enabled);
			scan.Close();
		}
	}
}
