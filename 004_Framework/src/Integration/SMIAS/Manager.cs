/*
 * Speaks a binary request/response protocol over one TCP connection. Login opens the socket, sends
 * LOGIN and reads its answer directly. SendMessage writes SUBMIT packets without waiting, and
 * ReceiveMessage or ReceiveAllMessage later drain incoming packets, answering DELIVER and
 * ACTIVE_TEST and raising OnResponse for each. Reads hold readLock and writes hold writeLock, so
 * one reader and several senders can share the stream. Logined gates the operations, and Close or
 * a LOGOUT_RESP clears it, which ends the receive loops.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Common.Logging;
using Framework.Integration.SMIAS.Protocol;

namespace Framework.Integration.SMIAS
{
    /// <summary>
    /// The SP's connection to the ISMG. A packet is a 12-byte big-endian header (Total_Length, Command_Id,
    /// Sequence_Id) and a body; text fields are ASCII padded with zeros, a response body starts with its
    /// 4-byte CMPP_Command_Status.
    /// LOGIN: SP id[8] Authenticator[16] Version[1] BindType[4] Timestamp[4], Authenticator = MD5(SP id +
    /// password + timestamp as 10 digits MMddHHmmss).
    /// SUBMIT: ServiceType[10] FeeType[1] MessageMode[1] DataCoding[1] Source[21] Count[1] Dest[21]*Count
    /// Length[2] Content. DELIVER: Source[21] Destination[21] MessageMode[1] DataCoding[1] Length[2] Content.
    /// ACTIVE_TEST and LOGOUT have no body.
    /// </summary>
    public class Manager
    {
        public delegate void ResponseEventHandler(CMPP_Response response);

        /// <summary>
        /// Raised for each packet handled by Receive; a packet of any other kind arrives as a plain
        /// CMPP_Response carrying only its sequence id.
        /// </summary>
        public event ResponseEventHandler OnResponse;

        private static readonly ILog logger = LogManager.GetLogger(typeof(Manager));
        private const byte Version = 0x10;
        /// <summary>
        /// Used as Socket.Poll's wait in microseconds (5 s) and, divided by 1000, as the receive
        /// timeout in milliseconds (5000).
        /// </summary>
        private const int WaitMicroseconds = 5000000;
        // Shared by all instances, so a re-created connection never reuses an id still awaiting its response.
        private static int lastSequence;

        private TcpClient client;
        private Socket socket;
        private NetworkStream stream;
        private string sourceAddress;
        /// <summary>
        /// Rises before each SUBMIT is written and falls on each SUBMIT_RESP, through Interlocked
        /// since senders and the reader run on different threads.
        /// </summary>
        private int pendingSubmits;
        /// <summary>
        /// Held across a whole header-and-body read, so two readers never split one packet between
        /// them.
        /// </summary>
        private readonly object readLock = new object();
        private readonly object writeLock = new object();

        public Manager()
        {
            ServiceType = "";
            PacketBufferSize = 8192;
        }

        public string ServiceType { get; set; }
        public byte MessageMode { get; set; }
        /// <summary>Socket send and receive buffer size in bytes.</summary>
        public int PacketBufferSize { get; set; }
        public bool Logined { get; private set; }

        public bool IsConnected
        {
            get
            {
                // Copied to a local so that a concurrent Close nulling the field between the check
                // and Connected cannot throw.
                TcpClient c = client;
                return c != null && c.Connected;
            }
        }

        /// <summary>Connects and logs in; on a refusal or a network error the connection is closed.</summary>
        public void Login(string ip, int port, string spId, string spAuth, string sourceAddress, uint bindType)
        {
            this.sourceAddress = sourceAddress;
            try
            {
                client = new TcpClient();
                client.SendBufferSize = client.ReceiveBufferSize = PacketBufferSize;
                client.ReceiveTimeout = WaitMicroseconds / 1000;
                client.Connect(ip, port);
                socket = client.Client;
                stream = client.GetStream();
                // E.g. 3 March 14:05:09 gives 303140509; D10 restores the leading zero for the
                // hash, while the field carries the number.
                uint timestamp = uint.Parse(DateTime.Now.ToString("MMddHHmmss"));
                MemoryStream body = new MemoryStream();
                PutText(body, spId, 8);
                using (MD5 md5 = MD5.Create()) body.Write(md5.ComputeHash(Encoding.ASCII.GetBytes(spId + spAuth + timestamp.ToString("D10"))), 0, 16);
                body.WriteByte(Version);
                PutUInt(body, bindType);
                PutUInt(body, timestamp);
                Send(CMPP_Command_Id.CMPP_LOGIN, NextSequence(), body.ToArray());
                CMPP_Command_Id id;
                uint seq;
                byte[] resp;
                // Read directly instead of through Receive, so the login answer is not raised
                // through OnResponse; any other first packet counts as a sync error.
                lock (readLock) resp = Read(out id, out seq);
                uint status = id == CMPP_Command_Id.CMPP_LOGIN_RESP ? GetUInt(resp, 0) : (uint)CMPP_Command_Status.CMPPE_RSP_SYNC_ERR;
                Logined = status == (uint)CMPP_Command_Status.CMPPE_RSP_SUCCESS;
                if (!Logined) logger.Warn("ISMG refused the login: " + (CMPP_Command_Status)status);
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException)
            {
                logger.Warn("ISMG login failed.", ex);
            }
            // Runs after a refusal or a caught network error; other exceptions propagate without
            // reaching it.
            if (!Logined) Close();
        }

        /// <summary>Submits the content to the comma-separated numbers; returns the packet's sequence id.</summary>
        public string SendMessage(string destAddresses, string content, byte feeType)
        {
            if (!Logined) throw new InvalidOperationException("Not logged in to the ISMG.");
            // Empty entries are dropped, so "a,,b" gives 2 destinations; the count is written as
            // one byte.
            string[] dests = destAddresses.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // ASCII when every char is below 0x80, else two big-endian bytes per char: "hi" gives
            // 2 bytes, three Chinese chars give 6.
            bool ascii = content.All(c => c < 0x80);
            byte[] text = ascii ? Encoding.ASCII.GetBytes(content) : Encoding.BigEndianUnicode.GetBytes(content);
            MemoryStream body = new MemoryStream();
            PutText(body, ServiceType, 10);
            body.WriteByte(feeType);
            body.WriteByte(MessageMode);
            body.WriteByte((byte)(ascii ? CMPP_DataCoding.ASCII : CMPP_DataCoding.UCS2));
            PutText(body, sourceAddress, 21);
            body.WriteByte((byte)dests.Length);
            foreach (string d in dests) PutText(body, d.Trim(), 21);
            // Two-byte big-endian length: 300 bytes are written as 0x01, 0x2C.
            body.WriteByte((byte)(text.Length >> 8));
            body.WriteByte((byte)text.Length);
            body.Write(text, 0, text.Length);
            uint seq = NextSequence();
            // Raised before the packet is written, so a SUBMIT_RESP read at once cannot push the
            // count below the submits still outstanding.
            Interlocked.Increment(ref pendingSubmits);
            Send(CMPP_Command_Id.CMPP_SUBMIT, seq, body.ToArray());
            // Matches Header.Sequence_Id of the SUBMIT_RESP later raised through OnResponse.
            return seq.ToString();
        }

        /// <summary>Handles the packets already waiting.</summary>
        public void ReceiveMessage()
        {
            ReceiveAllMessage(false);
        }

        /// <summary>Handles the waiting packets; when asked, first waits for the responses of all submits.</summary>
        public void ReceiveAllMessage(bool waitForResponses)
        {
            try
            {
                lock (readLock)
                {
                    // Reads while bytes are buffered; when waiting, it also polls up to 5 s while
                    // submits are pending. It stops when Logined clears, a poll times out, or
                    // nothing is pending and nothing is buffered.
                    while (Logined && (stream.DataAvailable || waitForResponses && pendingSubmits > 0 && socket.Poll(WaitMicroseconds, SelectMode.SelectRead)))
                        Receive();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // A connection closed by Logout or Close ends quietly; a broken one is reported.
                if (!Logined) return;
                // A connection broken while still logged in is closed and the exception rethrown
                // to the caller.
                Close();
                throw;
            }
        }

        public void ActiveTest()
        {
            if (Logined) Send(CMPP_Command_Id.CMPP_ACTIVE_TEST, NextSequence(), new byte[0]);
        }

        /// <summary>Sends LOGOUT and waits for its response.</summary>
        public void Logout()
        {
            try
            {
                if (!Logined) return;
                Send(CMPP_Command_Id.CMPP_LOGOUT, NextSequence(), new byte[0]);
                // Reads until a LOGOUT_RESP clears Logined or no packet arrives within 5 s;
                // packets arriving meanwhile are handled as usual.
                lock (readLock)
                {
                    while (Logined && socket.Poll(WaitMicroseconds, SelectMode.SelectRead)) Receive();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                logger.Info("ISMG logout ended by the connection.", ex);
            }
            // Cleared even when no response came; the TCP connection stays open until Close.
            Logined = false;
        }

        public void Close()
        {
            // Cleared first, so a receive loop on another thread treats the resulting socket error
            // as a quiet end.
            Logined = false;
            TcpClient c = client;
            client = null;
            if (c != null) c.Close();
        }

        private void Receive()
        {
            CMPP_Command_Id id;
            uint seq;
            byte[] body = Read(out id, out seq);
            CMPP_Response resp = new CMPP_Response();
            switch (id)
            {
                case CMPP_Command_Id.CMPP_SUBMIT_RESP:
                    Interlocked.Decrement(ref pendingSubmits);
                    // Only a success becomes a CMPP_SUBMIT_RESP; a refusal is logged and the
                    // handler gets a plain CMPP_Response.
                    if (GetUInt(body, 0) == (uint)CMPP_Command_Status.CMPPE_RSP_SUCCESS) resp = new CMPP_SUBMIT_RESP();
                    else logger.Warn("ISMG refused submit " + seq + ": " + (CMPP_Command_Status)GetUInt(body, 0));
                    break;
                case CMPP_Command_Id.CMPP_DELIVER:
                    // Body layout: source 0-20, destination 21-41, mode 42, coding 43, length
                    // 44-45, content from 46; bytes 0x00 0x0A give 10 content bytes.
                    int length = body[44] << 8 | body[45];
                    Encoding coding = body[43] == (byte)CMPP_DataCoding.UCS2 ? Encoding.BigEndianUnicode : Encoding.ASCII;
                    resp = new CMPP_DELIVER { SourceAddress = GetText(body, 0, 21), DestinationAddress = GetText(body, 21, 21), MessageMode = body[42], ShortMessage = coding.GetString(body, 46, length) };
                    // DELIVER_RESP and ACTIVE_TEST_RESP echo the request's sequence id with a
                    // 4-byte all-zero body.
                    Send(CMPP_Command_Id.CMPP_DELIVER_RESP, seq, new byte[4]);
                    break;
                case CMPP_Command_Id.CMPP_ACTIVE_TEST:
                    Send(CMPP_Command_Id.CMPP_ACTIVE_TEST_RESP, seq, new byte[4]);
                    break;
                case CMPP_Command_Id.CMPP_LOGOUT_RESP:
                    Logined = false;
                    break;
            }
            // Only the sequence id is set; the other header fields keep their defaults.
            resp.Header = new CMPP_Header { Sequence_Id = seq };
            if (OnResponse != null) OnResponse(resp);
        }

        private static uint NextSequence()
        {
            // Interlocked keeps ids unique across threads and instances; the first id is 1.
            return (uint)Interlocked.Increment(ref lastSequence);
        }

        private void Send(CMPP_Command_Id id, uint seq, byte[] body)
        {
            MemoryStream packet = new MemoryStream();
            // Total_Length counts the 12 header bytes, so a 40-byte body gives 52.
            PutUInt(packet, (uint)(12 + body.Length));
            PutUInt(packet, (uint)id);
            PutUInt(packet, seq);
            packet.Write(body, 0, body.Length);
            // The whole packet is built first, then written in one locked WriteTo, so packets from
            // concurrent senders never interleave.
            lock (writeLock) packet.WriteTo(stream);
        }

        private byte[] Read(out CMPP_Command_Id id, out uint seq)
        {
            byte[] header = ReadFully(12);
            id = (CMPP_Command_Id)GetUInt(header, 4);
            seq = GetUInt(header, 8);
            // Body length is the total minus 12, so a packet without a body yields an empty array.
            return ReadFully((int)GetUInt(header, 0) - 12);
        }

        private byte[] ReadFully(int size)
        {
            byte[] buffer = new byte[size];
            for (int got = 0, n; got < size; got += n)
            {
                // Stream.Read may return fewer bytes than asked, hence the loop; 0 means the peer
                // closed, reported as an IOException like other network errors.
                if ((n = stream.Read(buffer, got, size - got)) == 0) throw new IOException("The ISMG closed the connection.");
            }
            return buffer;
        }

        private static void PutUInt(MemoryStream s, uint value)
        {
            // Most significant byte first: 0x01020304 is written as 01 02 03 04.
            for (int shift = 24; shift >= 0; shift -= 8) s.WriteByte((byte)(value >> shift));
        }

        private static void PutText(MemoryStream s, string text, int size)
        {
            byte[] field = new byte[size];
            text = text ?? "";
            // Cut to size chars, the rest left zero: "1065" in 21 bytes is 4 bytes and 17 zeros;
            // non-ASCII chars become '?'.
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, size), field, 0);
            s.Write(field, 0, size);
        }

        private static uint GetUInt(byte[] b, int offset)
        {
            return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
        }

        private static string GetText(byte[] b, int offset, int size)
        {
            // Keeps the text before the first zero byte, dropping the padding.
            return Encoding.ASCII.GetString(b, offset, size).Split('\0')[0];
        }
    }
}
