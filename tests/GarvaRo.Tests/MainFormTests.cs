/*
 * Drives the main window as a user would: each test opens a MainForm, sets controls or calls its
 * private handlers by reflection, and asserts on grids, persisted Settings.Default values and the
 * message boxes that Run captures. Settings persist across windows, so several tests close one
 * form, call Settings.Default.Reload() and open a second to see what was kept. LoadConfig writes a
 * two-project UART config and loads it, giving tests a known file list. Dispose resets the
 * settings so that no test inherits another's channel, ports, address or baud rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarvaRo.Properties;
using Xunit;

namespace GarvaRo.Tests
{
    // The main window's own jobs, driven through its controls and handlers as a user would.
    public class MainFormTests : TestFolder
    {
        /// <summary>
        /// Reaches the form's non-public instance members (handlers, fields) that the tests invoke
        /// or read by name.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Tests write persisted settings through the form, so they must be restored before the
        /// next test opens a window.
        /// </summary>
        public override void Dispose()
        {
            // Reset runs before the base disposal.
            Settings.Default.Reset();
            base.Dispose();
        }

        /// <summary>
        /// Shows the window inside Run, so its start-up work runs under the same harness as the
        /// steps that follow.
        /// </summary>
        private static MainForm Open()
        {
            var form = new MainForm();
            Run(form.Show);
            return form;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // The search includes nested containers; Single throws if the name is absent or
            // appears twice, so a renamed control fails loudly.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static object Call(Form form, string name, params object[] arguments)
        {
            // GetMethod returns null for an unknown name, which throws here, and an overloaded
            // name makes it ambiguous; exceptions thrown by the handler arrive wrapped in
            // TargetInvocationException.
            return typeof(MainForm).GetMethod(name, Private).Invoke(form, arguments);
        }

        private static string[] FileNames(MainForm form)
        {
            // Reads the file-name cell of every grid row in display order, so tests can compare
            // whole lists.
            return Find<DataGridView>(form, "fileGridView").Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells["columnFileName"].Value).ToArray();
        }

        // Writes a config of two UART projects with existing files and loads it as the Load button does.
        private void LoadConfig(MainForm form)
        {
            // The braces are doubled because the template goes through string.Format: {0} is the
            // file path and {1} the file type; every row is selected, at address 0x0, on NAND.
            string row = "{{ \"Selected\": true, \"FullFileName\": \"{0}\", \"StartAddress\": \"0x0\", \"FileType\": \"{1}\", \"FileId\": 1, \"MediumType\": \"NAND\" }}";
            string config = Path.Combine(this.Folder, "two.json");
            // Project 甲 gets PDL, SDL and IMG rows and 乙 one IMG row, all backed by real 10-byte
            // files, so lengths are valid; StartAddressLength 4 lets 0x0 pass the address check.
            File.WriteAllText(config, "{ \"UartProjects\": [ { \"Name\": \"甲\", \"StartAddressLength\": 4, \"Files\": [ "
                + string.Format(row, this.WriteFile("pdl.bin", 10), "PDL") + ", " + string.Format(row, this.WriteFile("sdl.bin", 10), "SDL") + ", "
                + string.Format(row, this.WriteFile("a.img", 10), "IMG") + " ] }, { \"Name\": \"乙\", \"StartAddressLength\": 4, \"Files\": [ "
                + string.Format(row, this.WriteFile("b.img", 10), "IMG") + " ] } ] }");
            // LoadProjectList reports success as a bool, which must be true for the rows to be
            // there.
            Run(() => Assert.True((bool)Call(form, "LoadProjectList", config)));
        }

        [Fact]
        public void ComesBackWithTheChannelAndTheTftpMediumChosenLast()
        {
            using (MainForm form = Open())
            {
                // Choosing TFTP and then NAND should switch the project box to the NAND project of
                // the default TFTP config.
                Run(() => Find<RadioButton>(form, "tftpRadioBox").Checked = true);
                Run(() => Find<RadioButton>(form, "nandFlashBox").Checked = true);
                Assert.Equal("TFTP NAND 示例项目", Find<ComboBox>(form, "projectNamesBox").Text);
                // UART is chosen last so that it is the channel the closing window saves.
                Run(() => Find<RadioButton>(form, "uartSerialPortRadioBox").Checked = true);
            }
            // Reload rereads the persisted values, so the second window sees only what the first
            // one saved.
            Settings.Default.Reload();
            using (MainForm form = Open())
            {
                Assert.True(Find<RadioButton>(form, "uartSerialPortRadioBox").Checked);
                Run(() => Find<RadioButton>(form, "tftpRadioBox").Checked = true);
                // Returning to TFTP brings back the NAND medium chosen before the restart.
                Assert.True(Find<RadioButton>(form, "nandFlashBox").Checked);
            }
        }

        [Fact]
        public void ShowsTheFilesOfTheProjectChosen()
        {
            using (MainForm form = Open())
            {
                this.LoadConfig(form);
                // Three rows: the first project, 甲, is shown after loading.
                Assert.Equal(3, FileNames(form).Length);

                Run(() => Find<ComboBox>(form, "projectNamesBox").SelectedIndex = 1);

                Assert.Equal(new[] { Path.Combine(this.Folder, "b.img") }, FileNames(form));
                // Choosing a project also records its name as the last UART project.
                Assert.Equal("乙", Settings.Default.LastSerialPortProjectName);
            }
        }

        [Fact]
        public void AddsARowThatBlocksTheDownloadUntilItIsDeleted()
        {
            using (MainForm form = Open())
            {
                this.LoadConfig(form);
                var grid = Find<DataGridView>(form, "fileGridView");

                ((Button)typeof(MainForm).GetField("addFileRowBox", Private).GetValue(form)).PerformClick();

                // Three loaded rows plus the new one.
                Assert.Equal(4, grid.Rows.Count);
                Assert.Equal(true, grid.Rows[3].Cells["columnSelected"].Value);
                // The new row has no file, so its length cell is painted red as invalid.
                Assert.Equal(Color.Red, grid.Rows[3].Cells["columnFileLength"].Style.ForeColor);
                // While that row is selected, the download button only warns and starts nothing.
                Assert.Equal(new[] { "警告: 选择的下载文件有错误的配置项目，请修正带有红色警告文字的项目。" }, Run(Find<Button>(form, "downloadBox").PerformClick));

                // A click on the operator column of row 3 is the delete action.
                var delete = new DataGridViewCellEventArgs(grid.Columns["columnOperator"].Index, 3);
                // The confirmation names the row's file, which is empty here; answering Yes
                // removes the row.
                Assert.Equal(new[] { "问题: 确定要删除文件“”？" }, Run(() => Call(form, "FileGridView_CellClick", grid, delete), DialogResult.Yes));
                Assert.Equal(3, grid.Rows.Count);
            }
        }

        [Fact]
        public void KeepsTheCheckedPortsForTheNextStart()
        {
            // A unique name keeps these port files from clashing with real devices or other runs.
            string name = "/dev/ttyUSB-garvaro-" + Guid.NewGuid().ToString("N");
            using (var first = new Board("uart", this.Folder, portName: name + "-1"))
            using (var second = new Board("uart", this.Folder, portName: name + "-2"))
            {
                string[] ports = { first.PortName, second.PortName };
                using (MainForm form = Open())
                {
                    var grid = Find<DataGridView>(form, "serialPortGridView");
                    // Toggles each row whose checked state differs from the wanted one, through
                    // the same handler a click on the check box uses, so only the two board ports
                    // end up checked.
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        if (ports.Contains(row.Cells["columnPortName"].Value) != (bool)row.Cells["columnPortSelected"].Value)
                        {
                            Call(form, "SerialPortGridView_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["columnPortSelected"].Index, row.Index));
                        }
                    }
                }
                Settings.Default.Reload();
                // The checked ports are stored joined by "|" in grid order.
                Assert.Equal(string.Join("|", ports), Settings.Default.LastSerialPortNames);
                using (MainForm form = Open())
                {
                    var checkedPorts = Find<DataGridView>(form, "serialPortGridView").Rows.Cast<DataGridViewRow>()
                        .Where(row => (bool)row.Cells["columnPortSelected"].Value).Select(row => row.Cells["columnPortName"].Value);
                    // After a restart exactly those ports come back checked, in the same order.
                    Assert.Equal(ports, checkedPorts);
                }
            }
        }

        // Presses 下载 and waits until the window is out of the downloading state; returns the boxes shown.
        private static List<string> Download(MainForm form)
        {
            // Polls up to 600 times at 100 ms, about 60 seconds, because settingBox is re-enabled
            // when the download ends; DoEvents lets the UI thread process progress while the test
            // waits.
            return Run(() =>
            {
                Find<Button>(form, "downloadBox").PerformClick();
                for (int i = 0; i < 600 && !Find<Button>(form, "settingBox").Enabled; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            });
        }

        [Fact]
        public void DownloadsToSeveralPortsNamesThoseThatFailAndReleasesThoseOpened()
        {
            string name = "/dev/ttyUSB-garvaro-" + Guid.NewGuid().ToString("N");
            using (var good = new Board("uart", this.Folder + "/good", portName: name + "-1"))
            using (var failing = new Board("uart", this.Folder + "/failing", "continue", name + "-2"))
            {
                // Presetting the last ports makes the new window check both boards at start-up.
                Settings.Default.LastSerialPortNames = good.PortName + "|" + failing.PortName;
                using (MainForm form = Open())
                {
                    this.LoadConfig(form);
                    // Only the failing board is reported; the good port's download gives no box.
                    Assert.Equal(new[] { "错误: “" + failing.PortName + "”下载失败。" }, Download(form));
                }

                // A file that is not a terminal is listed as a port but does not open.
                File.WriteAllBytes(name + "-3", new byte[0]);
                // The try/finally removes the stray port file even when an assertion fails.
                try
                {
                    Settings.Default.LastSerialPortNames = good.PortName + "|" + name + "-3";
                    using (MainForm form = Open())
                    {
                        this.LoadConfig(form);
                        // A port that cannot be opened is reported by name.
                        Assert.Equal(new[] { "错误: 打开串口 “" + name + "-3” 失败。" }, Download(form));
                        // The port that did open is still let go after the other one fails.
                        Assert.True(good.Released);
                    }
                }
                finally
                {
                    File.Delete(name + "-3");
                }
            }
        }

        [Fact]
        public void SavesOnlyAValidBoardAddress()
        {
            using (MainForm form = Open())
            {
                Run(() => Find<RadioButton>(form, "tftpRadioBox").Checked = true);
                var address = Find<Control>(form, "boardIPAddressBox");
                var save = Find<Button>(form, "saveBoardInfoBox");

                // 777 is out of the 0–255 octet range, so saving is refused.
                address.Text = "192.168.1.777";
                Assert.Equal(new[] { "警告: “IP 地址”输入错误，请重新输入。" }, Run(save.PerformClick));
                Settings.Default.Reload();
                // The refused address never reaches storage: the setting is still the default.
                Assert.Equal("192.168.1.100", Settings.Default.BoardIPAddress);

                address.Text = "192.168.1.20";
                Assert.Equal(new[] { "提示: 保存 Board 信息成功。" }, Run(save.PerformClick));
                Settings.Default.Reload();
                Assert.Equal("192.168.1.20", Settings.Default.BoardIPAddress);
            }
        }

        [Fact]
        public void SettingsDialogSavesOnOkAndDiscardsOnCancel()
        {
            using (MainForm form = Open())
            {
                var settingBox = Find<Button>(form, "settingBox");
                // The dialog's grid edits the settings object it shows.
                Func<int, Action<Form>> baudRate = value => dialog =>
                {
                    object settings = dialog.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                    // Setting the value through TypeDescriptor changes it the same way an edit in
                    // the PropertyGrid would.
                    TypeDescriptor.GetProperties(settings)["BaudRate"].SetValue(settings, value);
                };

                // The dialog itself appears among the captured boxes as its caption with empty
                // text; OK saves the new rate.
                Assert.Equal(new[] { "属性设置: " }, Run(settingBox.PerformClick, DialogResult.OK, baudRate(57600)));
                Settings.Default.Reload();
                Assert.Equal(57600, Settings.Default.BaudRate);

                // Cancel discards the edit, so 57600 remains without a reload.
                Run(settingBox.PerformClick, DialogResult.Cancel, baudRate(9600));
                Assert.Equal(57600, Settings.Default.BaudRate);
            }
        }

        [Fact]
        public void ColoursTheLogByLevelAndClearsIt()
        {
            using (MainForm form = Open())
            {
                var log = Find<DataGridView>(form, "uiLogGridView");
                var colours = new Dictionary<string, Color>();
                // Records the text colour each log row is painted with, keyed by its level cell;
                // the header row (index −1) is skipped.
                log.CellPainting += (sender, e) =>
                {
                    if (e.RowIndex >= 0)
                    {
                        colours[(string)log.Rows[e.RowIndex].Cells["columnLevel"].Value] = e.CellStyle.ForeColor;
                    }
                };
                foreach (string level in new[] { "消息", "提示", "错误" })
                {
                    // Adds one entry per level as the logging event would, with a time, a port, a
                    // level and a text.
                    Call(form, "OnUiLogEvent", DateTime.Now, "COM1", level, "内容");
                }
                Application.DoEvents();
                // DoEvents and Refresh force the grid to paint, so the handler sees every row.
                log.Refresh();

                Assert.Equal(new[] { Color.Blue, Color.Green, Color.Red }, new[] { colours["消息"], colours["提示"], colours["错误"] });
                Find<Button>(form, "clearUiLogBox").PerformClick();
                Assert.Equal(0, log.Rows.Count);
            }
        }
    }
}
