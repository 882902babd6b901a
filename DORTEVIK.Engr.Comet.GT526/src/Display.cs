/*
 * Displays downloaded files and a serial terminal in one user control. The upper tab control has
 * Data, Direct Connect and Chart pages, and a strip of flat file buttons sits below it. Each file
 * button carries a DataDisplay in its Tag, and that object's controls live on the Data and Chart
 * pages. Selecting a file hides the last file's controls, shows the new one's, and adds or removes
 * the Chart page to match. Keystrokes typed in the terminal go to the serial port, and its connect
 * button opens or closes the port, dialling or hanging up when the station uses a modem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace DORTEVIK.Engr.Comet {
    public class Display : UserControl {
        DORTEVIK.Engr.Serial.SerialComm serial;
        DORTEVIK.Engr.Comet.Interfaces.Station station;
        /// <summary>
        /// Index of the file tab whose view was last made visible; RefreshData sets it, and it is
        /// -1 when no file was selected then.
        /// </summary>
        private int PrevSelectedIndex;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tab order here is Data, Direct Connect, Chart, so Data is selected at start. The
        /// constructor then removes Chart and replaces the SaveDirectory set here, so neither value
        /// from this method is what the user sees.
        /// </summary>
        private void InitializeComponent() {
            this.tpTerminal = new System.Windows.Forms.TabPage();
            this.terminalWindow = new TerminalWindow();
            this.tcDisplay = new System.Windows.Forms.TabControl();
            this.tpData = new System.Windows.Forms.TabPage();
            this.tpChart = new System.Windows.Forms.TabPage();
            this.tcFiles = new System.Windows.Forms.TabControl();
            this.tpTerminal.SuspendLayout();
            this.tcDisplay.SuspendLayout();
            this.SuspendLayout();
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
            this.terminalWindow.SaveDirectory = "C:\\Documents and Settings\\user1\\My Documents";
            this.terminalWindow.Size = new System.Drawing.Size(496, 407);
            this.terminalWindow.TabIndex = 0;
            this.terminalWindow.ConnectionPress += new TerminalWindow.OnConnectionPress(this.terminalWindow_ConnectionPress);
            this.terminalWindow.KeyPressSerial += new SerialTextBox.OnKeyPressSerial(this.terminalWindow_KeyPressSerial);
            // 
            // tcDisplay
            // 
            this.tcDisplay.Controls.Add(this.tpData);
            this.tcDisplay.Controls.Add(this.tpTerminal);
            this.tcDisplay.Controls.Add(this.tpChart);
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
            // tpChart
            // 
            this.tpChart.Location = new System.Drawing.Point(4, 22);
            this.tpChart.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tpChart.Name = "tpChart";
            this.tpChart.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tpChart.Size = new System.Drawing.Size(492, 409);
            this.tpChart.TabIndex = 2;
            this.tpChart.Text = "Chart";
            this.tpChart.UseVisualStyleBackColor = true;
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

        private TabPage tpTerminal;
        public TabPage tpData;
        private TabControl tcFiles;
        public TerminalWindow terminalWindow;
        private TabPage tpChart;
        private IContainer components;
        public TabControl tcDisplay;


        /// <summary>
        /// The serial port and station are kept without checks, and the terminal, connection and
        /// refresh handlers use both, so both must be non-null.
        /// </summary>
        public Display(DORTEVIK.Engr.Serial.SerialComm sc, DORTEVIK.Engr.Comet.Interfaces.Station station) {
            InitializeComponent();
            this.serial = sc;
            this.station = station;
            // The Chart tab is shown only when the selected file has a chart.
            tcDisplay.TabPages.Remove(tpChart);
            terminalWindow.SaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        private void terminalWindow_KeyPressSerial(char Key) {
            // Keys typed while the port is closed are dropped.
            if (serial.IsOpen()) {
                serial.Write(Key.ToString());
            }
        }

        public void Clear() {
            // The views and file tabs taken away are disposed, so their window handles are released.
            System.Collections.ArrayList old = new System.Collections.ArrayList(tpData.Controls);
            old.AddRange(tpChart.Controls);
            old.AddRange(tcFiles.Controls);
            tpData.Controls.Clear();
            tpChart.Controls.Clear();
            tcFiles.Controls.Clear();
            // No file tabs remain, so resetting to 0 is harmless: RefreshData's count check skips
            // the stale index until a tab exists at 0.
            PrevSelectedIndex = 0;
            foreach (Control c in old) {
                c.Dispose();
            }
        }

        public void RefreshData() {
            // Hide the page shown for the previously selected file. The count check covers a stale
            // index after pages were cleared, and pages with no Tag are skipped.
            if ((PrevSelectedIndex > -1) && (tcFiles.Controls.Count > PrevSelectedIndex) && (tcFiles.Controls[PrevSelectedIndex].Tag != null)) {
                DataDisplay dd = (DataDisplay)tcFiles.Controls[PrevSelectedIndex].Tag;
                dd.Visible = false;
            }
            // SelectedIndex is either -1 or a valid tab index, so no count check is needed here,
            // unlike the previous-index test above.
            if ((tcFiles.SelectedIndex > -1) && (tcFiles.Controls[tcFiles.SelectedIndex].Tag != null)) {
                DataDisplay dd = (DataDisplay)tcFiles.Controls[tcFiles.SelectedIndex].Tag;
                dd.Visible = true;
                if (dd.tChart == null) {
                    tcDisplay.TabPages.Remove(tpChart);
                }
                else if(!tcDisplay.TabPages.Contains(tpChart)) {
                    // The Chart tab is removed for files without a chart and reinserted at index
                    // 1, so it sits between Data and Direct Connect.
                    tcDisplay.TabPages.Insert(1,tpChart);
                } 
            }
            // Remember this selection so the next call can hide its page. This is -1 when no file
            // is selected.
            PrevSelectedIndex = tcFiles.SelectedIndex;
        }

        /// <summary>
        /// Every file's views share the same Data page and are told apart only by visibility. The
        /// new view stays hidden until RefreshData shows it for a selected tab.
        /// </summary>
        public void Add_TextBox(DataDisplay dd, string FileType) {

            tpData.Controls.Add(dd.rtbData);
            TabPage tp = new TabPage();
            tp.Text = FileSelectName(FileType);
            tp.Tag = dd;
            tcFiles.Controls.Add(tp);
        }
        /// <summary>
        /// The grid goes on the Data page, and the chart with its series buttons goes on the Chart
        /// page. All three stay hidden until RefreshData sets Visible on this DataDisplay.
        /// </summary>
        public void Add_DataGrid(DataDisplay dd, string FileType) {

            tpData.Controls.Add(dd.dgvData);
            tpChart.Controls.Add(dd.tChart);
            tpChart.Controls.Add(dd.tcSeries);
            TabPage tp = new TabPage();
            tp.Text = FileSelectName(FileType);
            tp.Tag = dd;
            tcFiles.Controls.Add(tp);
        }

        private void tcFiles_SelectedIndexChanged(object sender, EventArgs e) {
            RefreshData();
        }

        private string FileSelectName(string FileType) {
            int i = 0;
            foreach (Control c in tcFiles.Controls) {
                // Contains also matches numbered names, so existing "LOG" and "LOG2" tabs give i =
                // 2 and the new name is "LOG3". A first file keeps the bare type.
                if (c.Text.Contains(FileType)) {
                    i++;
                }
            }
            if (i > 0) {
                i++;
                return FileType + i.ToString();
            }
            return FileType;
        }

        private void Display_SizeChanged(object sender, EventArgs e) {
            // Keeps a 10-pixel margin on each side and leaves room below for the file buttons. For
            // example, 520x472 gives a 500x436 display with the buttons at y 442.
            tcDisplay.Size = new Size(this.Size.Width - 20, this.Size.Height - 36);
            tcFiles.Location = new Point(10, this.Size.Height - 30);
        }

        /// <summary>
        /// The offsets match those used when DataDisplay builds each control, so a resize keeps the
        /// same margins. For example, a 500x436 display gives grids of 486x404 and charts of
        /// 486x380, with the series buttons at y 385.
        /// </summary>
        private void tcDisplay_SizeChanged(object sender, EventArgs e) {

            DataDisplay dd;
            foreach (Control c in tcFiles.Controls) {
                // Every file tab gets its Tag from Add_TextBox or Add_DataGrid, so the cast
                // assumes nothing else adds pages to tcFiles.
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
                    dd.tcSeries.Location = new Point(3, tcDisplay.Size.Height - 51);
                }
            }
            terminalWindow.Size = new Size(tcDisplay.Size.Width - 8, tcDisplay.Size.Height - 28);
        }

        /// <summary>
        /// Toggles the port based on its current state, not on the button's. When opening,
        /// ConnectionOpen is set before any modem dial, and the busy display is shown for half a
        /// second before dialling.
        /// </summary>
        private void terminalWindow_ConnectionPress() {
            try {
                if (serial.IsOpen()) {
                    // A modem link is hung up before the port is closed.
                    if (station.Modem) {
                        serial.DisplayModemBusy();
                        serial.HangUp();
                        serial.ModemBusyDone();
                    }
                    serial.Close();
                    terminalWindow.ConnectionOpen = false;
                }
                else {
                    serial.Open();
                    terminalWindow.ConnectionOpen = true;
                    if (station.Modem) {
                        serial.DisplayModemBusy(station.Phone);
                        System.Threading.Thread.Sleep(500);
                        serial.Dial(station.Phone);
                        serial.ModemBusyDone();
                    }
                }
            }
            catch (Exception ex) {
                // Clears the busy display on any failure, including one thrown before it was
                // shown.
                serial.ModemBusyDone();
                MessageBox.Show(ex.Message, "Connection Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies the port's open state onto the terminal's connect button.
        /// </summary>
        public void RefreshConnection() {
            if (serial.IsOpen()) {
                terminalWindow.ConnectionOpen = true;
            }
            else {
                terminalWindow.ConnectionOpen = false;
            }
        }

        private void tpTerminal_Enter(object sender, EventArgs e) {
            // Reads the port state each time the tab is entered, so the button matches it.
            RefreshConnection();
        }
    }
}
