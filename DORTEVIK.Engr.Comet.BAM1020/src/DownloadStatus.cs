/*
 * Shows download progress in a dialog with one bar for the current group of steps, one for the
 * step within it, and an elapsed-time clock. DownloadManager calls Next once per step, so
 * DownloadInfo.Items must hold exactly one DownloadItem per queued action, in the same order. Done
 * or Error ends the dialog, and while a download runs the button forwards to the supplied cancel
 * callback.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet
{	
	public class DownloadStatus : System.Windows.Forms.Form
	{
		DownloadInfo info;
		/// <summary>
		/// Counted up by one second per timer tick, not read from a clock.
		/// </summary>
		TimeSpan elapsed;
		/// <summary>
		/// True until Done or Error; decides whether the button sends a cancel before closing.
		/// </summary>
		bool downloading;
		UnitProtocol.CancelDownload Send_Cancel;

		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.ProgressBar pbItem;
		public System.Windows.Forms.Label lblDownload;
		public System.Windows.Forms.ProgressBar pbStatus;
		public System.Windows.Forms.Label lblTransfer;
		private System.Windows.Forms.Button btnOK_Cancel;
		private System.Windows.Forms.Label lblTime;
		private System.Windows.Forms.Label lblElapsed;
		private System.Windows.Forms.Timer tSec;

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
			// Dequeuing from an empty queue throws, so there must be an item for every action that
			// is run.
			DownloadItem di = (DownloadItem) info.Items.Dequeue();

			lblDownload.Text = di.description;
			lblTransfer.Text = di.status;
			// Bars show one less than the 1-based numbers, so step 2 of 3 shows 1 of 3 completed.
			pbItem.Value = di.item_num - 1;
			pbStatus.Maximum = di.status_total;
			pbStatus.Value = di.status_num - 1;
		}

		public void Done()
		{
			tSec.Enabled = false;
			downloading = false;
			this.Hide();
			// Shows only the minutes and seconds parts of the count, e.g. 75 seconds as 01:15.
			MessageBox.Show("Data downloaded and saved.\n\nDownload time: " + elapsed.Minutes.ToString("00") + ":" + elapsed.Seconds.ToString("00"), "Download Complete", MessageBoxButtons.OK);
			this.Close();
		}

		public void Error()
		{
			tSec.Enabled = false;
			downloading = false;
			this.Hide();
			MessageBox.Show("Error downloading data!", "Download Error",  MessageBoxButtons.OK, MessageBoxIcon.Error);
			this.Close();
		}

		private void tSec_Tick(object sender, System.EventArgs e)
		{
			elapsed = elapsed.Add(new TimeSpan(0,0,1));
			lblTime.Text = elapsed.Minutes.ToString("00") + ":" + elapsed.Seconds.ToString("00");
		}

		private void btnOK_Cancel_Click(object sender, System.EventArgs e)
		{
			// Only an active download is cancelled; otherwise the button just closes the window.
			if (downloading)
				Send_Cancel();

			this.Close();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pbItem = new System.Windows.Forms.ProgressBar();
			this.lblDownload = new System.Windows.Forms.Label();
			this.pbStatus = new System.Windows.Forms.ProgressBar();
			this.lblTransfer = new System.Windows.Forms.Label();
			this.btnOK_Cancel = new System.Windows.Forms.Button();
			this.lblTime = new System.Windows.Forms.Label();
			this.lblElapsed = new System.Windows.Forms.Label();
			this.tSec = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// pbItem
			// 
			this.pbItem.Location = new System.Drawing.Point(12, 12);
			this.pbItem.Name = "pbItem";
			this.pbItem.Size = new System.Drawing.Size(270, 23);
			this.pbItem.TabIndex = 0;
			// 
			// lblDownload
			// 
			this.lblDownload.AutoSize = true;
			this.lblDownload.Location = new System.Drawing.Point(12, 42);
			this.lblDownload.Name = "lblDownload";
			this.lblDownload.Size = new System.Drawing.Size(10, 13);
			this.lblDownload.TabIndex = 1;
			this.lblDownload.Text = " ";
			// 
			// pbStatus
			// 
			this.pbStatus.Location = new System.Drawing.Point(12, 69);
			this.pbStatus.Name = "pbStatus";
			this.pbStatus.Size = new System.Drawing.Size(270, 23);
			this.pbStatus.Step = 1;
			this.pbStatus.TabIndex = 2;
			// 
			// lblTransfer
			// 
			this.lblTransfer.AutoSize = true;
			this.lblTransfer.Location = new System.Drawing.Point(12, 99);
			this.lblTransfer.Name = "lblTransfer";
			this.lblTransfer.Size = new System.Drawing.Size(0, 13);
			this.lblTransfer.TabIndex = 3;
			// 
			// btnOK_Cancel
			// 
			this.btnOK_Cancel.Location = new System.Drawing.Point(206, 118);
			this.btnOK_Cancel.Name = "btnOK_Cancel";
			this.btnOK_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btnOK_Cancel.TabIndex = 5;
			this.btnOK_Cancel.Text = "Cancel";
			this.btnOK_Cancel.UseVisualStyleBackColor = true;
			this.btnOK_Cancel.Click += new System.EventHandler(this.btnOK_Cancel_Click);
			// 
			// lblTime
			// 
			this.lblTime.Location = new System.Drawing.Point(152, 119);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(50, 23);
			this.lblTime.TabIndex = 6;
			this.lblTime.Text = "00:00";
			this.lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblElapsed
			// 
			this.lblElapsed.AutoSize = true;
			this.lblElapsed.Location = new System.Drawing.Point(83, 123);
			this.lblElapsed.Name = "lblElapsed";
			this.lblElapsed.Size = new System.Drawing.Size(70, 13);
			this.lblElapsed.TabIndex = 7;
			this.lblElapsed.Text = "Elapsed time:";
			this.lblElapsed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tSec
			// 
			this.tSec.Enabled = true;
			this.tSec.Interval = 1000;
			this.tSec.Tick += new System.EventHandler(this.tSec_Tick);
			// 
			// DownloadStatus
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(294, 153);
			this.ControlBox = false;
			this.Controls.Add(this.lblElapsed);
			this.Controls.Add(this.lblTime);
			this.Controls.Add(this.btnOK_Cancel);
			this.Controls.Add(this.lblTransfer);
			this.Controls.Add(this.pbStatus);
			this.Controls.Add(this.lblDownload);
			this.Controls.Add(this.pbItem);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "DownloadStatus";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Download Status";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}

	/// <summary>
	/// Filled by the plugin and consumed by DownloadStatus; item_total is the group count used as
	/// the first bar's maximum.
	/// </summary>
	public class DownloadInfo
	{
		public int item_total;

		public Queue Items;

		public DownloadInfo()
		{
			Items = new Queue();
		}

		public void Clear()
		{
			item_total = 0;
			Items.Clear();
		}
	}

	class DownloadItem
	{
		public string description;
		public string status;
		public int item_num;
		public int status_num;
		public int status_total;

		public DownloadItem(string ItemDescription, string ItemStatus, int ItemNum, int StatusNum, int StatusTotal)
		{
			description = ItemDescription;
			status = ItemStatus;
			item_num = ItemNum;
			status_num = StatusNum;
			status_total = StatusTotal;
		}
	}
}
