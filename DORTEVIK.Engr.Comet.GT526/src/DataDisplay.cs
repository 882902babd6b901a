/*
 * Builds the Windows Forms controls that show downloaded data: either a plain-text box loaded from
 * a file, or a grid plus a line chart with a row of tabs. Each constructor builds only its own
 * kind of control and leaves the other kind null, and the Visible setter toggles whichever
 * controls exist. In table mode, column 0 holds the time axis and each later header gets one line
 * series. Only one series is shown at a time. Choosing a tab hides the series shown before, shows
 * the chosen one and rescales the left axis to fit its values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;

namespace DORTEVIK.Engr.Comet
{
  public class DataDisplay
  {
    public RichTextBox rtbData;
    public DataGridView dgvData;
    public TChart tChart;
    public MarksTip mtChart;
    public TabControl tcSeries;
    private System.Collections.ArrayList alLines;
    private int PreviousSelectedIndex;

    /// <summary>
    /// Text mode: only rtbData is built, and the file is read as plain text with word wrap off.
    /// </summary>
    public DataDisplay(string filename, Size size)
    {
      rtbData = new RichTextBox();
      rtbData.Font = new Font("Lucida Console", 10.0F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      rtbData.Location = new Point(10, 10);
      rtbData.Size = new Size(size.Width - 38, size.Height - 40);
      rtbData.Text = "";
      rtbData.Visible = false;
      rtbData.WordWrap = false;
      rtbData.LoadFile(filename, RichTextBoxStreamType.PlainText);

      dgvData = null;
      tChart = null;
    }

    /// <summary>
    /// Table mode: headers must have at least two entries, or CreateChart finds no Series[0] to
    /// show.
    /// </summary>
    public DataDisplay(string[] headers, DataTable dtGrid, DataTable dtChart, Size size)
    {
      CreateDataGrid(headers, dtGrid, size);
      CreateChart(headers, dtChart, size);

      rtbData = null;
    }

    private void CreateDataGrid(string[] headers, DataTable dtGrid, Size size)
    {
      dgvData = new DataGridView();
      // With auto-generation off, the grid shows only the columns added below from headers.
      dgvData.AutoGenerateColumns = false;
      dgvData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      dgvData.RowHeadersVisible = false;
      dgvData.AllowUserToResizeRows = false;
      // A read-only grid has no new row; Mono shows one unless told, and fails sizing its cells.
      dgvData.AllowUserToAddRows = false;
      dgvData.ReadOnly = true;
      dgvData.Location = new Point(3, 3);
      dgvData.Size = new Size(size.Width - 14, size.Height - 32);
      dgvData.Visible = false;

      dgvData.DataSource = dtGrid;

      DataGridViewTextBoxColumn column;
      int i = 0;
      foreach (string text in headers)
      {
        column = new DataGridViewTextBoxColumn();
        column.HeaderText = text;
        column.ReadOnly = true;
        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
        column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        column.SortMode = DataGridViewColumnSortMode.NotSortable;
        // Binds column i to the table column named "0", "1", and so on, so dtGrid's columns must
        // be named by their position.
        column.DataPropertyName = i.ToString();
        dgvData.Columns.Add(column);
        i++;
      }
    }

    private void CreateChart(string[] headers, DataTable dtChart, Size size)
    {
      alLines = new System.Collections.ArrayList();
      // The template is cloned once per data header (headers.Length - 1 series), so every series
      // shares its pointer style and ascending X order.
      Line line = new Line();
      line.Brush.Color = Color.Red;
      line.Pointer.Brush.Color = Color.FromArgb(254, 0, 0, 0);
      line.Pointer.Style = Steema.TeeChart.Styles.PointerStyles.Rectangle;
      line.Title = "line1";
      line.XValues.Order = ValueListOrder.Ascending;
      for (int i = 1; i < headers.Length; i++)
      {
        Line tempLine = (Line)line.Clone();
        tempLine.Brush.Color = Color.Red;
        alLines.Add(tempLine);
      }

      tChart = new TChart();

      // Add a pop-up label to all lines
      mtChart = new MarksTip();
      mtChart.Style = MarksStyles.Value;
      tChart.Tools.Add(mtChart);

      tChart.Aspect.View3D = false;
      tChart.Cursor = Cursors.Default;
      tChart.Header.Lines = new string[] { "GT-526" };
      tChart.Legend.Visible = false;
      tChart.Location = new Point(3, 3);
      tChart.Size = new Size(size.Width - 14, size.Height - 56);
      // The left axis is manual so the limits set by SetChartScale are kept rather than
      // recomputed.
      tChart.Axes.Left.Automatic = false;
      tChart.Visible = false;

      for (int i = 0; i < alLines.Count; i++)
      {
        tChart.Series.Add((Series)alLines[i]);
      }

      // Series i reads X from column "0" as DateTime and Y from column "i+1". With headers {Time,
      // A, B}, series 0 plots "1" and series 1 plots "2". All series start hidden except series 0.
      int index = 1;
      for (int i = 0; i < tChart.Series.Count; i++)
      {
        tChart.Series[i].DataSource = dtChart;
        tChart.Series[i].XValues.DateTime = true;
        tChart.Series[i].XValues.DataMember = "0";
        tChart.Series[i].Visible = false;
        tChart.Series[i].YValues.DataMember = index.ToString();
        index++;
      }

      tChart.Series[0].Visible = true;

      tcSeries = new TabControl();
      tcSeries.Appearance = TabAppearance.FlatButtons;
      tcSeries.Location = new Point(3, size.Height - 51);
      tcSeries.SelectedIndex = 0;
      tcSeries.Size = new Size(size.Width - 14, 25);
      tcSeries.Visible = false;
      tcSeries.TabIndex = 0;

      // Tabs are added in the same order as the series, so a tab's index is also its series index,
      // which the handler and SetChartScale rely on.
      for (int i = 1; i < headers.Length; i++)
      {
        tcSeries.Controls.Add(new TabPage(headers[i]));
      }
      tcSeries.SelectedIndexChanged += new EventHandler(tcSeries_SelectedIndexChanged);

      // Records the series currently shown, so the handler can hide it before showing the next
      // one.
      this.PreviousSelectedIndex = 0;

      SetChartScale();
    }

    public bool Visible
    {
      set
      {
        if (rtbData != null) rtbData.Visible = value;
        if (dgvData != null) dgvData.Visible = value;
        if (tChart != null) tChart.Visible = value;
        if (tcSeries != null) tcSeries.Visible = value;
      }
    }

    private void tcSeries_SelectedIndexChanged(object sender, EventArgs e)
    {
      tChart.Series[this.PreviousSelectedIndex].Visible = false;
      tChart.Series[tcSeries.SelectedIndex].Visible = true;

      SetChartScale();
      // Updated only after the swap, so the next change hides the series now on screen.
      PreviousSelectedIndex = tcSeries.SelectedIndex;
    }

    /// <summary>
    /// Pads the selected series' Y range by 5% on each side. For min 20 and max 30, the range is 10
    /// and the axis runs from 19.5 to 30.5. A flat series at 25 uses 25 as the range, giving 23.75
    /// to 26.25. An all-zero series uses 100, giving -5 to 5. The marks tip is then pointed at the
    /// series.
    /// </summary>
    private void SetChartScale()
    {
      double range = tChart.Series[tcSeries.SelectedIndex].YValues.Maximum -
        tChart.Series[tcSeries.SelectedIndex].YValues.Minimum;

      if (range == 0)
      {
        if (tChart.Series[tcSeries.SelectedIndex].YValues.Maximum == 0)
        {
          range = 100;
        }
        else
        {
          range = Math.Abs(tChart.Series[tcSeries.SelectedIndex].YValues.Maximum);
        }
      }

      double high = tChart.Series[tcSeries.SelectedIndex].YValues.Maximum + (range * 0.05);
      double low = tChart.Series[tcSeries.SelectedIndex].YValues.Minimum - (range * 0.05);

      tChart.Axes.Left.SetMinMax(low, high);
      this.mtChart.Series = tChart.Series[tcSeries.SelectedIndex];
    }
  }
}
