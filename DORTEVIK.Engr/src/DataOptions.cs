using System.Windows.Forms;

namespace DORTEVIK.Engr
{
	/// <summary>
	/// The Open and Retrieve buttons a plugin places on the host's form.
	/// </summary>
	public class DataOptions : UserControl
	{
		/// <summary>
		/// These buttons have no handlers here; the plugin must attach Click handlers for them to
		/// do anything.
		/// </summary>
		public System.Windows.Forms.Button btnOpen;
		public System.Windows.Forms.Button btnRetrieve;

		public DataOptions()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.btnOpen = new System.Windows.Forms.Button();
			this.btnRetrieve = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOpen
			// 
			this.btnOpen.Location = new System.Drawing.Point(0, 0);
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.Size = new System.Drawing.Size(90, 23);
			this.btnOpen.TabIndex = 0;
			this.btnOpen.Text = "Open";
			this.btnOpen.UseVisualStyleBackColor = true;
			// 
			// btnRetrieve
			// 
			this.btnRetrieve.Location = new System.Drawing.Point(100, 0);
			this.btnRetrieve.Name = "btnRetrieve";
			this.btnRetrieve.Size = new System.Drawing.Size(90, 23);
			this.btnRetrieve.TabIndex = 1;
			this.btnRetrieve.Text = "Retrieve";
			this.btnRetrieve.UseVisualStyleBackColor = true;
			// 
			// DataOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnRetrieve);
			this.Controls.Add(this.btnOpen);
			this.Name = "DataOptions";
			this.Size = new System.Drawing.Size(190, 23);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
