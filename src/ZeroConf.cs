using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;


namespace ZeroConfBrowser
{
    class ZeroConf
    {

        //bool to use ipv6
        private static bool useipv6 = false;

        //ipv6 requires an "interface offset"
        // see https://superuser.com/questions/99746/why-is-there-a-percent-sign-in-the-ipv6-link-local-address
        // 4 is usually ok for 'local' visibility
        // Mac arm64 requires offset of 11!!!
        private static int zone = 4;

        // Multicast address for mDNS v4
        private static System.Net.IPAddress mDNSAddress = System.Net.IPAddress.Parse("224.0.0.251");

        // Multicast address for mDNS v6
        private static System.Net.IPAddress mDNSAddress6 = System.Net.IPAddress.Parse("ff02::fb%" + zone);

        //the packet we will send, except this time, we don't want to use system.text, because 
        //this is raw networking, and system.text will likely encode strictly with UTF8.
        //We want to send ascii bytes!
        private static byte[] spacket;
        private static byte[] rpacket;
        private static int splen;

        //for mDNS, the port is always 5353
        private const int mDNSPort = 5353;

        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(Int32 destIp, UInt32 srcIP, byte[] macAddr, ref UInt32 physicalAddrLen);

        public static string GetMAC(string ip)
        {
            System.Net.IPAddress IP = System.Net.IPAddress.Parse(ip);
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;
            byte[] tmpIP = IP.GetAddressBytes();


            // GetAddressBytes is already in network order. On a little-endian host, ToInt32 keeps
            // that same byte layout in memory, which is what SendARP expects for the destination
            // address.
            if (!BitConverter.IsLittleEndian) //keep the network byte order in memory
                Array.Reverse(tmpIP);

            int destIp = BitConverter.ToInt32(tmpIP, 0);
            // ARP only exists for IPv4, so other families get the unknown placeholder.
            if (IP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return "??:??:??:??:??";

            try
            {
                // A nonzero return means no hardware address was resolved.
                if (SendARP(destIp, 0, macAddr, ref macAddrLen) != 0)
                    return "??:??:??:??:??";
            }
            catch (Exception ex)
            {
                Form1.Log(ex.Message);
                return "??:??:??:??:??";
            }
            // SendARP rewrites macAddrLen with the number of bytes it actually filled, so only
            // those bytes are printed.
            string[] str = new string[macAddrLen];

            for (int i = 0; i < macAddrLen; i++)
                str[i] = macAddr[i].ToString("x2");

            return string.Join(":", str).ToUpper();
        }

        public static void Discover()
        {

            // let's treat each and every adapter on our system as an interrogatory interface
            // (publishers that respond to an interrogatory mDNS v6 or v4 query will respond 
            // to zones of mDNSAddress6 or mDNSAddress based upon which version they support.)

            // this will (should) contain all available IP addresses on the local host...
            System.Collections.Generic.List<System.Net.Sockets.UdpClient> sockets =
            new List<UdpClient>();

            IPAddress[] localhost;
            localhost = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

            // iterate through the list (best to do this in an async MULTITHREADED
            // sort of way, but who's got the time? - let's just do it linearly!)
            foreach (System.Net.IPAddress address in localhost)
            {

                // Only IPv4 addresses get a socket, because useipv6 is false and origin is built
                // from this address.
                if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    continue;

                // associate the endpoint with a socket and an interface to listen on...
                // this will allow us to send requests (and listen through) all available interfaces
                // associated with the local machine

                string intname = "*Unknown*";
                long intspeed = 0;
                string intstatus = "*Down?*";

                // If several interfaces carry this address, the last match wins the name, status
                // and speed.
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                // let's get the name of this interface while we're at it
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();
                    if (ipProperties != null)
                    {
                        UnicastIPAddressInformationCollection uniCast = ipProperties.UnicastAddresses;
                        for (int i = 0; i < uniCast.Count; i++)
                        {
                            if (uniCast[i].Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                                continue;
                            if (uniCast[i].Address.Equals(address))
                            {
                                intname = networkInterface.Name;
                                intstatus = networkInterface.OperationalStatus.ToString();
                                intspeed = networkInterface.Speed;
                            }
                        }
                    }
                }

                Form1.Log("IP address : " + address.ToString()+" ["+intname+"]");
                // Speed is in bits per second, so 100000000 is shown as 100.
                Form1.Log("             (" + intstatus + " " + (intspeed / 1000000).ToString() +")");
                System.Net.IPEndPoint origin = new System.Net.IPEndPoint(address, mDNSPort);
                System.Net.IPEndPoint origin6 = new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, mDNSPort);
                System.Net.Sockets.IPv6MulticastOption opt =
                    new System.Net.Sockets.IPv6MulticastOption(mDNSAddress6);

                System.Net.Sockets.UdpClient listener;

                if (useipv6)
                    listener = new System.Net.Sockets.UdpClient(mDNSAddress6.AddressFamily);
                else // use v4
                    listener = new System.Net.Sockets.UdpClient(mDNSAddress.AddressFamily);

                // ReuseAddress lets port 5353 be bound even when another mDNS responder on the
                // machine already holds it.
                listener.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                    System.Net.Sockets.SocketOptionName.ReuseAddress, 1);

                if (useipv6)
                {
                    listener.Client.Bind(origin6);
                    listener.JoinMulticastGroup(zone, mDNSAddress6);
                }
                else
                {
                    // Binding to the interface address makes the query leave through that
                    // interface. Joining the group with the same address picks the interface that
                    // receives multicast replies.
                    listener.Client.Bind(origin);
                    listener.JoinMulticastGroup(mDNSAddress, address);
                }

                sockets.Add(listener);
            }


            Form1.Log("");
            Form1.Log("---------------------------------");
            Form1.Log("");

            // Let's build our packet request...
            spacket = new byte[256];

            //start at 0...
            splen = 0;

            // ID - 0 because no tcp
            AddWord(0);

            // Flags (and flag bit masks) - no flags, standard request
            AddWord(0);

            // questions - only 1 per packet
            AddWord(1);

            // answers/queries == 0
            AddWord(0);

            // auth RRs == 0
            AddWord(0);

            // Additional RRs == 0
            AddWord(0);

            // now for the actual *query*
            // supply the service name as a query
            AddLabel("_http");
            // The query is 12 header bytes, plus 6+5+6 label bytes, plus a terminator, plus type
            // and class: 34 bytes in all, well inside the 256-byte buffer.
            AddLabel("_tcp");
            AddLabel("local");
            EndLabel();

            // This next WORD field inidicates the record type
            // 12 - PTR record
            AddWord(12);

            // query class IN = 1
            AddWord(1);

            // now, iterate through each of our endpoints to actually send ...
            foreach (System.Net.Sockets.UdpClient listener in sockets)
            {
                Form1.Log("Using " + ((System.Net.IPEndPoint)(listener.Client.LocalEndPoint)).Address.ToString()+":");
                
                System.Net.IPEndPoint ep; 
                System.Net.IPEndPoint rep;

                if (useipv6) // if we're going to send ipv6 packets we need to add the zone offset
                {
                    // broadcast packet to ...
                    ep = new System.Net.IPEndPoint(mDNSAddress6, mDNSPort);
                    // listen for packets on ...                   
                    rep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("::%" + zone.ToString()), mDNSPort);
                }
                else // elseipv4 packets have no offset.
                {
                    // broadcast packet to ...
                    ep = new System.Net.IPEndPoint(mDNSAddress, mDNSPort);
                   
                    // listen for packets on ...
                    rep = new System.Net.IPEndPoint(IPAddress.Any, mDNSPort);
                }
                // Only splen bytes are sent, not the whole 256-byte buffer.
                listener.Send(spacket, splen, ep);

                // now attempt to receive...                              
                for (int t = 0; t < 6; t++) // poll 6 times per socket, waiting 1/4 second inbetween
                {
                    System.Threading.Thread.Sleep(250);
                    while (listener.Available > 0)
                    {
                        // Receive overwrites rep with the sender's address, which is logged next.
                        rpacket = listener.Receive(ref rep);

                        Form1.Log("  From: " + rep.Address.ToString());

                        // now, because zeroconf is a data exchange that sends lots of different stuff back,
                        // let's break this reply into a '|' delimited array of strings...

                        string[] reply = ProcessReply(rpacket).Split('|');

                        foreach (string replyItem in reply)
                        {
                            // look for service identifier B1002, and an IP address
                            if  ((replyItem.Contains("B1002")) && (replyItem.Contains("IP=")))
                            {
                                Form1.Log("  ** " + replyItem + " **");

                                // Everything after the first "IP=" is taken as the address. This
                                // works because the A formatting puts the address at the end of
                                // the item.
                                string ip = replyItem.Substring(replyItem.IndexOf("IP=") + 3).Trim();

                                //try to find the timeout...
                                string timeout = replyItem.Substring(replyItem.IndexOf("ttl:") + 4);
                                timeout = timeout.Remove(timeout.IndexOf(" "));

                                //try to find the associated hardware address...                       
                                string macaddress = "??:??:??:??:??:??";
                                int macattempts = 0;
                                
                                //MAC lookup is unreliable, odd, and painfully slow, we need to try again and again...
                                while ((macaddress[0] == '?') && (macattempts < 10))
                                {
                                    try
                                    {
                                        macaddress = ZeroConfBrowser.ZeroConf.GetMAC(ip);
                                    }
                                    catch (System.Exception e)
                                    {
                                        Form1.Log(e.Message);
                                        macaddress = "??:??:??:??:??:??";
                                    }
                                    macattempts++;
                                }

                                Form1.AddResult(timeout, ip, macaddress);
                            }
                            // just log the request.
                            else
                                Form1.Log("  " + replyItem);
                        }
                        Form1.Log("");
                        // yeild the windows message pump so that we can stay alive while waiting for responses...
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                Form1.Log("--------------------------------");
            }

            // done...iterate through and close all of our open connections
            foreach (System.Net.Sockets.UdpClient listener in sockets)
                listener.Close();
        }


        /// <summary>
        /// Returns the header fields, then " | ", then one '|' separated item per answer. Discover
        /// splits on that character.
        /// </summary>
        private static string ProcessReply(byte[] b) //break out the reply packet for reporting to the console...
        {
            string r = "";
            //ah, there's something here!
            int plen = 0; //current read position in the packet...
            //let's process the packet...
            // id is 2 bytes long...
            r += "ID: " + GetWord(ref b, ref plen).ToString();
            // flags are two bytes long...
            int flags = GetWord(ref b, ref plen);
            r += " Flags: " + flags.ToString("X4");
            // queries are 2 bytes...
            int questions = GetWord(ref b, ref plen);
            r += " Queries: " + questions.ToString();
            // again (answers are two bytes)
            int answers = GetWord(ref b, ref plen);
            r += " Answers: " + answers.ToString();
            // authority records...
            r += " AuthRRs: " + GetWord(ref b, ref plen).ToString();
            //additional records...
            r += " AdditionalRRs: " + GetWord(ref b, ref plen).ToString();
            // standard: flags: 0x8400
            r += " | ";
            //if the QR bit is 0, it's a query, not a response
            if (((flags & 0x8000) == 0) || (answers == 0))
            {
                r += " L: " + GetFullLabel(ref b, ref plen);
                int rclass = GetWord(ref b, ref plen);
                r += " (skipping, not a reply...)";
                return (r); // skip any processing on requests...
            }
            else
            if (answers == 0)
                return r;
            else
            {
                r += "Answers = " + answers.ToString() + " | ";
                int i = 1;
                //now process each answer..
                while (answers > 0)
                {
                    r += "Answer " + i.ToString();
                    string label = GetFullLabel(ref b, ref plen); // expect "_http._tcp.local"
                    int type = GetWord(ref b, ref plen); //expect 12 (PTR)
                    int aclass = GetWord(ref b, ref plen); //expect 1 (IN)
                    // The TTL is 32 bits, sent as a high word then a low word. For example, 0x0000
                    // then 0x1194 gives 4500 seconds.
                    int ttl = (GetWord(ref b, ref plen) << 16) + GetWord(ref b, ref plen); //expect over 2 words
                    // rdlength is used to skip records whose type is not parsed below, and the
                    // strings of a TXT record after its first. For the other known types, plen
                    // moves by exactly the bytes each branch reads.
                    int rdlength = GetWord(ref b, ref plen); //expect 1 words
                    r += " [L:" + label + " type:" + type.ToString() + " class:" + aclass.ToString() + " ttl:" + ttl.ToString() + " rdlen:" + rdlength.ToString() + "]  ";
                    // The A branch puts "IP=" last in the item, which the caller relies on when it
                    // cuts the address from the end.
                    if (type == 1) // host record is an A (type 1) IPv4 address
                        r += "(type=1 'A') IP=" + (GetByte(ref b, ref plen)).ToString() + "." + (GetByte(ref b, ref plen)).ToString() + "." + (GetByte(ref b, ref plen)).ToString() + "." + (GetByte(ref b, ref plen)).ToString();
                    else if (type == 12) //then we have a pointer to a service
                        r += "(type=12 'PTR') " + GetFullLabel(ref b, ref plen);
                    else if (type == 16) // TXT
                    {
                        int txtstart = plen;
                        r += "(type=16 'TXT') " + GetLabel(ref b, ref plen);
                        plen = txtstart + rdlength; // skip the TXT record's further strings
                    }

                    else if (type == 28) // AAAA (IPv6)
                    {
                        r += "(type=28 'AAAA') IPv6=";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2") + ":";
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                        r += (GetByte(ref b, ref plen)).ToString("X2");
                    }
                    else if (type == 33) // SRV is a target IP and port number
                    {
                        r += "(type=33 'SRV') ";
                        r += "Pri=" + GetWord(ref b, ref plen).ToString();
                        r += " Weight=" + GetWord(ref b, ref plen).ToString();
                        r += " Port=" + GetWord(ref b, ref plen).ToString();
                        r += " Target=" + GetFullLabel(ref b, ref plen);
                    }
                    else
                    {
                        r += "(type unknown)";
                        // Skipping by rdlength keeps plen aligned on the next answer's name.
                        plen += rdlength; // skip the rest of the unknown record
                    }
                    r += " | ";

                    answers--;
                    i++; //increment counter
                }
                return (r);
            }
        }


        // AddByte, AddWord and AddLabel all append to the end of the packet...
        private static void AddByte(byte b)
        {
            spacket[splen] = b;
            splen++;
        }

        private static void AddWord(ushort w)
        {
            // Words go high byte first, in network order. For example, AddWord(12) writes 0x00
            // 0x0C.
            spacket[splen] = (byte)(w >> 8);
            splen++;
            spacket[splen] = (byte)(w & 0xFF);
            splen++;
        }

        private static void AddLabel(string s)
        {
            // The single length byte limits a label to 255 characters. DNS itself allows only 63
            // per label.
            AddByte((byte)s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                // Each character is truncated to one byte, so only ASCII names come out intact.
                AddByte((byte)s[i]);
            }
        }

        private static void EndLabel()
        {
            // A zero-length label terminates the name.
            AddByte(0);
        }

        private static byte GetByte(ref byte[] packet, ref int plen)
        {
            // Reads past the end return 0 instead of throwing, so a truncated reply prints zeros
            // rather than aborting the scan.
            if (plen >= packet.Length)
                return 0;
            byte b = packet[plen];
            plen++;
            return (b);
        }

        private static UInt16 GetWord(ref byte[] packet, ref int plen)
        {
            if (plen >= packet.Length)
                return 0;
            // GetWord reads big-endian. If only one byte is left, 0 is returned and the read
            // position still moves by one.
            UInt16 w = (UInt16)(packet[plen] << 8);
            plen++;
            if (plen >= packet.Length)
                return 0;
            w |= packet[plen];
            plen++;
            return (w);
        }

        private static string GetLabel(ref byte[] packet, ref int plen)
        {
            // The text "ERROR" stands in for a label that runs off the end of the packet.
            if (plen >= packet.Length)
                return "ERROR";
            int len = packet[plen];
            plen++;
            string s = "";
            if (len == 0)
                return s;
            for (int i = 0; i < len; i++)
            {
                if (plen >= packet.Length)
                    return "ERROR";
                s += ((char)(packet[plen++])).ToString();
            }
            return (s);
        }

        /// <summary>
        /// Same as the other GetLabel, but reads from a separate cursor p. plen is left unchanged
        /// so a pointer can be followed without moving the main read position.
        /// </summary>
        private static string GetLabel(ref int p, ref byte[] packet, ref int plen)
        {
            if (p >= packet.Length)
                return "ERROR";
            int len = packet[p++];
            string s = "";
            if (len == 0)
                return s;
            for (int i = 0; i < len; i++)
            {
                if (p >= packet.Length)
                    return "ERROR";
                s += ((char)(packet[p++])).ToString();
            }
            return s;
        }

        /// <summary>
        /// Reads a possibly compressed DNS name in two passes. The first pass moves plen just past
        /// the name, stopping at the zero terminator or after a two-byte pointer, because the name
        /// ends there. The second pass builds the dotted text from l1 and follows pointers without
        /// touching the caller's position.
        /// </summary>
        private static string GetFullLabel(ref byte[] packet, ref int plen)
        {
            string s = "";
            int l1 = plen;
            // compression pointers must always point to an earlier position than the last one followed
            int lowest = plen;
            // first advance the primary "plen" position past the name,
            // then read the name again from a separate position l1.

            // labels can point to *OTHER* labels that appear earlier in the packet...
            for (;;)
            {
                if (plen >= packet.Length)
                    return "ERROR";
                int b = packet[plen++];
                if (b == 0)
                {
                    break;
                }
                // When the top two bits are set, this byte and the next form a pointer, and the
                // name ends with it, so one more byte is skipped.
                if ((b & 192) == 192)
                {
                    // offset (only final one supported here)
                    plen++;
                    break;
                }
                else
                {
                    // A plain label is a length byte followed by that many characters; skip them.
                    plen += b;
                }
            }
            for (;;)
            {
                if (l1 >= packet.Length)
                    break;
                int b = packet[l1];
                if ((b & 192) == 192)
                {
                    // offset (only final one supported here)
                    if (l1 + 1 >= packet.Length)
                        break;
                    b &= 63;
                    // The pointer offset is the low 14 bits. For example, bytes 0xC0 0x0C give (0
                    // << 8) + 12 = 12, the first name after the 12-byte header.
                    int target = (b << 8) + packet[l1 + 1];
                    // A forward or self pointer ends the name with what has been read so far.
                    if (target >= lowest)
                        break;
                    lowest = target;
                    l1 = target;
                    if (s.Length > 0) s += ".";
                    // Reads one label at the pointer target and advances l1 past it, so the loop
                    // continues from there.
                    s += GetLabel(ref l1, ref packet, ref plen);
                }
                else if (b == 0)
                {
                    break;
                }
                else
                {
                    if (s.Length > 0) s += ".";
                    s += GetLabel(ref l1, ref packet, ref plen);
                }
            }
            return (s);
        }

        public ZeroConf()
        {
        }
    }
}
