using System;
using System.Windows.Forms;

namespace DORTEVIK.Engr.Serial
{
	/// <summary>
	/// The small window SerialComm.DisplayModemBusy shows while the modem dials or hangs up.
	/// </summary>
	public class Dialing : Form
	{
		private Label lblStatus;

		/// <summary>
		/// The constructor chosen sets the message: this one for dialing, the parameterless one for
		/// hanging up.
		/// </summary>
		public Dialing(string PhoneNumber)
		{
			InitializeComponent();
			lblStatus.Text = "Dialing " + PhoneNumber + "...";
		}

		public Dialing()
		{
			InitializeComponent();
			lblStatus.Text = "Hanging up...";
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(12, 20);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(226, 23);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Dialing
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(250, 63);
			this.ControlBox = false;
			this.Controls.Add(this.lblStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Dialing";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Modem";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
