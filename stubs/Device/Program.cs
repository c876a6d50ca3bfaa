// Stand-in for the device that the scan looks for on a LAN: it answers each mDNS query for
// _http._tcp.local PTR with one reply whose answer section holds PTR, SRV, TXT and A records.
// Usage: mono Device.exe <name> <address>; the name must hold the identifier Discover filters on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Device
{
    class Program
    {
        static void Main(string[] args)
        {
            string name = args[0];
            IPAddress address = IPAddress.Parse(args[1]);

            UdpClient socket = new UdpClient(AddressFamily.InterNetwork);
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, 5353));
            socket.JoinMulticastGroup(IPAddress.Parse("224.0.0.251"), address);
            Console.WriteLine("device: " + name + " at " + address + " listening on port 5353");

            for (;;)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] query = socket.Receive(ref sender);
                if (!AsksForHttpServices(query))
                    continue;
                // by unicast: Linux delivers no multicast to a socket bound to one address,
                // which is how Discover binds
                byte[] reply = Reply(query, name, address);
                socket.Send(reply, reply.Length, sender);
                Console.WriteLine("device: answered the query from " + sender);
            }
        }

        // a query (QR bit clear) whose first question is _http._tcp.local PTR
        static bool AsksForHttpServices(byte[] q)
        {
            if (q.Length < 12 || (q[2] & 0x80) != 0 || ((q[4] << 8) | q[5]) == 0)
                return false;
            List<string> labels = new List<string>();
            int p = 12;
            while (p < q.Length && q[p] != 0 && q[p] < 64 && p + 1 + q[p] <= q.Length)
            {
                labels.Add(Encoding.ASCII.GetString(q, p + 1, q[p]));
                p += 1 + q[p];
            }
            return p + 2 < q.Length && q[p] == 0 && ((q[p + 1] << 8) | q[p + 2]) == 12
                && string.Join(".", labels).Equals("_http._tcp.local", StringComparison.OrdinalIgnoreCase);
        }

        static byte[] Reply(byte[] query, string name, IPAddress address)
        {
            string service = "_http._tcp.local", instance = name + "." + service, host = name + ".local";
            // same ID, flags 0x8400 (authoritative response), no questions, 4 answers
            List<byte> r = new List<byte> { query[0], query[1], 0x84, 0x00, 0, 0, 0, 4, 0, 0, 0, 0 };

            List<byte> srv = new List<byte> { 0, 0, 0, 0, 0, 80 }; // priority 0, weight 0, port 80
            srv.AddRange(Name(host));

            Record(r, service, 12, 4500, Name(instance));
            Record(r, instance, 33, 120, srv.ToArray());
            List<byte> txt = new List<byte>(Label("txtvers=1"));
            txt.AddRange(Label("path=/"));
            Record(r, instance, 16, 4500, txt.ToArray());
            Record(r, host, 1, 120, address.GetAddressBytes());
            return r.ToArray();
        }

        static void Record(List<byte> r, string name, int type, int ttl, byte[] data)
        {
            r.AddRange(Name(name));
            // type, class IN, ttl as two words, rdlength
            foreach (int w in new int[] { type, 1, ttl >> 16, ttl & 0xFFFF, data.Length })
            {
                r.Add((byte)(w >> 8));
                r.Add((byte)w);
            }
            r.AddRange(data);
        }

        static byte[] Name(string dotted)
        {
            List<byte> n = new List<byte>();
            foreach (string label in dotted.Split('.'))
                n.AddRange(Label(label));
            n.Add(0);
            return n.ToArray();
        }

        static byte[] Label(string s)
        {
            List<byte> l = new List<byte> { (byte)s.Length };
            l.AddRange(Encoding.ASCII.GetBytes(s));
            return l.ToArray();
        }
    }
}
