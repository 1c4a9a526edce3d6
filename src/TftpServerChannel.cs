/*
 * Serves one expected file at a time from a TFTP server bound to the PC address and hands the
 * outcome to a waiting protocol thread. The caller arms a file with Download, then blocks in
 * WaitConnection until a read request arrives and in WaitDownload until the transfer ends. The
 * TFTP callbacks release these waits through two AutoResetEvents and volatile flags. Cancel sets
 * both events so a stopped download unblocks, and Dispose cancels before releasing the server, the
 * stream and the events.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using Tftp.Net;
using SystemCore;

namespace GarvaRo {
    internal class TftpServerChannel : IDisposable {
        TftpServer tftpServer = null;

        string serverIPAddress = string.Empty;
        /// <summary>
        /// Set by each incoming read request and by Cancel. Because it resets automatically, one
        /// successful wait consumes one signal.
        /// </summary>
        AutoResetEvent connectionEvent = new AutoResetEvent(false);

        AutoResetEvent transferFinishedEvent = new AutoResetEvent(false);
        string downloadFileName = string.Empty;
        /// <summary>
        /// Written on TFTP callback threads and read by the thread in WaitDownload to report the
        /// outcome.
        /// </summary>
        volatile bool finishedDownload = true;

        volatile Action<uint> onAddDownloadedProgress = null;
        volatile uint downloadProgress = 0;
        FileStream fileStream = null;
        /// <summary>
        /// True only between Download and the end of WaitDownload. FinishDownload ignores callbacks
        /// outside that window, so a late finish or error cannot leave a signal for the next file.
        /// </summary>
        volatile bool startedDownload = false;

        /// <summary>
        /// The last 10 percent step reported for the current transfer; it is reset to -1 each time
        /// the stream is disposed.
        /// </summary>
        int lastPercentBytes = -1;

        /// <summary>
        /// If creating or starting the server throws, the server is disposed and IsOpen stays
        /// false. Every public method except Cancel checks IsOpen first.
        /// </summary>
        public TftpServerChannel(string serverIPAddress) {
            this.serverIPAddress = serverIPAddress;

            try {
                this.tftpServer = new TftpServer(this.serverIPAddress);
                this.tftpServer.OnReadRequest += OnServerReadRequest;

                this.tftpServer.Start();
                CLog.Info("Started TftpServer: {0}.", this.serverIPAddress);
            }
            catch (Exception exp) {
                this.DisposeTftpServer();
                CLog.Error("Start TftpServer failed: {0}.", exp, this.serverIPAddress);
            }
        }

        public string ServerIPAddress => this.serverIPAddress;
        public bool IsOpen => this.tftpServer != null;

        public void Dispose() {
            // Cancel runs first, so any thread waiting on the events is released before they are
            // disposed.
            this.Cancel();
            this.DisposeFileStream();
            this.DisposeTftpServer();
            this.Dispose("ConnectionEvent", ref this.connectionEvent);
            this.Dispose("TransferFinishedEvent", ref this.transferFinishedEvent);
        }

        /// <summary>
        /// Disposes the object and nulls the field through the reference. Exceptions are logged
        /// instead of thrown, and in that case the field stays set.
        /// </summary>
        void Dispose<TDispose>(string name, ref TDispose disposable) where TDispose : IDisposable {
            if (disposable == null) {
                return;
            }

            try {
                disposable.Dispose();

                disposable = default(TDispose);
                CLog.Info("Disposed {0}.", name);
            }
            catch (Exception exp) {
                CLog.Error("Dispose {0} failed.", exp, name);
            }
        }
        void DisposeTftpServer() {
            this.Dispose("TftpServer", ref this.tftpServer);
        }
        void DisposeFileStream() {
            this.Dispose("FileStream", ref this.fileStream);
            this.lastPercentBytes = -1;
        }

        /// <summary>
        /// Prepares state for the next transfer without contacting the board. FinishDownload, and
        /// therefore a completed transfer, only takes effect once this has set startedDownload.
        /// </summary>
        public bool Download(string fileName, Action<uint> onAddDownloadedProgress, uint downloadProgress) {
            if (!this.IsOpen) {
                return false;
            }

            this.DisposeFileStream();

            this.onAddDownloadedProgress = onAddDownloadedProgress;
            this.downloadProgress = downloadProgress;
            downloadFileName = fileName;
            // A connection signalled by Cancel or a stray request before this file is dropped.
            this.connectionEvent.Reset();

            this.startedDownload = true;
            this.finishedDownload = false;
            return true;
        }

        public bool WaitConnection(int timeout) {
            if (!this.IsOpen) {
                return false;
            }

            try {
                CLog.Info("Wait for connection TFTP file {0}.", this.downloadFileName);
                return this.connectionEvent.WaitOne(timeout);
            }
            catch (Exception exp) {
                CLog.Error("Wait for connection TFTP file {0} failed.", exp, this.downloadFileName);
                return false;
            }
        }

        /// <summary>
        /// Releases WaitConnection. The state argument only chooses whether to log, and Cancel
        /// passes false.
        /// </summary>
        bool FinishConnection(bool state) {
            if (!this.IsOpen) {
                return false;
            }

            try {
                connectionEvent.Set();

                if (state) {
                    CLog.Info("Finshed connection TFTP file {0}.", downloadFileName);
                }
                return true;
            }
            catch (Exception exp) {
                CLog.Error("Set TFTP connection event failed.", exp);
                return false;
            }
        }

        public bool WaitDownload() {
            if (!IsOpen) {
                return false;
            }

            try {
                CLog.Info("Wait for download TFTP file {0}.", downloadFileName);
                // Waits with no timeout. Only the finished or error callbacks, a name mismatch, a
                // file that cannot be opened, or Cancel release this wait.
                transferFinishedEvent.WaitOne();

                this.startedDownload = false;
                this.DisposeFileStream();
                // Reports whichever outcome released the wait; it is true only when the finished
                // callback released it.
                return this.finishedDownload;
            }
            catch (Exception exp) {
                CLog.Error("Wait for TFTP file {0} failed.", exp, downloadFileName);
                return false;
            }
        }

        bool FinishDownload(bool state) {
            if (!IsOpen || !this.startedDownload) {
                return false;
            }

            try {
                this.finishedDownload = state;
                this.transferFinishedEvent.Set();
                return true;
            }
            catch (Exception exp) {
                CLog.Error("Set TFTP transfer finished event failed.", exp);
                return false;
            }
        }

        /// <summary>
        /// Runs on the TFTP server's thread. The connection is signalled before the name check, so
        /// a request for another name still releases WaitConnection but fails the armed download.
        /// Only file names are compared, so an armed path ending in u-boot.bin matches a request
        /// for u-boot.bin.
        /// </summary>
        void OnServerReadRequest(ITftpTransfer tftpTransfer, EndPoint tftpClient) {
            FinishConnection(true);

            try {
                if (tftpTransfer.Filename != Path.GetFileName(downloadFileName)) {
                    tftpTransfer.Cancel(TftpErrorPacket.FileNotFound);
                    FinishDownload(false);

                    CLog.Error("Cancelled TFTP file {0}.", tftpTransfer.Filename);
                    return;
                }

                this.DisposeFileStream();
                this.fileStream = new FileStream(downloadFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                tftpTransfer.OnProgress += OnDownloadProgress;
                tftpTransfer.OnFinished += OnDownloadFinshed;
                tftpTransfer.OnError += OnDownloadError;

                CLog.Info("Started download TFTP file {0}.", downloadFileName);
                tftpTransfer.Start(this.fileStream);
            }
            catch (Exception exp) {
                FinishDownload(false);
                CLog.Error("Download TFTP file {0} failed.", exp, downloadFileName);
            }
        }

        void OnDownloadProgress(ITftpTransfer tftpTransfer, TftpTransferProgress tftpProgress) {
            if (this.onAddDownloadedProgress == null || tftpTransfer == null || tftpTransfer.BlockSize < 1 || tftpProgress == null)  {
                return;
            }

            // The integer percent of the transfer; for example, 51200 of 102400 bytes gives 50.
            int percentBytes = tftpProgress.TransferredBytes * 100 / tftpProgress.TotalBytes;
            if (percentBytes % 10 == 0 && percentBytes != lastPercentBytes) {
                // Adds the armed download amount in proportion to the percent gained. For example,
                // an amount of 2250 and a step from 40 to 50 percent adds 2250 * 10 / 100 = 225.
                onAddDownloadedProgress((uint)((int)downloadProgress * (percentBytes - lastPercentBytes)) / 100);

                CLog.Info("Transferred: {0}% = {1} / {2}.", percentBytes, tftpProgress.TransferredBytes, tftpProgress.TotalBytes);
                lastPercentBytes = percentBytes;
            }
        }

        void OnDownloadFinshed(ITftpTransfer tftpTransfer) {
            if (FinishDownload(true)) {
                CLog.Info("Finshed download TFTP file {0}.", downloadFileName);
            }
        }
        void OnDownloadError(ITftpTransfer tftpTransfer, TftpTransferError error) {
            if (FinishDownload(false)) {
                CLog.Error("Download TFTP file {0} failed: {1}.", downloadFileName, error);
            }
        }

        public void Cancel() {
            // The non-short-circuit | operator calls both methods, so both events get set even
            // when the first call succeeds.
            if (this.FinishConnection(false) | this.FinishDownload(false)) {
                CLog.Info("Cancelled TFTP file {0}.", downloadFileName);
            }
        }
    }
}
