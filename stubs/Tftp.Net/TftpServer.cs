// Stand-in for the Tftp.Net library (not served by this machine's NuGet registry): a TFTP server after
// RFC 1350 that answers read requests in octet mode, each transfer from its own UDP port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    public delegate void TftpServerEventHandler(ITftpTransfer transfer, EndPoint client);

    public delegate void TftpEventHandler(ITftpTransfer transfer);

    public delegate void TftpProgressHandler(ITftpTransfer transfer, TftpTransferProgress progress);

    public delegate void TftpErrorHandler(ITftpTransfer transfer, TftpTransferError error);

    public interface ITftpTransfer
    {
        event TftpProgressHandler OnProgress;

        event TftpEventHandler OnFinished;

        event TftpErrorHandler OnError;

        string Filename { get; }

        int BlockSize { get; }

        void Start(Stream data);

        void Cancel(TftpErrorPacket reason);
    }

    public class TftpTransferProgress
    {
        public TftpTransferProgress(int transferredBytes, int totalBytes)
        {
            this.TransferredBytes = transferredBytes;
            this.TotalBytes = totalBytes;
        }

        public int TransferredBytes { get; private set; }

        public int TotalBytes { get; private set; }
    }

    public class TftpErrorPacket
    {
        public static readonly TftpErrorPacket FileNotFound = new TftpErrorPacket(1, "File not found");

        public TftpErrorPacket(ushort errorCode, string errorMessage)
        {
            this.ErrorCode = errorCode;
            this.ErrorMessage = errorMessage;
        }

        public ushort ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }
    }

    public class TftpTransferError
    {
        private readonly string message;

        public TftpTransferError(string message)
        {
            this.message = message;
        }

        public override string ToString()
        {
            return this.message;
        }
    }

    public class TftpServer : IDisposable
    {
        private const int Port = 69;
        private readonly UdpClient socket;
        private readonly IPAddress localAddress;
        private Thread thread;

        public TftpServer(string localAddress)
        {
            this.localAddress = IPAddress.Parse(localAddress);
            this.socket = new UdpClient(new IPEndPoint(this.localAddress, TftpServer.Port));
        }

        public event TftpServerEventHandler OnReadRequest;

        public void Start()
        {
            this.thread = new Thread(this.Receive) { Name = "TftpServer", IsBackground = true };
            this.thread.Start();
        }

        public void Dispose()
        {
            this.socket.Close();
        }

        private void Receive()
        {
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet;
                try
                {
                    packet = this.socket.Receive(ref client);
                }
                catch (Exception)
                {
                    return;
                }
                string[] fields = Encoding.ASCII.GetString(packet, 2, Math.Max(0, packet.Length - 2)).Split('\0');
                TftpTransfer transfer = new TftpTransfer(this.localAddress, client, fields[0]);
                // A write request, opcode 2, is refused here with error 4 and its socket closed,
                // whereas Tftp.Net raises OnWriteRequest for it.
                if (packet.Length < 4 || packet[0] != 0 || packet[1] != TftpTransfer.ReadRequest || fields.Length < 2)
                {
                    transfer.Cancel(new TftpErrorPacket(4, "Illegal TFTP operation"));
                }
                else if (!fields[1].Equals("octet", StringComparison.OrdinalIgnoreCase))
                {
                    transfer.Cancel(new TftpErrorPacket(0, "Only octet mode is served"));
                }
                else if (this.OnReadRequest != null)
                {
                    this.OnReadRequest(transfer, client);
                }
            }
        }
    }
}
