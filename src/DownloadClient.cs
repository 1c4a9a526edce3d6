/*
 * Pairs one serial port with at most one download protocol. StartDownload creates the protocol
 * that matches the project's runtime type on the shared port and starts it. The status properties
 * forward to that protocol; before any start they read as not downloading, no outcome, progress 0
 * and finished. Dispose stops a running download before closing the port.
 */
using System;
using SystemCore;

namespace GarvaRo
{
    // 下载客户端：一个串口，以及在它上面运行的下载协议
    internal class DownloadClient : IDisposable
    {
        private SerialPortChannel serialPortChannel = new SerialPortChannel();
        private BaseProtocol protocol;

        // 是否 UART 串口，否则为 USB 串口
        public bool IsUart
        {
            get { return this.serialPortChannel.IsUart; }
            set { this.serialPortChannel.IsUart = value; }
        }

        public string Name
        {
            // Before a protocol exists the port name is used, so the client has a name from Open
            // onward.
            get { return this.protocol != null ? this.protocol.Name : this.serialPortChannel.PortName; }
        }

        public bool Downloading
        {
            get { return this.protocol != null && this.protocol.Downloading; }
        }

        public bool IsSuccess
        {
            get { return this.protocol != null && this.protocol.IsSuccess; }
        }

        public bool IsFail
        {
            get { return this.protocol != null && this.protocol.IsFail; }
        }

        public bool IsCancel
        {
            get { return this.protocol != null && this.protocol.IsCancel; }
        }

        public bool IsFinished
        {
            // Unlike the other flags, this is true when no protocol exists, so an unstarted client
            // reads as finished.
            get { return this.protocol == null || this.protocol.IsFinished; }
        }

        // 下载进度：0 至 10000
        public int Progress
        {
            get { return this.protocol != null ? this.protocol.Progress : 0; }
        }

        public bool Open(string portName)
        {
            return this.serialPortChannel.Open(portName);
        }

        // 按项目类型选择协议并开始下载
        public bool StartDownload<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo, Action<DateTime, string, string, string> onUiLog, Action<string> onProgress)
            where TFileInfo : BaseFileInfo
        {
            // as gives null both for an unknown project type and for a protocol whose file type
            // differs from TFileInfo; in either case nothing starts.
            BaseProtocol<TFileInfo> protocol = this.CreateProtocol(projectInfo) as BaseProtocol<TFileInfo>;
            if (protocol == null)
            {
                CLog.Error("No protocol for project {0}.", projectInfo.Name);
                return false;
            }
            // The new protocol replaces the old one even if its StartDownload then returns false.
            this.protocol = protocol;
            return protocol.StartDownload(projectInfo, onUiLog, onProgress);
        }

        /// <summary>
        /// Types are tested in this order by runtime type; a project of any other class gives null.
        /// </summary>
        private BaseProtocol CreateProtocol(object projectInfo)
        {
            if (projectInfo is UartProjectInfo)
            {
                return new SerialPortProtocol(this.serialPortChannel);
            }
            if (projectInfo is TftpNorProjectInfo)
            {
                return new TftpNorProtocol(this.serialPortChannel);
            }
            if (projectInfo is TftpNandProjectInfo)
            {
                return new TftpNandProtocol(this.serialPortChannel);
            }
            if (projectInfo is TftpEmmcProjectInfo)
            {
                return new TftpEmmcProtocol(this.serialPortChannel);
            }
            return null;
        }

        // 停止下载并关闭串口
        public void Dispose()
        {
            // Stopping joins the download thread first, so the port is not closed under a running
            // protocol.
            if (this.protocol != null)
            {
                this.protocol.StopDownload();
            }
            this.serialPortChannel.Dispose();
        }
    }
}
