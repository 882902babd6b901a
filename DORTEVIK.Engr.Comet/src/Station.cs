namespace DORTEVIK.Engr.Comet
{
	/// <summary>
	/// One unit and how it is reached: the plugin that talks to it and its serial settings.
	/// </summary>
	public class Station : Interfaces.Station
	{
		private string pluginName = "";
		private int pluginID;
		private string port = "";
		private int baud = 9600;
		private bool modem;
		private string phone = "";

		public string PluginName
		{
			get { return pluginName; }
			set { pluginName = value; }
		}

		public int PluginID
		{
			get { return pluginID; }
			set { pluginID = value; }
		}

		public string Port
		{
			get { return port; }
			set { port = value; }
		}

		public int Baud
		{
			get { return baud; }
			set { baud = value; }
		}

		public bool Modem
		{
			get { return modem; }
			set { modem = value; }
		}

		public string Phone
		{
			get { return phone; }
			set { phone = value; }
		}
	}
}
