/*
 * Holds the plan for one download: a count of top-level retrieval items and a first-in, first-out
 * queue of DownloadItem steps, which Clear empties together.
 */
using System.Collections;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// Download Info
	/// </summary>
	public class DownloadInfo
	{
		public int item_total;
		public System.Collections.Queue Items;
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public DownloadInfo()
		{
			Items = new Queue();
		}
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public void Clear()
		{
			item_total = 0;
			Items.Clear();
		}
	}
}
