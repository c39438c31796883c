/*
 * Drives dialing through the sample window and through extra CSDial instances that share the
 * phonebook and device list the base class puts in the environment. Every test starts with two
 * entries: Office, a modem entry that connects, and Broken, an ISDN entry whose device name is not
 * in the device list. Tests click window buttons, poll with waitFor until CSDial reports the state
 * they check, and read progress from the window's state box, filtered per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using csdialup;
using csdialsample;
using Xunit;

namespace tests
{
	public class DialTests : DialTestBase
	{
		/// <summary>
		/// Collects each callback of a notifying dialer as "entry state error"; callbacks arrive
		/// from dial threads, so every access locks the list.
		/// </summary>
		private readonly List<String> notified = new List<String>();

		public DialTests(){
			addModemEntry("Office");
			CSEntryProperties isdn = new CSEntryProperties();
			isdn.setDeviceName("Unplugged ISDN Card");
			isdn.setDeviceType(CSEntryProperties.Isdn_TYPE);
			Assert.Equal(1, csd.createEntry("Broken", isdn, "jdoe", "secret"));
		}

		private CSDial notifying(){
			return new CSDial((entry, state, error) => { lock(notified) notified.Add(entry + " " + state + " " + error); });
		}

		/// <summary>
		/// Splits the state box on either line ending, drops blank lines and keeps those for this
		/// entry, such as "Office: state[0] --&gt; Opening port".
		/// </summary>
		private String[] lines(String entry){
			return stateText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith(entry + ":")).ToArray();
		}

		private void connectOffice(){
			startForm();
			select("Office");
			click("connect");
			waitFor(() => csd.entryIsActive("Office"));
		}

		[Fact]
		public void ConnectShowsProgressAndErrorsOfEachSelected(){
			startForm();
			select("Office", "Broken");
			click("connect");
			// Both entries dial on their own threads, so this waits until Office is connected,
			// Broken has written three lines and nothing is still dialing.
			waitFor(() => csd.entryIsActive("Office") && lines("Broken").Length == 3 && csd.getDialingConns() == null);
			Assert.Equal(new[] {
				"Office: state[0] --> Opening port",
				"Office: state[1] --> Port opened",
				"Office: state[2] --> Connecting device",
				"Office: state[3] --> Device connected",
				"Office: state[4] --> All devices connected",
				"Office: state[5] --> Start authenticating",
				"Office: state[14] --> Authenticated",
				"Office: state[28] --> Connected" }, lines("Office"));
			// Broken's third line is its error, worded as getErrorMessage gives it for 633.
			Assert.Equal("Broken: error[633] --> " + CSDial.getErrorMessage(633), lines("Broken")[2]);
			Assert.Equal(new[] { "Office" }, csd.getActiveConns());
			Assert.False(csd.entryIsActive("Broken"));
		}

		[Fact]
		public void ConnectDialsOnlyWhatIsNeitherActiveNorDialing(){
			connectOffice();
			CSDial dialer = notifying();
			// Office is already active, so dialAsync returns true without dialing and no
			// notification arrives.
			Assert.True(dialer.dialAsync("Office"));
			Assert.Empty(notified);

			Assert.True(csd.hangUp("Office"));
			// After the hang-up this dials in the background; the first notification shows it has
			// begun, and while Office dials, dialAsync on it or on an entry not in the phonebook
			// returns false.
			dialer.dialAsyncProcess("Office");
			waitFor(() => { lock(notified) return notified.Count > 0; });
			Assert.True(csd.entryIsDialing("Office"));
			Assert.False(csd.dialAsync("Office"));
			Assert.False(csd.dialAsync("Missing"));
			waitFor(() => csd.entryIsActive("Office"));
		}

		[Fact]
		public void HangUpEndsTheSelectedConnection(){
			connectOffice();
			click("hangup");
			Assert.False(csd.entryIsActive("Office"));
			Assert.False(csd.hangUp("Office"));
		}

		[Fact]
		public void DialTimeOutIsNotifiedAndHangsUp(){
			CSDialSample form = startForm();
			// This dialer reports to the window's SampleNotify, so its states reach the same state
			// box; with a 300 time-out dialAsync gives up, returns false and leaves Office neither
			// active nor dialing.
			CSDial dialer = new CSDial(new CSDial.Notify(form.SampleNotify));
			dialer.setDialTimeOut(300);
			Assert.False(dialer.dialAsync("Office"));
			Assert.EndsWith("Office: state[" + CSDial.DIAL_TIME_OUT + "] --> DIAL TIMEOUT", lines("Office").Last());
			Assert.False(csd.entryIsActive("Office"));
			Assert.False(csd.entryIsDialing("Office"));
		}

		[Fact]
		public void ErrorMessagesAreEmptyOnlyForNoError(){
			// Only error 0 maps to an empty message.
			Assert.Equal("", CSDial.getErrorMessage(0));
			Assert.Contains("not available", CSDial.getErrorMessage(633));
		}
	}
}
