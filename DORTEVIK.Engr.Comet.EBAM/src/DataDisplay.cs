/*
 * Builds hidden display controls for one of two views: a plain-text file in a rich text box, or a
 * table of responses shown as a grid and as a TeeChart line chart with a tab strip. The grid and
 * chart read DataTable columns named by position, "0", "1" and so on, with column "0" as the
 * chart's date-time X axis. The chart has one series per header after the first, and only one
 * series is visible at a time. Picking a tab hides the previously shown series, shows the series
 * at the same index and rescales the left axis. The Visible setter shows or hides whichever
 * controls the chosen constructor created.
 */
using System.Windows.Forms;
using System.Data;

namespace DORTEVIK.Engr.Comet
{
    public class DataDisplay
    {
        public System.Windows.Forms.RichTextBox rtbData;
        public System.Windows.Forms.DataGridView dgvData;
        public Steema.TeeChart.TChart tChart;
        public Steema.TeeChart.Tools.MarksTip mtChart;
        public System.Windows.Forms.TabControl tcSeries;
        /// <summary>
        /// Cloned line series, one per header after the first, kept here before they are added to
        /// the chart.
        /// </summary>
        private System.Collections.ArrayList alLines;
        /// <summary>
        /// Index of the series now shown, so the tab handler can hide it before showing the next
        /// one.
        /// </summary>
        private int PreviousSelectedIndex;

        // Constructor to display a text file
        public DataDisplay(string filename, System.Drawing.Size size)
        {
            // set up the rich textbox
            // Create a new RichTextBox
            rtbData = new RichTextBox();

            // Specify a different font type, size, and
            // style for the text displayed.
            rtbData.Font = new System.Drawing.Font("Lucida Console",
               10, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);

            // Set the location and size of the RichTextBox,
            // making it fill the form.
            rtbData.Location = new System.Drawing.Point(10, 10);
            // The box is 38 pixels narrower and 40 pixels shorter than the given size, so 800x600
            // gives 762x560.
            rtbData.Size = new System.Drawing.Size(size.Width - 38, size.Height - 40);
            rtbData.Text = "";
            rtbData.Visible = false;
            rtbData.WordWrap = false;

            // Load a data file into the RichTextBox.
            rtbData.LoadFile(filename, RichTextBoxStreamType.PlainText);

            // Only the text box exists in this view; the Visible setter skips the null grid, chart
            // and tab strip.
            dgvData = null;
            tChart = null;
        }

        // Constructor to display questionnaire responses
        public DataDisplay(string[] headers, System.Data.DataTable dtGrid, System.Data.DataTable dtChart, System.Drawing.Size size)
        {
            // The grid and chart share the same headers and sizing, and the text box stays null in
            // this view.
            CreateDataGrid(headers, dtGrid, size);
            CreateChart(headers, dtChart, size);
            rtbData = null;
        }

        private void CreateDataGrid(string[] headers, System.Data.DataTable dtGrid, System.Drawing.Size size)
        {
            dgvData = new System.Windows.Forms.DataGridView();
            // Without this, the grid would add its own columns from dtGrid next to the ones built
            // below.
            dgvData.AutoGenerateColumns = false;
            dgvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvData.RowHeadersVisible = false;
            dgvData.AllowUserToResizeRows = false;
            // A read-only grid has no new row; Mono shows one unless told, and fails sizing its cells.
            dgvData.AllowUserToAddRows = false;
            dgvData.ReadOnly = true;
            dgvData.Location = new System.Drawing.Point(3, 3);
            dgvData.Size = new System.Drawing.Size(size.Width - 14, size.Height - 32);
            dgvData.Visible = false;
            dgvData.DataSource = dtGrid;

            DataGridViewTextBoxColumn dgvTextBoxColumn;
            int index = 0;
            foreach (string name in headers)
            {
                dgvTextBoxColumn = new DataGridViewTextBoxColumn();
                dgvTextBoxColumn.HeaderText = name;
                dgvTextBoxColumn.ReadOnly = true;
                dgvTextBoxColumn.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
                dgvTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
                dgvTextBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                // Binds each column to the DataTable column named after its position, so the third
                // header shows column "2".
                dgvTextBoxColumn.DataPropertyName = index.ToString();
                dgvData.Columns.Add(dgvTextBoxColumn);
                index++;
            }
        }

        private void CreateChart(string[] headers, DataTable dtChart, System.Drawing.Size size)
        {
            //Create the first line series
            alLines = new System.Collections.ArrayList();
            // Template series that is only cloned and never added to the chart itself.
            Steema.TeeChart.Styles.Line line1 = new Steema.TeeChart.Styles.Line();
            line1.Brush.Color = System.Drawing.Color.Red;
            line1.Pointer.Brush.Color = System.Drawing.Color.FromArgb(254, 0, 0, 0);
            line1.Pointer.Style = Steema.TeeChart.Styles.PointerStyles.Rectangle;
            line1.Title = "line1";
            // Set on the template so every clone inherits it.
            line1.XValues.Order = Steema.TeeChart.Styles.ValueListOrder.Ascending;

            int i;
            // Starting at 1 skips the first header, the date-time column, so 4 headers give 3
            // series.
            for (i = 1; i < headers.Length; i++)
            {
                Steema.TeeChart.Styles.Line newLine1 = (Steema.TeeChart.Styles.Line)line1.Clone();
                newLine1.Brush.Color = System.Drawing.Color.Red;
                alLines.Add(newLine1);
            }

            //Create the chart
            tChart = new Steema.TeeChart.TChart();
            mtChart = new Steema.TeeChart.Tools.MarksTip();
            // Tooltip tool that shows the value of a point in the current series.
            mtChart.Style = Steema.TeeChart.Styles.MarksStyles.Value;
            tChart.Tools.Add(mtChart);
            tChart.Aspect.View3D = false;
            tChart.Cursor = System.Windows.Forms.Cursors.Default;
            tChart.Header.Lines = new string[] { "EBAM" };
            tChart.Legend.Visible = false;
            tChart.Location = new System.Drawing.Point(3, 3);
            tChart.Size = new System.Drawing.Size(size.Width - 14, size.Height - 56);
            // Turning off automatic scaling lets the SetMinMax call in SetChartScale set the left
            // axis.
            tChart.Axes.Left.Automatic = false;
            tChart.Visible = false;
            for (i = 0; i < alLines.Count; i++)
            {
                tChart.Series.Add((Steema.TeeChart.Styles.Series)alLines[i]);
            }

            // j runs one ahead of l, so series 2 plots column "3" against the dates in column "0".
            int j = 1;
            for (int l = 0; l < tChart.Series.Count; l++)
            {
                tChart.Series[l].DataSource = dtChart;
                tChart.Series[l].XValues.DateTime = true;
                tChart.Series[l].XValues.DataMember = "0";
                tChart.Series[l].Visible = false;
                tChart.Series[l].YValues.DataMember = j.ToString();
                j++;
            }
            // This expects at least two headers, since otherwise no series exists at index 0.
            tChart.Series[0].Visible = true;

            tcSeries = new System.Windows.Forms.TabControl();
            tcSeries.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            // The chart spans y = 3 to size.Height - 53, so the 25-pixel tab strip sits just below
            // it.
            tcSeries.Location = new System.Drawing.Point(3, size.Height - 51);
            tcSeries.SelectedIndex = 0;
            tcSeries.Size = new System.Drawing.Size(size.Width - 14, 25);
            tcSeries.Visible = false;
            tcSeries.TabIndex = 0;
            // One tab per series in the same order, so a tab's index is also its series index.
            for (int k = 1; k < headers.Length; k++)
            {
                tcSeries.Controls.Add(new TabPage(headers[k]));
            }
            tcSeries.SelectedIndexChanged += new System.EventHandler(this.tcSeries_SelectedIndexChanged);
            PreviousSelectedIndex = 0;
            // Scales the axis for the first series, which is the only one shown at the start.
            SetChartScale();
        }

        /// <summary>
        /// Write-only property that applies to whichever controls the constructor created.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (this.rtbData != null)
                {
                    this.rtbData.Visible = value;
                }
                if (this.dgvData != null)
                {
                    this.dgvData.Visible = value;
                }
                if (this.tChart != null)
                {
                    this.tChart.Visible = value;
                }
                if (this.tcSeries != null)
                {
                    this.tcSeries.Visible = value;
                }
            }
        }

        private void tcSeries_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Hides the series from the last selection before showing the series for the new tab.
            this.tChart.Series[PreviousSelectedIndex].Visible = false;
            this.tChart.Series[this.tcSeries.SelectedIndex].Visible = true;
            this.SetChartScale();
            // This is recorded after rescaling so that the next tab change hides this series.
            PreviousSelectedIndex = this.tcSeries.SelectedIndex;
        }
        private void SetChartScale()
        {
            // The axis is padded by 5% of the selected series' value range, so values from 10 to
            // 30 give an axis from 9 to 31.
            double range = this.tChart.Series[this.tcSeries.SelectedIndex].YValues.Maximum - this.tChart.Series[this.tcSeries.SelectedIndex].YValues.Minimum;
            // A flat series would get no padding, so a constant 20 uses a range of 20, giving 19
            // to 21, and all zeros use 100, giving -5 to 5.
            if (range == 0)
            {
                if (this.tChart.Series[this.tcSeries.SelectedIndex].YValues.Maximum == 0)
                {
                    range = 100.0;
                }
                else
                {
                    range = System.Math.Abs(this.tChart.Series[this.tcSeries.SelectedIndex].YValues.Maximum);
                }
            }
            double newMax = this.tChart.Series[this.tcSeries.SelectedIndex].YValues.Maximum + range * 0.05;
            double newMin = this.tChart.Series[this.tcSeries.SelectedIndex].YValues.Minimum - range * 0.05;
            this.tChart.Axes.Left.SetMinMax(newMin, newMax);
            // Points the value tooltip at the series that is now visible.
            this.mtChart.Series = this.tChart.Series[this.tcSeries.SelectedIndex];
        }
    }
}
