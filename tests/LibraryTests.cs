/*
 * Exercises the serial library on its own: SerialComm against an Instrument behind socat, dialing
 * and hanging up through the Instrument's modem mode, the dialing window, and the TerminalWindow
 * control hosted on a plain Form. Each test creates its own units and windows and disposes or
 * closes them before it ends, and Unit removes its pseudo-terminal link on Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DORTEVIK.Engr;
using DORTEVIK.Engr.Serial;
using Xunit;

namespace Tests
{
	public class SerialCommTests
	{
		[Fact]
		public void TalksToUnit()
		{
			using (Unit unit = new Unit("EBAM"))
			{
				// Modem handling is off here; DialsAndHangsUp passes true because it calls Dial.
				SerialComm serial = new SerialComm(unit.Port, 9600, false);
				bool fired = false;
				serial.Data_Available += delegate { fired = true; };
				serial.Open();
				Assert.True(serial.IsOpen());
				serial.Write("\r");
				// The event fires some time after the write, so the loop is pumped for up to three
				// seconds until the handler has set the flag.
				Assert.True(Helpers.Pump(delegate { return fired; }, 3000));
				string rx = "";
				// Read gives whatever has arrived so far, so pieces are joined until the prompt
				// shows; the whole reply is a line break followed by the prompt.
				Helpers.Pump(delegate { rx += serial.Read(); return rx.Contains("*"); }, 3000);
				Assert.Equal("\r\n*", rx);
				serial.Close();
				Assert.False(serial.IsOpen());
			}
			SerialComm missing = new SerialComm("/dev/ttyNoSuchPort", 9600, false);
			// Opening a path that does not exist throws ArgumentException carrying the system's
			// error text.
			ArgumentException ex = Assert.Throws<ArgumentException>(delegate { missing.Open(); });
			Assert.Equal("No such file or directory", ex.Message);
		}

		[Fact]
		public void DialsAndHangsUp()
		{
			using (Unit unit = new Unit("EBAM", Helpers.TempFolder() + "/tty", true))
			{
				SerialComm serial = new SerialComm(unit.Port, 9600, true);
				serial.Open();
				serial.Dial("5551234");
				string rx = "";
				serial.Write("\r");
				Helpers.Pump(delegate { rx += serial.Read(); return rx.Contains("*"); }, 3000);
				// Once Dial returns, the line passes data just as the direct connection in
				// TalksToUnit does.
				Assert.Equal("\r\n*", rx);
				// "+++" gets no reply, so its 500 ms run out in full.
				DateTime start = DateTime.Now;
				serial.HangUp();
				Assert.InRange((DateTime.Now - start).TotalMilliseconds, 500, 2000);
				// Dialing an empty number makes Dial throw with the no-carrier text.
				ArgumentException ex = Assert.Throws<ArgumentException>(delegate { serial.Dial(""); });
				Assert.Equal("Modem could not find a carrier", ex.Message);
				serial.Close();
			}
		}

		[Fact]
		public void ModemBusyShowsDialingWindow()
		{
			SerialComm serial = new SerialComm();
			Func<bool> dialing = delegate
			{
				foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
					if (f is Dialing && f.Visible)
						return true;
				return false;
			};
			// The busy window appears without blocking the caller; it is found by scanning open
			// forms for a visible Dialing window while the loop is pumped.
			serial.DisplayModemBusy("5551234");
			Assert.True(Helpers.Pump(dialing, 5000));
			serial.ModemBusyDone();
			// ModemBusyDone takes the window away, which also only shows after pumping.
			Assert.True(Helpers.Pump(delegate { return !dialing(); }, 5000));
		}
	}

	public class TerminalWindowTests
	{
		[Fact]
		public void TerminalShowsAndSendsKeys()
		{
			Form form = new Form();
			TerminalWindow terminal = new TerminalWindow();
			form.Controls.Add(terminal);
			form.Show();
			SerialTextBox ascii = (SerialTextBox)Helpers.Field(terminal, "stbASCII");
			SerialTextBox hex = (SerialTextBox)Helpers.Field(terminal, "stbHex");
			string typed = "";
			terminal.KeyPressSerial += delegate(char Key) { typed += Key; };
			Helpers.Type(ascii, 'x');
			Assert.Equal("x", typed);
			// A typed key is raised through KeyPressSerial and not written into the box; only
			// AppendText puts text there.
			Assert.Equal("", ascii.Text);

			terminal.AppendText("AB");
			Assert.Equal("AB", ascii.Text);
			// Each character shows in the hex pane as a space and two hex digits, so two
			// characters give six.
			Assert.Equal(" 41 42", hex.Text);

			PictureBox led = (PictureBox)Helpers.Field(terminal, "pbConnection");
			Button button = (Button)Helpers.Field(terminal, "btnConection");
			terminal.ConnectionOpen = true;
			// The LED is drawn into a bitmap; its pixel at (5, 5) is green while open and red
			// while closed, and the button text follows the same flag.
			Assert.Equal(Color.FromArgb(0, 180, 0).ToArgb(), ((Bitmap)led.BackgroundImage).GetPixel(5, 5).ToArgb());
			Assert.Equal("Disconnect", button.Text);
			terminal.ConnectionOpen = false;
			Assert.Equal(Color.FromArgb(220, 0, 0).ToArgb(), ((Bitmap)led.BackgroundImage).GetPixel(5, 5).ToArgb());
			Assert.Equal("Connect", button.Text);

			// The save folder is set when the program runs, so the designer writes none into a form.
			PropertyDescriptor folder = TypeDescriptor.GetProperties(terminal)["SaveDirectory"];
			// Holds when the property is hidden from designer serialization or has no value to
			// write.
			Assert.False(folder.SerializationVisibility != DesignerSerializationVisibility.Hidden && folder.ShouldSerializeValue(terminal));
			terminal.SaveDirectory = Helpers.TempFolder();
			using (Answers answers = new Answers(null))
			{
				((Button)Helpers.Field(terminal, "btnSave")).PerformClick();
				// Save writes the ASCII pane to a file in SaveDirectory and reports it in a
				// message box.
				Assert.Contains("Text captured to file", answers.AllMessages);
			}
			string[] files = Directory.GetFiles(terminal.SaveDirectory, "*_term.txt");
			Assert.Single(files);
			Assert.Matches(@"^\d{6}_\d{6}_term\.txt$", Path.GetFileName(files[0]));
			// The file is named from two six-digit groups and _term.txt and holds only the
			// appended text.
			Assert.Equal("AB", File.ReadAllText(files[0]).Trim());
			form.Close();
		}
	}
}
