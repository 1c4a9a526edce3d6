/*
 * Runs one download on its own background thread and exposes its state for polling. StartDownload
 * with a project takes the selected files, sums their lengths and starts a thread that calls the
 * derived OnDownloadFiles. That code reports through UiLog and the progress adders, and retries
 * steps with DownloadProcess; all of them keep going only while the downloading flag is set.
 * StopDownload marks the run cancelled, clears the flag, lets the subclass break off waits and
 * joins the thread. When the thread ends it records the outcome and, unless the run was cancelled,
 * hands onProgress the result message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net.Core;
using SystemCore;
using GarvaRo.Properties;

namespace GarvaRo
{
    // 下载步骤的结果
    internal enum DownloadResult
    {
        Success,
        Fail,
        NotReady
    }

    // 下载协议基类：在自己的线程中下载，DownloadClient 通过它查询状态
    internal abstract class BaseProtocol
    {
        // 进度的满值
        public const int MaxProgress = 10000;

        /// <summary>
        /// Set before the thread starts and cleared by StopDownload or when the thread ends; it is
        /// read across threads, hence volatile.
        /// </summary>
        private volatile bool downloading;
        private long downloadedProgress;
        private long downloadedFileLength;
        private Thread downloadThread;
        private Action<DateTime, string, string, string> onUiLog;
        private Action<string> onProgress;

        protected BaseProtocol(SerialPortChannel serialPortChannel)
        {
            this.SerialPortChannel = serialPortChannel;
        }

        protected SerialPortChannel SerialPortChannel { get; private set; }

        protected Settings Settings
        {
            get { return Settings.Default; }
        }

        protected int ResponseTryCount
        {
            get { return this.Settings.ResponseTryCount; }
        }

        // 所选文件的总长度
        protected ulong TotalFileLength { get; private set; }

        public virtual string Name
        {
            get { return this.SerialPortChannel.PortName; }
        }

        public bool Downloading
        {
            get { return this.downloading; }
        }

        public bool IsFinished { get; private set; }

        public bool IsSuccess { get; private set; }

        public bool IsFail
        {
            get { return this.IsFinished && !this.IsSuccess && !this.IsCancel; }
        }

        public bool IsCancel { get; private set; }

        // 下载进度：0 至 10000
        public int Progress
        {
            get { return (int)Math.Min(MaxProgress, Interlocked.Read(ref this.downloadedProgress)); }
        }

        // 在下载线程中开始下载
        protected bool StartDownload(IEnumerable<BaseFileInfo> files, Func<CValueMessage<bool>> onDownload, Action<DateTime, string, string, string> onUiLog, Action<string> onProgress)
        {
            // A second start during a run is refused and leaves the running thread alone.
            if (this.downloading)
            {
                return false;
            }
            this.onUiLog = onUiLog;
            this.onProgress = onProgress;
            this.TotalFileLength = files.Aggregate(0UL, (sum, file) => sum + file.FileLength);
            this.downloading = true;
            this.downloadThread = new Thread(() => this.OnThreadDownload(onDownload));
            this.downloadThread.Name = "Download " + this.Name;
            this.downloadThread.IsBackground = true;
            this.downloadThread.Start();
            return true;
        }

        // 停止下载并等待下载线程结束
        public void StopDownload()
        {
            // Does nothing once the thread has ended by itself, so IsCancel is set only for a run
            // broken off in progress.
            if (!this.downloading)
            {
                return;
            }
            this.IsCancel = true;
            this.downloading = false;
            // The subclass must wake any wait here, or Join blocks until the current step returns.
            this.OnStopDownload();
            this.downloadThread.Join();
        }

        /// <summary>
        /// An exception from the protocol becomes a failed result carrying the exception text, so
        /// the thread always records an outcome.
        /// </summary>
        private void OnThreadDownload(Func<CValueMessage<bool>> onDownload)
        {
            CValueMessage<bool> result;
            try
            {
                result = onDownload();
            }
            catch (Exception e)
            {
                CLog.Error("Download on {0} failed.", e, this.Name);
                result = new CValueMessage<bool> { Value = false, Message = e.Message };
            }
            CLog.Info("Download on {0} ended: success={1}, cancel={2}.", this.Name, result.Value, this.IsCancel);
            // A cancelled run never counts as success, even if the protocol returned true.
            this.IsSuccess = result.Value && !this.IsCancel;
            this.IsFinished = true;
            this.downloading = false;
            // onProgress gets null for progress ticks and the result message once at the end; a
            // cancelled run gets no end call.
            if (!this.IsCancel)
            {
                this.onProgress(result.Message);
            }
        }

        protected void UiLog(string level, string content)
        {
            this.onUiLog(DateTime.Now, this.Name, level, content);
        }

        // 增加进度（0 至 10000 的刻度）
        protected void AddDownloadedProgress(uint progress)
        {
            // The callback fires only when the clamped value changes: adding 0, or adding after
            // Progress has reached 10000, makes no call.
            int lastProgress = this.Progress;
            Interlocked.Add(ref this.downloadedProgress, progress);
            if (this.Progress != lastProgress)
            {
                this.onProgress(null);
            }
        }

        // 增加已下载的文件长度，按总长度折算为进度
        protected void AddDownloadedFileLength(int length)
        {
            // Example: a total of 2,000,000 bytes with 500,000 done gives 10000 × 500000 / 2000000
            // = 2500, so at a current 2400, 100 is added. decimal keeps the product from
            // overflowing, and the cast truncates.
            long downloaded = Interlocked.Add(ref this.downloadedFileLength, length);
            long progress = this.TotalFileLength > 0 ? (long)(MaxProgress * (decimal)downloaded / this.TotalFileLength) : MaxProgress;
            // Only a positive shortfall is added, so progress never goes back; an empty total
            // jumps straight to MaxProgress.
            this.AddDownloadedProgress((uint)Math.Max(0, progress - Interlocked.Read(ref this.downloadedProgress)));
        }

        // 重复执行直到成功、次数用完或停止下载
        protected bool DownloadProcess(Func<bool> process, int tryCount = 0)
        {
            // Zero or less means the ResponseTryCount setting; at least one try is made unless the
            // run has stopped.
            tryCount = tryCount > 0 ? tryCount : this.ResponseTryCount;
            for (int i = 0; this.downloading && i < Math.Max(1, tryCount); i++)
            {
                if (process())
                {
                    return true;
                }
                CLog.Warning("Download process failed on try {0} of {1}.", i + 1, tryCount);
            }
            return false;
        }

        protected T? DownloadProcess<T>(Func<T?> process) where T : struct
        {
            T? result = null;
            // Keeps the last value from process: null, null, 5 returns 5, while all nulls or a
            // stopped run return null.
            this.DownloadProcess(() => (result = process()) != null);
            return result;
        }

        // 十六进制文本，length 为 -1 时到缓冲区末尾
        protected string BufferToHex(Level level, byte[] buffer, int index, int length)
        {
            if (length < 0)
            {
                length = buffer.Length - index;
            }
            // The count is clamped to the bytes after index and to zero: index 4 and length 10 on
            // a 6-byte buffer show two bytes, as 0A FF.
            return BitConverter.ToString(buffer, index, Math.Max(0, Math.Min(length, buffer.Length - index))).Replace('-', ' ');
        }

        protected string BufferToHex(Level level, WorkBuffer workBuffer)
        {
            return this.BufferToHex(level, workBuffer.Buffer, workBuffer.Index, workBuffer.Length);
        }

        // 停止下载时调用，等待协议自己的线程或取消等待
        protected abstract void OnStopDownload();
    }

    // 下载协议基类：TFileInfo 为项目的文件类型
    internal abstract class BaseProtocol<TFileInfo> : BaseProtocol where TFileInfo : BaseFileInfo
    {
        protected BaseProtocol(SerialPortChannel serialPortChannel)
            : base(serialPortChannel)
        {
        }

        protected BaseProjectInfo<TFileInfo> ProjectInfo { get; private set; }

        // 下载项目中选择的文件
        public bool StartDownload(BaseProjectInfo<TFileInfo> projectInfo, Action<DateTime, string, string, string> onUiLog, Action<string> onProgress)
        {
            this.ProjectInfo = projectInfo;
            // This same selected list sizes the progress and goes to OnDownloadFiles on the
            // download thread.
            List<TFileInfo> files = projectInfo.Files.FindAll(file => file.Selected);
            return this.StartDownload(files, () => this.OnDownloadFiles(files), onUiLog, onProgress);
        }

        protected abstract CValueMessage<bool> OnDownloadFiles(List<TFileInfo> files);
    }
}
