// Stand-in for a mobile operator's CMPP gateway (ISMG): serves SP connections on 127.0.0.1 with its own codec of the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Ismg
{
    /// <summary>A SUBMIT as the gateway received it.</summary>
    public class Submission
    {
        public string ServiceType { get; set; }
        public byte FeeType { get; set; }
        public byte MessageMode { get; set; }
        public string SourceAddress { get; set; }
        public string[] Destinations { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Packets: header Total_Length, Command_Id, Sequence_Id (4 bytes each, big-endian), then the body; zero-padded
    /// ASCII text fields; a response body is its 4-byte status. LOGIN: SP id[8] MD5(SP id + password + timestamp as
    /// 10 digits)[16] version[1] bind type[4] timestamp[4]. SUBMIT: service type[10] fee type[1] message mode[1]
    /// data coding[1] source[21] count[1] destination[21]*count length[2] content. DELIVER: source[21]
    /// destination[21] message mode[1] data coding[1] length[2] content.
    /// </summary>
    public class Gateway : IDisposable
    {
        private const uint CmdLogin = 1, CmdLogout = 2, CmdSubmit = 4, CmdDeliver = 5, CmdDeliverResp = 0x80000005, CmdActiveTest = 8, Resp = 0x80000000;
        private const uint Ok = 0, BadLength = 2, UnknownCommand = 3, BadSp = 16, BadAuth = 17, BadBindType = 18, NotBound = 21, BadVersion = 22, BadDataCoding = 33;
        private const byte Version = 0x10, Ascii = 0, Ucs2 = 8;

        private readonly string spId;
        private readonly string password;
        private readonly TcpListener listener;
        private readonly List<Session> sessions = new List<Session>();
        private readonly List<Submission> submissions = new List<Submission>();
        private int lastSequence;

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port) and accepts only the given SP id and password.</summary>
        public Gateway(string spId, string password, int port)
        {
            this.spId = spId;
            this.password = password;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public Submission[] Submissions
        {
            get { lock (submissions) return submissions.ToArray(); }
        }

        /// <summary>Pushes a DELIVER (UCS2) to every bound SP; returns how many got it.</summary>
        public int Deliver(string source, string destination, string text)
        {
            byte[] content = Encoding.BigEndianUnicode.GetBytes(text);
            byte[] body = new byte[46 + content.Length];
            PutText(body, 0, source, 21);
            PutText(body, 21, destination, 21);
            body[43] = Ucs2;
            body[44] = (byte)(content.Length >> 8);
            body[45] = (byte)content.Length;
            content.CopyTo(body, 46);
            Session[] bound;
            lock (sessions) bound = sessions.Where(s => s.Bound).ToArray();
            foreach (Session s in bound) s.Send(CmdDeliver, (uint)Interlocked.Increment(ref lastSequence), body);
            return bound.Length;
        }

        public void Dispose()
        {
            listener.Stop();
            lock (sessions) foreach (Session s in sessions) s.Client.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Session s = new Session(listener.AcceptTcpClient());
                    lock (sessions) sessions.Add(s);
                    new Thread(() => Serve(s)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(Session s)
        {
            try
            {
                while (true)
                {
                    uint command, seq;
                    byte[] body = s.Read(out command, out seq);
                    if (command == CmdLogin)
                    {
                        uint status = CheckLogin(body);
                        s.Bound = status == Ok;
                        s.Send(CmdLogin | Resp, seq, Status(status));
                        if (!s.Bound) return;
                    }
                    else if (command == CmdSubmit) s.Send(CmdSubmit | Resp, seq, Status(s.Bound ? Keep(body) : NotBound));
                    else if (command == CmdActiveTest) s.Send(CmdActiveTest | Resp, seq, Status(Ok));
                    else if (command == CmdLogout)
                    {
                        s.Bound = false;
                        s.Send(CmdLogout | Resp, seq, Status(Ok));
                        return;
                    }
                    else if (command != CmdDeliverResp) s.Send(command | Resp, seq, Status(UnknownCommand));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (sessions) sessions.Remove(s);
                s.Client.Close();
            }
        }

        /// <summary>
        /// A login body here is 33 bytes, with an 8-byte SP id and a bind type, and its MD5 covers
        /// id, password and the 10-digit timestamp with nothing between them. A CMPP CONNECT is 27
        /// bytes, with a 6-byte Source_Addr and no bind type, and its digest puts nine zero bytes
        /// between the address and the shared secret.
        /// </summary>
        private uint CheckLogin(byte[] b)
        {
            if (b.Length != 33) return BadLength;
            string id = Text(b, 0, 8);
            if (id != spId) return BadSp;
            byte[] expected;
            using (MD5 md5 = MD5.Create()) expected = md5.ComputeHash(Encoding.ASCII.GetBytes(id + password + UInt(b, 29).ToString("D10")));
            if (!expected.SequenceEqual(b.Skip(8).Take(16))) return BadAuth;
            if (b[24] != Version) return BadVersion;
            return UInt(b, 25) > 2 ? BadBindType : Ok;
        }

        private uint Keep(byte[] b)
        {
            if (b.Length < 35) return BadLength;
            int count = b[34], at = 35 + 21 * count;
            if (b.Length < at + 2 || b.Length != at + 2 + (b[at] << 8 | b[at + 1])) return BadLength;
            if (b[12] != Ascii && b[12] != Ucs2) return BadDataCoding;
            Encoding coding = b[12] == Ascii ? Encoding.ASCII : Encoding.BigEndianUnicode;
            Submission sub = new Submission
            {
                ServiceType = Text(b, 0, 10),
                FeeType = b[10],
                MessageMode = b[11],
                SourceAddress = Text(b, 13, 21),
                Destinations = Enumerable.Range(0, count).Select(i => Text(b, 35 + 21 * i, 21)).ToArray(),
                Content = coding.GetString(b, at + 2, b.Length - at - 2)
            };
            lock (submissions) submissions.Add(sub);
            return Ok;
        }

        /// <summary>
        /// Each response this gateway sends is only this 4-byte status. CMPP responses carry more,
        /// such as the 8-byte Msg_Id a SUBMIT_RESP sends before its result.
        /// </summary>
        private static byte[] Status(uint status)
        {
            byte[] b = new byte[4];
            PutUInt(b, 0, status);
            return b;
        }

        private static void PutUInt(byte[] b, int at, uint value)
        {
            for (int i = 0; i < 4; i++) b[at + i] = (byte)(value >> (24 - 8 * i));
        }

        private static uint UInt(byte[] b, int at)
        {
            return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
        }

        private static void PutText(byte[] b, int at, string text, int size)
        {
            byte[] t = Encoding.ASCII.GetBytes(text);
            Array.Copy(t, 0, b, at, Math.Min(t.Length, size));
        }

        private static string Text(byte[] b, int at, int size)
        {
            string s = Encoding.ASCII.GetString(b, at, size);
            int end = s.IndexOf('\0');
            return end < 0 ? s : s.Substring(0, end);
        }

        private class Session
        {
            private readonly NetworkStream stream;

            public Session(TcpClient client)
            {
                Client = client;
                stream = client.GetStream();
            }

            public TcpClient Client { get; private set; }
            public bool Bound { get; set; }

            public void Send(uint command, uint seq, byte[] body)
            {
                byte[] packet = new byte[12 + body.Length];
                PutUInt(packet, 0, (uint)packet.Length);
                PutUInt(packet, 4, command);
                PutUInt(packet, 8, seq);
                body.CopyTo(packet, 12);
                lock (this) stream.Write(packet, 0, packet.Length);
            }

            public byte[] Read(out uint command, out uint seq)
            {
                byte[] header = ReadFully(12);
                command = UInt(header, 4);
                seq = UInt(header, 8);
                uint length = UInt(header, 0);
                if (length < 12 || length > 65536) throw new IOException("Bad Total_Length " + length);
                return ReadFully((int)length - 12);
            }

            private byte[] ReadFully(int size)
            {
                byte[] b = new byte[size];
                for (int got = 0, n; got < size; got += n)
                {
                    if ((n = stream.Read(b, got, size - got)) == 0) throw new IOException("SP closed the connection.");
                }
                return b;
            }
        }
    }
}
