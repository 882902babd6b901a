/*
 * A fixed dialog with Settings, Data and All ticked and Alarms clear at the start; OK and Cancel
 * close it through their DialogResult.
 */
using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// Asks what to retrieve from the BAM 1020; the Plugin reads the ticked boxes after OK.
	/// </summary>
	public class Retrieve : Form
	{
		public System.Windows.Forms.CheckBox cbSettings;
		public System.Windows.Forms.CheckBox cbData;
		public System.Windows.Forms.RadioButton rbAll;
		public System.Windows.Forms.RadioButton rbNew;
		/// <summary>
		/// cbAlarm starts unticked, and its row below All/New moves the buttons and the client
		/// height down by 26 pixels.
		/// </summary>
		public System.Windows.Forms.CheckBox cbAlarm;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public Retrieve()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.cbSettings = new System.Windows.Forms.CheckBox();
			this.cbData = new System.Windows.Forms.CheckBox();
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.rbNew = new System.Windows.Forms.RadioButton();
			this.cbAlarm = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cbSettings
			// 
			this.cbSettings.Checked = true;
			this.cbSettings.Location = new System.Drawing.Point(12, 12);
			this.cbSettings.Name = "cbSettings";
			this.cbSettings.Size = new System.Drawing.Size(100, 20);
			this.cbSettings.TabIndex = 0;
			this.cbSettings.Text = "Settings";
			// 
			// cbData
			// 
			this.cbData.Checked = true;
			this.cbData.Location = new System.Drawing.Point(12, 38);
			this.cbData.Name = "cbData";
			this.cbData.Size = new System.Drawing.Size(100, 20);
			this.cbData.TabIndex = 1;
			this.cbData.Text = "Data";
			// 
			// rbAll
			// 
			this.rbAll.Checked = true;
			this.rbAll.Location = new System.Drawing.Point(32, 60);
			this.rbAll.Name = "rbAll";
			this.rbAll.Size = new System.Drawing.Size(60, 20);
			this.rbAll.TabIndex = 2;
			this.rbAll.TabStop = true;
			this.rbAll.Text = "All";
			// 
			// rbNew
			// 
			this.rbNew.Location = new System.Drawing.Point(100, 60);
			this.rbNew.Name = "rbNew";
			this.rbNew.Size = new System.Drawing.Size(60, 20);
			this.rbNew.TabIndex = 3;
			this.rbNew.Text = "New";
			// 
			// cbAlarm
			// 
			this.cbAlarm.Location = new System.Drawing.Point(12, 86);
			this.cbAlarm.Name = "cbAlarm";
			this.cbAlarm.Size = new System.Drawing.Size(100, 20);
			this.cbAlarm.TabIndex = 4;
			this.cbAlarm.Text = "Alarms";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(12, 120);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(97, 120);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// Retrieve
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(184, 155);
			this.Controls.Add(this.cbSettings);
			this.Controls.Add(this.cbData);
			this.Controls.Add(this.rbAll);
			this.Controls.Add(this.rbNew);
			this.Controls.Add(this.cbAlarm);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Retrieve";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Retrieve";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
