/*
 * Runs the main window, with the default data folder, on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet
{
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new frmMain(new FileIO()));
		}
	}
}
