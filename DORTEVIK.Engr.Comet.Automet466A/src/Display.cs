/*
 * A user control with two tab controls: tcDisplay, holding a Data page and a terminal page, and
 * tcFiles, a strip of flat-button tabs below it with one tab per loaded file. Each file tab keeps
 * its DataDisplay in Tag, while that display's view control is added to tpData. RefreshData hides
 * the view of the previously selected file tab and shows the view of the newly selected one. Keys
 * typed in the terminal go to the serial port, and the terminal's connection button opens or
 * closes the port, dialing or hanging up first when the station uses a modem. Resizing reflows
 * every child by fixed pixel margins.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DORTEVIK.Engr.Serial;
using DORTEVIK.Engr.Comet;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet {
  public class Display : UserControl {
    private SerialComm serial;
    private Station station;
    /// <summary>
    /// Index of the tcFiles tab whose view was last made visible; RefreshData hides that view
    /// before showing the new one.
    /// </summary>
    private int PrevSelectedIndex;

    private System.ComponentModel.Container components = null;
    private TabControl tcFiles;
    private TabPage tpTerminal;
    public TerminalWindow terminalWindow;
    public TabControl tcDisplay;
    public TabPage tpData;
    
    public Display(SerialComm sc, Station station) {
      InitializeComponent();
      serial = sc;
      this.station = station;
      // Replaces the designer's fixed SaveDirectory with the current user's documents folder.
      terminalWindow.SaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }

    /// <summary>
    /// Keystrokes typed while the port is closed are dropped.
    /// </summary>
    private void terminalWindow_KeyPressSerial(char Key) {
      if (serial.IsOpen()) {
        serial.Write(Key.ToString());
      }
    }

    public void Clear() {
      // The views and file tabs taken away are disposed, so their window handles are released.
      System.Collections.ArrayList old = new System.Collections.ArrayList(tpData.Controls);
      old.AddRange(tcFiles.Controls);
      tpData.Controls.Clear();
      tcFiles.Controls.Clear();
      // Reset to 0 rather than -1; with no tabs left, RefreshData's check that Count exceeds the
      // index skips the hide step.
      PrevSelectedIndex = 0;
      foreach (Control c in old) {
        c.Dispose();
      }
    }

    /// <summary>
    /// The bounds check guards against an index kept from before Clear, and tabs with no Tag are
    /// skipped; the new selection is remembered at the end for the next call.
    /// </summary>
    public void RefreshData() {
      //disable previous tab control
      if (PrevSelectedIndex > -1 && tcFiles.Controls.Count > PrevSelectedIndex &&
          tcFiles.Controls[PrevSelectedIndex].Tag != null) {
        DataDisplay dd = (DataDisplay)tcFiles.Controls[PrevSelectedIndex].Tag;
        dd.Visible = false;
      }

      //enable new tab control
      if (tcFiles.SelectedIndex > -1 && 
          tcFiles.Controls[tcFiles.SelectedIndex].Tag != null) {
        // The cast relies on Tag holding a DataDisplay, as set by Add_TextBox and Add_DataGrid.
        DataDisplay dd = (DataDisplay)tcFiles.Controls[tcFiles.SelectedIndex].Tag;
        dd.Visible = true;
      }

      PrevSelectedIndex = tcFiles.SelectedIndex;
    }

    /// <summary>
    /// Tabs are added in call order, so the tab order in tcFiles follows the order in which files
    /// are loaded.
    /// </summary>
    public void Add_TextBox(DataDisplay dd, string FileType) {
      //attach textbox control to files tab control
      tpData.Controls.Add(dd.rtbData);
                
      //add files tab control
      TabPage tp = new TabPage();
      tp.Text = FileSelectName(FileType);
      tp.Tag = dd;
      tcFiles.Controls.Add(tp);
    }

    public void Add_DataGrid(DataDisplay dd, string FileType) {
      //attach datagrid control to files tab control
      tpData.Controls.Add(dd.dgvData);
              
      //add files view control
      TabPage tp = new TabPage();
      tp.Text = FileSelectName(FileType);
      tp.Tag = dd;
      tcFiles.Controls.Add(tp);
    }

    private void tcFiles_SelectedIndexChanged(object sender, System.EventArgs e) {
      RefreshData();
    }

    /// <summary>
    /// Counts existing tabs whose text contains FileType as a substring and numbers the new one
    /// past them; with tabs "data" and "data2", "data" matches both, count becomes 2 then 3, and
    /// the result is "data3".
    /// </summary>
    private string FileSelectName(string FileType) {
      int count = 0;
      foreach (Control c in tcFiles.Controls) {
        if (c.Text.Contains(FileType)) {
          count++;
        }
      }

      if (count > 0) {
        count++;
        return FileType + count.ToString();
      } else {
        return FileType;
      }
    }

    private void Display_SizeChanged(object sender, System.EventArgs e) {
      // For a control height of 472, tcDisplay gets a height of 436 and tcFiles sits at y 442,
      // just below it.
      tcDisplay.Size = new Size(this.Size.Width - 20, this.Size.Height - 36);
      tcFiles.Location = new Point(10, this.Size.Height - 30);
    }

    /// <summary>
    /// Every file view is fitted to the new tcDisplay size; for a width of 500, a text view becomes
    /// 462 wide and a grid 486. The series tab strip is placed just below the chart, which is 56
    /// shorter than tcDisplay.
    /// </summary>
    private void tcDisplay_SizeChanged(object sender, System.EventArgs e) {
      DataDisplay dd;
      foreach (Control c in tcFiles.Controls) {
        dd = (DataDisplay)c.Tag;
        if (dd.rtbData != null) {
          dd.rtbData.Size = new Size(tcDisplay.Size.Width - 38, tcDisplay.Size.Height - 40);
        }

        if (dd.dgvData != null) {
          dd.dgvData.Size = new Size(tcDisplay.Size.Width - 14, tcDisplay.Size.Height - 32);
        }

        if (dd.tChart != null) {
          dd.tChart.Size = new Size(tcDisplay.Size.Width - 14, tcDisplay.Size.Height - 56);
        }

        if (dd.tcSeries != null) {
          dd.tcSeries.Size = new Size(tcDisplay.Size.Width - 14, 25);
          dd.tcSeries.Location = new System.Drawing.Point(3, tcDisplay.Size.Height - 51);
        }
      }

      terminalWindow.Size = new Size(tcDisplay.Size.Width - 8, tcDisplay.Size.Height - 28);
    }

    /// <summary>
    /// Toggles the link: when the port is open it hangs up the modem if there is one and then
    /// closes; otherwise it opens the port, marks it open, and dials after a 500 ms pause. On any
    /// error the modem busy state is ended and the message is shown.
    /// </summary>
    private void terminalWindow_ConnectionPress() {
      try {
        if (serial.IsOpen()) {
          if (station.Modem) {
            serial.DisplayModemBusy();
            serial.HangUp();
            serial.ModemBusyDone();
          } 
          serial.Close();
          terminalWindow.ConnectionOpen = false;
        } else {
          serial.Open();
          terminalWindow.ConnectionOpen = true;

          if (station.Modem) {
            //Dial out to modem
            serial.DisplayModemBusy(station.Phone);
            System.Threading.Thread.Sleep(500);
            serial.Dial(station.Phone);
            serial.ModemBusyDone();
          }
        }
      } catch (Exception err) {
        serial.ModemBusyDone();
        MessageBox.Show(err.Message, "Connection Error!", 
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Brings the terminal's connection state into line with the port, for example after Plugin
    /// opens or closes the port itself.
    /// </summary>
    public void RefreshConnection() {
      if (serial.IsOpen()) {
        terminalWindow.ConnectionOpen = true;
      } else {
        terminalWindow.ConnectionOpen = false;
      }
    }

    /// <summary>
    /// Entering the terminal tab refreshes the connection state shown.
    /// </summary>
    private void tpTerminal_Enter(object sender, System.EventArgs e) {
      RefreshConnection();
    }

    #region Component Designer generated code
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.tcFiles = new System.Windows.Forms.TabControl();
      this.tpTerminal = new System.Windows.Forms.TabPage();
      this.terminalWindow = new TerminalWindow();
      this.tcDisplay = new System.Windows.Forms.TabControl();
      this.tpData = new System.Windows.Forms.TabPage();
      this.tpTerminal.SuspendLayout();
      this.tcDisplay.SuspendLayout();
      this.SuspendLayout();
      // 
      // tcFiles
      // 
      this.tcFiles.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
      this.tcFiles.Location = new System.Drawing.Point(10, 441);
      this.tcFiles.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tcFiles.Name = "tcFiles";
      this.tcFiles.SelectedIndex = 0;
      this.tcFiles.Size = new System.Drawing.Size(500, 24);
      this.tcFiles.TabIndex = 1;
      this.tcFiles.SelectedIndexChanged += new System.EventHandler(this.tcFiles_SelectedIndexChanged);
      // 
      // tpTerminal
      // 
      this.tpTerminal.Controls.Add(this.terminalWindow);
      this.tpTerminal.Location = new System.Drawing.Point(4, 22);
      this.tpTerminal.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tpTerminal.Name = "tpTerminal";
      this.tpTerminal.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tpTerminal.Size = new System.Drawing.Size(492, 409);
      this.tpTerminal.TabIndex = 0;
      this.tpTerminal.Text = "Direct Connect";
      this.tpTerminal.UseVisualStyleBackColor = true;
      this.tpTerminal.Enter += new System.EventHandler(this.tpTerminal_Enter);
      // 
      // terminalWindow
      // 
      this.terminalWindow.ConnectionOpen = false;
      this.terminalWindow.Location = new System.Drawing.Point(0, 0);
      this.terminalWindow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.terminalWindow.Name = "terminalWindow";
      this.terminalWindow.SaveDirectory = "C:\\Documents and Settings\\operator\\My Documents";
      this.terminalWindow.Size = new System.Drawing.Size(496, 407);
      this.terminalWindow.TabIndex = 0;
      this.terminalWindow.ConnectionPress += new TerminalWindow.OnConnectionPress(this.terminalWindow_ConnectionPress);
      this.terminalWindow.KeyPressSerial += new SerialTextBox.OnKeyPressSerial(this.terminalWindow_KeyPressSerial);
      // 
      // tcDisplay
      // 
      this.tcDisplay.Controls.Add(this.tpData);
      this.tcDisplay.Controls.Add(this.tpTerminal);
      this.tcDisplay.Location = new System.Drawing.Point(10, 0);
      this.tcDisplay.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tcDisplay.Name = "tcDisplay";
      this.tcDisplay.SelectedIndex = 0;
      this.tcDisplay.Size = new System.Drawing.Size(500, 435);
      this.tcDisplay.TabIndex = 0;
      this.tcDisplay.SizeChanged += new System.EventHandler(this.tcDisplay_SizeChanged);
      // 
      // tpData
      // 
      this.tpData.Location = new System.Drawing.Point(4, 22);
      this.tpData.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tpData.Name = "tpData";
      this.tpData.Size = new System.Drawing.Size(492, 409);
      this.tpData.TabIndex = 1;
      this.tpData.Text = "Data";
      this.tpData.UseVisualStyleBackColor = true;
      // 
      // Display
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tcFiles);
      this.Controls.Add(this.tcDisplay);
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.Name = "Display";
      this.Size = new System.Drawing.Size(520, 472);
      this.SizeChanged += new System.EventHandler(this.Display_SizeChanged);
      this.tpTerminal.ResumeLayout(false);
      this.tcDisplay.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
  }
}
