using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZeroConfBrowser.Tests
{
    // Run through stubs/lan, inside the program's network namespace, with the device stand-in
    // answering on the other side of the veth pair.
    public class DiscoverTests
    {
        [Fact]
        public void DiscoverButtonListsTheDevice()
        {
            string programIp = Environment.GetEnvironmentVariable("PROGRAM_IP");
            string deviceIp = Environment.GetEnvironmentVariable("DEVICE_IP");
            string deviceMac = Environment.GetEnvironmentVariable("DEVICE_MAC");
            // outside stubs/lan, Discover would query the machine's real network
            Assert.False(deviceMac == null, "run the tests through stubs/lan");

            using (Form1 form = new Form1())
            {
                form.Show();
                form.Controls.OfType<Button>().Single().PerformClick();

                ListViewItem row = form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single();
                Assert.Equal(new string[] { "120", deviceIp, deviceMac.ToUpper() },
                    row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                string log = form.Controls.OfType<TextBox>().Single().Text;
                Assert.Contains("IP address : " + programIp + " [zcb0]", log);
                Assert.Contains("  From: " + deviceIp, log);
                Assert.Contains("(type=12 'PTR') B1002-device._http._tcp.local", log);
                Assert.Contains("(type=33 'SRV') Pri=0 Weight=0 Port=80 Target=B1002-device.local", log);
                Assert.Contains("(type=16 'TXT') txtvers=1", log);
                Assert.Contains("  **  Answer 4 [L:B1002-device.local type:1 class:1 ttl:120 rdlen:4]  (type=1 'A') IP=" + deviceIp + "  **", log);
            }
        }

        [Fact]
        public void GetMACWithoutArpEntryOrForIPv6GivesPlaceholder()
        {
            Assert.Equal("??:??:??:??:??", ZeroConf.GetMAC("192.0.2.1"));
            Assert.Equal("??:??:??:??:??", ZeroConf.GetMAC("fe80::1"));
        }
    }
}
