/*
 * Runs a planned download by polling each queued action until it returns OK, keeping the UI
 * responsive with Application.DoEvents and reporting each step, any error and completion to a
 * DownloadStatus window.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// DownloadManager.
	/// </summary>
	internal class DownloadManager
	{
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
		public static void ManageDownload( ArrayList queue, DownloadInfo info, UnitProtocol.CancelDownload Send_Cancel )
		{
			DownloadStatus status = new DownloadStatus(info, Send_Cancel);
			status.Show();
            ActionResponse response = ActionResponse.Wait;
			foreach( DownloadAction action in queue )
			{
				status.Next();
				do
				{
					try
					{
						// Called again with no delay between calls for as long as it returns Wait,
						// so the loop spins until the action's data or deadline arrives.
						response = action.Invoke();
					}
					catch( Exception ex )
					{
						status.Error();
						// Only the message is kept; the original exception type and stack trace
						// are lost.
						throw new ArgumentException(ex.Message);
					}
					Application.DoEvents();
				}while(response != ActionResponse.OK);
			}
			status.Done();
		}
	}
}
