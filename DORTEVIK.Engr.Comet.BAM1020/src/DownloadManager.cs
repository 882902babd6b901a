/*
 * Runs queued download steps in order under a status window; each step is polled until it returns
 * OK, and a step exception shows the error window and is rethrown as an ArgumentException.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DORTEVIK.Engr.Comet.Interfaces;

namespace DORTEVIK.Engr.Comet
{
	public enum ActionResponse{ Wait, OK, Fail };
	public delegate ActionResponse DownloadAction();

	class DownloadManager
	{		
		public static void ManageDownload(ArrayList queue, DownloadInfo info, UnitProtocol.CancelDownload Send_Cancel)
		{
			ActionResponse rsp = ActionResponse.Wait;
			DownloadStatus Status = new DownloadStatus(info, Send_Cancel);
			Status.Show();

			foreach(DownloadAction action in queue)
			{
				Status.Next();
				do
				{
					try
					{
						rsp = action();
					}
					catch(Exception ex)
					{
						Status.Error();
						throw new ArgumentException(ex.Message);
					}
					// Pumps messages between polls so serial data, timer ticks and Cancel clicks
					// are handled while a step waits.
					Application.DoEvents();
				}
				while(rsp != ActionResponse.OK);
			}
			Status.Done();
		}
	}
}
