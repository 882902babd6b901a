/*
 * Lets the user scan for units and pick one in a modal dialog. Scan clears the data set, starts an
 * AutoScan that was given that same data set, then shows a blocking working dialog while a timer
 * polls the scan until it reports Done. The grid shows the data set's AutoScan table through the
 * binding source. Select copies the current row into station and closes with OK; Cancel closes
 * with Cancel.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet
{
	public class frmAutoScan : Form
	{
		/// <summary>
		/// Holds the chosen unit only after Select; until then it keeps the values from new
		/// Station().
		/// </summary>
		public Station station;
        private AutoScan scan;
        /// <summary>
        /// Working dialog for the scan in progress; tScan_Tick closes it, which lets ShowDialog in
        /// doScan return.
        /// </summary>
        private frmWorking dlg;
		private System.ComponentModel.IContainer components;
		private DataGridView dgvScanResults;
		private DataSet_AutoScan dsAutoScan;
		private BindingSource autoScanBindingSource;
		private Button btnSelect;
		private Button btnCancel;
		private Button btnScan;
		private Timer tScan;
		private DataGridViewTextBoxColumn unitDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn portDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn baudDataGridViewTextBoxColumn;

		public frmAutoScan(FileIO fileIO)
		{
			InitializeComponent();
			station = new Station();
            // Must follow InitializeComponent, which creates dsAutoScan, the data set the grid
            // shows.
            scan = new AutoScan(dsAutoScan, fileIO);
        }

		private void frmAutoScan_Load(
			object sender,
			EventArgs e)
		{
			Activate();
		}

		#region button events
		private void btnScan_Click(
			object sender,
			EventArgs e)
		{
            doScan();
		}

		private void btnSelect_Click(
			object sender,
			EventArgs e)
		{
			DataGridViewRow gridRow = dgvScanResults.CurrentRow;
			// Null when the grid has no rows.
			if (gridRow == null)
				return;
			// The grid is bound to the AutoScan table, so each bound item is a DataRowView over a
			// typed AutoScanRow.
			DataSet_AutoScan.AutoScanRow row =
				(DataSet_AutoScan.AutoScanRow)((DataRowView)gridRow.DataBoundItem).Row;

			station.PluginName = row.Unit;
			station.Port = row.Port;
			station.Baud = row.Baud;
			station.PluginID = row.ID;
			// Closes this modal form with station filled.
			DialogResult = DialogResult.OK;
		}
        #endregion

        private void tScan_Tick(object sender, EventArgs e)
        {
            // Polled once per tick; any state other than Done leaves the timer running and the
            // dialog open.
            if(scan.doAutoScan() == AutoScan.ScanState.Done)
            {
                // Stopped before closing so no later tick polls again or closes the dialog twice.
                tScan.Enabled = false;
                dlg.Close();
            }
        }

        private void doScan()
        {
            // Cleared first so the row count below reflects only this scan.
            dsAutoScan.Clear();
            scan.StartAutoScan();
            tScan.Enabled = true;
            dlg = new frmWorking();
            // ShowDialog blocks while tScan keeps ticking in its message loop, and returns only
            // after tScan_Tick closes the dialog, so the timer must be enabled first.
            dlg.ShowDialog();
            dlg.Dispose();
            // Select stays disabled after an empty scan, so there is no row to pick.
            if (dsAutoScan.AutoScan.Rows.Count > 0)
                btnSelect.Enabled = true;
            else
            {
                MessageBox.Show(
                    "No products were found",
                    "Auto Scan Results",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                btnSelect.Enabled = false;
            }
        }

		/// <summary>
		/// Disposes the timer and binding source, which were created with components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
			this.dgvScanResults = new DataGridView();
			this.unitDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
			this.portDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
			this.baudDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
			this.autoScanBindingSource = new BindingSource(this.components);
			this.dsAutoScan = new DataSet_AutoScan();
			this.btnSelect = new Button();
			this.btnCancel = new Button();
			this.btnScan = new Button();
			this.tScan = new Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.dgvScanResults)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.autoScanBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsAutoScan)).BeginInit();
			this.SuspendLayout();
			// 
			// dgvScanResults
			// 
			this.dgvScanResults.AllowUserToAddRows = false;
			this.dgvScanResults.AllowUserToDeleteRows = false;
			this.dgvScanResults.AllowUserToResizeColumns = false;
			this.dgvScanResults.AllowUserToResizeRows = false;
			this.dgvScanResults.AutoGenerateColumns = false;
			headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			headerStyle.BackColor = System.Drawing.SystemColors.Control;
			headerStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			headerStyle.WrapMode = DataGridViewTriState.True;
			this.dgvScanResults.ColumnHeadersDefaultCellStyle = headerStyle;
			this.dgvScanResults.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvScanResults.Columns.AddRange(new DataGridViewColumn[] {
				this.unitDataGridViewTextBoxColumn,
				this.portDataGridViewTextBoxColumn,
				this.baudDataGridViewTextBoxColumn});
			this.dgvScanResults.DataSource = this.autoScanBindingSource;
			this.dgvScanResults.Location = new System.Drawing.Point(12, 12);
			this.dgvScanResults.MultiSelect = false;
			this.dgvScanResults.Name = "dgvScanResults";
			this.dgvScanResults.ReadOnly = true;
			this.dgvScanResults.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			this.dgvScanResults.RowHeadersVisible = false;
			this.dgvScanResults.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dgvScanResults.Size = new System.Drawing.Size(344, 150);
			this.dgvScanResults.TabIndex = 0;
			// 
			// unitDataGridViewTextBoxColumn
			// 
			this.unitDataGridViewTextBoxColumn.DataPropertyName = "Unit";
			this.unitDataGridViewTextBoxColumn.HeaderText = "Product";
			this.unitDataGridViewTextBoxColumn.Name = "unitDataGridViewTextBoxColumn";
			this.unitDataGridViewTextBoxColumn.ReadOnly = true;
			this.unitDataGridViewTextBoxColumn.Width = 125;
			// 
			// portDataGridViewTextBoxColumn
			// 
			this.portDataGridViewTextBoxColumn.DataPropertyName = "Port";
			this.portDataGridViewTextBoxColumn.HeaderText = "Port";
			this.portDataGridViewTextBoxColumn.Name = "portDataGridViewTextBoxColumn";
			this.portDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// baudDataGridViewTextBoxColumn
			// 
			this.baudDataGridViewTextBoxColumn.DataPropertyName = "Baud";
			this.baudDataGridViewTextBoxColumn.HeaderText = "Baud";
			this.baudDataGridViewTextBoxColumn.Name = "baudDataGridViewTextBoxColumn";
			this.baudDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// autoScanBindingSource
			// 
			this.autoScanBindingSource.DataMember = "AutoScan";
			this.autoScanBindingSource.DataSource = this.dsAutoScan;
			// 
			// dsAutoScan
			// 
			this.dsAutoScan.DataSetName = "DataSet_AutoScan";
			this.dsAutoScan.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
			// 
			// btnSelect
			// 
			this.btnSelect.Enabled = false;
			this.btnSelect.Location = new System.Drawing.Point(281, 180);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new System.Drawing.Size(75, 23);
			this.btnSelect.TabIndex = 3;
			this.btnSelect.Text = "Select";
			this.btnSelect.UseVisualStyleBackColor = true;
			this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(200, 180);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnScan
			// 
			this.btnScan.Location = new System.Drawing.Point(12, 180);
			this.btnScan.Name = "btnScan";
			this.btnScan.Size = new System.Drawing.Size(75, 23);
			this.btnScan.TabIndex = 1;
			this.btnScan.Text = "Scan";
			this.btnScan.UseVisualStyleBackColor = true;
			this.btnScan.Click += new EventHandler(this.btnScan_Click);
			// 
			// tScan
			// 
			this.tScan.Tick += new EventHandler(this.tScan_Tick);
			// 
			// frmAutoScan
			// 
			this.AcceptButton = this.btnSelect;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 207);
			this.ControlBox = false;
			this.Controls.Add(this.btnScan);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSelect);
			this.Controls.Add(this.dgvScanResults);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAutoScan";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Auto Scan";
			this.Load += new EventHandler(this.frmAutoScan_Load);
			((System.ComponentModel.ISupportInitialize)(this.dgvScanResults)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.autoScanBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsAutoScan)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
    }
}
