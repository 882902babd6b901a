/*
 * Implements the terminal plugin. The constructor creates the SerialComm and subscribes to its
 * data event. Init must be called next: it configures the port from the station and adds a Display
 * to the host form. Received text is appended to the terminal window, and Cleanup removes the
 * display and closes the port. Visible and Size forward to the display, so they need Init to have
 * run.
 */
using System.Collections.Generic;
using DORTEVIK.Engr.Serial;
using System.Windows.Forms;
using DORTEVIK.Engr.Comet.Interfaces;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Comet
{
    [DLL((int)DLLAttribute.DLL_ID.Terminal, "Terminal", "", "")]
    public class Plugin : Interfaces.Plugin
    {
        private SerialComm serial;
        private Display ucDisplay;
        private Form form;

        public Plugin()
        {
            serial = new SerialComm();
            // The handler reaches the terminal through ucDisplay, which is only assigned in Init.
            serial.Data_Available +=new SerialComm.Data_AvailableEventHandler(serial_Data_Available);
        }

        private delegate void AppendTextCallback(string text, string textHex);

        public void Init(Form frm, Interfaces.FileIO file, Station station)
        {
            form = frm;
            serial.PortName = station.Port;
            serial.BaudRate = station.Baud;
            if (station.Modem)
            {
                // DSR/DTR flow control is only turned on for modem stations.
                serial.FlowDsrDtr = true;
            }
            ucDisplay = new Display(serial, station);
            ucDisplay.Location = new System.Drawing.Point(220, 50);
            // For an 800x600 form, this places a 570x521 display at (220, 50).
            ucDisplay.Size = new System.Drawing.Size(frm.Size.Width - 230, frm.Size.Height - 79);
            ucDisplay.Visible = true;
            form.Controls.Add(ucDisplay);
        }

        public void Cleanup()
        {
            form.Controls.Remove(ucDisplay);
            if (serial.IsOpen())
            {
                serial.Close();
            }
        }
        public bool Visible
        {
            set
            {
                ucDisplay.Visible = value;
            }
        }

        private void serial_Data_Available()
        {
            // Reads whatever is pending and appends it unchanged.
            string val = serial.Read();
            ucDisplay.terminalWindow.AppendText(val);
        }

        /// <summary>
        /// Both methods are empty.
        /// </summary>
        public void RetrieveData() { }
        public void OpenPreviousData(string[] Filenames) { }
        public System.Drawing.Size Size
        {
            set { ucDisplay.Size = value; }
            get { return ucDisplay.Size; }
        }
        /// <summary>
        /// Both identifiers return empty strings.
        /// </summary>
        public string PluginVersion { get { return ""; } }
        public string PluginID { get { return ""; } }
    }
}
