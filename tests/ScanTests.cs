/*
 * Checks Auto Scan against several Instrument models linked at fixed device paths. ScanAndSelect
 * drives the scan window from frmMain through Answers, while the second test runs the AutoScan
 * engine directly and polls it until it finishes. Together they check that each unit is listed
 * with its port, name and ID, and that selecting a row makes the main form open the matching
 * plugin on that port.
 */
extern alias EBAM;
extern alias GT526;
using System;
using System.Windows.Forms;
using DORTEVIK.Engr.Comet;
using Xunit;

namespace Tests
{
	public class ScanTests
	{
		/// <summary>
		/// Auto Scan from frmMain: Scan, then the row of the named unit (as a user clicks it) and
		/// Select; gives the station the scan window returned.
		/// </summary>
		private static Station ScanAndSelect(frmMain main, string unitName)
		{
			Station selected = null;
			// frmWorking windows are taken so they are not offered again; for the scan window the
			// whole Scan, row choice and Select sequence is posted so it runs inside that window's
			// modal loop.
			using (new Answers(delegate(Form f)
			{
				frmAutoScan scan = f as frmAutoScan;
				if (scan == null)
					return f is frmWorking;
				scan.BeginInvoke(new MethodInvoker(delegate
				{
					((Button)Helpers.Field(scan, "btnScan")).PerformClick();
					DataGridView grid = (DataGridView)Helpers.Field(scan, "dgvScanResults");
					foreach (DataGridViewRow row in grid.Rows)
						if ((string)row.Cells[0].Value == unitName)
							grid.CurrentCell = row.Cells[0];
					((Button)Helpers.Field(scan, "btnSelect")).PerformClick();
					// Read after Select; this Answers scope only ends once the btnAutoScan click
					// has returned.
					selected = scan.station;
				}));
				return true;
			}))
			{
				((Button)Helpers.Field(main, "btnAutoScan")).PerformClick();
			}
			// Stays null if the scan window never appeared.
			return selected;
		}

		[Fact]
		public void AutoScanFindsUnitAndMainOpensIt()
		{
			using (Unit ebam = new Unit("EBAM", "/dev/ttyUSB3", false))
			using (Unit gt526 = new Unit("GT526", "/dev/ttyUSB4", false))
			{
				frmMain main = new frmMain(new FileIO(Helpers.TempFolder()));
				main.Show();
				Station station = ScanAndSelect(main, "E-BAM");
				Assert.Equal("E-BAM", station.PluginName);
				Assert.Equal("/dev/ttyUSB3", station.Port);
				Assert.Equal(9600, station.Baud);
				Assert.Equal(1, station.PluginID);
				Assert.IsType<EBAM::DORTEVIK.Engr.Comet.Plugin>(Helpers.Field(main, "plugin"));
				// Selecting also copies the unit's port into the main form's port box.
				Assert.Equal("/dev/ttyUSB3", ((ComboBox)Helpers.Field(main, "cboPort")).Text);

				station = ScanAndSelect(main, "GT-526");
				Assert.Equal("/dev/ttyUSB4", station.Port);
				Assert.Equal(5, station.PluginID);
				Assert.IsType<GT526::DORTEVIK.Engr.Comet.Plugin>(Helpers.Field(main, "plugin"));
				main.Close();
			}
		}

		[Fact]
		public void AutoScanTellsUnitsApart()
		{
			using (new Unit("BAM1020", "/dev/ttyUSB1", false))
			using (new Unit("466A", "/dev/ttyUSB2", false))
			using (new Unit("GT526", "/dev/ttyUSB5", false))
			{
				DataSet_AutoScan ds = new DataSet_AutoScan();
				AutoScan scan = new AutoScan(ds, new FileIO(Helpers.TempFolder()));
				scan.StartAutoScan();
				// No message loop runs here, so doAutoScan is called with a short sleep between
				// calls until it stops reporting Scanning.
				while (scan.doAutoScan() == AutoScan.ScanState.Scanning)
					System.Threading.Thread.Sleep(20);
				// One row per attached unit; rows are matched by port, so their order does not
				// matter.
				Assert.Equal(3, ds.AutoScan.Rows.Count);
				foreach (DataSet_AutoScan.AutoScanRow row in ds.AutoScan.Rows)
				{
					if (row.Port == "/dev/ttyUSB1")
						Assert.Equal("BAM 1020 4", row.Unit + " " + row.ID);
					else if (row.Port == "/dev/ttyUSB2")
						Assert.Equal("Automet 466A 3", row.Unit + " " + row.ID);
					else
						Assert.Equal("/dev/ttyUSB5 GT-526 5", row.Port + " " + row.Unit + " " + row.ID);
				}
			}
		}
	}
}
