using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// Shown modal while Auto Scan runs; frmAutoScan closes it when the scan is done.
	/// </summary>
	public class frmWorking : Form
	{
		private Label lblWorking;

		public frmWorking()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// With ControlBox off there is no close button, so frmAutoScan has to close it.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblWorking = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblWorking
			// 
			this.lblWorking.Location = new System.Drawing.Point(12, 20);
			this.lblWorking.Name = "lblWorking";
			this.lblWorking.Size = new System.Drawing.Size(176, 23);
			this.lblWorking.TabIndex = 0;
			this.lblWorking.Text = "Scanning...";
			this.lblWorking.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// frmWorking
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(200, 63);
			this.ControlBox = false;
			this.Controls.Add(this.lblWorking);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmWorking";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Auto Scan";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
