// Stand-in for the Tftp.Net library (not served by this machine's NuGet registry): one read transfer,
// sent block by block, each block sent again when its ACK does not come in time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    internal class TftpTransfer : ITftpTransfer
    {
        public const byte ReadRequest = 1;
        private const byte Data = 3;
        private const byte Ack = 4;
        private const byte Error = 5;
        private const int AckTimeout = 1000;
        private const int SendTryCount = 5;
        private readonly UdpClient socket;
        private volatile bool cancelled;

        public TftpTransfer(IPAddress localAddress, IPEndPoint client, string filename)
        {
            this.Filename = filename;
            this.socket = new UdpClient(new IPEndPoint(localAddress, 0));
            this.socket.Connect(client);
            this.socket.Client.ReceiveTimeout = TftpTransfer.AckTimeout;
        }

        public event TftpProgressHandler OnProgress;

        public event TftpEventHandler OnFinished;

        public event TftpErrorHandler OnError;

        public string Filename { get; private set; }

        /// <summary>
        /// Fixed at 512 in this stub, and any blksize option in the request is ignored; in Tftp.Net
        /// the block size can be set and is negotiated with the client.
        /// </summary>
        public int BlockSize
        {
            get { return 512; }
        }

        public void Start(Stream data)
        {
            new Thread(() => this.Send(data)) { Name = "TftpTransfer", IsBackground = true }.Start();
        }

        public void Cancel(TftpErrorPacket reason)
        {
            this.cancelled = true;
            byte[] message = Encoding.ASCII.GetBytes(reason.ErrorMessage + "\0");
            byte[] packet = new byte[4 + message.Length];
            packet[1] = TftpTransfer.Error;
            packet[2] = (byte)(reason.ErrorCode >> 8);
            packet[3] = (byte)reason.ErrorCode;
            message.CopyTo(packet, 4);
            this.socket.Send(packet, packet.Length);
            this.socket.Close();
        }

        private void Send(Stream data)
        {
            try
            {
                int totalBytes = (int)(data.Length - data.Position);
                int transferredBytes = 0;
                byte[] packet = new byte[4 + this.BlockSize];
                packet[1] = TftpTransfer.Data;
                for (ushort block = 1; !this.cancelled; ++block)
                {
                    int length = 0;
                    for (int read = -1; read != 0 && length < this.BlockSize; length += read)
                    {
                        read = data.Read(packet, 4 + length, this.BlockSize - length);
                    }
                    packet[2] = (byte)(block >> 8);
                    packet[3] = (byte)block;
                    string error = this.SendBlock(packet, 4 + length, block);
                    if (error != null)
                    {
                        this.Fail(error);
                        return;
                    }
                    transferredBytes += length;
                    this.OnProgress?.Invoke(this, new TftpTransferProgress(transferredBytes, totalBytes));
                    if (length < this.BlockSize)
                    {
                        this.socket.Close();
                        this.OnFinished?.Invoke(this);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                this.Fail(e.Message);
            }
        }

        private string SendBlock(byte[] packet, int length, ushort block)
        {
            for (int i = 0; i < TftpTransfer.SendTryCount && !this.cancelled; ++i)
            {
                this.socket.Send(packet, length);
                DateTime timeout = DateTime.Now.AddMilliseconds(TftpTransfer.AckTimeout);
                while (DateTime.Now < timeout)
                {
                    IPEndPoint client = null;
                    byte[] answer;
                    try
                    {
                        answer = this.socket.Receive(ref client);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    if (answer.Length >= 4 && answer[1] == TftpTransfer.Ack && (answer[2] << 8 | answer[3]) == block)
                    {
                        return null;
                    }
                    if (answer.Length >= 4 && answer[1] == TftpTransfer.Error)
                    {
                        return string.Format("Client error {0}: {1}", answer[2] << 8 | answer[3], Encoding.ASCII.GetString(answer, 4, answer.Length - 4).TrimEnd('\0'));
                    }
                }
            }
            return this.cancelled ? "Cancelled" : string.Format("No ACK for block {0}", block);
        }

        private void Fail(string message)
        {
            this.socket.Close();
            this.OnError?.Invoke(this, new TftpTransferError(message));
        }
    }
}
