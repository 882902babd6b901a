/*
 * Wraps a SerialConnection as a string-based serial port with ASCII reads and writes, and adds an
 * AT-command modem dialer on top of it. Both constructors set up the connection the same way,
 * differing only in port, baud rate and DSR/DTR flow. Both route the connection's DataAvailable
 * event into DataRX. While SendModemCommand has RecieveAT set, DataRX appends incoming text to
 * response so the command loop can parse a numeric result code; otherwise Data_Available
 * subscribers are notified and must call Read themselves. Errors from the connection are rethrown
 * as ArgumentException carrying only the original message.
 */
using System;
using Sax.Communications;
using DORTEVIK.Engr.Attributes;

namespace DORTEVIK.Engr.Serial
{
	/// <summary>
	/// Summary description for SerialComm.
	/// </summary>
	[DLL("Serial")]
	public class SerialComm
	{
		#region Events
		public delegate void Data_AvailableEventHandler();

		[System.ComponentModel.Category("Misc")][System.ComponentModel.Description("Occurs when the data is available from serial port.")]
		public event Data_AvailableEventHandler Data_Available;
		#endregion Events
		
		#region Variables
		/// <summary>
		/// The single connection this class owns; every property reads its Options or replaces them
		/// through SetOptions.
		/// </summary>
		private SerialConnection sc;
		#endregion Variables
		
		#region Constructor
		public SerialComm()
		{	
			sc							= new SerialConnection();
			sc.Break					= false;
			// Defaults to COM1 at 9600 baud, no parity, 8 data bits, one stop bit, with DSR/DTR
			// flow off.
			sc.Options					= new SerialOptions(@"COM1", 9600, Parity.None, 8,CommStopBits.One ,false,false, false, false, true, true);
			sc.TransferPath				= null;
			sc.TransferProtocol			= TransferProtocol.XModem;
			// Subscribed once per instance; DataRX decides whether received bytes go to the modem
			// parser or to Data_Available listeners.
			sc.DataAvailable			+= new SerialConnection.DataAvailableEventHandler(DataRX);
			RecieveAT					= false;
		}

		public SerialComm(string PortName, int BaudRate, bool FlowDsrDtr)
		{	
			sc							= new SerialConnection();
			sc.Break					= false;
			sc.Options					= new SerialOptions(PortName, BaudRate, Parity.None, 8 ,CommStopBits.One ,FlowDsrDtr,false, false, false, true, true);
			sc.TransferPath				= null;
			sc.TransferProtocol			= TransferProtocol.XModem;
			sc.DataAvailable			+= new SerialConnection.DataAvailableEventHandler(DataRX);
			RecieveAT					= false;
		}
		#endregion Constructor
		
		#region Functions
		public void Open()
		{
			try
			{
				sc.Open();
			}
			catch (Exception ex)
			{
				// The original exception type and stack trace are dropped here, so callers can
				// only catch ArgumentException.
				throw new ArgumentException(ex.Message);
			}
		}

		public void Close()
		{
			try
			{
				sc.Close();
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}
		}

		public string Read()
		{
			string rx = "";
			try
			{
				// Reads exactly the count the connection reports as buffered; when that count is
				// zero the result is an empty string.
				int bytesAvailable	= sc.Available;
				byte[] receiveData	= new byte[bytesAvailable];
				sc.Read(receiveData, 0, bytesAvailable);
				// ASCII decoding turns any byte above 127 into '?'.
				rx					= System.Text.Encoding.ASCII.GetString(receiveData, 0, bytesAvailable);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}
			return rx;
		}

		public int Write(string tx)
		{
			int cnt = 0;
			try
			{
				// Characters outside ASCII are sent as '?'; cnt is the count the connection
				// reports as written.
				byte[] sendData		= System.Text.Encoding.ASCII.GetBytes(tx);
				cnt					= sc.Write(sendData, 0, sendData.Length);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}

			return cnt;
		}

		public bool IsOpen()
		{
			return sc.IsOpen;
		}
		
		#endregion Functions
		
		#region Properties
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.Category("Misc")]
		[System.ComponentModel.Description("The com port.")]
		[System.ComponentModel.DefaultValue("COM1")]
		public string PortName
		{
			set
			{
				// Each setter rebuilds the whole option set from the current values and forces
				// parity, data bits, stop bits and the remaining flags back to the constructor's
				// fixed values.
				sc.SetOptions(new SerialOptions(value, sc.Options.BaudRate, Parity.None, 8 ,CommStopBits.One ,sc.Options.FlowControlDsrDtr,false, false, false, true, true));
			}
			get
			{
				return sc.Options.PortName;
			}
		}
		[System.ComponentModel.Description("Baud rate.")]
		[System.ComponentModel.Category("Misc")]
		[System.ComponentModel.DefaultValue(9600)]
		[System.ComponentModel.Bindable(true)]
		public int BaudRate
		{
			set
			{
				sc.SetOptions(new SerialOptions(sc.Options.PortName, value, Parity.None, 8 ,CommStopBits.One ,sc.Options.FlowControlDsrDtr,false, false, false, true, true));
			}
			get
			{
				return sc.Options.BaudRate;
			}
		}
		[System.ComponentModel.Description("DSR/DTR Flow Control.")]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.Category("Misc")]
		public bool FlowDsrDtr
		{
			set
			{
				sc.SetOptions(new SerialOptions(sc.Options.PortName, sc.Options.BaudRate, Parity.None, 8 ,CommStopBits.One ,value,false, false, false, true, true));
			}
			get
			{
				return sc.Options.FlowControlDsrDtr;
			}
		}

		#region Private Vars
		/// <summary>
		/// Runs from the connection's DataAvailable event. The RecieveAT check must come first so
		/// that modem replies are not also delivered to Data_Available subscribers.
		/// </summary>
		private void DataRX(object sender, EventArgs e)
		{
			if(RecieveAT)
				response += Read();
			else if(Data_Available != null)
				Data_Available();
		}
		#endregion Private Vars

		#region Modem
		#region Variables
		/// <summary>
		/// Positive values match the numeric result codes parsed in SendModemCommand; the negative
		/// values are set only by that method, as its internal states.
		/// </summary>
		public enum ModemStatus
		{
			NO_RESPONSE = -3,
			INVALID = -2,
			WORKING = -1,
			OK = 0,
			RING = 1,
			FILL2 = 2,
			NO_CARRIER = 3,
			ERROR = 4,
			CONNECT_1200 = 5,
			NO_DIALTONE = 6,
			BUSY = 7,
			NO_ANSWER = 8,
			CONNECT_600 = 9,
			CONNECT_2400 = 10,
			CONNECT_4800 = 11,
			CONNECT_9600 = 12,
			CONNECT_7200 = 13,
			CONNECT_12000 = 14,
			CONNECT_14400 = 15,
			CONNECT_19200 = 16,
			CONNECT_38400 = 17,
			CONNECT_57600 = 18,
			CONNECT_115200 = 19,
			FILL20 = 20,
			FILL21 = 21,
			CONNECT_75TX = 22,
			CONNECT_1200TX = 23,
			DELAYED = 24,
			FILL25 = 25,
			FILL26 = 26,
			FILL27 = 27,
			FILL28 = 28,
			FILL29 = 29,
			FILL30 = 30,
			FILL31 = 31,
			BLACKLISTED = 32,
			FAX = 33,
			FILL34 = 34,
			DATA = 35,
			FILL36 = 36,
			FILL37 = 37,
			FILL38 = 38,
			FILL39 = 39,
			CARRIER_300 = 40,
			FILL41 = 41,
			FILL42 = 42,
			FILL43 = 43,
			CARRIER_1200_75 = 44,
			CARRIER_75_1200 = 45,
			CARRIER_1200 = 46,
			CARRIER_2400 = 47,
			CARRIER_4800 = 48,
			CARRIER_7200 = 49,
			CARRIER_9600 = 50,
			CARRIER_12000 = 51,
			CARRIER_14400 = 52,
			CARRIER_16800 = 53,
			CARRIER_19200 = 54,
			CARRIER_21600 = 55,
			CARRIER_24000 = 56,
			CARRIER_26400 = 57,
			CARRIER_28800 = 58,
			CARRIER_31200 = 59,
			CARRIER_33600 = 60,
			CONNECT_16800 = 61,
			CONNECT_21600 = 62,
			CONNECT_24000 = 63,
			CONNECT_26400 = 64,
			CONNECT_28800 = 65,
			CONNECT_33600 = 66,
			COMPRESS_CLASS5 = 67,
			COMPRESS_V42 = 68,
			COMPRESS_NONE = 69,
			PROTOCOL_NONE = 70,	
			FILL71 = 71,
			FILL72 = 72,
			FILL73 = 73,
			FILL74 = 74,
			FILL75 = 75,
			FILL76 = 76,
			PROTOCOL_LAPM = 77,
			FILL78 = 78,
			FILL79 = 79,
			PROTOCOL_ALT = 80,
			PROTOCOL_ALT_CELL = 81,
		} 
		
		string	response		= "";
		/// <summary>
		/// RecieveAT is true only inside SendModemCommand; ModemWorking keeps the busy window open
		/// until ModemBusyDone clears it.
		/// </summary>
		bool	RecieveAT;
		bool	ModemWorking;
		#endregion Variables

		#region Functions
		#region Dial
		/// <summary>
		/// Initialises the modem and then dials. Four result codes become exceptions with readable
		/// messages; any other code, including NO_RESPONSE and INVALID, returns normally.
		/// </summary>
		public void Dial(string number)
		{
			try
			{	
				InitModem();
				switch(DialNumber(number))
				{
					case ModemStatus.NO_CARRIER:
						throw new ArgumentException("Modem could not find a carrier");
					case ModemStatus.NO_DIALTONE:
						throw new ArgumentException("No dialtone");
					case ModemStatus.BUSY:
						throw new ArgumentException("Line busy");
					case ModemStatus.NO_ANSWER:
						throw new ArgumentException("No answer");
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}
		}

		private void InitModem()
		{
			// E1 makes the modem echo the command and V0 makes it answer with digits, which is the
			// reply form SendModemCommand parses.
			ModemStatus Resp = SendModemCommand("ATQ0V0E1X4\r", 200);
			if(Resp != ModemStatus.OK)
				throw new ArgumentException("Modem initialization failed");
		}

		private ModemStatus DialNumber(string number)
		{
			// Dialing gets a 30-second timeout, because carrier negotiation is much slower than a
			// local command.
			return SendModemCommand("ATDT" + number + "\r", 30000);
		}
		#endregion End Dial
		
		#region Modem hangup
		public void HangUp()
		{
			//Escape
			SendModemCommand("+++", 500);

			//and hang up say OK
			ModemStatus ModemResp = SendModemCommand("ATH0\r", 200);
			// Only the ATH0 reply is checked; the result of the escape sequence is ignored.
			if(ModemResp != ModemStatus.OK)
				throw new ArgumentException("Modem hangup failed");
		}
		#endregion End Hangup

		/// <summary>
		/// Sends a command, then busy-waits while DataRX fills response. It parses once the text is
		/// at least two characters longer than the command. Example: "ATH0\r" (5 chars) echoed as
		/// "ATH0\r0\r" (7 chars) splits into "ATH0", "0" and "", so Ary[1] is "0", which gives OK.
		/// A reply without the echoed command yields INVALID; a non-numeric Ary[1] makes
		/// Convert.ToInt32 throw.
		/// </summary>
		private ModemStatus SendModemCommand(string command, long msTimeout)
		{
			RecieveAT			= true;
			ModemStatus Response= ModemStatus.WORKING;
			response			= "";
			string[] Ary;
			Write(command);
			// A tick is 100 ns, so multiplying by 10000 converts milliseconds: 200 ms becomes
			// 2,000,000 ticks.
			DateTime TO			= DateTime.Now.Add(new TimeSpan(msTimeout * 10000));
			while(Response == ModemStatus.WORKING)
			{
				if(response.Length >= command.Length + 2)		//The atq0v0..."\r\n" + "0-4" + "\r\n
				{
					Ary			= response.Split('\r');
					if(response.Contains(command))
					{
						Response= (ModemStatus)Convert.ToInt32(Ary[1]);
					}
					else
						Response= ModemStatus.INVALID;
				}
				else if(TO.Ticks < DateTime.Now.Ticks)
					Response	= ModemStatus.NO_RESPONSE;
			}
			// Restores normal delivery to Data_Available subscribers.
			RecieveAT			= false;
			return Response;
		}

		/// <summary>
		/// Shows the Dialing window with the number on a new thread and returns at once;
		/// ModemBusyDone closes it.
		/// </summary>
		public void DisplayModemBusy(string PhoneNumber)
		{
			ModemWorking			= true;
			System.Threading.Thread th		= new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ModemDialing));
			th.Start(PhoneNumber);
		}
		/// <summary>
		/// Same as above, but shows the window without a phone number.
		/// </summary>
		public void DisplayModemBusy()
		{
			ModemWorking			= true;
			System.Threading.Thread th		= new System.Threading.Thread(new System.Threading.ThreadStart(ModemHangup));
			th.Start();
		}
		public void ModemBusyDone()
		{
			ModemWorking		= false;
		}
		private void ModemDialing(object PhoneNumber)
		{
			Dialing dia			= new Dialing((string)PhoneNumber);
			dia.Show();
			// Pumps window messages on this thread for as long as another thread leaves
			// ModemWorking set.
			while(ModemWorking)
			{
				System.Windows.Forms.Application.DoEvents();
			}
			dia.Close();
		}
		private void ModemHangup()
		{
			Dialing dia			= new Dialing();
			dia.Show();
			while(ModemWorking)
			{
				System.Windows.Forms.Application.DoEvents();
			}
			dia.Close();
		}
		#endregion Functions
		#endregion Modem

		#endregion Properties
	}
}
