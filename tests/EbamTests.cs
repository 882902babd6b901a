extern alias EBAM;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DORTEVIK.Engr.Comet;
using Xunit;
using EbamPlugin = EBAM::DORTEVIK.Engr.Comet.Plugin;
using EbamDataDisplay = EBAM::DORTEVIK.Engr.Comet.DataDisplay;

namespace Tests
{
	public class EbamTests
	{
		[Fact]
		public void RetrievesSettingsDataAlarmsAndDiagnostics()
		{
			using (Unit unit = new Unit("EBAM"))
			using (Rig rig = new Rig(new EbamPlugin(), unit.Port))
			{
				Answers answers = rig.Retrieve(null, "cbSettings", "cbData", "rbAll", "cbAlarm", "cbAll");
				Assert.Contains("Data downloaded and saved", answers.AllMessages);
				Assert.DoesNotContain("Error", answers.AllMessages);
				Assert.StartsWith("E-BAM Settings", rig.Read("settings_*.txt"));
				string[] data = rig.Read("data_*.csv").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal("Time,ConcRT(mg/m3),Flow(lpm),AT(C)", data[0]);
				Assert.Equal(49, data.Length);
				Assert.StartsWith("E-BAM Alarm Log", rig.Read("alarm_*.txt"));
				Assert.StartsWith("E-BAM Diagnostics", rig.Read("diagnostic_*.csv"));

				Assert.Equal(new string[] { "settings", "data", "alarm", "diagnostic" }, rig.Files.TabPages.Cast<TabPage>().Select(t => t.Text));
				Assert.DoesNotContain("Chart", rig.Tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
				rig.Files.SelectedIndex = 1;
				Assert.Contains("Chart", rig.Tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
				Assert.Equal(48, ((EbamDataDisplay)rig.Shown(1)).dgvData.Rows.Count);
				Assert.Single(((EbamDataDisplay)rig.Shown(3)).dgvData.Rows);
				Assert.Equal("4.1.2", rig.Plugin.PluginVersion.Trim());
				Assert.Equal("20345", rig.Plugin.PluginID.Trim());
			}
		}

		[Fact]
		public void OpensPreviousData()
		{
			using (Rig rig = new Rig(new EbamPlugin(), "/dev/ttyUSB0"))
			using (Answers answers = new Answers(null))
			{
				string csv = Path.Combine(rig.Folder, "data_261214_100000.csv");
				File.WriteAllText(csv, "Time,Conc,Flow,AT\r\n2026-12-14 08:00:00,0.020,16.7,\r\n2026-12-14 09:00:00,0.030,16.6,15.0\r\n");
				string txt = Path.Combine(rig.Folder, "settings_261214_100000.txt");
				File.WriteAllText(txt, "E-BAM Settings\r\nSerialNum: 1\r\n");
				rig.Plugin.OpenPreviousData(new string[] { csv, txt });

				EbamDataDisplay grid = (EbamDataDisplay)rig.Shown(0);
				Assert.Equal(2, grid.dgvData.Rows.Count);
				Assert.Equal("0.030", grid.dgvData.Rows[1].Cells[1].Value);
				Assert.Equal(3, grid.tChart.Series.Count);
				Assert.Equal(new string[] { "Conc", "Flow", "AT" }, grid.tcSeries.TabPages.Cast<TabPage>().Select(t => t.Text));
				// The left axis is fitted to the first series with 5 % either side.
				Assert.Equal(0.0195, grid.tChart.Axes.Left.Minimum, 6);
				Assert.Equal(0.0305, grid.tChart.Axes.Left.Maximum, 6);
				Assert.Contains("SerialNum: 1", ((EbamDataDisplay)rig.Shown(1)).rtbData.Text);
				Assert.Empty(answers.Messages);

				File.WriteAllText(csv, "Time,Conc\r\nyesterday,0.020\r\n");
				rig.Plugin.OpenPreviousData(new string[] { csv });
				Helpers.Pump(delegate { return answers.Messages.Count > 0; }, 2000);
				Assert.Equal("Data File " + csv + " Corrupt!", answers.AllMessages);
				Assert.Contains("Data load failure in " + csv, rig.Log);
				Assert.Empty(rig.Files.TabPages);
			}
		}

		/// <summary>
		/// Clicks Cancel in the status window once the data is coming in.
		/// </summary>
		public static bool CancelWhileReceiving(Form f)
		{
			if (f.GetType().Name != "DownloadStatus" || ((Label)Helpers.Field(f, "lblTransfer")).Text != "Recieving data")
				return false;
			f.BeginInvoke(new MethodInvoker(delegate { ((Button)Helpers.Field(f, "btnOK_Cancel")).PerformClick(); }));
			return true;
		}

		[Fact]
		public void CancelStopsDownload()
		{
			using (Unit unit = new Unit("EBAM"))
			using (Rig rig = new Rig(new EbamPlugin(), unit.Port))
			{
				Answers answers = rig.Retrieve(CancelWhileReceiving, "cbData", "rbAll");
				Assert.Contains("Download aborted by user!", answers.AllMessages);
				Assert.Contains("Download aborted by user!", rig.Log);
				Assert.DoesNotContain("Data downloaded and saved", answers.AllMessages);
			}
		}

		[Fact]
		public void SilentPortGivesEmptyDataFile()
		{
			using (Unit silent = new Unit(null))
			using (Rig rig = new Rig(new EbamPlugin(), silent.Port))
			{
				Answers answers = rig.Retrieve(null, "cbData", "rbNew");
				Assert.Contains("Data downloaded and saved", answers.AllMessages);
				Assert.Contains("does not contain any data!", answers.AllMessages);
				Assert.Equal("", rig.Read("data_*.csv"));
			}
		}

		[Fact]
		public void RetrievesThroughModem()
		{
			using (Unit unit = new Unit("EBAM", Helpers.TempFolder() + "/tty", true))
			using (Rig rig = new Rig(new EbamPlugin(), unit.Port))
			{
				rig.Station.Modem = true;
				rig.Station.Phone = "5551234";
				Answers answers = rig.Retrieve(null, "cbData", "rbAll");
				Assert.Single(answers.Messages);
				Assert.StartsWith("Data downloaded and saved.", answers.AllMessages);
				Assert.Equal(49, rig.Read("data_*.csv").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length);
				Assert.False(((DORTEVIK.Engr.Serial.SerialComm)Helpers.Field(rig.Plugin, "serial")).IsOpen());
			}
		}
	}
}
