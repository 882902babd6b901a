using System.Drawing;
using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet.Interfaces
{
	/// <summary>
	/// What the host program calls on each instrument plugin.
	/// </summary>
	public interface Plugin
	{
		void Init(Form frm, FileIO file, Station station);
		void Cleanup();
		bool Visible { set; }
		void RetrieveData();
		void OpenPreviousData(string[] Filenames);
		Size Size { get; set; }
		string PluginVersion { get; }
		string PluginID { get; }
	}

	/// <summary>
	/// The host's data files: Create makes the file that Write fills and returns its path; Read
	/// gives the next line of the file that Open opened, null at its end.
	/// </summary>
	public interface FileIO
	{
		string Create(string type, string extension);
		void Write(string data);
		void Close();
		void Open(string filename);
		string Read();
		void Write_SystemLog(string message);
		/// <summary>
		/// Null when the user cancels.
		/// </summary>
		string[] GetOpenFilenames();
	}

	/// <summary>
	/// Where and how the unit is reached.
	/// </summary>
	public interface Station
	{
		string Port { get; }
		int Baud { get; }
		bool Modem { get; }
		string Phone { get; }
	}
}
