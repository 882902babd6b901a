/*
 * Shows a download's progress. The constructor sizes the item bar from the DownloadInfo total, and
 * each Next call dequeues one DownloadItem and copies its text and counters to the labels and
 * bars. A one-second timer advances the elapsed clock. Done or Error stops the timer, clears the
 * downloading flag, shows a message and closes the form.
 */
using System;
using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet
{
    public partial class DownloadStatus : Form
    {
        private DownloadInfo info;
        private TimeSpan elapsed;
        private bool downloading;
        private UnitProtocol.CancelDownload Send_Cancel;

        public DownloadStatus(DownloadInfo di, UnitProtocol.CancelDownload Send_Cancel)
        {
            InitializeComponent();

            info = di;

            elapsed = new TimeSpan(0);
            downloading = true;

            pbItem.Maximum = di.item_total;
            this.Send_Cancel = Send_Cancel;
        }

        public void Next()
        {
            DownloadItem di = (DownloadItem)info.Items.Dequeue();

            lblDownload.Text = di.description;
            lblTransfer.Text = di.status;
            // Item and status numbers count from one, so item 3 sets the bar to 2.
            pbItem.Value = di.item_num - 1;
            pbStatus.Maximum = di.status_total;
            pbStatus.Value = di.status_num - 1;
        }

        public void Done()
        {
            tSec.Enabled = false;
            downloading = false;
            Hide();

            MessageBox.Show("Data downloaded and saved.\n\nDownload time: " + elapsed.Minutes.ToString("00") + ":" + elapsed.Seconds.ToString("00"), 
                "Download Complete", MessageBoxButtons.OK);

            Close();
        }

        public void Error()
        {
            tSec.Enabled = false;
            downloading = false;
            Hide();

            MessageBox.Show("Error downloading data!", "Download Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            Close();
        }

        private void tSec_Tick(object sender, EventArgs e)
        {
            elapsed = elapsed.Add(new TimeSpan(0,0,1)); //1 second
            // Only minutes and seconds are shown, so 61 minutes displays as 01:00.
            lblTime.Text = elapsed.Minutes.ToString("00") + ":" + elapsed.Seconds.ToString("00");
        }

        private void btnOK_Cancel_Click(object sender, EventArgs e)
        {
            // Done and Error clear this flag, so after them the button only closes the form.
            if (downloading)
            {
                Send_Cancel();
            }
            
            Close();
        }
    }
}
