/*
 * Describes one step of a download for progress display: the item's number and description, the
 * step's text, and its position status_num out of status_total within that item.
 */
namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// DownloadItem.
	/// </summary>
	internal class DownloadItem
	{
		public string description;
		public string status;
		public int item_num;
		public int status_num;
		public int status_total;
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public DownloadItem(string ItemDescription, string ItemStatus,
							int ItemNum, int StatusNum, int StatusTotal)
		{
			description = ItemDescription;
			status = ItemStatus;
			item_num = ItemNum;
			status_num = StatusNum;
			status_total = StatusTotal;
		}
	}
}
