namespace DORTEVIK.Engr.Comet
{
    partial class Display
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tpTerminal = new System.Windows.Forms.TabPage();
            this.terminalWindow = new TerminalWindow();
            this.tcDisplay = new System.Windows.Forms.TabControl();
            this.tpTerminal.SuspendLayout();
            this.tcDisplay.SuspendLayout();
            this.SuspendLayout();
            // 
            // tpTerminal
            // 
            this.tpTerminal.Controls.Add(this.terminalWindow);
            this.tpTerminal.Location = new System.Drawing.Point(4, 22);
            this.tpTerminal.Name = "tpTerminal";
            this.tpTerminal.Padding = new System.Windows.Forms.Padding(3);
            this.tpTerminal.Size = new System.Drawing.Size(542, 484);
            this.tpTerminal.TabIndex = 0;
            this.tpTerminal.Text = "Direct Connect";
            this.tpTerminal.UseVisualStyleBackColor = true;
            this.tpTerminal.Enter += new System.EventHandler(this.tpTerminal_Enter);
            // 
            // terminalWindow
            // 
            this.terminalWindow.ConnectionOpen = false;
            this.terminalWindow.Location = new System.Drawing.Point(0, 0);
            this.terminalWindow.Name = "terminalWindow";
            this.terminalWindow.SaveDirectory = "C:\\Documents and Settings\\user\\My Documents";
            this.terminalWindow.Size = new System.Drawing.Size(542, 484);
            this.terminalWindow.TabIndex = 0;
            this.terminalWindow.ConnectionPress += new TerminalWindow.OnConnectionPress(this.terminalWindow_ConnectionPress);
            this.terminalWindow.KeyPressSerial += new SerialTextBox.OnKeyPressSerial(this.terminalWindow_KeyPressSerial);
            // 
            // tcDisplay
            // 
            this.tcDisplay.Controls.Add(this.tpTerminal);
            this.tcDisplay.Location = new System.Drawing.Point(10, 0);
            this.tcDisplay.Name = "tcDisplay";
            this.tcDisplay.SelectedIndex = 0;
            this.tcDisplay.Size = new System.Drawing.Size(550, 510);
            this.tcDisplay.TabIndex = 0;
            this.tcDisplay.SizeChanged += new System.EventHandler(this.tcDisplay_SizeChanged);
            // 
            // Display
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tcDisplay);
            this.Name = "Display";
            this.Size = new System.Drawing.Size(570, 520);
            this.SizeChanged += new System.EventHandler(this.Display_SizeChanged);
            this.tpTerminal.ResumeLayout(false);
            this.tcDisplay.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabPage tpTerminal;
        private System.Windows.Forms.TabControl tcDisplay;
    }
}
