/*
 * Board runs one socat process that makes a pseudo-terminal, links it at PortName and runs
 * board.py on the other end with a mode, a store folder and a BOARD_FAIL value. The script's error
 * output is appended to the store path plus ".log". A test opens a DownloadClient on that link
 * through Start, polls the returned Download with WaitFinished, and then reads what the board kept
 * in its store through StoredFiles and Commands. Download collects each log line and the progress
 * messages the client reports once it has finished. Dispose kills socat and deletes the link, so a
 * Board has to outlive every Download started on it, which the using order in the tests gives.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarvaRo.Tests
{
    // Starts the stand-in board (stubs/board/board.py) on a pseudo-terminal made with socat, as
    // stubs/board/start does, and drives a DownloadClient against it as MainForm does.
    internal sealed class Board : IDisposable
    {
        /// <summary>
        /// The socat process holds both pseudo-terminals and the board script, and Dispose ends it.
        /// </summary>
        private readonly Process socat;

        // A port name under /dev/ttyUSB puts the board in the window's port list.
        public Board(string mode, string store, string fail = "", string portName = null)
        {
            // The test binary's folder sits five folders below the one that holds stubs, so the
            // script path is found relative to it.
            string board = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/board/board.py"));
            // A fresh temp path per board keeps two boards in one test, as in the two-port test,
            // from sharing a link.
            this.PortName = portName ?? Path.Combine(Path.GetTempPath(), "garvaro-tty-" + Guid.NewGuid().ToString("N"));
            this.Store = store;
            // exec makes the script take over the shell's process; the {2} placeholder puts the
            // log beside the store, so a store ".../board" logs to ".../board.log".
            string command = string.Format("exec python3 {0} {1} {2} 2>>{2}.log", board, mode, store);
            // Both ends are raw with echo off, so the protocol bytes pass unchanged in both
            // directions.
            var start = new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} \"SYSTEM:{1},pty,raw,echo=0\"", this.PortName, command)) { UseShellExecute = false };
            // The failure value reaches the script only as this environment variable; the default
            // empty string is passed as well.
            start.EnvironmentVariables["BOARD_FAIL"] = fail;
            this.socat = Process.Start(start);
            // Waits at most 50 × 100 ms = 5 s for socat to create the link; if it never appears,
            // the constructor still returns, and Open in Start then fails its assertion.
            for (int i = 0; i < 50 && !File.Exists(this.PortName); i++)
            {
                Thread.Sleep(100);
            }
        }

        public string PortName { get; private set; }

        public string Store { get; private set; }

        // True when no file descriptor of this process refers to the board's pseudo-terminal.
        public bool Released
        {
            get
            {
                // readlink gives the /dev/pts path behind the link; an empty result, as when the
                // link is gone, makes Released false rather than true.
                string terminal = Run("readlink", this.PortName).Trim();
                return terminal.Length > 0 && !Run("ls", "-l /proc/" + Process.GetCurrentProcess().Id + "/fd").Contains(terminal);
            }
        }

        /// <summary>
        /// Standard output is read to its end before WaitForExit, so a child that fills the pipe
        /// cannot leave both processes waiting on each other.
        /// </summary>
        private static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public byte[][] StoredFiles
        {
            // Sorted by file name so tests can compare the result with the project's inputs
            // position by position.
            get { return Directory.GetFiles(this.Store, "*.bin").OrderBy(name => name).Select(File.ReadAllBytes).ToArray(); }
        }

        public string Commands
        {
            get { return File.ReadAllText(Path.Combine(this.Store, "commands.txt")); }
        }

        public void Dispose()
        {
            if (!this.socat.HasExited)
            {
                this.socat.Kill();
            }
            // WaitForExit lets socat end before its link is deleted.
            this.socat.WaitForExit();
            File.Delete(this.PortName);
        }

        // Starts downloading the project's selected files through a DownloadClient on this board's port.
        public Download Start<TFileInfo>(BaseProjectInfo<TFileInfo> project, bool isUart = true) where TFileInfo : BaseFileInfo
        {
            // isUart is false only in the usb-mode test.
            var download = new Download(new DownloadClient { IsUart = isUart });
            Assert.True(download.Client.Open(this.PortName));
            // Both steps assert, so a port that cannot be opened or a download that will not start
            // fails the test here rather than in a later wait.
            Assert.True(download.Client.StartDownload(project, download.OnUiLog, download.OnProgress));
            return download;
        }
    }

    // A DownloadClient with what it reported to the window.
    internal sealed class Download : IDisposable
    {
        /// <summary>
        /// A concurrent queue, since the client may report while the test thread reads or prints
        /// the log.
        /// </summary>
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

        public Download(DownloadClient client)
        {
            this.Client = client;
        }

        public DownloadClient Client { get; private set; }

        public string EndMessage { get; private set; }

        public void OnUiLog(DateTime time, string channel, string level, string content)
        {
            // Entries read as level, a space, then content, the form the tests search for, such as
            // "错误 检查 Uboot 失败。".
            this.Log.Enqueue(level + " " + content);
        }

        public void OnProgress(string message)
        {
            // Only messages reported once the client counts as finished are kept, so EndMessage
            // holds the last of those.
            if (this.Client.IsFinished)
            {
                this.EndMessage = message;
            }
        }

        public Download WaitFinished(int seconds = 60)
        {
            // Polls every 100 ms, at most seconds × 10 times (600 for the default 60 s), and
            // returns without failing, leaving the verdict to the caller's assertions.
            for (int i = 0; i < seconds * 10 && !this.Client.IsFinished; i++)
            {
                Thread.Sleep(100);
            }
            return this;
        }

        public override string ToString()
        {
            return string.Join("\n", this.Log);
        }

        public void Dispose()
        {
            // Disposing the client is also how a test stops a download that is still running.
            this.Client.Dispose();
        }
    }
}
