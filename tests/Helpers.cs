using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Instrument stand-in (or, with no model, a peer that never answers) on a pseudo-terminal
	/// of its own, linked at Port through socat.
	/// </summary>
	public class Unit : IDisposable
	{
		public readonly string Port;
		private Process socat;

		public Unit(string model, string port, bool modem)
		{
			Port = port;
			if (File.Exists(port))
				File.Delete(port);
			string peer = model == null ? "SYSTEM:\"cat >/dev/null\""
				: "EXEC:\"mono " + Path.Combine(Bin, "Instrument.exe") + " " + model + (modem ? " modem" : "") + "\"";
			ProcessStartInfo psi = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " " + peer);
			psi.UseShellExecute = false;
			socat = Process.Start(psi);
			Helpers.Pump(delegate { return File.Exists(port); }, 5000);
			// Mono's start-up of the Instrument.
			Thread.Sleep(model == null ? 100 : 1500);
		}

		public Unit(string model) : this(model, Helpers.TempFolder() + "/tty", false) { }

		public static string Bin
		{
			get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Unit).Assembly.Location), "..", "..", "bin")); }
		}

		public void Dispose()
		{
			Process.Start("kill", socat.Id.ToString()).WaitForExit();
			socat.WaitForExit(5000);
			if (File.Exists(Port))
				File.Delete(Port);
		}
	}

	/// <summary>
	/// Answers the windows that the code under test opens, from a WinForms Timer on the test's
	/// thread (it ticks inside modal loops too): message boxes are recorded and closed, and each
	/// other new window is handed to the test's handler until the handler takes it.
	/// </summary>
	public class Answers : IDisposable
	{
		public readonly ArrayList Messages = new ArrayList();
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		private Func<Form, bool> handler;
		private ArrayList taken = new ArrayList();

		public Answers(Func<Form, bool> handler)
		{
			this.handler = handler;
			timer.Interval = 50;
			timer.Tick += new EventHandler(Tick);
			timer.Start();
		}

		private void Tick(object sender, EventArgs e)
		{
			foreach (Form f in new ArrayList(Application.OpenForms))
			{
				if (taken.Contains(f) || !f.Visible)
					continue;
				if (f.GetType().Name == "MessageBoxForm")
				{
					taken.Add(f);
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					Messages.Add(text == null ? f.Text : (string)text.GetValue(f));
					f.BeginInvoke(new MethodInvoker(delegate { f.DialogResult = DialogResult.OK; }));
				}
				else if (handler != null && handler(f))
					taken.Add(f);
			}
		}

		public string AllMessages
		{
			get { return string.Join("\n", (string[])Messages.ToArray(typeof(string))); }
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
		}
	}

	public static class Helpers
	{
		/// <summary>
		/// Runs the message loop until the condition holds or the time runs out.
		/// </summary>
		public static bool Pump(Func<bool> until, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!until())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static string TempFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "comet-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		/// <summary>
		/// A key typed into the control, as the window system delivers it.
		/// </summary>
		public static void Type(Control c, char key)
		{
			Message m = Message.Create(c.Handle, 0x0102, (IntPtr)key, IntPtr.Zero);
			MethodInfo wndProc = c.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
			object[] args = new object[] { m };
			wndProc.Invoke(c, args);
		}
	}
}

namespace Tests
{
	using DORTEVIK.Engr.Comet;

	/// <summary>
	/// A plugin as the host program starts it: Init on a shown Form, with the host's FileIO over
	/// a folder of its own and a Station on the given port.
	/// </summary>
	public class Rig : IDisposable
	{
		public readonly Form Form = new Form();
		public readonly string Folder = Helpers.TempFolder();
		public readonly FileIO FileIO;
		public readonly Station Station = new Station();
		public readonly DORTEVIK.Engr.Comet.Interfaces.Plugin Plugin;

		public Rig(DORTEVIK.Engr.Comet.Interfaces.Plugin plugin, string port)
		{
			FileIO = new FileIO(Folder);
			Plugin = plugin;
			Station.Port = port;
			Station.Baud = 9600;
			Form.Size = new System.Drawing.Size(800, 600);
			Form.Show();
			Plugin.Init(Form, FileIO, Station);
		}

		/// <summary>
		/// RetrieveData, answering its dialog with the named boxes ticked (and the rest not), or
		/// "name=value" for a number; extra sees every other window.
		/// </summary>
		public Answers Retrieve(Func<Form, bool> extra, params string[] ticked)
		{
			Answers answers = new Answers(delegate(Form f)
			{
				if (f.GetType().Name != "Retrieve")
					return extra != null && extra(f);
				foreach (FieldInfo field in f.GetType().GetFields())
				{
					if (field.GetValue(f) is CheckBox)
						((CheckBox)field.GetValue(f)).Checked = Array.IndexOf(ticked, field.Name) >= 0;
					else if (field.GetValue(f) is RadioButton)
						((RadioButton)field.GetValue(f)).Checked = Array.IndexOf(ticked, field.Name) >= 0;
				}
				foreach (string tick in ticked)
					if (tick.Contains("="))
						((NumericUpDown)f.GetType().GetField(tick.Split('=')[0]).GetValue(f)).Value = int.Parse(tick.Split('=')[1]);
				f.DialogResult = DialogResult.OK;
				return true;
			});
			Plugin.RetrieveData();
			answers.Dispose();
			return answers;
		}

		public string Log
		{
			get
			{
				string log = Path.Combine(Folder, "SystemLog.txt");
				return File.Exists(log) ? File.ReadAllText(log) : "";
			}
		}

		public string Read(string pattern)
		{
			string[] files = Directory.GetFiles(Folder, pattern);
			Assert.Single(files);
			return File.ReadAllText(files[0]);
		}

		public UserControl Display
		{
			get { return (UserControl)Helpers.Field(Plugin, "ucDisplay"); }
		}

		/// <summary>
		/// The file tabs under the display, one per file shown.
		/// </summary>
		public TabControl Files
		{
			get { return (TabControl)Helpers.Field(Display, "tcFiles"); }
		}

		public TabControl Tabs
		{
			get { return (TabControl)Helpers.Field(Display, "tcDisplay"); }
		}

		public object Shown(int file)
		{
			return Files.TabPages[file].Tag;
		}

		public void Dispose()
		{
			Plugin.Cleanup();
			Form.Close();
		}
	}
}
