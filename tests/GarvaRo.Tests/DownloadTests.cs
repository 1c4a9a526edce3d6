/*
 * DownloadTests builds projects from random image files in the test folder and starts a Board in
 * uart, usb or uboot mode for each. It then lets a DownloadClient run to its end and checks
 * success or failure, Progress, the log, the end message and the files the board stored against
 * the inputs. Faults come either from the board, chosen by the third Board argument, or from the
 * test itself, which locks an image file or shortens the response timeout in Settings. Each Board
 * gets its own store folder under Folder, so boards used in one test never share files.
 */
using System;
using System.IO;
using System.Linq;
using GarvaRo.Properties;
using Xunit;

namespace GarvaRo.Tests
{
    // Every download job against the stand-in board, driven through DownloadClient as MainForm does.
    public class DownloadTests : TestFolder
    {
        /// <summary>
        /// A fixed seed gives the same image bytes on every run, so a failure can be repeated.
        /// </summary>
        private readonly Random random = new Random(5);

        private string WriteImage(string name, int length)
        {
            byte[] data = new byte[length];
            this.random.NextBytes(data);
            data[0] = 0x7E;
            data[1] = 0x7C;
            string fileName = Path.Combine(this.Folder, name);
            File.WriteAllBytes(fileName, data);
            return fileName;
        }

        private UartProjectInfo UartProject(string medium = "NOR")
        {
            var project = new UartProjectInfo { Name = "uart" };
            // Image sizes are 5000, 9000 and 20000 bytes; only the SDL file carries a medium and
            // only the IMG file an id, and the usb test looks for both of them in the board's log.
            project.Files.Add(new UartFileInfo { Selected = true, FileType = "PDL", FullFileName = this.WriteImage("pdl.bin", 5000), StartAddress = "0x00100000" });
            project.Files.Add(new UartFileInfo { Selected = true, FileType = "SDL", FullFileName = this.WriteImage("sdl.bin", 9000), StartAddress = "0x80000000", MediumType = medium });
            project.Files.Add(new UartFileInfo { Selected = true, FileType = "IMG", FileId = 5, FullFileName = this.WriteImage("rootfs.img", 20000), StartAddress = "0x0" });
            project.RefreshFileLengths();
            return project;
        }

        private static TProject TftpProject<TProject, TFileInfo>(TProject project, params TFileInfo[] files)
            where TProject : BaseProjectInfo<TFileInfo>
            where TFileInfo : BaseTftpFileInfo
        {
            project.Files.AddRange(files);
            project.RefreshFileLengths();
            return project;
        }

        /// <summary>
        /// Inputs follows the project's file order while StoredFiles is sorted by name, so the
        /// equality checks hold only while the board's file names sort in project order.
        /// </summary>
        private byte[][] Inputs<TFileInfo>(BaseProjectInfo<TFileInfo> project) where TFileInfo : BaseFileInfo
        {
            return project.Files.Select(file => File.ReadAllBytes(file.FullFileName)).ToArray();
        }

        [Fact]
        public void UartDownloadsPdlSdlAndImg()
        {
            UartProjectInfo project = this.UartProject();
            using (var board = new Board("uart", this.Folder + "/board"))
            using (Download download = board.Start(project).WaitFinished())
            {
                Assert.True(download.Client.IsSuccess, download.ToString());
                // A finished UART download is expected to leave Progress at 10000; the TFTP cases
                // expect the same value.
                Assert.Equal(10000, download.Client.Progress);
                Assert.Equal(this.Inputs(project), board.StoredFiles);
            }
        }

        [Fact]
        public void UsbDownloadSendsTheSdlMedium()
        {
            UartProjectInfo project = this.UartProject("EMMC");
            using (var board = new Board("usb", this.Folder + "/board"))
            using (Download download = board.Start(project, false).WaitFinished())
            {
                Assert.True(download.Client.IsSuccess, download.ToString());
                Assert.Equal(this.Inputs(project), board.StoredFiles);
                // The board script's error output lands in store + ".log" through Board's
                // redirect; the test expects it to name id 5, set on the IMG file, together with
                // EMMC, the medium set on the SDL file.
                Assert.Contains("id 5 on EMMC", File.ReadAllText(board.Store + ".log"));
            }
        }

        [Fact]
        public void UartDownloadsToTwoPortsAtOnce()
        {
            UartProjectInfo project = this.UartProject();
            // Both downloads are started before either is waited on, so they run at the same time
            // on separate pseudo-terminals from one shared project object.
            using (var board1 = new Board("uart", this.Folder + "/board1"))
            using (var board2 = new Board("uart", this.Folder + "/board2"))
            using (Download download1 = board1.Start(project))
            using (Download download2 = board2.Start(project))
            {
                Assert.True(download1.WaitFinished().Client.IsSuccess, download1.ToString());
                Assert.True(download2.WaitFinished().Client.IsSuccess, download2.ToString());
                Assert.Equal(this.Inputs(project), board1.StoredFiles);
                Assert.Equal(this.Inputs(project), board2.StoredFiles);
            }
        }

        private void DownloadByTftp<TFileInfo>(BaseProjectInfo<TFileInfo> project, int[] storedLengths) where TFileInfo : BaseTftpFileInfo
        {
            // The store folder is named after the file-info type, so the three calls in one test
            // each get their own board folder and commands file.
            using (var board = new Board("uboot", this.Folder + "/" + typeof(TFileInfo).Name))
            using (Download download = board.Start(project).WaitFinished())
            {
                Assert.True(download.Client.IsSuccess, download.ToString());
                Assert.Equal(10000, download.Client.Progress);
                byte[][] inputs = this.Inputs(project);
                byte[][] stored = board.StoredFiles;
                // Lengths are compared as joined strings so a mismatch shows every stored length
                // at once, such as "1024 512" for the eMMC case.
                Assert.Equal(string.Join(" ", storedLengths), string.Join(" ", stored.Select(data => data.Length)));
                // Only the first input-length bytes of each stored file are compared, since a
                // stored file may be longer than its image: the 1000-byte eMMC image is stored as
                // 1024 bytes, and its last 24 bytes are not checked.
                Assert.Equal(inputs, stored.Select((data, i) => data.Take(inputs[i].Length).ToArray()));
                Assert.Contains("setenv serverip 127.0.0.1", board.Commands);
                Assert.EndsWith("reset\n", board.Commands);
            }
        }

        [Fact]
        public void TftpDownloadsToNorNandAndEmmc()
        {
            this.DownloadByTftp(TftpProject(new TftpNorProjectInfo(),
                new TftpNorFileInfo { Selected = true, FullFileName = this.WriteImage("nor1.img", 3000), StartAddress = "0x82000000", Address = "0x0" },
                new TftpNorFileInfo { Selected = true, FullFileName = this.WriteImage("nor2.img", 1500), StartAddress = "0x83000000", Address = "0x100000" }),
                new[] { 3000, 1500 });
            this.DownloadByTftp(TftpProject(new TftpNandProjectInfo(),
                new TftpNandFileInfo { Selected = true, FullFileName = this.WriteImage("nand1.img", 2048), StartAddress = "0x82000000", Address = "0x0" },
                new TftpNandFileInfo { Selected = true, FullFileName = this.WriteImage("nand2.img", 700), StartAddress = "0x83000000", Address = "0x20000" }),
                new[] { 2048, 700 });
            // For eMMC the expected lengths are rounded up to whole 512-byte blocks (1000 becomes
            // 1024, 512 stays 512), while the NOR and NAND cases expect their images' own lengths.
            this.DownloadByTftp(TftpProject(new TftpEmmcProjectInfo(),
                new TftpEmmcFileInfo { Selected = true, FullFileName = this.WriteImage("emmc1.img", 1000), StartAddress = "0x82000000", Address = "0x0" },
                new TftpEmmcFileInfo { Selected = true, FullFileName = this.WriteImage("emmc2.img", 512), StartAddress = "0x83000000", Address = "0x800" }),
                new[] { 1024, 512 });
        }

        [Fact]
        public void StoppingADownloadCancelsItAndReleasesThePort()
        {
            // With "handshake" passed to the board, the test expects the download to be still
            // unfinished after 2 s and the pseudo-terminal to be still held by this process.
            using (var board = new Board("uart", this.Folder + "/board", "handshake"))
            {
                // Not in a using, so the test can dispose it at the moment it wants the stop.
                Download download = board.Start(this.UartProject());
                Assert.False(download.WaitFinished(2).Client.IsFinished);
                Assert.False(board.Released);

                download.Dispose();

                // Right after Dispose returns, with no wait, the client must already be cancelled,
                // finished and not downloading, and the port must be released.
                Assert.True(download.Client.IsCancel && download.Client.IsFinished && !download.Client.Downloading);
                Assert.True(board.Released);
            }
        }

        [Fact]
        public void ABoardThatFailsAStepFailsTheDownload()
        {
            // Three boards, each with its own store folder and failure value, check three ways a
            // failure is reported: "continue" through a log line naming the file, "complete" and
            // "nand write" through the end message.
            using (var board = new Board("uart", this.Folder + "/board1", "continue"))
            using (Download download = board.Start(this.UartProject()).WaitFinished())
            {
                Assert.True(download.Client.IsFail, download.ToString());
                // The expected entry starts with the level text, since OnUiLog stores the level, a
                // space, then the content.
                Assert.Contains("错误 下载“" + Path.Combine(this.Folder, "pdl.bin") + "”失败。", download.Log);
            }
            using (var board = new Board("uart", this.Folder + "/board3", "complete"))
            using (Download download = board.Start(this.UartProject()).WaitFinished())
            {
                Assert.True(download.Client.IsFail, download.ToString());
                Assert.Equal("不支持的 flash 类型。", download.EndMessage);
            }
            TftpNandProjectInfo project = TftpProject(new TftpNandProjectInfo(),
                new TftpNandFileInfo { Selected = true, FullFileName = this.WriteImage("nand.img", 1000), StartAddress = "0x82000000", Address = "0x0" });
            using (var board = new Board("uboot", this.Folder + "/board2", "nand write"))
            using (Download download = board.Start(project).WaitFinished())
            {
                Assert.True(download.Client.IsFail, download.ToString());
                Assert.Equal("写 NAND Flash 数据失败。", download.EndMessage);
            }
        }

        [Fact]
        public void AnImageThatCannotBeOpenedFailsTheTftpDownload()
        {
            TftpNorProjectInfo project = TftpProject(new TftpNorProjectInfo(),
                new TftpNorFileInfo { Selected = true, FullFileName = this.WriteImage("nor.img", 1000), StartAddress = "0x82000000", Address = "0x0" });
            // The image is held open with FileShare.None for the whole download, so the client's
            // own open of it fails; the wait is cut to 10 s because a quick failure is expected.
            using (new FileStream(project.Files[0].FullFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            using (var board = new Board("uboot", this.Folder + "/board"))
            using (Download download = board.Start(project).WaitFinished(10))
            {
                Assert.True(download.Client.IsFail, download.ToString());
            }
        }

        [Fact]
        public void NoUbootFailsWithinTheTryCounts()
        {
            // Settings.Default is one shared object, so the shortened BoardResponseTimeout is put
            // back in finally even when an assertion throws.
            Settings settings = Settings.Default;
            int timeout = settings.BoardResponseTimeout;
            // With 500 ms per board response, the failure is expected to come within the 10 s wait
            // below.
            settings.BoardResponseTimeout = 500;
            try
            {
                TftpNorProjectInfo project = TftpProject(new TftpNorProjectInfo(),
                    new TftpNorFileInfo { Selected = true, FullFileName = this.WriteImage("nor.img", 100), StartAddress = "0x82000000", Address = "0x0" });
                using (var board = new Board("uboot", this.Folder + "/board", "autoboot"))
                using (Download download = board.Start(project).WaitFinished(10))
                {
                    Assert.True(download.Client.IsFail, download.ToString());
                    // The "autoboot" failure value on the board is expected to end with the Uboot
                    // check failing and this line in the log.
                    Assert.Contains("错误 检查 Uboot 失败。", download.Log);
                }
            }
            finally
            {
                settings.BoardResponseTimeout = timeout;
            }
        }
    }
}
