/*
 * Drives a U-Boot board over a serial console to load files through a TFTP server on this PC and
 * check each one with CRC32. OnDownloadFiles opens a TftpServerChannel and calls DownloadFiles,
 * which checks and starts U-Boot and sets the board's network variables. For each file it fills
 * board memory, arms the TFTP server, sends tftpboot, waits for the transfer and compares the
 * board's CRC32 with a local one, then runs a flash step; a reset follows the last file. Each step
 * writes a command through WriteRequest and waits for a prompt in ReadResponse, and each step runs
 * only while Downloading is true, so a stop ends the chain early.
 */
namespace GarvaRo {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;

    using SystemCore;
    using SystemWin;
    using System.Threading;

    using SystemCrc;

    internal class TftpProtocol<TFileInfo>
        : BaseProtocol<TFileInfo>
        where TFileInfo : BaseTftpFileInfo {
        /// <summary>
        /// Every command ends with a carriage return followed by a space.
        /// DownloadFileWaitConnection also sends this text on its own when no TFTP connection
        /// arrives in time.
        /// </summary>
        protected const string EndKey = "\r ";
        const string RequestStartUboot = " ";
        const string RequestSetPCIPAddress = "setenv serverip {0}" + EndKey;
        const string RequestSetBoardMacAddress = "setenv ethaddr {0}" + EndKey;
        const string RequestSetBoardIPAddress = "setenv ipaddr {0}" + EndKey;
        const string RequestSetBoardSubnetMask = "setenv netmask {0}" + EndKey;
        const string RequestSetBoardGateway = "setenv gatewayip {0}" + EndKey;
        /// <summary>
        /// The arguments are the truncated hex DDR address from GetDdrAddress, then the fill byte
        /// and the byte count in uppercase hex. For example, address 80000000, byte 0xFF and length
        /// 4096 give "mw.b 0x80000000 0xFF 0x1000".
        /// </summary>
        const string RequestFillMemory = "mw.b 0x{0} 0x{1:X} 0x{2:X}" + EndKey;
        /// <summary>
        /// The arguments are the load address, the PC address and the bare file name. The board
        /// requests this name from the TFTP server, whose request handler rejects any other name.
        /// </summary>
        const string RequestSetFileName = "tftpboot {0} {1}:{2}" + EndKey;
        const string RequestCheckCrc32 = "crc32 {0} {1:X}" + EndKey;
        const string ResponseCheckCrc32 = "CRC32 for {0} ... {1:X} ==> {2:X}";
        /// <summary>
        /// DownloadCheckCrc splits the board's crc32 output on this marker and parses the text
        /// after it as the board's checksum.
        /// </summary>
        const string KeywrodCrc32 = "==>";
        const string RequestReset = "reset" + EndKey;
        /// <summary>
        /// This is the default prompt that ReadResponse waits for before it treats a command as
        /// answered.
        /// </summary>
        const string ResponseAck = "uboot#";
        /// <summary>
        /// DownloadWriteFlash waits for this marker BoardWriteFlashProgressCount times before it
        /// waits for the final prompt.
        /// </summary>
        const string ResponseWriteFlashProgress = "$";

        readonly int MaxResponseBufferLength = 0;
        readonly int BoardResponseTimeout = 0;
        /// <summary>
        /// These are fixed progress amounts for board-level steps. The Percent constants below are
        /// shares of each file's progress instead, converted by GetFileProgress.
        /// </summary>
        const uint CheckUbootProgress = 300;
        const uint StartUbootProgress = 100;
        const uint OneBoardInfoProgress = 100;

        const uint BoardInfoProgress = 500;
        const uint FillMemoryProgressPercent = 5;
        const uint SetFileNameProgressPercent = 5;
        const uint DownloadProgressPercent = 25;
        const uint CheckCrcProgressPercent = 10;

        protected const uint DetectFlashProgressPercent = 5;
        protected const uint EraseFlashProgressPercent = 20;
        protected const uint WriteFlashProgressPercent = 30;
        const uint ResetProgress = 100;

        TftpServerChannel tftpServerChannel = null;
        protected string LastMessage { get; set; } = string.Empty;

        public TftpProtocol(SerialPortChannel serialPortChannel)
            : base(serialPortChannel) {
            // The read buffer is clamped to 16..32768 characters: a setting of 100000 gives 32768
            // and a setting of 0 gives 16. The timeout is at least one millisecond.
            this.MaxResponseBufferLength = Math.Max(16, (int)Settings.SerialPortMaxBufferLength);
            this.MaxResponseBufferLength = Math.Min(this.MaxResponseBufferLength, 32 * 1024);

            this.BoardResponseTimeout = Math.Max(1, Settings.BoardResponseTimeout);
        }

        public override string Name => Settings.BoardIPAddress;

        /// <summary>
        /// Scales a step's percent by the file's share of TotalFileLength. A file that is half of
        /// TotalFileLength with progressPercent 10 gives 9000 * 0.5 * 10 / 100 = 450. The
        /// arithmetic is done in double, so large lengths do not overflow before the cast.
        /// </summary>
        protected uint GetFileProgress(UInt64 fileLength, uint progressPercent) {
            return (uint)(9000d * fileLength * progressPercent / (this.TotalFileLength * 100d));
        }

        /// <summary>
        /// Renders the address as uppercase hex with no prefix and keeps only the last
        /// StartAddressLength * 2 digits. With a length of 4, 0x180000000 becomes 80000000. Shorter
        /// values are not padded.
        /// </summary>
        protected string GetDdrAddress(UInt64 ddrAddress) {
            string value = string.Format("{0:X}", ddrAddress);

            int validLength = ProjectInfo.StartAddressLength * 2;
            if (value.Length > validLength) {
                value = value.Substring(value.Length - validLength, validLength);
            }

            return value;
        }

        /// <summary>
        /// Returns false only when the serial write fails; nothing is read here.
        /// </summary>
        protected bool WriteRequest(string requestName, string command) {
            CLog.Trace("Start writing \"{0}\": \"{1}\".", requestName, command);
            if (!this.SerialPortChannel.Write(command)) {
                CLog.Error("Write \"{0}\" failed: \"{1}\".", requestName, command);
                return false;
            }

            CLog.Info("Writed \"{0}\": \"{1}\".", requestName, command);
            return true;
        }

        /// <summary>
        /// Polls until the expected text arrives, BoardResponseTimeout elapses or Downloading turns
        /// false, sleeping ReadWriteInterval between reads. Returns null on timeout or stop;
        /// otherwise it returns the text read.
        /// </summary>
        protected string ReadResponse(string responseName, uint progress, string responseAck = ResponseAck, string responseNack = "") {
            CLog.Trace("Start reading \"{0}\": \"{1}\".", responseName, responseAck);

            string responseText = null;
            int readWriteInterval = Math.Max(1, Settings.ReadWriteInterval);
            uint onceProgress = (uint)(Settings.ReadWriteTimeout * progress / (this.BoardResponseTimeout + readWriteInterval));
            var timeout = DateTime.Now.AddMilliseconds(this.BoardResponseTimeout);
            while (this.Downloading && DateTime.Now < timeout) {
                // Without a nack, the channel reads up to the ack, and any non-null result ends
                // the wait. With a nack, characters are gathered across polls until either the ack
                // or the nack appears.
                if (CObject.IsNullOrEmpty(responseNack)) {
                    responseText = this.SerialPortChannel.ReadTo(responseAck);
                }
                else {
                    char[] recvs = this.SerialPortChannel.ReadChar(this.MaxResponseBufferLength);
                    if (recvs != null) {
                        responseText = (responseText ?? string.Empty) + CArray.Join(recvs, "");
                    }
                }

                // Progress is added in onceProgress slices during the wait, and the remainder is
                // added after the loop. So the step always contributes its full amount, whether it
                // succeeded, timed out or was stopped.
                if (progress >= onceProgress && onceProgress > 0) {
                    this.AddDownloadedProgress(onceProgress);
                    progress -= onceProgress;
                }

                if (CObject.IsNullOrEmpty(responseNack) && responseText != null || !CObject.IsNullOrEmpty(responseNack) && !CObject.IsNullOrEmpty(responseText) && (responseText.Contains(responseAck) || responseText.Contains(responseNack))) {
                    break;
                }

                Thread.Sleep(readWriteInterval);
            }

            if (progress > 0) {
                this.AddDownloadedProgress(progress);
            }

            if (responseText == null) {
                CLog.Error("Read \"{0}\" data timeout for \"{1}\".", responseName, CObject.IsNullOrEmpty(responseNack) ? responseAck : responseAck + "/" + responseNack);
            }
            else {
                // When reading up to the ack, the ack is appended only to the logged text, not to
                // the returned value.
                CLog.Info("Read \"{0}\" data: \"{1}\".", responseName, responseText + (CObject.IsNullOrEmpty(responseNack) ? responseAck : string.Empty));
            }

            return responseText;
        }

        /// <summary>
        /// Succeeds when the write succeeds and any response arrives; the response content is not
        /// inspected.
        /// </summary>
        protected bool DownloadProcessBool(string requestName, string command, uint progress, string responseAck = ResponseAck, string responseNack = "") {
            return WriteRequest(requestName, command) && ReadResponse(requestName, progress, responseAck, responseNack) != null;
        }
        protected string DownloadProcessString(string requestName, string command, uint progress, string responseAck = ResponseAck, string responseNack = "") {
            if (!WriteRequest(requestName, command)) {
                return null;
            }

            return ReadResponse(requestName, progress, responseAck, responseNack);
        }

        /// <summary>
        /// Sends nothing and only waits for the text set in BoardRequestCheckUboot; an empty
        /// setting skips the check. The wait is passed to DownloadProcess with ResponseTryCount.
        /// After a failed attempt, progress is set to zero, so later attempts add no further
        /// progress.
        /// </summary>
        bool DownloadCheckUboot() {
            if (string.IsNullOrEmpty(Settings.BoardRequestCheckUboot)) {
                return true;
            }

            uint progress = CheckUbootProgress;
            if (this.DownloadProcess(() => {
                if (this.ReadResponse("CheckUboot", progress, Settings.BoardRequestCheckUboot) != null) {
                    this.UiLog("提示", "检查 Uboot 成功。");
                    return true;
                }

                progress = 0;
                return false;
            }, ResponseTryCount)) {
                return true;
            }

            // Errors are reported only while Downloading is still true, so a user stop is not
            // logged as a failure.
            if (this.Downloading) {
                this.UiLog("错误", "检查 Uboot 失败。");
            }

            return false;
        }

        bool DownloadStartUboot() {
            if (this.DownloadProcessBool("StartUboot", RequestStartUboot, StartUbootProgress)) {
                this.UiLog("提示", "启动 Uboot 成功。");
                return true;
            }

            if (this.Downloading) {
                this.UiLog("错误", "启动 Uboot 失败。");
            }

            return false;
        }

        /// <summary>
        /// Strips spaces, so a value typed as "00:11: 22" reaches the board as a single argument.
        /// </summary>
        static string GetValidAddress(string address) {
            return address.Replace(" ", string.Empty);
        }

        bool DownloadSetAddress(string requestName, string command, string address) {
            // Every address command uses StartUbootProgress as its progress amount.
            return this.DownloadProcessBool(requestName, string.Format(command, GetValidAddress(address)), StartUbootProgress);
        }
        bool DownloadSetPCIPAddress(string pcIPAddress) {
            return this.DownloadSetAddress("SetPCIPAddress", RequestSetPCIPAddress, pcIPAddress);
        }
        bool DownloadSetBoardMacAddress() {
            return this.DownloadSetAddress("SetBoardMacAddress", RequestSetBoardMacAddress, Settings.BoardMacAddress);
        }
        bool DownloadSetBoardIPAddress() {
            return this.DownloadSetAddress("SetBoardIPAddress", RequestSetBoardIPAddress, Settings.BoardIPAddress);
        }
        bool DownloadSetBoardSubnetMask() {
            return this.DownloadSetAddress("SetBoardSubnetMask", RequestSetBoardSubnetMask, Settings.BoardSubnetMask);
        }
        bool DownloadSetBoardGateway() {
            return this.DownloadSetAddress("SetBoardGateway", RequestSetBoardGateway, Settings.BoardGateway);
        }

        /// <summary>
        /// Sends serverip, ethaddr, ipaddr, netmask and gatewayip in that order. It stops at the
        /// first failure or as soon as Downloading turns false.
        /// </summary>
        bool DownloadSetBoardInfo(string pcIPAddress) {
            this.UiLog("消息", "开始设置 Board 信息……");

            bool result = Downloading ? this.DownloadSetPCIPAddress(pcIPAddress) : false;
            if (Downloading && result) {
                result = this.DownloadSetBoardMacAddress();
            }
            if (Downloading && result) {
                result = this.DownloadSetBoardIPAddress();
            }
            if (Downloading && result) {
                result = this.DownloadSetBoardSubnetMask();
            }
            if (Downloading && result) {
                result = this.DownloadSetBoardGateway();
            }

            if (result) {
                this.UiLog("提示", "设置 Board 信息成功。");
            } else if (this.Downloading) {
                this.UiLog("错误", "设置 Board 信息失败。");
            }

            return result;
        }

        bool DownloadFillMemory(UInt64 ddrAddress, Byte data, UInt64 fileLength, uint progressPercent) {
            return DownloadProcessBool("FillMemory", string.Format(RequestFillMemory, this.GetDdrAddress(ddrAddress), data, fileLength), this.GetFileProgress(fileLength, progressPercent));
        }

        bool WriteRequestForSetFileName(string pcIPAddress, string fileName, UInt64 ddrAddress) {
            return WriteRequest("SetFileName", string.Format(RequestSetFileName, this.GetDdrAddress(ddrAddress), pcIPAddress, fileName));
        }
        bool ReadResponseForSetFileName(UInt64 fileLength, uint progressPercent) {
            return this.ReadResponse("SetFileName", this.GetFileProgress(fileLength, progressPercent)) != null;
        }

        bool DownloadFileWaitConnection() {
            if (tftpServerChannel.WaitConnection(BoardResponseTimeout)) {
                return true;
            }

            return WriteRequest("EndKey", EndKey);
        }

        bool DownloadFileWaitDownload(string fileName, UInt64 fileLength) {
            return tftpServerChannel.WaitDownload();
        }

        /// <summary>
        /// Reads the whole file into one buffer and computes a standard CRC32, taking the last four
        /// hash bytes as a big-endian value. Returns 0 when the file cannot be opened or read, and
        /// DownloadCheckCrc treats 0 as failure.
        /// </summary>
        uint GetFileCrc(string fileName, UInt64 fileLength) {
            using (FileReader fileReader = new FileReader()) {
                if (!fileReader.Open(fileName)) {
                    this.UiLog("错误", "打开“" + fileName + "”失败。");
                    return 0u;
                }

                WorkBuffer fileBuffer = new WorkBuffer((uint)fileLength);
                if (fileReader.Read(fileBuffer, (int)fileLength) < 0) {
                    return 0u;
                }

                Crc crc = new Crc(CrcStdParams.StandartParameters[CrcAlgorithms.Crc32]);
                byte[] checks = crc.ComputeHash(fileBuffer.Buffer);

                return CEndian.FromBigEndianToUInt32(checks, checks.Length - 4);
            }
        }

        /// <summary>
        /// Asks the board for the CRC32 of fileLength bytes at the load address and compares it
        /// with the local file. For a response such as "CRC32 for 80000000 ... 80000FFF ==&gt;
        /// 1A2B3C4D", the second split part is " 1A2B3C4D", which is trimmed and parsed as
        /// 0x1A2B3C4D.
        /// </summary>
        bool DownloadCheckCrc(string fileName, UInt64 ddrAddress, UInt64 fileLength, uint progressPercent) {
            string responseText = this.DownloadProcessString("CheckCrc32", string.Format(RequestCheckCrc32, this.GetDdrAddress(ddrAddress), fileLength), GetFileProgress(fileLength, progressPercent));
            if (responseText == null) {
                return false;
            }

            uint fileCrc = this.GetFileCrc(fileName, fileLength);
            if (fileCrc < 1) {
                return false;
            }

            string[] responses = responseText.Split(new string[] { KeywrodCrc32 }, StringSplitOptions.RemoveEmptyEntries);
            if (responses == null || responses.Length < 2) {
                return false;
            }

            uint responseCrc = 0;
            // A value that is not hex, or does not fit in 32 bits, is logged and the check fails
            // instead of throwing.
            try {
                responseCrc = Convert.ToUInt32(responses[1].Trim(), 16);
            }
            catch (Exception exp) {
                CLog.Error("Read invalid CRC32 data \"{0}\" for {1}.", exp, responses[1].Trim(), fileName);
                return false;
            }

            if (fileCrc == responseCrc) {
                CLog.Info("Checked CRC(0x{0:X}) for {1}.", responseCrc, fileName);
                return true;
            }

            CLog.Error("The file CRC(0x{0:X}) is not equal response CRC(0x{1:X}) for {2}.", fileCrc, responseCrc, fileName);
            return false;
        }

        protected bool DownloadDetectFlash(string requestName, string command, UInt64 fileLength) {
            bool result = DownloadProcessBool(requestName, command, GetFileProgress(fileLength, DetectFlashProgressPercent));
            if (!result) {
                UiLog("错误", "不支持的 flash device 类型。");
            }

            return result;
        }
        protected bool DownloadEraseFlash(string requestName, string command, UInt64 fileLength) {
            return DownloadProcessBool(requestName, command, GetFileProgress(fileLength, EraseFlashProgressPercent));
        }
        /// <summary>
        /// Splits WriteFlashProgressPercent evenly over the progress markers plus the final prompt.
        /// With two markers, each read gets 30 / 3 = 10 percent. Integer division drops the
        /// remainder, so three markers give 7 each.
        /// </summary>
        protected bool DownloadWriteFlash(string requestName, string command, UInt64 fileLength) {
            if (!WriteRequest(requestName, command)) {
                return false;
            }

            int progressCount = Math.Max(0, Settings.BoardWriteFlashProgressCount);
            uint progress = this.GetFileProgress(fileLength, WriteFlashProgressPercent / (uint)(progressCount + 1));
            for (int i = 0; i < progressCount; i++) {
                if (this.ReadResponse(requestName, progress, ResponseWriteFlashProgress) == null) {
                    return false;
                }
            }

            return this.ReadResponse(requestName, progress) != null;
        }
        /// <summary>
        /// A virtual hook that runs after a file passes its CRC check. This base version succeeds
        /// without sending anything.
        /// </summary>
        protected virtual bool DownloadFlash(TFileInfo fileInfo) {
            return true;
        }
        bool DownloadReset() {
            if (DownloadProcessBool("Reset", RequestReset, ResetProgress)) {
                this.UiLog("提示", "重置成功。");
                return true;
            }

            if (this.Downloading) {
                this.UiLog("错误", "重置失败。");
            }

            return false;
        }

        /// <summary>
        /// Loops until the board's CRC matches the local file or Downloading turns false. Each pass
        /// fills memory, then arms the TFTP server before sending tftpboot so the board's request
        /// finds it ready. It then waits for the connection and the transfer, and finally reads the
        /// prompt.
        /// </summary>
        bool DownloadFile(string pcIPAddress, TFileInfo fileInfo) {
            bool result = false;
            uint fillMemoryProgressPercent = FillMemoryProgressPercent;
            uint downloadProgressPercent = DownloadProgressPercent;
            uint setFileNameProgressPercent = SetFileNameProgressPercent;
            uint checkCrcProgressPercent = CheckCrcProgressPercent;

            Action<uint> onAddDownloadedProgress = this.AddDownloadedProgress;
            this.UiLog("消息", "开始下载“" + fileInfo.FullFileName + "”……");
            while (Downloading) {
                result = this.Downloading ? this.DownloadFillMemory(fileInfo.StartAddressValue, fileInfo.FillMemoryValue, fileInfo.FileLength, fillMemoryProgressPercent) : false;
                if (Downloading && result) {
                    // This call only arms the server with the file name and the progress callback.
                    // The transfer itself starts when the board acts on the tftpboot command sent
                    // next.
                    result = tftpServerChannel.Download(fileInfo.FullFileName, onAddDownloadedProgress, this.GetFileProgress(fileInfo.FileLength, downloadProgressPercent));
                }
                if (Downloading && result) {
                    result = this.WriteRequestForSetFileName(pcIPAddress, Path.GetFileName(fileInfo.FullFileName), fileInfo.StartAddressValue);
                }
                if (Downloading && result) {
                    // If no connection arrives in time, EndKey is sent, and the step still
                    // succeeds when that write does. So the wait for the transfer follows either
                    // way.
                    result = this.DownloadFileWaitConnection();
                }
                if (Downloading && result) {
                    result = DownloadFileWaitDownload(fileInfo.FullFileName, fileInfo.FileLength);
                }
                if (Downloading && result) {
                    result = this.ReadResponseForSetFileName(fileInfo.FileLength, setFileNameProgressPercent);
                }
                if (!(Downloading && result)) {
                    break;
                }

                result = this.DownloadCheckCrc(fileInfo.FullFileName, fileInfo.StartAddressValue, fileInfo.FileLength, checkCrcProgressPercent);
                if (result) {
                    break;
                }

                // On a CRC mismatch, the pass repeats with all progress shares and the TFTP
                // progress callback cleared. Retries therefore add no progress beyond the amount
                // planned for the file.
                fillMemoryProgressPercent = 0;
                setFileNameProgressPercent = 0;
                downloadProgressPercent = 0;
                checkCrcProgressPercent = 0;

                onAddDownloadedProgress = null;
            }

            if (Downloading && result) {
                result = this.DownloadFlash(fileInfo);
            }

            if (result) {
                this.UiLog("提示", "下载“" + fileInfo.FullFileName + "”成功。");
            }
            else if (Downloading) {
                this.UiLog("错误", "下载“" + fileInfo.FullFileName + "”失败。");
            }
            return result;
        }

        /// <summary>
        /// Chains the U-Boot check, U-Boot start, board settings, every file and the reset. Each
        /// stage runs only while Downloading is true and the previous stage succeeded.
        /// </summary>
        bool DownloadFiles(string pcIPAddress, List<TFileInfo> allFiles) {
            bool result = Downloading ? this.DownloadCheckUboot() : false;
            if (Downloading && result) {
                result = this.DownloadStartUboot();
            }
            if (Downloading && result) {
                result = this.DownloadSetBoardInfo(pcIPAddress);
            }

            // The loop body is empty: the iterator downloads allFiles[i] and advances i, and the
            // condition stops at the first failure. An empty list leaves result unchanged.
            for (int i = 0; Downloading && result && i < allFiles.Count; result = this.DownloadFile(pcIPAddress, allFiles[i]), ++i) {
            }

            if (Downloading && result) {
                result = this.DownloadReset();
            }

            return result;
        }

        /// <summary>
        /// Runs one full session. The address from CNetwork.GetHost(false) is used both to bind the
        /// TFTP server and as the board's serverip, and the server is disposed when the session
        /// ends.
        /// </summary>
        protected override CValueMessage<bool> OnDownloadFiles(List<TFileInfo> allFiles) {
            this.LastMessage = string.Empty;    // Notice: First.

            CValueMessage<bool> result = new CValueMessage<bool> {
                Value = false,
            };

            string pcIPAddress = CNetwork.GetHost(false);
            using (tftpServerChannel = new TftpServerChannel(pcIPAddress)) {
                if (tftpServerChannel.IsOpen) {
                    this.UiLog("消息", "启用串口：" + this.SerialPortChannel.PortName + "。");
                    result.Value = this.DownloadFiles(pcIPAddress, allFiles);
                } else {
                    this.UiLog("错误", "启动 TFTP 服务端失败。");
                }
            }
            // Cleared after the using block has disposed the channel, so OnStopDownload does not
            // cancel a disposed channel.
            tftpServerChannel = null;

            result.Message = this.LastMessage;  // Notice: Last.
            return result;
        }

        /// <summary>
        /// Cancel sets the server channel's events, which releases a thread blocked in
        /// WaitConnection or in the untimed WaitDownload; failures are only logged.
        /// </summary>
        protected override void OnStopDownload() {
            try {
                if (tftpServerChannel != null) {
                    tftpServerChannel.Cancel();
                }
            } catch (Exception exp) {
                CLog.Warning("Cancel tftpServerChannel failed.", exp);
            }
        }

        private string Test(string name, UInt64 length, uint progress) {
            if (length > 0) {
                for (UInt64 i = 0; this.Downloading && i < 100; i++) {
                    Thread.Sleep(1);
                    this.AddDownloadedProgress(progress / 100);
                }

                CLog.Trace("Downloaded {0} test file.", name);
            }
            else {
                Thread.Sleep(500);

                CLog.Trace("Read {0} test response.", name);
            }

            return "OK";
        }
    }
}
