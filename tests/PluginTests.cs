/*
 * Runs three instrument plugins through Rig against matching Instrument models. Each retrieval
 * answers the plugin's Retrieve dialog with chosen check boxes, radio buttons and a record count,
 * then checks the files saved in the Rig folder, the message boxes, the file tabs and the plugin's
 * version and ID. A silent port checks the error path, and a cancel check uses the handler from
 * EbamTests as the extra window handler.
 */
extern alias BAM1020;
extern alias Automet466A;
extern alias GT526;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class Bam1020Tests
	{
		[Fact]
		public void RetrievesSettingsDataAndAlarms()
		{
			using (Unit unit = new Unit("BAM1020"))
			using (Rig rig = new Rig(new BAM1020::DORTEVIK.Engr.Comet.Plugin(), unit.Port))
			{
				// Names are the Retrieve form's public field names; any check box or radio button
				// not named here is cleared.
				Answers answers = rig.Retrieve(null, "cbSettings", "cbData", "rbAll", "cbAlarm");
				// A good download ends with exactly one message box.
				Assert.Single(answers.Messages);
				Assert.StartsWith("Data downloaded and saved", answers.AllMessages);
				Assert.Contains("Station ID: 7", rig.Read("settings_*.txt"));
				Assert.StartsWith("Time,Conc(mg/m3),Qtot(m3),WS(M/S)\r\n", rig.Read("data_*.csv"));
				Assert.Contains("Flow failure", rig.Read("alarm_*.txt"));

				// Selecting the second file tab brings up the data file; the tab's Tag holds the
				// display object checked next.
				rig.Files.SelectedIndex = 1;
				BAM1020::DORTEVIK.Engr.Comet.DataDisplay data = (BAM1020::DORTEVIK.Engr.Comet.DataDisplay)rig.Shown(1);
				// Each row ends with a comma, one field more than the header, and is kept.
				Assert.Equal(48, data.dgvData.Rows.Count);
				// One series per value column after Time, and the header has three.
				Assert.Equal(3, data.tChart.Series.Count);
				Assert.Contains("Chart", rig.Tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
				// Version and ID come back padded, so they are trimmed before comparing.
				Assert.Equal("3.2.4", rig.Plugin.PluginVersion.Trim());
				Assert.Equal("7", rig.Plugin.PluginID.Trim());
			}
		}

		[Fact]
		public void SilentPortEndsAtThirdCommandMode()
		{
			using (Unit silent = new Unit(null))
			using (Rig rig = new Rig(new BAM1020::DORTEVIK.Engr.Comet.Plugin(), silent.Port))
			{
				Answers answers = rig.Retrieve(null, "cbSettings", "cbData", "rbAll", "cbAlarm");
				// With nothing answering, the one error box holds this text, trailing space
				// included, and the same text goes to the system log.
				Assert.Equal("Error downloading data!\nNo response from BAM 1020 ", answers.AllMessages);
				Assert.Contains("No response from BAM 1020 ", rig.Log);
			}
		}
	}

	public class Automet466ATests
	{
		[Fact]
		public void RetrievesSettingsAndNewData()
		{
			using (Unit unit = new Unit("466A"))
			using (Rig rig = new Rig(new Automet466A::DORTEVIK.Engr.Comet.Plugin(), unit.Port))
			{
				// Asks for settings and data with rbNew and no record count.
				Answers answers = rig.Retrieve(null, "cbSettings", "cbData", "rbNew");
				Assert.Single(answers.Messages);
				Assert.StartsWith("  Report", rig.Read("data_*.txt"));
				Assert.StartsWith("-", rig.Read("settings_*.txt"));
				Assert.Equal("2.05", rig.Plugin.PluginVersion.Trim());
				Assert.Equal("12", rig.Plugin.PluginID.Trim());
				// One file tab per saved file, settings first.
				Assert.Equal(new string[] { "settings", "data" }, rig.Files.TabPages.Cast<TabPage>().Select(t => t.Text));
				Assert.Contains("Firmware: 2.05", ((Automet466A::DORTEVIK.Engr.Comet.DataDisplay)rig.Shown(0)).rtbData.Text);
				Assert.Contains("Report", ((Automet466A::DORTEVIK.Engr.Comet.DataDisplay)rig.Shown(1)).rtbData.Text);

				// An empty file list is opened first; a tab added afterwards must still show its
				// text box.
				rig.Plugin.OpenPreviousData(new string[0]);
				Automet466A::DORTEVIK.Engr.Comet.Display display = (Automet466A::DORTEVIK.Engr.Comet.Display)rig.Display;
				display.Add_TextBox(new Automet466A::DORTEVIK.Engr.Comet.DataDisplay(Directory.GetFiles(rig.Folder, "settings_*.txt")[0], display.tcDisplay.Size), "settings");
				Assert.True(((Automet466A::DORTEVIK.Engr.Comet.DataDisplay)rig.Shown(0)).rtbData.Visible);
			}
		}
	}

	public class Gt526Tests
	{
		[Fact]
		public void RetrievesSettingsAndLastRecords()
		{
			using (Unit unit = new Unit("GT526"))
			using (Rig rig = new Rig(new GT526::DORTEVIK.Engr.Comet.Plugin(), unit.Port))
			{
				// The record count is set after the ticks, so 5 reaches the numeric box; the file
				// then holds the header plus five rows, 6 lines once blank entries are dropped.
				Answers answers = rig.Retrieve(null, "cbSettings", "cbData", "rbLast", "nudRecords=5");
				Assert.Single(answers.Messages);
				Assert.StartsWith("GT-526", rig.Read("settings_*.txt"));
				string[] data = rig.Read("data_*.csv").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal("Time,0.3um,0.5um,5.0um", data[0]);
				Assert.Equal(6, data.Length);

				rig.Files.SelectedIndex = 1;
				// The grid holds the five records without the header.
				Assert.Equal(5, ((GT526::DORTEVIK.Engr.Comet.DataDisplay)rig.Shown(1)).dgvData.Rows.Count);
				Assert.Contains("Chart", rig.Tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
				Assert.Equal("1.4.0", rig.Plugin.PluginVersion.Trim());
				Assert.Equal("44", rig.Plugin.PluginID.Trim());

				// Opening no file leaves no file tab selected; a file tab added after that is shown.
				rig.Plugin.OpenPreviousData(new string[0]);
				GT526::DORTEVIK.Engr.Comet.Display display = (GT526::DORTEVIK.Engr.Comet.Display)rig.Display;
				display.Add_TextBox(new GT526::DORTEVIK.Engr.Comet.DataDisplay(Directory.GetFiles(rig.Folder, "settings_*.txt")[0], display.tcDisplay.Size), "settings");
				Assert.True(((GT526::DORTEVIK.Engr.Comet.DataDisplay)rig.Shown(0)).rtbData.Visible);
			}
		}

		[Fact]
		public void CancelStopsDownload()
		{
			using (Unit unit = new Unit("GT526"))
			using (Rig rig = new Rig(new GT526::DORTEVIK.Engr.Comet.Plugin(), unit.Port))
			{
				// The extra handler sees every window other than Retrieve; after the cancel the
				// abort message is present and the success message is not.
				Answers answers = rig.Retrieve(EbamTests.CancelWhileReceiving, "cbData", "rbAll");
				Assert.Contains("Download aborted by user!", answers.AllMessages);
				Assert.DoesNotContain("Data downloaded and saved", answers.AllMessages);
			}
		}
	}
}
