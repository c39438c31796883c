/*
 * Checks how phonebook entries are created, listed, renamed, deleted, read back and edited, both
 * through CSDial calls and through the sample window's buttons. Each test starts from an empty
 * phonebook file, adds entries with CSDial or by appending text to the file, then opens the window
 * and compares the list box with the expected names in phonebook order. Reflection reaches the
 * window's private csd field and the ModemEntryDialog type, and libc calls capture standard error
 * while the edit button runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using csdialup;
using csdialsample;
using Xunit;

namespace tests
{
	public class EntryTests : DialTestBase
	{
		[Fact]
		public void StartListsThePhonebookWithTheFirstSelected(){
			addModemEntry("Office");
			addModemEntry("Home");
			startForm();
			// Entries are listed in the order they were added, not sorted, and the first is
			// selected.
			Assert.Equal(new[] { "Office", "Home" }, listed());
			Assert.Equal("Office", entryList().SelectedItem);
		}

		[Fact]
		public void StartWithoutPhonebookOrLibraryListsNothing(){
			CSDialSample form = startForm();
			Assert.Empty(listed());

			// The fetch throws, as with no library; the timer closes the message box it shows.
			typeof(CSDialSample).GetField("csd", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, null);
			// The timer ticks every 100 while updateList waits on its message box, and each tick
			// closes every open form but the main window.
			using(Timer closer = new Timer()){
				closer.Interval = 100;
				closer.Tick += (s, e) => { foreach(Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray()) f.Close(); };
				closer.Start();
				form.updateList();
			}
			Assert.Empty(listed());
		}

		[Fact]
		public void CreateModemEntryOffersModemsAndRefusesBadNames(){
			Assert.Equal(new[] { MODEM }, csd.getModemDeviceNames());
			// The dialog type is looked up in the sample's assembly and built with csd as its
			// argument; only its password masking is checked.
			using(Form dialog = (Form)Activator.CreateInstance(typeof(CSDialSample).Assembly.GetType("csdialsample.ModemEntryDialog"), csd))
				Assert.Equal('*', ((TextBox)dialog.Controls["passwordTB"]).PasswordChar);
			startForm();
			Assert.Equal(1, csd.createModemEntry("Office", MODEM, "jdoe", "secret", "5551234"));
			// An empty name and a name with a slash are refused with -1, while a good name gives
			// 1.
			Assert.Equal(-1, csd.createModemEntry("", MODEM, "jdoe", "secret", "5551234"));
			Assert.Equal(-1, csd.createModemEntry("a/b", MODEM, "jdoe", "secret", "5551234"));
			// The entry was created after the window opened, so it shows only once updateEntry
			// reloads the list.
			click("updateEntry");
			Assert.Equal(new[] { "Office" }, listed());
			Assert.Equal("5551234", csd.getEntryProperties("Office").getLocalPhoneNumber());
		}

		[Fact]
		public void CreateModemEntryFindsNoModemWithoutOne(){
			// With only a VPN device listed, getModemDeviceNames returns null rather than an empty
			// array.
			Environment.SetEnvironmentVariable("CNDIALUP_DEVICES", "vpn:" + VPN);
			Assert.Null(csd.getModemDeviceNames());
		}

		[Fact]
		public void CreateEntryAddsNewConnection(){
			startForm();
			click("createEntry");
			Assert.Equal(new[] { "New Connection" }, listed());
		}

		/// <summary>
		/// These calls point file descriptor 2, standard error, at a file for the length of one
		/// click.
		/// </summary>
		[DllImport("libc")] private static extern int dup(int fd);
		[DllImport("libc")] private static extern int dup2(int fd, int fd2);
		[DllImport("libc")] private static extern int creat(String path, int mode);
		[DllImport("libc")] private static extern int close(int fd);

		[Fact]
		public void EditEntryReachesTheDialogForEachSelected(){
			addModemEntry("Office");
			addModemEntry("Home");
			addModemEntry("Spare");
			startForm();
			select("Office", "Spare");
			String log = phonebook + ".err";
			// Mode 0x180 is 0600, read and write for the owner; the dup copy lets the finally
			// block restore stderr even if the click throws.
			int saved = dup(2), fd = creat(log, 0x180);
			dup2(fd, 2);
			try{
				click("editEntry");
			}finally{
				dup2(saved, 2);
				close(fd);
				close(saved);
			}
			// The edit button writes one line per selected entry in list order, so Office comes
			// first, Spare second, and the unselected Home is absent.
			String[] lines = File.ReadAllLines(log);
			File.Delete(log);
			Assert.Equal(2, lines.Length);
			Assert.Contains("[Office]", lines[0]);
			Assert.Contains("localPhoneNumber=5551234", lines[0]);
			Assert.Contains("[Spare]", lines[1]);
		}

		[Fact]
		public void RenameEntryReplacesTheNameAndRefusesBadOnes(){
			addModemEntry("Office");
			addModemEntry("Home");
			startForm();
			Assert.True(csd.renameEntry("Office", "Work"));
			// A name with a colon and a name already used by Home are both refused; the renamed
			// entry keeps its place in the list.
			Assert.False(csd.renameEntry("Work", "a:b"));
			Assert.False(csd.renameEntry("Work", "Home"));
			click("updateEntry");
			Assert.Equal(new[] { "Work", "Home" }, listed());
		}

		[Fact]
		public void DeleteEntryRemovesIt(){
			addModemEntry("Office");
			addModemEntry("Home");
			startForm();
			Assert.True(csd.deleteEntry("Office"));
			// Office is already gone, so a second delete returns false.
			Assert.False(csd.deleteEntry("Office"));
			click("updateEntry");
			Assert.Equal(new[] { "Home" }, listed());
		}

		[Fact]
		public void UpdateEntriesShowsAnEntryAddedMeanwhile(){
			addModemEntry("Office");
			startForm();
			// A section appended straight to the file is picked up by the next update and listed
			// after Office.
			File.AppendAllText(phonebook, "[Elsewhere]\ndeviceType=vpn\n");
			click("updateEntry");
			Assert.Equal(new[] { "Office", "Elsewhere" }, listed());
		}

		[Fact]
		public void EntryPropertiesRoundTripAndAreReplaced(){
			CSEntryProperties p = new CSEntryProperties();
			p.setDeviceName(VPN);
			p.setDeviceType(CSEntryProperties.Vpn_TYPE);
			p.setAreaCode("030");
			p.setLocalPhoneNumber("vpn.example.org");
			p.setIpAddress("10.1.2.3");
			p.setIpAddressDns("10.1.2.53");
			p.setCountryID(49);
			p.setUseCountryAndAreaCodes(true);
			p.setSpecificIPAddr(true);
			p.setRemoteDefaultGateway(true);
			Assert.Equal(1, csd.createEntry("Tunnel", p, "jdoe", "secret"));
			Assert.True(csd.entryExists("Tunnel"));
			// Entry names are matched case-sensitively.
			Assert.False(csd.entryExists("tunnel"));

			CSEntryProperties got = csd.getEntryProperties("Tunnel");
			// swCompression and specificNameServers were never set, so they read back false while
			// the other flags read back true.
			Assert.Equal(new object[] { "030", VPN, "vpn", "vpn.example.org", "10.1.2.3", "10.1.2.53", 49, true, false, true, false, true },
				new object[] { got.areaCode, got.deviceName, got.deviceType, got.localPhoneNumber, got.ipAddress, got.ipaddrDns, got.countryID,
					got.useCountryAndAreaCodes, got.swCompression, got.specificIPAddr, got.specificNameServers, got.remoteDefaultGateway });

			// An empty IP address is stored and read back as 0.0.0.0.
			p.setIpAddress("");
			p.setSwCompression(true);
			Assert.Equal(1, csd.setEntryProperties("Tunnel", p, "jdoe", "secret"));
			got = csd.getEntryProperties("Tunnel");
			Assert.Equal("0.0.0.0", got.ipAddress);
			Assert.True(got.swCompression);

			p.setIpAddressDns("10.1.2.256");
			// An octet of 256 makes setEntryProperties throw OverflowException, and the existing
			// entry stays in the phonebook.
			Assert.Throws<OverflowException>(() => csd.setEntryProperties("Tunnel", p, "jdoe", "secret"));
			Assert.True(csd.entryExists("Tunnel"));

			// A missing entry gives -3 and a name with an asterisk -1; reading a missing entry
			// gives null.
			Assert.Equal(-3, csd.setEntryProperties("Missing", p, "jdoe", "secret"));
			Assert.Equal(-1, csd.setEntryProperties("a*b", p, "jdoe", "secret"));
			Assert.Null(csd.getEntryProperties("Missing"));
		}

		[Fact]
		public void DeviceNamesAreFilteredByType(){
			// Type prefixes match whatever their case, so PPPoE and pppoe both count; names keep
			// list order, and a type with no device gives null.
			Environment.SetEnvironmentVariable("CNDIALUP_DEVICES", "modem:" + MODEM + ";PPPoE:Broadband;vpn:" + VPN + ";pppoe:DSL");
			Assert.Equal(new[] { "Broadband", "DSL" }, csd.getDeviceNames(CSEntryProperties.PPPoE_TYPE));
			Assert.Equal(new[] { VPN }, csd.getDeviceNames(CSEntryProperties.Vpn_TYPE));
			Assert.Null(csd.getDeviceNames(CSEntryProperties.Isdn_TYPE));
		}
	}
}
