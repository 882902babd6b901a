using System;
using System.IO;
using System.Windows.Forms;

namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// The data files of one folder: the files the plugins create and open, and the system log.
	/// </summary>
	public class FileIO : Interfaces.FileIO
	{
		private string folder;
		private StreamWriter writer;
		private StreamReader reader;

		/// <summary>
		/// The data folder under the user's documents folder.
		/// </summary>
		public FileIO() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Comet Data"))
		{
		}

		public FileIO(string DataFolder)
		{
			folder = DataFolder;
			Directory.CreateDirectory(folder);
		}

		/// <summary>
		/// Makes "type_yyMMdd_HHmmss.ext" in the data folder for Write to fill, and returns its
		/// path.
		/// </summary>
		public string Create(string type, string extension)
		{
			Close();
			string filename = Path.Combine(folder, type + "_" + DateTime.Now.ToString("yyMMdd_HHmmss") + extension);
			writer = new StreamWriter(filename);
			return filename;
		}

		public void Write(string data)
		{
			if (writer != null)
				writer.Write(data);
		}

		public void Close()
		{
			if (writer != null)
				writer.Close();
			writer = null;
			if (reader != null)
				reader.Close();
			reader = null;
		}

		public void Open(string filename)
		{
			Close();
			reader = new StreamReader(filename);
		}

		/// <summary>
		/// The next line of the opened file, null at its end.
		/// </summary>
		public string Read()
		{
			return reader.ReadLine();
		}

		public void Write_SystemLog(string message)
		{
			File.AppendAllText(Path.Combine(folder, "SystemLog.txt"),
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
		}

		/// <summary>
		/// The files the user picks, or null when the dialog is cancelled.
		/// </summary>
		public string[] GetOpenFilenames()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.InitialDirectory = folder;
			dlg.Filter = "Data files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*";
			dlg.Multiselect = true;
			if (dlg.ShowDialog() == DialogResult.OK)
				return dlg.FileNames;
			return null;
		}
	}
}
