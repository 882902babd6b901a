using System.ComponentModel;
using System.Windows.Forms;

namespace DORTEVIK.Engr
{
	/// <summary>
	/// A terminal box: typed keys are raised through KeyPressSerial instead of being inserted,
	/// since the unit echoes what it is sent.
	/// </summary>
	[ToolboxItem(true)]
	public class SerialTextBox : RichTextBox
	{
		public delegate void OnKeyPressSerial(char Key);

		[Description("Occurs when the user types a key, which is not inserted.")]
		[Category("Key")]
		public event OnKeyPressSerial KeyPressSerial;

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (KeyPressSerial != null)
				KeyPressSerial(e.KeyChar);
			e.Handled = true;
		}
	}
}
