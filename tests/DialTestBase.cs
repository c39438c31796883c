using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using csdialup;
using csdialsample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	/// <summary>
	/// Each test gets a fresh phonebook file and its own devices; the stand-in reads both from
	/// the environment, which is one per process.
	/// </summary>
	public class DialTestBase : IDisposable
	{
		protected const String MODEM = "Standard 56000 bps Modem";
		protected const String VPN = "WAN Miniport (PPTP)";
		protected readonly String phonebook = Path.GetTempFileName();
		protected readonly CSDial csd = new CSDial(null);
		private CSDialSample form;

		public DialTestBase(){
			File.Delete(phonebook);
			Environment.SetEnvironmentVariable("CNDIALUP_PHONEBOOK", phonebook);
			Environment.SetEnvironmentVariable("CNDIALUP_DEVICES", "modem:" + MODEM + ";vpn:" + VPN);
		}

		/// <summary>Connections outlive the phonebook in the stand-in, so they are hung up.</summary>
		public void Dispose(){
			foreach(String entry in (csd.getActiveConns() ?? new String[0]).Concat(csd.getDialingConns() ?? new String[0]))
				csd.hangUp(entry);
			if(form != null)
				form.Dispose();
			File.Delete(phonebook);
		}

		/// <summary>The main window as Main starts it.</summary>
		protected CSDialSample startForm(){
			form = new CSDialSample();
			form.updateList();
			return form;
		}

		protected ListBox entryList(){
			return (ListBox)form.Controls["entryListBox"];
		}

		protected String[] listed(){
			return entryList().Items.Cast<object>().Select(o => o.ToString()).ToArray();
		}

		protected void click(String button){
			((Button)form.Controls[button]).PerformClick();
		}

		protected void select(params String[] entries){
			entryList().ClearSelected();
			foreach(String entry in entries)
				entryList().SetSelected(entryList().Items.IndexOf(entry), true);
		}

		/// <summary>
		/// Read under the lock that the window's CSDial holds while its dial threads append to the
		/// state box.
		/// </summary>
		protected String stateText(){
			lock(typeof(CSDialSample).GetField("csd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form))
				return form.Controls["stateBox"].Text;
		}

		protected static void waitFor(Func<bool> done){
			for(int i = 0; i < 100 && !done(); i++)
				Thread.Sleep(100);
			Assert.True(done());
		}

		protected void addModemEntry(String entry){
			Assert.Equal(1, csd.createModemEntry(entry, MODEM, "user", "pass", "5551234"));
		}
	}
}
