namespace DORTEVIK.Engr
{
    partial class TerminalWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbASCII = new System.Windows.Forms.RadioButton();
            this.rbHex = new System.Windows.Forms.RadioButton();
            this.btnSave = new System.Windows.Forms.Button();
            this.pbConnection = new System.Windows.Forms.PictureBox();
            this.btnConection = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbConnection)).BeginInit();
            this.SuspendLayout();
            // 
            // rbASCII
            // 
            this.rbASCII.AutoSize = true;
            this.rbASCII.Checked = true;
            this.rbASCII.Location = new System.Drawing.Point(10, 170);
            this.rbASCII.Name = "rbASCII";
            this.rbASCII.Size = new System.Drawing.Size(52, 17);
            this.rbASCII.TabIndex = 1;
            this.rbASCII.TabStop = true;
            this.rbASCII.Text = "ASCII";
            this.rbASCII.UseVisualStyleBackColor = true;
            this.rbASCII.CheckedChanged += new System.EventHandler(this.rbASCII_CheckedChanged);
            // 
            // rbHex
            // 
            this.rbHex.AutoSize = true;
            this.rbHex.Location = new System.Drawing.Point(68, 170);
            this.rbHex.Name = "rbHex";
            this.rbHex.Size = new System.Drawing.Size(44, 17);
            this.rbHex.TabIndex = 2;
            this.rbHex.Text = "Hex";
            this.rbHex.UseVisualStyleBackColor = true;
            this.rbHex.CheckedChanged += new System.EventHandler(this.rbHex_CheckedChanged);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(245, 167);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Capture";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // pbConnection
            // 
            this.pbConnection.BackgroundImage = global::DORTEVIK.Engr.Properties.Resources.Red_Button;
            this.pbConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbConnection.Location = new System.Drawing.Point(113, 167);
            this.pbConnection.Name = "pbConnection";
            this.pbConnection.Size = new System.Drawing.Size(23, 23);
            this.pbConnection.TabIndex = 5;
            this.pbConnection.TabStop = false;
            // 
            // btnConection
            // 
            this.btnConection.Location = new System.Drawing.Point(142, 167);
            this.btnConection.Name = "btnConection";
            this.btnConection.Size = new System.Drawing.Size(75, 23);
            this.btnConection.TabIndex = 6;
            this.btnConection.Text = "Connect";
            this.btnConection.UseVisualStyleBackColor = true;
            this.btnConection.Click += new System.EventHandler(this.btnConection_Click);
            // 
            // TerminalWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnConection);
            this.Controls.Add(this.pbConnection);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.rbHex);
            this.Controls.Add(this.rbASCII);
            this.Name = "TerminalWindow";
            this.Size = new System.Drawing.Size(330, 200);
            this.SizeChanged += new System.EventHandler(this.TerminalWindow_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pbConnection)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton rbASCII;
        private System.Windows.Forms.RadioButton rbHex;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.PictureBox pbConnection;
        private System.Windows.Forms.Button btnConection;
    }
}
