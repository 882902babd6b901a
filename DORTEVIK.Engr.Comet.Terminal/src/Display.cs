/*
 * Provides the terminal tab's control logic. It forwards each typed key to the serial port, keeps
 * the tab control and terminal window sized to this control, and opens or closes the port when the
 * terminal's connection button is pressed. When the station uses a modem, it also dials or hangs
 * up. The SerialComm and Station are supplied by the creator and shared with it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DORTEVIK.Engr.Serial;
using System.IO.Ports;
using System.Threading;

using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet
{
    public partial class Display : UserControl
    {
        public TerminalWindow terminalWindow;

        private SerialComm serial;
        private Station station;

        /// <summary>
        /// InitializeComponent must run first because it creates terminalWindow. The SaveDirectory
        /// set here replaces the designer's fixed path with the user's Personal folder.
        /// </summary>
        public Display(SerialComm sc, Station station)
        {
            InitializeComponent();
            serial = sc;
            this.station = station;
            terminalWindow.SaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Keys typed while the port is closed are dropped, not queued.
        /// </summary>
        private void terminalWindow_KeyPressSerial(char Key)
        {
            if (serial.IsOpen())
            {
                serial.Write(Key.ToString());
            }
        }

        /// <summary>
        /// Keeps a 20-pixel width margin and a 10-pixel height margin; a 570x520 control gives a
        /// 550x510 tab control.
        /// </summary>
        private void Display_SizeChanged(object sender, EventArgs e)
        {
            tcDisplay.Size = new Size(this.Size.Width - 20, this.Size.Height - 10);
        }

        /// <summary>
        /// Leaves 8 pixels of width and 28 of height for the tab frame and headers; a 550x510 tab
        /// control gives a 542x482 terminal.
        /// </summary>
        private void tcDisplay_SizeChanged(object sender, EventArgs e)
        {
            terminalWindow.Size = new System.Drawing.Size(tcDisplay.Size.Width - 8, tcDisplay.Size.Height - 28);
        }
        private void RefreshConnection()
        {
            if (serial.IsOpen())
            {
                terminalWindow.ConnectionOpen = true;
            }
            else
            {
                terminalWindow.ConnectionOpen = false;
            }
        }

        /// <summary>
        /// Refreshing on Enter makes the connection flag match the port whenever this tab becomes
        /// active.
        /// </summary>
        private void tpTerminal_Enter(object sender, EventArgs e)
        {
            RefreshConnection();
        }

        /// <summary>
        /// Toggles the connection. If the port is open, a modem is hung up before the port closes.
        /// If it is closed, the port opens and then a modem dials the station's phone number.
        /// </summary>
        private void terminalWindow_ConnectionPress()
        {
            try
            {
                if (serial.IsOpen())
                {                    
                    if (station.Modem)
                    {
                        serial.DisplayModemBusy();
                        serial.HangUp();
                        serial.ModemBusyDone();
                    }
                    serial.Close();

                    terminalWindow.ConnectionOpen = false;
                }
                else
                {
                    serial.Open();
                    terminalWindow.ConnectionOpen = true;
                    if (station.Modem)
                    {
                        serial.DisplayModemBusy(station.Phone);
                        // Blocks the calling thread for 500 ms before dialing.
                        Thread.Sleep(500);
                        serial.Dial(station.Phone);
                        serial.ModemBusyDone();
                    }                    

                }
            }
            catch (Exception ex)
            {
                // ModemBusyDone runs on any failure, even when no modem is configured.
                serial.ModemBusyDone();
                MessageBox.Show(ex.Message, "Connection Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
