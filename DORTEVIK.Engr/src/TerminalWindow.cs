using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;


namespace DORTEVIK.Engr
{
    [ToolboxItem(true)]
    public partial class TerminalWindow : UserControl
    {
        #region Definitions - Userdefined Controls

        /// <summary>
        /// Delegate declaration for the Connection Press event.
        /// </summary>
        public delegate void OnConnectionPress();

        /// <summary>
        /// Event to be subscribed for the connection press event.
        /// </summary>
        [Description("Occurs when the control has focus and the user presses and releases the connection button.")]
        [Category("Button")]
        public event OnConnectionPress ConnectionPress;

        /// <summary>
        /// Event to be subscribed for the key press event.
        /// </summary>
        [Description("Occurs when the control has focus and the user presses and releases a key.")]
        [Category("Key")]
        public event SerialTextBox.OnKeyPressSerial KeyPressSerial;

        #endregion
        #region Definitions - Variables

        // Cross Threading Handling
        delegate void AppendTextCallback(string text);
        delegate void ClearTextCallback();

        private SerialTextBox stbASCII;
        private SerialTextBox stbHex;

        private string directory;
        private string label;
        private bool connection_open;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public TerminalWindow()
        {
            // This must run first. It creates the radio buttons and sets the 330x200 size that
            // InitializeTextBox uses for the boxes.
            InitializeComponent();
            
            // Create Terminals
            InitializeTextBox();

            // Initialisation
            this.directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // This matches the DefaultValue of the Label property.
            this.label = "term";

            // Connection
            this.connection_open = false;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Initialise the terminal text boxes.
        /// </summary>
        private void InitializeTextBox()
        {
            //
            // ASCII serial box
            this.stbASCII = new SerialTextBox();
            // A fixed-width font keeps columns aligned in both views.
            this.stbASCII.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stbASCII.Location = new System.Drawing.Point(10, 10);
            this.stbASCII.Name = "ASCII_serialTextBox";
            // This leaves a 10 px margin at each side and 50 px below for the controls row. At the
            // designer size of 330x200 the box is 310x150. The same formula is used in
            // TerminalWindow_SizeChanged, so both must be changed together.
            this.stbASCII.Size = new System.Drawing.Size(this.Size.Width - 20, this.Size.Height - 50);
            this.stbASCII.Text = "";
            // Only the ASCII box forwards keys. Keys typed while the hex box is shown are not
            // passed on.
            this.stbASCII.KeyPressSerial += new DORTEVIK.Engr.SerialTextBox.OnKeyPressSerial(this.stbASCII_KeyPressSerial);
            this.stbASCII.Visible = true;
            this.stbASCII.WordWrap = false;
            //
            // Hex serial box
            this.stbHex = new SerialTextBox();
            this.stbHex.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stbHex.Location = new System.Drawing.Point(10, 10);
            this.stbHex.Name = "Hex_serialTextBox";
            this.stbHex.Size = new System.Drawing.Size(this.Size.Width - 20, this.Size.Height - 50);
            this.stbHex.Text = "";
            // The hex box starts hidden to match rbASCII being checked in the designer.
            this.stbHex.Visible = false;
            this.stbHex.WordWrap = false; 
            //
            // Add terminals
            //
            this.Controls.Add(this.stbASCII);
            // Both boxes sit at the same location, so visibility alone decides which one is seen.
            this.Controls.Add(this.stbHex);
        }

        /// <summary>
        /// ASCII radiobutton event handler.
        /// </summary>
        private void rbASCII_CheckedChanged(object sender, EventArgs e)
        {
            SetSerialVisible();
        }

        /// <summary>
        /// Hex radiobutton event handler.
        /// </summary>
        private void rbHex_CheckedChanged(object sender, EventArgs e)
        {
            SetSerialVisible();
        }

        /// <summary>
        /// Set the visibility of both terminals.
        /// </summary>
        private void SetSerialVisible()
        {
            // Both radio buttons raise CheckedChanged on a switch. Reading both Checked values
            // gives the same final state whichever handler runs.
            stbASCII.Visible = rbASCII.Checked;
            stbHex.Visible = rbHex.Checked;
        }

        /// <summary>
        /// Save event handler.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Failures from creating the folder or writing the file are shown in a message box and
            // not raised to the caller.
            try
            {
                // Directory - Check and create
                if (!Directory.Exists(this.directory)) { Directory.CreateDirectory(this.directory); }

                // Filename - Set
                System.DateTime curDate = System.DateTime.Now;
                // The name is the timestamp, then the label, then ".txt", for example
                // "yyMMdd_HHmmss_term.txt" with the default label. Two saves within the same
                // second produce the same name.
                string fileName = this.directory + "\\" + curDate.ToString("yyMMdd_HHmmss_") + this.label + "." + "txt";

                // Text - Save
                if (rbASCII.Checked)        { stbASCII.SaveFile(fileName, RichTextBoxStreamType.PlainText); }
                else                        { stbHex.SaveFile(fileName,   RichTextBoxStreamType.PlainText); }

                // Text - Saved
                MessageBox.Show("Text captured to file: " + fileName, "Capture Complete", MessageBoxButtons.OK);
            }
            catch( Exception error )
            {
                // Text - Not Saved
                MessageBox.Show("File save failure: " + error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Resize event handler.
        /// </summary>
        private void TerminalWindow_SizeChanged(object sender, EventArgs e)
        {
            // Terminals
            if( stbASCII != null) { stbASCII.Size = new System.Drawing.Size(this.Size.Width-20, this.Size.Height - 50);  }
            // The null checks cover a resize raised before InitializeTextBox has created the
            // boxes.
            if( stbHex != null  ) { stbHex.Size = new System.Drawing.Size(this.Size.Width-20,   this.Size.Height - 50); }

            // Controls
            rbASCII.Location = new System.Drawing.Point( 10,                    this.Size.Height - 30);
            rbHex.Location   = new System.Drawing.Point(68,                     this.Size.Height - 30);
            // At 330x200 these give y 170 and 167 and Save at x 245, which matches the designer
            // positions.
            btnSave.Location = new System.Drawing.Point(this.Size.Width - 85,   this.Size.Height - 33);
            //
            pbConnection.Location = new System.Drawing.Point(this.Size.Width / 2 - 52, this.Size.Height - 33);
            // At width 330 the LED is at x 113 and the button at x 142, centred as a pair.
            btnConection.Location = new System.Drawing.Point(this.Size.Width / 2 - 23, this.Size.Height - 33); 
        }

        /// <summary>
        /// Serial textbox key press event handler.
        /// </summary>
        private void stbASCII_KeyPressSerial(char Key)
        {
            // With no subscriber the key is dropped.
            if (KeyPressSerial != null)
                KeyPressSerial(Key);
        }

        /// <summary>
        /// Convert ASCII text to Hex.
        /// </summary>
        /// <param name="text">Input text.</param>
        /// <returns>Hex text string.</returns>
        private string HexText( string text )
        {
            // Each char becomes "%XX" through Uri.HexEscape, then every '%' turns into a space, so
            // "AB" gives " 41 42". Uri.HexEscape throws for chars above 0xFF, so input must stay
            // in that range.
            string result = "";
            foreach( char c in text )
            {
                result += Uri.HexEscape(c);
            }
            result = result.Replace('%', ' ');
            return result;
        }

        /// <summary>
        /// Method to handle Clicks of the Connection Button
        /// </summary>
        private void btnConection_Click(object sender, EventArgs e)
        {
            if (ConnectionPress != null)
            {
                ConnectionPress();
                // Focus returns to the ASCII box only when a handler ran.
                this.stbASCII.Focus();
            }            
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Append the input text to both terminals.
        /// </summary>
        /// <param name="text">Input text</param>
        public void AppendText(string text)
        { if (this.stbASCII.InvokeRequired || this.stbHex.InvokeRequired)
              { // it's on a different thread, so use Invoke
                AppendTextCallback d = new AppendTextCallback(AppendText);
                
                // Invoke runs AppendText again on the UI thread and blocks the caller until it
                // returns, so text arrives in call order.
                this.Invoke(d, new object[] { text });
              }
              else
              {   // it's on the same thread, no need for Invoke
                  stbASCII.AppendText(text);

                // hex text - create
                string hexText = HexText(text);

                stbHex.AppendText(hexText);

                  // Focus goes to whichever box is visible, so its caret follows the newly
                  // appended text.
                  if (rbASCII.Checked) { stbASCII.Select(); } else { stbHex.Select(); }
              }
        }
        /// <summary>
        /// Public method to clear both terminals.
        /// </summary>
        public void Clear()
        {
            if (this.stbASCII.InvokeRequired || this.stbHex.InvokeRequired)
            {   // it's on a different thread, so use Invoke
                ClearTextCallback d = new ClearTextCallback(Clear);
                
                // ClearTextCallback takes no arguments, so an empty array is passed.
                this.Invoke(d, new object[] { });
            }
            else
            {
                this.stbASCII.Clear();
                this.stbHex.Clear();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Directory to save the file in.
        /// </summary>
        [Description("The directory in which the terminal text file is saved to when the Save button is pressed.")]
        [Category("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Bindable(true)]
        public string SaveDirectory
        {
            get
            {
                return this.directory;
            }
            set
            {
                this.directory = value;
            }
        }

        /// <summary>
        /// Filename that forms the second part of the overall filename.
        /// </summary>
        [Description("The fixed part of the terminal text filename.")]
        [Category("Data")]
        [DefaultValue("term")]
        [Bindable(true)]
        public string Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }

        /// <summary>
        /// Getter and Setter for connected Button and LED
        /// </summary>
        public bool ConnectionOpen
        {
            get
            {
                return connection_open;
            }
            set
            {
                // This only changes the LED image and the button text. It does no Invoke, so it
                // must be set on the UI thread.
                if (value == true)
                {
                    pbConnection.BackgroundImage = Properties.Resources.Green_Button;
                    btnConection.Text = "Disconnect";
                }
                else
                {
                    pbConnection.BackgroundImage = Properties.Resources.Red_Button;
                    btnConection.Text = "Connect";
                }
                connection_open = value;
            }
        }


        #endregion
    }
}
