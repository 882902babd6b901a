/*
 * A hand-written typed DataSet with one table, AutoScan. Its rows are made as AutoScanRow, whose
 * getters read Unit, Port, Baud and ID by column name.
 */
using System;
using System.Data;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// The units Auto Scan found: table "AutoScan" with Unit, Port, Baud and ID.
	/// </summary>
	public class DataSet_AutoScan : DataSet
	{
		private AutoScanDataTable tableAutoScan;

		public DataSet_AutoScan()
		{
			tableAutoScan = new AutoScanDataTable();
			Tables.Add(tableAutoScan);
		}

		public AutoScanDataTable AutoScan
		{
			get { return tableAutoScan; }
		}

		public class AutoScanDataTable : DataTable
		{
			public AutoScanDataTable() : base("AutoScan")
			{
				Columns.Add("Unit", typeof(string));
				Columns.Add("Port", typeof(string));
				Columns.Add("Baud", typeof(int));
				Columns.Add("ID", typeof(int));
			}

			/// <summary>
			/// The ItemArray values are matched to columns by position, so their order must follow
			/// the Columns.Add order in the constructor.
			/// </summary>
			public AutoScanRow AddAutoScanRow(string Unit, string Port, int Baud, int ID)
			{
				AutoScanRow row = (AutoScanRow)NewRow();
				row.ItemArray = new object[] { Unit, Port, Baud, ID };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(AutoScanRow);
			}

			/// <summary>
			/// NewRow builds rows through this override, which is why the cast to AutoScanRow in
			/// AddAutoScanRow holds.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new AutoScanRow(builder);
			}
		}

		public class AutoScanRow : DataRow
		{
			internal AutoScanRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Unit
			{
				// Each getter casts the stored object, so a column holding DBNull throws
				// InvalidCastException instead of returning null.
				get { return (string)this["Unit"]; }
			}

			public string Port
			{
				get { return (string)this["Port"]; }
			}

			public int Baud
			{
				get { return (int)this["Baud"]; }
			}

			public int ID
			{
				get { return (int)this["ID"]; }
			}
		}
	}
}
