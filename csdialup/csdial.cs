/*
 * Wraps the native dial-up library cndialup.dll: listing phonebook entries, devices and
 * connections; creating, editing, renaming and deleting entries; hanging up; and dialing. Name
 * lists come back as one string joined by DELIM, and mySplit turns that string into an array.
 * Entry names passed to create, rename and set are first checked by isAllowed. dialAsync dials an
 * entry, queues the connection natively, then polls its state every SLEEP_TIME ms until it
 * connects, fails or times out, and passes each step to the Notify delegate under a lock on this
 * instance. dialAsyncProcess runs dialAsync on a new thread. A native result of TRIAL_ERR shows a
 * message box wherever it is checked.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;

namespace csdialup
{
	public class CSDial
	{
		/// <summary>
		/// Used both as the StringBuilder capacity and as the size told to native code, so the two
		/// stay equal.
		/// </summary>
		private static int BUF_SIZE = 10000;
		/// <summary>
		/// Compared with the sum of the poll sleeps only, not with wall-clock time, and read again
		/// on each poll.
		/// </summary>
		private long dialTimeOut = 120000; /* mili secs*/
		private int hangUpTimeOut = 10000; /* mili secs*/
		/// <summary>
		/// Separator the native list functions put between names; mySplit splits on the whole
		/// string.
		/// </summary>
		private const String DELIM = "!+@%*&#(*&$%_+";
		private const String TRIAL_MES = "This is a trial version. Refer to www.dialer-vendor.example\r\nJust restart the application.";
		private const int TRIAL_ERR = -100;
		/// <summary>
		/// Raw state popConnStateNative leaves when it has nothing new to report; the poll loop
		/// then just sleeps.
		/// </summary>
		private const uint NULL_STATE = 0xFFFF;
		/// <summary>
		/// Raw native state for a finished connection, compared before any translation by
		/// getDialingStateNative.
		/// </summary>
		private const uint RASCS_Connected = 0x2000;
		private const int SLEEP_TIME = 100; /* mili seconds*/

		/// <summary>
		/// May stay null; noti then drops notifications.
		/// </summary>
		private Notify notify = null;

		[DllImport("cndialup.dll")]
		private static extern int getEntriesNative(StringBuilder buf, int bufSize);

		[DllImport("cndialup.dll")]
		private static extern void getModemDeviceNamesNative(StringBuilder buf, int bufSize);

		[DllImport("cndialup.dll")]
		private static extern void getDeviceNamesNative(StringBuilder buf, int bufSize, String filterType);

		[DllImport("cndialup.dll")]
		private static extern int getActiveConnsNative(StringBuilder buf, int bufSize);

		[DllImport("cndialup.dll")]
		private static extern void getDialingConnsNative(StringBuilder buf, int bufSize);

		[DllImport("cndialup.dll")]
		private static extern int hangUpNative(String entry, int timeOut);

		[DllImport("cndialup.dll")]
		private static extern void getErrorMessageNative(int error, StringBuilder str, int strSize);

		[DllImport("cndialup.dll")]
		private static extern int createModemEntryNative(String entry, String modem,	String user, String password, String phone);

		[DllImport("cndialup.dll")]
		private static extern int createEntryNative(
			String entry,
            String areaCode,
            String deviceName,
            String deviceType,
            String localPhoneNumber,
            byte ipa,	byte ipb,	byte ipc,	byte ipd,
			byte dna,	byte dnb,	byte dnc,	byte dnd,
			uint countryID,
			int useCountryAndAreaCodes,
			int swCompression,
			int specificIPAddr,
			int specificNameServers,
			int remoteDefaultGateWay,
			String user,
			String password
		);

		[DllImport("cndialup.dll")]
		private static extern int getEntryPropertiesNative(
			StringBuilder entry,
			StringBuilder areaCode,
			StringBuilder deviceName,
			StringBuilder deviceType,
			StringBuilder localPhoneNumber,
			ref byte ipa,	ref byte ipb,	ref byte ipc,	ref byte ipd,
			ref byte dna,	ref byte dnb,	ref byte dnc,	ref byte dnd,
			ref uint countryID,
            ref int useCountryAndAreaCodes,
			ref int swCompression,
			ref int specificIPAddr,
			ref int specificNameServers,
			ref int remoteDefaultGateWay
			);

		[DllImport("cndialup.dll")]
		private static extern int createEntryDialogNative();

		[DllImport("cndialup.dll")]
		private static extern int showEditEntryDialogNative(String entry);

		[DllImport("cndialup.dll")]
		private static extern int renameEntryNative(String oldEntry, String newEntry);

		[DllImport("cndialup.dll")]
		private static extern int deleteEntryNative(String entry);

		/// <summary>
		/// On success returns 0 and fills the connection handle; RasDialParams is only carried on
		/// to pushConnNative.
		/// </summary>
		[DllImport("cndialup.dll")]
		private static extern int rasDialNative(String entry, ref uint hRasConn, ref uint rasDialParams);

		[DllImport("cndialup.dll")]
		private static extern void pushConnNative(uint hRasConn, ref uint rasDialParams);

		/// <summary>
		/// Reads the next queued state and error for the handle; it needs pushConnNative to have
		/// been called for that handle.
		/// </summary>
		[DllImport("cndialup.dll")]
		private static extern void popConnStateNative(uint hRasConn, ref uint rascs, ref uint dwError);

		[DllImport("cndialup.dll")]
		private static extern void eraseConnectionNative(uint hRasConn);

		/// <summary>
		/// Its result is the state handed to listeners, and getStateString reads it in the
		/// numbering of the Ras_ constants.
		/// </summary>
		[DllImport("cndialup.dll")]
		private static extern int getDialingStateNative(int state);

		/// <summary>
		/// With dialAsyncProcess this runs on the dialing thread, not the UI thread. state is a
		/// Ras_ value, DIAL_TIME_OUT or ERROR_STATE. error is the native code, with 0 meaning none.
		/// </summary>
		public delegate void Notify(String entry, int state, uint error);
		
		public CSDial(Notify notifier){
			notify = notifier;
		}
		/// <summary>
		/// Values without a case, such as 24 or DIAL_TIME_OUT (98), fall through to "Unknown
		/// state".
		/// </summary>
		public static String getStateString(int state){
			switch(state){
				case Ras_OpenPort:
					return "Opening port";
				case Ras_PortOpened:
					return "Port opened";
				case Ras_ConnectDevice:
					return "Connecting device";
				case Ras_DeviceConnected:
					return "Device connected";
				case Ras_AllDevicesConnected:
					return "All devices connected";
				case Ras_Authenticate:
					return "Start authenticating";
				case Ras_AuthNotify:
					return "Authentication: notify";
				case Ras_AuthRetry:
					return "Authentication: retry";
				case Ras_AuthCallback:
					return "Authentication: callback";
				case Ras_AuthChangePassword:
					return "Authentication: change password";
				case Ras_AuthProject:
					return "Authentication: projecting";
				case Ras_AuthLinkSpeed:
					return "Authentication: link speed";
				case Ras_AuthAck:
					return "Authentication: acknowledge";
				case Ras_ReAuthenticate:
					return "Authentication: reauthenticate";
				case Ras_Authenticated:
					return "Authenticated";
				case Ras_PrepareForCallback:
					return "Preparing for callback";
				case Ras_WaitForModemReset:
					return "Waiting for modem reset";
				case Ras_WaitForCallback:
					return "Waiting for callback";
				case Ras_Projected:
					return "Projected";
				case Ras_StartAuthentication:
					return "Start authentication";
				case Ras_CallbackComplete:
					return "Callback complete";
				case Ras_LogonNetwork:
					return "Logging on network";
				case Ras_SubEntryConnected:
					return "Subentry connected";
				case Ras_SubEntryDisconnected:
					return "Subentry disconnected";
				case Ras_RetryAuthentication:
					return "Retry Authentication";
				case Ras_CallbackSetByCaller:
					return "Callback set by caller";
				case Ras_PasswordExpired:
					return "Password expired";
				case Ras_Connected:
					return "Connected";
				case Ras_Disconnected:
					return "Disconnected";
				case ERROR_STATE:
					return "Error";
				default:
					return "Unknown state";
			}
		}

		/// <summary>
		/// Returns at once and discards dialAsync's result, so the outcome is seen only through
		/// notify. The thread is a foreground thread, so it keeps the process alive until the dial
		/// ends.
		/// </summary>
		public void dialAsyncProcess(String entry){
			DialProc dp = new DialProc(this, entry);
			Thread t = new Thread(new ThreadStart(dp.dialAsyncProc));
			t.Start();
		}

		/// <summary>
		/// Numbering skips 24, so getStateString has no case for it.
		/// </summary>
		public const int Ras_OpenPort = 0;
		public const int Ras_PortOpened = 1;
		public const int Ras_ConnectDevice = 2;
		public const int Ras_DeviceConnected = 3;
		public const int Ras_AllDevicesConnected = 4;
		public const int Ras_Authenticate = 5;
		public const int Ras_AuthNotify = 6;
		public const int Ras_AuthRetry = 7;
		public const int Ras_AuthCallback = 8;
		public const int Ras_AuthChangePassword = 9;
		public const int Ras_AuthProject = 10;
		public const int Ras_AuthLinkSpeed = 11;
		public const int Ras_AuthAck = 12;
		public const int Ras_ReAuthenticate = 13;
		public const int Ras_Authenticated = 14;
		public const int Ras_PrepareForCallback = 15;
		public const int Ras_WaitForModemReset = 16;
		public const int Ras_WaitForCallback = 17;
		public const int Ras_Projected = 18;
		public const int Ras_StartAuthentication = 19;
		public const int Ras_CallbackComplete = 20;
		public const int Ras_LogonNetwork = 21;
		public const int Ras_SubEntryConnected = 22;
		public const int Ras_SubEntryDisconnected = 23;
		public const int Ras_RetryAuthentication = 25;
		public const int Ras_CallbackSetByCaller = 26;
		public const int Ras_PasswordExpired = 27;
		public const int Ras_Connected = 28;
		public const int Ras_Disconnected = 29;

		/// <summary>
		/// Kept above the Ras_ range (0 to 29) so these synthetic states cannot clash with a real
		/// one.
		/// </summary>
		public const int DIAL_TIME_OUT = 98;
		public const int ERROR_STATE = 99;

		// This thread is created when dialAsyncProcess is called.
		// This thread calls dialAsync and returns notification to "notify".
		private class DialProc{
			private String entry = null;
			private CSDial csdial = null;

			public DialProc(CSDial csd, String entr){
				entry = entr;
				csdial = csd;
			}
			public void dialAsyncProc(){
				csdial.dialAsync(entry);
			}
		}
		/// <summary>
		/// Splits on a whole multi-character delimiter, unlike String.Split(char). Returns null for
		/// null or empty input, and null rather than an empty array when nothing remains. Empty
		/// items between adjacent delimiters are kept, but a trailing delimiter adds none: with D
		/// the delimiter, "aDbD" gives {"a","b"}.
		/// </summary>
		private String[] mySplit(String str, String delim){
			if(str == null || str.Length == 0)
				return null;

			// With no delimiter the whole string comes back as a single item.
			if(delim == null || delim.Length == 0){
				String[] ret_s = new String[1];
				ret_s[0] = str;
				return ret_s;
			}
			ArrayList al = new ArrayList();
			while(true){
				int dindex = str.IndexOf(delim);

				// An empty item is added when the string starts with the delimiter: with D the
				// delimiter, "DaDb" gives {"", "a", "b"}.
				if(str!=null && str.Length>0 && str.IndexOf(delim)>=0){
					String ts = str.Substring(0, dindex);
					al.Add(ts);
					int len = dindex+delim.Length;
					str = str.Substring(len, str.Length-len);
				}
				else{
					// An empty remainder is not added, which is why a trailing delimiter gives no
					// final empty item.
					if(str!=null && str.Length>0)
						al.Add(str);
					break;
				}
			}
			if(al.Count <= 0)
				return null;
			String[] ret = new String[al.Count];
			int i=0;
			foreach(String s in al){
				ret[i] = s;
				i++;
			}
			return ret;
		}
		public String[] getEntries(){
			try{
				StringBuilder str = new StringBuilder(BUF_SIZE);
				// A native count of 0 means no entries, and null is returned without parsing the
				// buffer.
				int n = getEntriesNative(str, BUF_SIZE);
				if(n == 0)
					return null;
				return mySplit(str.ToString(), DELIM);
			}catch{
				throw;
			}
		}
		public String[] getModemDeviceNames(){
			try{
				StringBuilder str = new StringBuilder(BUF_SIZE);
				// The native return value is not checked here; an empty buffer makes mySplit
				// return null.
				getModemDeviceNamesNative(str, BUF_SIZE);
				return mySplit(str.ToString(), DELIM);
			} catch{
				throw;
			}
		}
		public String[] getDeviceNames(String filterType) {
			try{
				StringBuilder str = new StringBuilder(BUF_SIZE);
				// filterType is passed unchanged to native code to select which devices are
				// listed.
				getDeviceNamesNative(str, BUF_SIZE, filterType);
				return mySplit(str.ToString(), DELIM);
			} catch{
				throw;
			}
		}
		public String[] getActiveConns(){
			// Same lock that dialAsync holds while notifying, so this query waits while a callback
			// runs on another thread. A callback that calls this on the dialing thread re-enters,
			// because Monitor locks are reentrant.
			lock(this){
				try{
					StringBuilder str = new StringBuilder(BUF_SIZE);
					int n = getActiveConnsNative(str, BUF_SIZE);
					if(n == 0)
						return null;
					return mySplit(str.ToString(), DELIM);
				} catch{
					throw;
				}
			}
		}
		public String[] getDialingConns(){
			lock(this){
				try{
					StringBuilder str = new StringBuilder(BUF_SIZE);
					getDialingConnsNative(str, BUF_SIZE);
					return mySplit(str.ToString(), DELIM);
				} catch{
					throw;
				}
			}
		}
		public bool hangUp(String entry){
			try{
				// Only a native 1 counts as success; the trial code and every other value give
				// false.
				int n = hangUpNative(entry, hangUpTimeOut);
				if(n == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
				return (n==1);
			}catch{
				throw;
			}
		}
		public static String getErrorMessage(int error_code){
			try{
				// Error code 0 means no error, so an empty string is returned without a native
				// call.
				if(error_code == 0)
					return "";
				StringBuilder str = new StringBuilder(BUF_SIZE);
				getErrorMessageNative(error_code, str, BUF_SIZE);
				return str.ToString();
			} catch{
				throw;
			}
		}
		public int createModemEntry(String entry, String modem, String user, String password, String phone){
			//Framework Mod Start, Add name validation
			if (!isAllowed(entry))
				return -1;
			//Framework Mod End
			try{
				int n = createModemEntryNative(entry, modem, user, password, phone);
				if(n == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
				return n;
			}catch{
				throw;
			}
		}
		public int createEntry(String entry, CSEntryProperties properties, String user, String password){
			//Framework Mod Start, Add name validation
			if (!isAllowed(entry))
				return -1;
			//Framework Mod End
			
			try{
				byte ipa, ipb, ipc, ipd;
				{
					String ip = properties.getIpAddress();
					if(ip!=null && ip.Length!=0){
						String[] arr = ip.Split('.');
						ipa = Convert.ToByte(arr[0]);
						ipb = Convert.ToByte(arr[1]);
						ipc = Convert.ToByte(arr[2]);
						ipd = Convert.ToByte(arr[3]);
					} else {
						ipa = ipd = ipc = ipb = 0;
					}
				}
				byte dna, dnb, dnc, dnd;
				{
					String ip = properties.getIpAddressDns();
					if(ip!=null && ip.Length!=0){
						String[] arr = ip.Split('.');
						dna = Convert.ToByte(arr[0]);
						dnb = Convert.ToByte(arr[1]);
						dnc = Convert.ToByte(arr[2]);
						dnd = Convert.ToByte(arr[3]);
					} else {
						dna = dnb = dnc = dnd = 0;
					}
				}
				// Flags become 1 or 0. The cast of countryID is unchecked, so a negative ID wraps
				// to a large uint.
				int n = createEntryNative(
					entry,
					properties.getAreaCode(),
					properties.getDeviceName(),
					properties.getDeviceType(),
					properties.getLocalPhoneNumber(),
					ipa, ipb, ipc, ipd,
					dna, dnb, dnc, dnd,
					(uint)properties.getCountryID(),
					Convert.ToInt32(properties.getUseCountryAndAreaCodes()),
					Convert.ToInt32(properties.getSwCompression()),
					Convert.ToInt32(properties.getSpecificIPAddr()),
					Convert.ToInt32(properties.getSpecificNameServers()),
					Convert.ToInt32(properties.getRemoteDefaultGateway()),
					user, password
				);
				if(n == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
				
				return n;
			}catch{
				throw;
			}
		}

		//Framework Mod Start, Add name validation
		private static bool isAllowed(String entry)
		{
			if (entry == null || entry.Length == 0)
				return false;
			// The characters Windows forbids in file names; "Work/Home", for example, is rejected.
			String[] arr = new String[] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };
			int i;
			for(i=0; i<arr.Length; i++)
				if(entry.IndexOf(arr[i])>=0)
					return false;
			return true;
		}

		public bool renameEntry(String oldEntry, String newEntry){
			//Framework Mod Start, Add name validation
			if (!isAllowed(newEntry))
				return false;
			//Framework Mod End

			try{
				// Only the new name is validated; oldEntry goes to native code as given.
				int n = renameEntryNative(oldEntry, newEntry);
				if(n == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);

				return (n==1);
			}catch{
				throw;
			}
		}

		public bool deleteEntry(String entry){
			try{
				int n = deleteEntryNative(entry);
				if(n == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
				return (n==1);
			}catch{
				throw;
			}
		}
		/// <summary>
		/// Uses an exact, case-sensitive match against the full entry list.
		/// </summary>
		public bool entryExists(String entry){
			try{
				String[] arr = getEntries();
				if(arr != null)
					foreach (String str in arr)
						if (str.Equals(entry))
							return true;
				return false;
			}catch{
				throw;
			}
		}
		public bool entryIsActive(String entry){
			try{
				String[] arr = getActiveConns();
				if(arr != null)
					foreach (String str in arr)
						if (str.Equals(entry))
							return true;
				return false;
			}catch{
				throw;
			}
		}
		public bool entryIsDialing(String entry){
			try{
				String[] arr = getDialingConns();
				if(arr != null)
					foreach (String str in arr)
						if (str.Equals(entry))
							return true;
				return false;
			}catch{
				throw;
			}
		}
		public CSEntryProperties getEntryProperties(String entry){
			// Checking that the entry exists first gives null for unknown names without calling
			// getEntryPropertiesNative.
			if(!entryExists(entry))
				return null;
			CSEntryProperties en = new CSEntryProperties();
			byte ipa = 0, ipb = 0, ipc = 0, ipd = 0;
			byte dna = 0, dnb = 0, dnc = 0, dnd = 0;
			int  usecac=0, swco=0, sp_ip=0, sp_ns=0, ip_gw=0;
			uint countryid = 0;

			// The entry name goes in as a StringBuilder initialised with its text. The four output
			// buffers hold 100 characters each.
			StringBuilder entryName	  = new StringBuilder(entry);
			StringBuilder area_code	  = new StringBuilder(100);
			StringBuilder dev_name	  = new StringBuilder(100);
			StringBuilder dev_type	  = new StringBuilder(100);
			StringBuilder local_phone = new StringBuilder(100);
			try{
				int n = getEntryPropertiesNative(
					entryName,
					area_code,
					dev_name,
					dev_type,
					local_phone,
					ref ipa, ref ipb, ref ipc, ref ipd,
					ref dna, ref dnb, ref dnc, ref dnd,
					ref countryid, ref usecac,
					ref swco, ref sp_ip, ref sp_ns, ref ip_gw
				);
				if(n == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
				// Here 0 means success, unlike hangUp, rename and delete, where 1 does. Any other
				// value, the trial code included, gives null.
				if(n == 0){
					en.areaCode = area_code.ToString();
					en.deviceName = dev_name.ToString();
					en.deviceType = dev_type.ToString();
					en.localPhoneNumber = local_phone.ToString();
					en.ipAddress = "" + ipa + "." + ipb + "." + ipc + "." + ipd;
					en.ipaddrDns = "" + dna + "." + dnb + "." + dnc + "." + dnd;
					en.countryID = (int)countryid;
					en.useCountryAndAreaCodes = Convert.ToBoolean(usecac);
					en.swCompression = Convert.ToBoolean(swco);
					en.specificIPAddr = Convert.ToBoolean(sp_ip);
					en.specificNameServers = Convert.ToBoolean(sp_ns);
					en.remoteDefaultGateway = Convert.ToBoolean(ip_gw);
					return en;
				}
				return null;
			}catch{
				throw;
			}
		}
		public bool showCreateEntryDialog(){
			try{
				int ret = createEntryDialogNative();
				if(ret == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
				// Only a native 1 counts as an entry created through the dialog.
				return ret == 1;
			}catch{
				throw;
			}
		}
		public void showEditEntryDialog(String entry){
			try{
				// Apart from the trial code, the dialog's result is ignored.
				int ret = showEditEntryDialogNative(entry);
				if(ret == TRIAL_ERR)
					MessageBox.Show(TRIAL_MES);
			}catch{
				throw;
			}
		}
		/// <summary>
		/// Replaces the entry by deleting and recreating it. Returns -1 for a disallowed name, -3
		/// if the entry does not exist, -4 if deletion fails; otherwise createEntry's code. A
		/// malformed address throws before the delete; if creation fails after it, the old entry
		/// is gone.
		/// </summary>
		public int setEntryProperties(String entry, CSEntryProperties properties, String user, String password){
			//Framework Mod Start, Add name validation
			if (!isAllowed(entry))
				return -1;
			//Framework Mod End
			if(!entryExists(entry))
				return -3;

			try{
				// Parses both addresses as createEntry does, so that a malformed one throws while
				// the old entry still stands.
				foreach(String ip in new String[]{properties.getIpAddress(), properties.getIpAddressDns()})
					if(ip!=null && ip.Length!=0)
						for(int i=0; i<4; i++)
							Convert.ToByte(ip.Split('.')[i]);
				// createEntry repeats the name check, so after deletion only a native failure or a
				// parse error can stop recreation.
				if(deleteEntry(entry)){
					int ret = createEntry(entry, properties, user, password);
					if(ret == TRIAL_ERR)
						MessageBox.Show(TRIAL_MES);
					return ret;
				}
				return -4;
			}catch{
				throw;
			}

		}

		/// <summary>
		/// Callers hold the lock on this while calling here, so listeners never run concurrently
		/// with each other or with the connection queries.
		/// </summary>
		private void noti(String entry, int state, uint error){
			if(notify != null)
				notify(entry, state, error);
		}

		// Dial process is as following
		// 1. Use rasDialNative to let win32 dial normally
		//    This calls pushConnNative which pushes the current RasConn to the queue
		// 2. Use popConnStateNative to check the RasConn's state repeatedly until it gets connected
		//    This calls fail if the queue is empty
		// RasDialParams is passed without any processing because it's overhead to convert RasDialParam struct
		// to .NET class and back to C struct pointer. Manipulating the IntPtr would be not feasible in coding perspective.
		public bool dialAsync(String entry){
			try{
				// The order matters: an entry already dialing returns false, and one already
				// connected returns true without a second dial.
				if(!entryExists(entry))
					return false;
				if(entryIsDialing(entry))
					return false;
				if(entryIsActive(entry))
					return true;

				uint RasConn = 0;
				uint RasDialParams = 0;
				// RasDialParams is only carried between native calls and never read here.
				int ret = rasDialNative(entry, ref RasConn, ref RasDialParams);

				if(ret == TRIAL_ERR){
					MessageBox.Show(TRIAL_MES);
					return false;
				}
				// A nonzero code is reported as ERROR_STATE with the code as error, then hangUp
				// cleans up any partial connection.
				if(ret != 0){
					lock(this){
						noti(entry, ERROR_STATE, (uint)ret);
					}
					hangUp(entry);
					return false;
				}

				// Must come before polling, since popConnStateNative reads from the queue this
				// fills.
				pushConnNative(RasConn, ref RasDialParams);

				// With the defaults (120000 ms, 100 ms steps) the timeout fires at the check after
				// elapsed reaches 120100, after 1201 polls. Time spent inside native calls is not
				// counted.
				long elapsed_time = 0;
				while(true){
					if(elapsed_time > dialTimeOut){
						lock(this){
							// ret is always 0 at this point, so listeners receive error 0 with
							// DIAL_TIME_OUT.
							noti(entry, DIAL_TIME_OUT, (uint)ret);
						}
						hangUp(entry);
						eraseConnectionNative(RasConn);
						return false;
					}
					uint error = 0;
					uint state = 0;
					popConnStateNative(RasConn, ref state, ref error);
					// The state is translated only when one was popped; NULL_STATE skips straight
					// to the sleep.
					if(state != NULL_STATE){
						int dial_state = getDialingStateNative((int)state);
						lock(this){
							noti(entry, dial_state, error);
						}
						// Listeners have already seen this error with its state, so the connection
						// is only hung up and removed from the queue here.
						if(error != 0){
							hangUp(entry);
							eraseConnectionNative(RasConn);
							return false;
						}
						if(state == RASCS_Connected){
							// Removes the connection from the native queue only; the link itself
							// stays up.
							eraseConnectionNative(RasConn);
							return true;
						}
					}
					Thread.Sleep(SLEEP_TIME);
					elapsed_time += SLEEP_TIME;
				}
			}catch{
				throw;
			}
		}
			
		/// <summary>
		/// dialTimeOut is read on every poll, so a change also affects a dial in progress.
		/// hangUpTimeOut is read on each hangUp call.
		/// </summary>
		public long getDialTimeOut(){return dialTimeOut;}
		public void setDialTimeOut(long dto){dialTimeOut = dto;}
		public int getHangUpTimeOut(){return hangUpTimeOut;}
		public void setHangUpTimeOut(int hto){hangUpTimeOut = hto;}
	}
}
