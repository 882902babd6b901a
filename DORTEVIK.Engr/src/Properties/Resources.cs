namespace DORTEVIK.Engr.Properties
{
	/// <summary>
	/// The connection LED images, embedded in this assembly as PNG files.
	/// </summary>
	internal class Resources
	{
		internal static System.Drawing.Bitmap Red_Button
		{
			get { return Load("Red_Button.png"); }
		}

		internal static System.Drawing.Bitmap Green_Button
		{
			get { return Load("Green_Button.png"); }
		}

		private static System.Drawing.Bitmap Load(string name)
		{
			return new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("DORTEVIK.Engr.Properties." + name));
		}
	}
}
