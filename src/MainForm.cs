/*
 * Drives the main window of a download tool that sends a project's files to boards over UART
 * serial, USB serial or TFTP, with NOR, NAND, EMMC or SDIO as the medium. FileReader loads a JSON
 * project list, and the chosen channel and medium decide which project names fill projectNamesBox
 * and which project's file list is bound to fileGridView. The last channel, medium, project names,
 * serial ports and board addresses are kept in application settings. The valueChanging and
 * projectLoading flags keep event handlers from reacting while the code sets controls itself. A
 * download opens one DownloadClient per selected port; clients report log lines and progress from
 * other threads, and BeginInvoke moves that work to the UI thread, where the session ends once
 * every client has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;
using System.IO;
using SystemCore;
using SystemWin;
using GarvaRo.Properties;

namespace GarvaRo
{
    /// <summary>
    /// 主窗口
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// 本地化设置
        /// </summary>
        private static Settings settings = Settings.Default;

        /// <summary>
        /// 默认配置文件名
        /// </summary>
        private const string DefaultConfigFileName = "\\Config\\DownloadConfig.json";

        /// <summary>
        /// 系统命令消息
        /// </summary>
        private const int WmSysCommand = 0x0112;

        /// <summary>
        /// 串口列表
        /// </summary>
        private SerialPortList serialPortList = new SerialPortList();

        /// <summary>
        /// 添加文件行按钮
        /// </summary>
        /// <remarks>用于替换表格列标题文字</remarks>
        private Button addFileRowBox = new Button();

        /// <summary>
        /// 下载项目
        /// </summary>
        private ProjectList projectList;

        /// <summary>
        /// 下载客户端列表
        /// </summary>
        private List<DownloadClient> downloadClientList = new List<DownloadClient>();

        /// <summary>
        /// 同步信息完成
        /// </summary>
        private bool syncMessageFinished;

        /// <summary>
        /// 值正在改变
        /// </summary>
        private bool valueChanging;
        /// <summary>
        /// True while a project is being loaded or selected. SaveSdlMediumType returns at once
        /// while it is set, so radio changes made during loading are not written back into the
        /// project's SDL file entry.
        /// </summary>
        private bool projectLoading;

        /// <summary>
        /// Designer container that owns toolTipBox and serialPortFilterTimer; Dispose releases it
        /// together with them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button settingBox;
        private Panel tooBarPanel;
        private Panel projectPanel;
        /// <summary>
        /// Only 20 pixels wide, with a drop-down height of 1, so in practice it works as the arrow
        /// that opens serialPortGridView beside it; its drop-down events drive the grid's height.
        /// </summary>
        private ComboBox serialPortBox;
        private DataGridView fileGridView;
        private DataGridView uiLogGridView;
        private StatusStrip statusBar;
        private Button downloadBox;
        private ToolTip toolTipBox;
        private Splitter splitter1;
        private Button clearUiLogBox;
        private Button saveConfigFileBox;
        private ToolStripProgressBar progressBar;
        /// <summary>
        /// Ticks every 1000 ms to enumerate serial ports again; it is turned off during a download
        /// and on again afterwards.
        /// </summary>
        private System.Windows.Forms.Timer serialPortFilterTimer;
        private OpenFileDialog openFileDialog;
        private Panel channelPanel;
        private RadioButton tftpRadioBox;
        private RadioButton uartSerialPortRadioBox;
        private DataGridViewCheckBoxColumn columnSelected;
        private DataGridViewComboBoxColumn columnFileType;
        private DataGridViewTextBoxColumn columnFileId;
        private DataGridViewTextBoxColumn columnFileName;
        private DataGridViewImageColumn columnSelectFile;
        private DataGridViewTextBoxColumn columnFileLength;
        private DataGridViewTextBoxColumn columnStartAddress;
        private DataGridViewTextBoxColumn columnAddress;
        private DataGridViewTextBoxColumn columnFillMemoryValue;
        private DataGridViewTextBoxColumn columnSpiInfo;
        /// <summary>
        /// Image column that deletes a row when clicked; its empty header is covered by
        /// addFileRowBox.
        /// </summary>
        private DataGridViewImageColumn columnOperator;
        private Panel boardPanel;
        private ComboBox projectNamesBox;
        private Button saveAsConfigFileBox;
        private Button loadConfigFileBox;
        private OpenFileDialog loadConfigFileDialog;
        private SaveFileDialog saveConfigFileDialog;
        private Button makeNandBox;
        /// <summary>
        /// Multi-select port list laid over the tool bar. It is "closed" when its height equals
        /// serialPortBox's height, which shows one row, and "open" when it is taller.
        /// </summary>
        private DataGridView serialPortGridView;
        private DataGridViewCheckBoxColumn columnPortSelected;
        private DataGridViewTextBoxColumn columnPortName;
        private DataGridViewTextBoxColumn columnTime;
        private DataGridViewTextBoxColumn columnChannel;
        private DataGridViewTextBoxColumn columnLevel;
        private DataGridViewTextBoxColumn columnContent;
        private RadioButton usbSerialPortRadioBox;
        private Panel mediumPanel;
        private RadioButton sdioBox;
        private RadioButton emmcBox;
        private RadioButton nandFlashBox;
        private RadioButton norFlashBox;
        private Panel tftpPanel;
        private AddressBox.MACAddressTextBox boardMacAddressBox;
        private AddressBox.IPv4AddressTextBox boardGatewayBox;
        private AddressBox.IPv4AddressTextBox boardSubnetMaskBox;
        private AddressBox.IPv4AddressTextBox boardIPAddressBox;
        private Button saveBoardInfoBox;
        private Label boardMacAddressTitleBox;
        private Label boardGatewayTitleBox;
        private Label boardSubnetMaskTitleBox;
        private Label boardIPAddressTitleBox;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainForm()
        {
            // 初始化
            InitializeComponent();
            // With valueChanging set, the CheckedChanged handlers fired by restoring the saved
            // channel and medium return at once; MainForm_Load later runs the channel setup once,
            // on purpose.
            this.valueChanging = true;
            this.LoadLastDownloadType();
            this.LoadLastTftpMediumType();
            this.valueChanging = false;
            // Fills the four board address boxes from settings; nothing is checked until a save or
            // a TFTP download.
            this.LoadBoardInfo();
            this.InitializeAddFileRowBox();
            // Runs after the channel radios are restored, because column visibility depends on
            // which channel is checked.
            this.SetFileColumnVisible();
            this.progressBar.Minimum = 0;
            // SetProgress clamps every value into this Minimum..Maximum range before showing it.
            this.progressBar.Maximum = BaseProtocol.MaxProgress;
            // Called with null arguments only to size the progress bar to the status bar and to
            // collapse the port list.
            this.MainForm_SizeChanged(null, null);
            // 初始化串口列表
            serialPortBox.ItemHeight = 1;
            // The grid is placed on the form at the project panel's left edge and the combo box's
            // top, so it sits to the left of the narrow combo box arrow inside the same strip.
            serialPortGridView.Top = serialPortBox.Top;
            serialPortGridView.Left = projectPanel.Left;
            // Builds the port list and selects the ports saved last time; if none of them exist,
            // SelectSerialPorts selects the first port found.
            this.EnumerateSerialPorts(settings.LastSerialPortNames);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">是否释放托管资源</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; clients, binding sources and
            // addFileRowBox are released in MainForm_FormClosed.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Maximizes on load; the later SizeChanged event resizes the progress bar and
            // collapses the port list.
            this.WindowState = FormWindowState.Maximized;
            // The constructor suppressed the channel events, so the handler for whichever channel
            // is checked is called here to show panels, set columns and load that channel's
            // project names.
            if (this.uartSerialPortRadioBox.Checked)
            {
                this.ChannelRadioBox_CheckedChanged(this.uartSerialPortRadioBox, null);
            }
            else if (this.usbSerialPortRadioBox.Checked)
            {
                this.ChannelRadioBox_CheckedChanged(this.usbSerialPortRadioBox, null);
            }
            else if (this.tftpRadioBox.Checked)
            {
                this.ChannelRadioBox_CheckedChanged(this.tftpRadioBox, null);
            }
            // The medium radios run TftpMediumTypeRadioBox_CheckedChanged only in TFTP mode, so this
            // call sets up the SPI column and the address header first.
            this.TftpMediumTypeRadioBox_CheckedChanged(this.emmcBox.Checked ? this.emmcBox :
                this.nandFlashBox.Checked ? this.nandFlashBox : this.norFlashBox, null);
            // At this point the earlier handlers ran with projectList still null, so the UI is
            // empty and disabled; loading the default config fills it in.
            this.LoadProjectList(DefaultConfigFileName);
        }

        /// <summary>
        /// 窗体关闭
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled only when some client is still downloading and the user
            // declines the question; otherwise the form closes and FormClosed releases the
            // clients.
            if (this.IsDownloading() && !CMessageBox.ShowQuestionBox(this, "正在下载中，确定要退出吗？", "问题", MessageBoxIcon.Question))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 窗体已关闭
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Disposes every open client before the binding sources go, so no client is left
            // holding a port; addFileRowBox is created in code and is not in components, so it is
            // released here.
            this.CloseDownload();
            this.addFileRowBox.Dispose();
            this.DisposeFileListDataSource();
            this.DisposeSerialPortListDataSource();
        }

        /// <summary>
        /// 窗口激活
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Any activation of the window collapses the port list, so it does not stay open after
            // switching back to the form.
            this.CloseSerialPortGridView();
        }

        /// <summary>
        /// 窗口大小改变
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            // The progress bar has AutoSize off, so its width is set by hand, 20 pixels short of
            // the status bar.
            this.progressBar.Width = this.statusBar.Width - 20;
            this.CloseSerialPortGridView();
        }

        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="message">窗口消息</param>
        protected override void WndProc(ref Message message)
        {
            // The message is handled normally first. WM_SYSCOMMAND (0x0112) is sent for
            // window-menu commands such as move, minimize and maximize, and the port list is
            // collapsed after any of them.
            base.WndProc(ref message);
            // 关闭串口列表
            if (message.Msg == WmSysCommand)
            {
                this.CloseSerialPortGridView();
            }
        }

        /// <summary>
        /// 显示标题
        /// </summary>
        /// <param name="configFileName">配置文件名</param>
        /// <param name="downloading">正在下载</param>
        private void ShowTitle(string configFileName, bool downloading)
        {
            // The title is rebuilt from scratch each time: the assembly version, then the config
            // path when one is given, then the downloading marker when a download is running.
            this.Text = "下载工具 - V" + this.GetType().Assembly.GetName().Version.ToString();
            if (!string.IsNullOrEmpty(configFileName))
            {
                this.Text += "   下载配置路径: ‘" + configFileName + "’";
            }
            if (downloading)
            {
                this.Text += "   正在下载";
            }
        }

        #region 加载和保存设置

        /// <summary>
        /// 加载最后一次下载方式
        /// </summary>
        private void LoadLastDownloadType()
        {
            // Stored values: 0 for UART, 1 for USB, 2 for TFTP. Any other value leaves all three
            // radios unchecked, and then MainForm_Load calls no channel handler.
            int downloadType = settings.LastDownloadType;
            this.uartSerialPortRadioBox.Checked = (downloadType == 0);
            this.usbSerialPortRadioBox.Checked = (downloadType == 1);
            this.tftpRadioBox.Checked = (downloadType == 2);
        }

        /// <summary>
        /// 保存最后一次下载方式
        /// </summary>
        private void SaveLastDownloadType()
        {
            // Writes the same 0, 1, 2 mapping that LoadLastDownloadType reads; with no channel
            // checked nothing is written.
            if (this.uartSerialPortRadioBox.Checked)
            {
                settings.SetValue("LastDownloadType", 0);
            }
            else if (this.usbSerialPortRadioBox.Checked)
            {
                settings.SetValue("LastDownloadType", 1);
            }
            else if (this.tftpRadioBox.Checked)
            {
                settings.SetValue("LastDownloadType", 2);
            }
        }

        /// <summary>
        /// 加载介质类型
        /// </summary>
        /// <param name="mediumType">介质类型</param>
        private void LoadMediumType(string mediumType)
        {
            // Compares with the radio captions "NAND", "EMMC" and "SDIO"; any other text,
            // including "NOR" or an unknown value, ends with NOR checked. For example, "EMMC"
            // checks emmcBox and clears the other three.
            this.nandFlashBox.Checked = (mediumType == this.nandFlashBox.Text);
            this.emmcBox.Checked = (mediumType == this.emmcBox.Text);
            this.sdioBox.Checked = (mediumType == this.sdioBox.Text);
            this.norFlashBox.Checked = !this.nandFlashBox.Checked && !this.emmcBox.Checked&&!this.sdioBox.Checked;
        }

        /// <summary>
        /// 加载最后一次“TFTP”方式下介质类型
        /// </summary>
        private void LoadLastTftpMediumType()
        {
            // Restores the TFTP medium from the caption stored by SaveLastTftpMediumType.
            this.LoadMediumType(settings.LastTftpMediumType);
        }

        /// <summary>
        /// 保存最后一次“TFTP”方式下介质类型
        /// </summary>
        /// <param name="radioButton">介质类型单选框</param>
        private void SaveLastTftpMediumType(RadioButton radioButton)
        {
            // Stores the radio's caption, which is exactly the text LoadMediumType compares
            // against.
            settings.SetValue("LastTftpMediumType", radioButton.Text);
        }

        /// <summary>
        /// 加载“BOOT”SDL 介质类型
        /// </summary>
        /// <param name="projectInfo">下载项目</param>
        private void LoadSdlMediumType(UartProjectInfo projectInfo)
        {
            // For UART and USB the medium is not kept in settings but in the MediumType of the
            // project's first SDL file; NOR is used when the project has no SDL file.
            var mediumType = this.norFlashBox.Text;           
            var sdlFile = projectInfo.Files.FirstOrDefault(file => file.IsSdl);
            if (sdlFile != null)
            {
                mediumType = sdlFile.MediumType;
            }
            this.LoadMediumType(mediumType);
        }

        /// <summary>
        /// 保存“BOOT”SDL 介质类型
        /// </summary>
        /// <param name="projectInfo">下载项目</param>
        private void SaveSdlMediumType(UartProjectInfo projectInfo)
        {
            // Skipped while a project is loading, so restoring the radios from the SDL entry does
            // not write them straight back.
            if (projectLoading)
            {
                return;
            }
            // Only the first SDL file is updated; a project with no SDL file keeps no medium, and
            // the next load falls back to NOR.
            var sdlFile = projectInfo.Files.FirstOrDefault(file => file.IsSdl);
            if (sdlFile == null)
            {
                return;
            }
            // Stores the caption of the checked medium radio; when none of NAND, EMMC or SDIO is
            // checked, NOR is stored.
            if (this.nandFlashBox.Checked)
            {
                sdlFile.MediumType = this.nandFlashBox.Text;
            }
            else if (this.emmcBox.Checked)
            {
                sdlFile.MediumType = this.emmcBox.Text;
            }
            else if (this.sdioBox.Checked)
            {
                sdlFile.MediumType = this.sdioBox.Text;
            }
            else
            {
                sdlFile.MediumType = this.norFlashBox.Text;
            }
        }
        #endregion

        #region 串口
        /// <summary>
        /// 枚举串口
        /// </summary>
        /// <param name="serialPortNames">串口名称</param>
        private void EnumerateSerialPorts(string serialPortNames)
        {
            // 获取系统串口名称列表
            var currentSerialPortNames = CSerialPort.EnumeratePorts();
            // A null result from port enumeration is treated as "no ports", so the list below
            // becomes empty.
            if (currentSerialPortNames == null)
            {
                currentSerialPortNames = new string[0];
            }
            // Rebuilding is skipped when the grid is bound, the counts match and every system name
            // matches a listed name without regard to case. For example, a list of COM1 and COM3
            // with the system reporting com3 and COM1 gives an intersection of 2, equal to 2, so
            // the list and its check marks are kept.
            if (this.serialPortGridView.DataSource != null && currentSerialPortNames.Length == this.serialPortList.Count)
            {
                // 判断是否不需要重新加载
                if (this.serialPortList.Select(port => port.Name.ToLower()).ToArray().Intersect(
                    currentSerialPortNames.Select(name => name.ToLower())).Count() == currentSerialPortNames.Length)
                {
                    return;
                }
            }

            // 获取串口列表
            this.serialPortList.Clear();
            if (currentSerialPortNames != null)
            {
                foreach (var portName in currentSerialPortNames)
                {
                    this.serialPortList.Add(new SerialPortInfo { Name = portName });
                }
            }
            // Reset to the closed height, since the row count may have changed while the list was
            // open.
            this.serialPortGridView.Height = this.serialPortBox.Height;
            this.BindSerialPortListDataSource(serialPortNames);
        }

        /// <summary>
        /// 绑定串口列表数据源
        /// </summary>
        /// <param name="serialPortNames">串口名称</param>
        private void BindSerialPortListDataSource(string serialPortNames)
        {
            // The BindingSource is created once over serialPortList. Later rebuilds change that
            // same list in place, so ResetBindings makes the grid read it again instead of binding
            // anew.
            BindingSource dataSource = this.serialPortGridView.DataSource as BindingSource;
            if (dataSource == null)
            {
                dataSource = new BindingSource();
                dataSource.DataSource = this.serialPortList;
                this.serialPortGridView.DataSource = dataSource;
            }
            else
            {
                dataSource.ResetBindings(false);
            }
            // After binding, the ports named in serialPortNames are checked, the result is saved
            // as the last selection, and the grid moves to its first row.
            this.SelectSerialPorts(serialPortNames);
            this.SaveLastSerialPortNames();
            CDataGridView.GoToFirstRow(this.serialPortGridView);
        }

        /// <summary>
        /// 释放串口列表数据源
        /// </summary>
        private void DisposeSerialPortListDataSource()
        {
            // Disposes the BindingSource and detaches it so the grid no longer refers to it; with
            // no binding this does nothing.
            BindingSource dataSource = this.serialPortGridView.DataSource as BindingSource;
            if (dataSource != null)
            {
                dataSource.Dispose();
                this.serialPortGridView.DataSource = null;
            }
        }

        /// <summary>
        /// 串口定时过滤
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SerialPortFilterTimer_Tick(object sender, EventArgs e)
        {
            // Passes the current selection so that, if the list is rebuilt, the same ports are
            // checked again by name.
            this.EnumerateSerialPorts(this.GetSerialPortNames());
        }

        /// <summary>
        /// 选择串口
        /// </summary>
        /// <param name="selectedSerialPortNames">已选择的串口名称</param>
        private void SelectSerialPorts(string selectedSerialPortNames)
        {
            // Names are split on '|' and compared in lower case. For example, "COM1|com4" against
            // ports COM1 and COM3 checks COM1 and clears COM3.
            string[] serialPortNames = selectedSerialPortNames.Split(new char[] { '|' });
            serialPortNames = serialPortNames.Select(name => name.ToLower()).ToArray();
            foreach (var port in this.serialPortList)
            {
                if (serialPortNames.Contains(port.Name.ToLower()))
                {
                    // Selected is only written when it actually changes.
                    if (!port.Selected)
                    {
                        port.Selected = true;
                    }
                }
                else if (port.Selected)
                {
                    port.Selected = false;
                }
            }
            if (this.serialPortList.Count > 0)
            {
                // When nothing matched, including when the saved string is empty, the first port
                // is checked, so a non-empty list always has at least one port selected.
                if (this.serialPortList.FirstOrDefault(port => port.Selected) == null)
                {
                    this.serialPortList[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// 获取串口名称
        /// </summary>
        /// <returns>所有串口名称。如果有多个，则以“|”连接</returns>
        private string GetSerialPortNames()
        {
            // Joins the checked port names with "|", the separator SelectSerialPorts splits on;
            // two checked ports COM1 and COM3 give "COM1|COM3", and none gives an empty string.
            return this.serialPortList.FindAll(port => port.Selected).Select(port => port.Name).ToArray().Join("|");
        }

        /// <summary>
        /// 保存最后一次串口名称
        /// </summary>
        private void SaveLastSerialPortNames()
        {            
            // Called after every change to the selection, so the settings always hold the current
            // choice.
            settings.SetValue("LastSerialPortNames", this.GetSerialPortNames());
        }
        #endregion

        /// <summary>
        /// 打开串口列表
        /// </summary>
        private void OpenSerialPortGridView()
        {
            // Opening sizes the grid to show every row: 3 ports at the 20-pixel row height give 3
            // × 20 + 3 = 63 pixels. With one row or none the closed height is kept, as there is
            // nothing more to show.
            if (this.serialPortGridView.RowCount > 1)
            {
                // 显示串口列表
                this.serialPortGridView.Height = this.serialPortGridView.RowCount * this.serialPortGridView.RowTemplate.Height + 3;
            }
            else
            {
                this.serialPortGridView.Height = this.serialPortBox.Height;
            }
        }

        /// <summary>
        /// 关闭串口列表
        /// </summary>
        private void CloseSerialPortGridView()
        {
            // The open or closed state is not stored anywhere; it exists only as the grid's height
            // compared with serialPortBox's height.
            this.serialPortGridView.Height = this.serialPortBox.Height;
        }

        /// <summary>
        /// 打开串口列表视图
        /// </summary>
        /// <returns>是否已打开串口列表视图</returns>
        private bool IsOpenedSerialPortGridView()
        {
            // Reports the state that OpenSerialPortGridView and CloseSerialPortGridView set
            // through the height.
            return this.serialPortGridView.Height > this.serialPortBox.Height;
        }

        /// <summary>
        /// 检查鼠标坐标
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="mousePosition">鼠标坐标</param>
        /// <returns>鼠标是否在控件内部</returns>
        private static bool CheckMousePosition(Control control, Point mousePosition)
        {
            // The display rectangle is converted to screen coordinates so it can be compared with
            // Control.MousePosition; all four edges count as inside.
            Rectangle rectangle = control.RectangleToScreen(control.DisplayRectangle);
            return mousePosition.X >= rectangle.Left && mousePosition.X <= rectangle.Right && mousePosition.Y >= rectangle.Top && mousePosition.Y <= rectangle.Bottom;
        }

        /// <summary>
        /// 串口列表下滑
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SerialPortBox_DropDown(object sender, EventArgs e)
        {
            // Opening the narrow combo box's drop-down expands the real port list.
            this.OpenSerialPortGridView();
        }

        /// <summary>
        /// 串口列表下滑关闭
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SerialPortBox_DropDownClosed(object sender, EventArgs e)
        {
            // The list is collapsed when the click that closed the drop-down was on the combo box
            // itself, or anywhere outside the grid; a click on the grid keeps it open so the click
            // can reach the check box.
            Point mousePosition = Control.MousePosition;
            if (CheckMousePosition(this.serialPortBox, mousePosition) || !CheckMousePosition(this.serialPortGridView, mousePosition))
            {
                this.CloseSerialPortGridView();
            }
        }

        /// <summary>
        /// 串口列表视图单元格单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SerialPortGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // 不处理标题
            if (e.RowIndex < 0)
            {
                // A row index below zero means the header; header clicks are ignored.
                return;
            }
            // Keeps the list expanded after a click on a row, so several ports can be checked in
            // turn.
            this.OpenSerialPortGridView();
        }

        /// <summary>
        /// 串口列表视图单元格内容单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SerialPortGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // 不处理标题
            if (e.RowIndex < 0)
            {
                return;
            }
            // The check column is read-only in the designer, so the check state is flipped here on
            // the list item and the new selection is saved at once.
            if (e.ColumnIndex == this.columnPortSelected.Index)
            {
                this.serialPortList[e.RowIndex].Selected = !this.serialPortList[e.RowIndex].Selected;
                this.SaveLastSerialPortNames();
            }
        }

        /// <summary>
        /// 串口列表视图离开
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SerialPortGridView_Leave(object sender, EventArgs e)
        {
            // Focus leaving the grid collapses it.
            this.CloseSerialPortGridView();
        }

        /// <summary>
        /// 面板单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void Panel_Click(object sender, EventArgs e)
        {
            // Clicks on the tool bar, project, channel and board panels collapse the port list.
            this.CloseSerialPortGridView();
        }

        #region 下载
        /// <summary>
        /// 打开下载
        /// </summary>
        /// <returns>打开是否成功</returns>
        private bool OpenDownload()
        {
            // 先关闭再打开
            this.CloseDownload();
            // 验证和加载
            var serialPortList = this.serialPortList.FindAll(port => port.Selected);
            // At least one port must be checked; focus moves to the port grid so the user can pick
            // one.
            if (serialPortList.Count < 1)
            {
                this.serialPortGridView.Focus();
                CMessageBox.ShowWarningBox(this, "请选择需要打开的串口。", "警告");
                return false;
            }
            // TFTP allows exactly one port; UART and USB open one client per checked port.
            if (this.tftpRadioBox.Checked && serialPortList.Count > 1)
            {
                this.serialPortGridView.Focus();
                CMessageBox.ShowWarningBox(this, "TFTP 只能选择一个需要打开的串口。", "警告");
                return false;
            }
            foreach (SerialPortInfo port in serialPortList)
            {
                DownloadClient client = new DownloadClient();
                // IsUart is true only for the UART channel; USB and TFTP clients are both opened
                // with false.
                client.IsUart = this.uartSerialPortRadioBox.Checked;
                // A port that fails to open is disposed at once and the method stops there.
                // Clients opened before it are closed as well.
                if (!client.Open(port.Name))
                {
                    client.Dispose();
                    this.CloseDownload();
                    this.serialPortGridView.Focus();
                    CMessageBox.ShowErrorBox(this, "打开串口 “" + port.Name + "” 失败。", "错误");
                    return false;
                }
                // Clients are added in the order of the checked ports.
                this.downloadClientList.Add(client);
            }
            return true;
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <typeparam name="TFileInfo">文件信息类型</typeparam>
        /// <param name="projectInfo">项目信息</param>
        /// <returns>是否已开启下载</returns>
        private bool StartDownload<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo) where TFileInfo : BaseFileInfo
        {
            bool hasStart = false;
            // Walks backwards so that RemoveAt does not shift clients not yet visited. For
            // example, with three clients where the middle one fails to start, it is disposed and
            // removed, two remain, and the result is true.
            for (int i = this.downloadClientList.Count - 1; i > -1 ; i--)
            {
                // Every client gets the same project and the same two callbacks, which are called
                // later from other threads.
                if (this.downloadClientList[i].StartDownload(projectInfo, this.OnUiLogEvent, this.OnProgressEvent))
                {
                    hasStart = true;
                }
                else
                {
                    this.downloadClientList[i].Dispose();
                    this.downloadClientList.RemoveAt(i);
                }
            }
            // True when at least one client started; false means the list is now empty.
            return hasStart;
        }

        /// <summary>
        /// 关闭下载
        /// </summary>
        private void CloseDownload()
        {
            // Disposes and forgets every client; with an empty list it does nothing, so repeated
            // calls are harmless.
            foreach(var client in this.downloadClientList)
            {
                client.Dispose();
            }
            this.downloadClientList.Clear();
        }

        /// <summary>
        /// 下载是否进行中
        /// </summary>
        /// <returns>下载是否进行中</returns>
        private bool IsDownloading()
        {
            // True while any client is still downloading; MainForm_FormClosing and Download use it
            // to ask before stopping.
            return this.downloadClientList.Any(client => client.Downloading);
        }

        /// <summary>
        /// 下载是否成功
        /// </summary>
        /// <returns>下载是否已成功</returns>
        private bool IsDownloadSuccess()
        {
            // Enumerable.All is true for an empty list, so with no clients this reports success.
            return this.downloadClientList.All(client => client.IsSuccess);
        }

        /// <summary>
        /// 下载是否失败
        /// </summary>
        /// <returns>下载是否失败</returns>
        private bool IsDownloadFail()
        {
            // True only when every client failed; when just some failed, OnProgressEvent names
            // those clients instead.
            return this.downloadClientList.All(client => client.IsFail);
        }

        /// <summary>
        /// 下载是否已取消
        /// </summary>
        /// <returns>下载是否已取消</returns>
        private bool IsDownloadCancel()
        {
            // A single cancelled client is enough for this to be true.
            return this.downloadClientList.Any(client => client.IsCancel);
        }

        /// <summary>
        /// 下载是否已完毕
        /// </summary>
        /// <returns>下载是否已完毕</returns>
        private bool IsDownloadFinished()
        {
            // Also true for an empty list, which is why OnProgressEvent relies on
            // syncMessageFinished to ignore callbacks that arrive after the session has ended.
            return this.downloadClientList.All(client => client.IsFinished);
        }

        /// <summary>
        /// 获取下载进度
        /// </summary>
        /// <returns>下载进度</returns>
        private int GetDownloadProgress()
        {
            // Overall progress is that of the slowest client. Enumerable.Min throws on an empty
            // list; OnProgressEvent calls this only when IsDownloadFinished is false, which cannot
            // happen with no clients.
            return this.downloadClientList.Min(client => client.Progress);
        }
        #endregion

        #region TFTP 设置
        /// <summary>
        /// 加载 Board 信息
        /// </summary>
        private void LoadBoardInfo()
        {            
            // Spaces are removed from the stored strings before they are put into the address
            // boxes.
            this.boardIPAddressBox.Text = settings.BoardIPAddress.Replace(" ", "");
            this.boardSubnetMaskBox.Text = settings.BoardSubnetMask.Replace(" ", "");
            this.boardGatewayBox.Text = settings.BoardGateway.Replace(" ", "");
            this.boardMacAddressBox.Text = settings.BoardMacAddress.Replace(" ", "");
        }

        /// <summary>
        /// 保存 Board 信息
        /// </summary>
        /// <returns>是否保存成功</returns>
        private bool SaveBoardInfo()
        {
            // 验证
            if (!this.CheckBoardIPAddress(this.boardIPAddressTitleBox, this.boardIPAddressBox)
                || !this.CheckBoardIPAddress(this.boardSubnetMaskTitleBox, this.boardSubnetMaskBox)
                || !this.CheckBoardIPAddress(this.boardGatewayTitleBox, this.boardGatewayBox)
                || !this.CheckBoardMacAddress())
            {
                return false;
            }
            // 保存
            var appSettings = new CSettings();
            appSettings.LoadSettings(typeof(Settings));
            appSettings.SetValue("BoardIPAddress", this.boardIPAddressBox.Text);
            appSettings.SetValue("BoardSubnetMask", this.boardSubnetMaskBox.Text);
            appSettings.SetValue("BoardGateway", this.boardGatewayBox.Text);
            appSettings.SetValue("BoardMacAddress", this.boardMacAddressBox.Text);
            appSettings.SaveSettings();
            settings.Reload();
            return true;
        }

        /// <summary>
        /// 检查 Board 地址
        /// </summary>
        /// <param name="addressTitleBox">地址标题框</param>
        /// <param name="addressBox">地址框</param>
        /// <param name="empty">空的地址</param>
        /// <param name="isIPAddress">是否 IP 地址</param>
        /// <returns>是否有效</returns>
        private bool CheckBoardAddress(Label addressTitleBox, ContainerControl addressBox, string empty, bool isIPAddress)
        {
            // Spaces are stripped before checking. An empty value, or one equal to the "empty"
            // text passed by the caller, counts as not entered and produces a prompt rather than a
            // warning.
            var value = addressBox.Text.Replace(" ", "");
            if (string.IsNullOrEmpty(value) || value == empty)
            {
                addressBox.Focus();
                CMessageBox.ShowInformationBox(this, "请输入：" + addressTitleBox.Text + "。", "提示");
                return false;
            }
            // CRegex gives back an empty result for text that is not a valid IP or MAC address,
            // and the box is then focused with a warning.
            value = isIPAddress ? CRegex.GetValidIPAddress(value) : CRegex.GetValidMacAddress(value);
            if (string.IsNullOrEmpty(value))
            {
                addressBox.Focus();
                CMessageBox.ShowWarningBox(this, "“" + addressTitleBox.Text + "”输入错误，请重新输入。", "警告");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查 Board IP 地址
        /// </summary>
        /// <param name="ipAddressTitleBox">IP 地址标题框</param>
        /// <param name="ipAddressBox">IP 地址框</param>
        /// <returns>IP 地址是否有效</returns>
        private bool CheckBoardIPAddress(Label ipAddressTitleBox, AddressBox.IPv4AddressTextBox ipAddressBox)
        {
            return this.CheckBoardAddress(ipAddressTitleBox, ipAddressBox, "0.0.0.0", true);
        }

        /// <summary>
        /// 检查 Board MAC 地址
        /// </summary>
        /// <returns>MAC 地址是否有效</returns>
        private bool CheckBoardMacAddress()
        {
            // The string passed here is the value treated as not entered for the MAC box.
            return this.CheckBoardAddress(this.boardMacAddressTitleBox, this.boardMacAddressBox, "00:00:00:00:00:", false);
        }

        /// <summary>
        /// 保存 Board 信息
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SaveBoardInfoBox_Click(object sender, EventArgs e)
        {
            // The confirmation appears only on success; every failure has already shown its own
            // message.
            if (this.SaveBoardInfo())
            {
                CMessageBox.ShowInformationBox(this, "保存 Board 信息成功。", "提示");
            }
        }
        #endregion

        /// <summary>
        /// 获取十六进制数据长度
        /// </summary>
        /// <param name="length">长度</param>
        /// <returns>十六进制数据长度</returns>
        private static int GetHexLength(int length)
        {
            // Two characters plus two per byte: 4 bytes give 10, 8 bytes give 18.
            return 2 + length * 2;
        }

        /// <summary>
        /// 获取起始地址长度
        /// </summary>
        /// <returns>起始地址长度</returns>
        private int GetStartAddressLength()
        {
            // The byte count starts at 4 and is replaced by the selected project's
            // StartAddressLength, following the same channel and medium branches used elsewhere.
            // When no branch applies, for example no project list or no projects of that kind, 4
            // bytes give a limit of 10 characters.
            var byteCount = 4;
            if (this.projectList != null)
            {
                //NOR串口,NOR TFTP,NAND TFTP,EMMC TFTP
                if (!this.tftpRadioBox.Checked && this.projectList.UartProjects.Count > 0)
                {
                    byteCount = this.GetUartProjectInfo().StartAddressLength;
                }
                else if (this.norFlashBox.Checked && this.projectList.TftpNorProjects.Count > 0)
                {
                    byteCount = this.GetTftpNorProjectInfo().StartAddressLength;
                }
                else if (this.nandFlashBox.Checked && this.projectList.TftpNandProjects.Count > 0)
                {
                    byteCount = this.GetTftpNandProjectInfo().StartAddressLength;
                }
                else if (this.emmcBox.Checked && this.projectList.TftpEmmcProjects.Count > 0)
                {
                    byteCount = this.GetTftpEmmcProjectInfo().StartAddressLength;
                }
            }
            return GetHexLength(byteCount);
        }

        /// <summary>
        /// 获取地址长度
        /// </summary>
        /// <returns>地址长度</returns>
        private int GetAddressLength()
        {
            // The address column always allows 8 bytes, that is GetHexLength(8) = 18 characters.
            return GetHexLength(8);
        }

        private void SetMaxInputLength()
        {
            // Must be run again after each project change, because the start address limit depends
            // on the selected project.
            this.columnStartAddress.MaxInputLength = this.GetStartAddressLength();
            this.columnAddress.MaxInputLength = this.GetAddressLength();
        }

        /// <summary>
        /// TFTP 方式下介质类型改变
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void TftpMediumTypeRadioBox_CheckedChanged(object sender, EventArgs e)
        {
            // Ignored while the code itself is setting the radios.
            if (this.valueChanging)
            {
                return;
            }
            RadioButton radioButton = sender as RadioButton;
            // The SPI column is shown only for TFTP with NOR selected.
            this.columnSpiInfo.Visible = this.tftpRadioBox.Checked && this.norFlashBox.Checked;
            this.SaveLastTftpMediumType(radioButton);
            // The header reads "EMMC 地址" only when the event comes from emmcBox; any other medium
            // gives "Flash 地址".
            if (sender == this.emmcBox)
            {
                this.columnAddress.HeaderText = "EMMC 地址";
            }
            else
            {
                this.columnAddress.HeaderText = "Flash 地址";
            }
            // 加载项目文件
            if (radioButton.Checked)
            {
                this.LoadProjectFiles();
            }
        }

        /// <summary>
        /// UART 与 USB 串口方式下介质类型改变
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void UartMediumTypeRadioBox_CheckedChanged(object sender, EventArgs e)
        {
            // All four medium radios are wired to this handler; it returns at once while
            // valueChanging is set.
            if (this.valueChanging)
            {
                return;
            }
            // In TFTP mode the medium chooses which project list is used; in UART or USB mode it
            // is only recorded in the current project's SDL file entry.
            if (this.tftpRadioBox.Checked)
            {
                this.TftpMediumTypeRadioBox_CheckedChanged(sender, e);
            }
            else
            {
                // Assumes a UART project is selected, because GetUartProjectInfo indexes the list
                // with projectNamesBox.SelectedIndex.
                this.SaveSdlMediumType(this.GetUartProjectInfo());
            }
        }

        #region 下载文件
        /// <summary>
        /// 绑定文件列表数据源
        /// </summary>
        /// <param name="projectInfo">下载项目</param>
        private void BindFileListDataSource<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo) where TFileInfo : BaseFileInfo
        {
            BindingSource bindingSource = null;
            // The old BindingSource is disposed before a new one is made, so each call leaves at
            // most one bound to the grid.
            this.DisposeFileListDataSource();
            // A null project or one with no files leaves the data source null, which empties the
            // grid.
            if (projectInfo != null && projectInfo.Files.Count > 0)
            {
                bindingSource = new BindingSource();
                bindingSource.DataSource = projectInfo.Files;              
            }
            this.fileGridView.DataSource = bindingSource;
            // Styles are set per row after binding; SetFileCellStyles relies on grid row i showing
            // projectInfo.Files[i].
            this.SetFileCellStyles<TFileInfo>(projectInfo);
            this.fileGridView.Refresh();
        }

        /// <summary>
        /// 释放文件列表数据源
        /// </summary>
        private void DisposeFileListDataSource()
        {
            BindingSource dataSource = this.fileGridView.DataSource as BindingSource;
            if (dataSource != null)
            {
                dataSource.Dispose();
                this.fileGridView.DataSource = null;
            }
        }

        /// <summary>
        /// 设置文件列可见
        /// </summary>
        private void SetFileColumnVisible()
        {
            // Stops the grid from adding a column for every bound property, so only the designer
            // columns appear.
            this.fileGridView.AutoGenerateColumns = false;
            var uartVisible = !this.tftpRadioBox.Checked;
            // UART and USB show file type and file ID; TFTP shows the address and fill-value
            // columns instead.
            this.columnFileType.Visible = uartVisible;
            this.columnFileId.Visible = uartVisible;
            this.columnAddress.Visible = !uartVisible;
            this.columnFillMemoryValue.Visible = !uartVisible;
            // The SPI column needs both TFTP and NOR, the same rule as in
            // TftpMediumTypeRadioBox_CheckedChanged.
            this.columnSpiInfo.Visible = !uartVisible && this.norFlashBox.Checked;
        }

        /// <summary>
        /// 设置文件单元格样式
        /// </summary>
        private void SetFileCellStyles<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo) where TFileInfo : BaseFileInfo
        {
            // With no project there are no rows to style.
            if (projectInfo == null)
            {
                return;
            }
            for (int i = 0; i < projectInfo.Files.Count; i++)
            {
                // 设置背景色
                TFileInfo fileInfo = projectInfo.Files[i];

                UartFileInfo uartFileInfo = fileInfo as UartFileInfo;
                DataGridViewCell cell = this.fileGridView.Rows[i].Cells[this.columnSelected.Name];
                // PDL and SDL files cannot be unselected: their selection cell is greyed and
                // read-only. All other rows stay editable with a white background.
                if (uartFileInfo != null && uartFileInfo.IsPdlOrSdl)
                {                   
                    cell.Style.BackColor = Color.Gainsboro;
                    cell.ReadOnly = true;
                }
                else
                {
                    cell.Style.BackColor = Color.White;
                    cell.ReadOnly = false;
                }
                // 文件长度
                cell = this.fileGridView.Rows[i].Cells[this.columnFileLength.Name];
                // Invalid values are shown in red text; CheckDownloadFiles refuses a download
                // while any selected file still has one.
                cell.Style.ForeColor = fileInfo.IsValidFileLength ? Color.Black : Color.Red;
                // 起始地址
                cell = this.fileGridView.Rows[i].Cells[this.columnStartAddress.Name];
                cell.Style.ForeColor = fileInfo.IsValidStartAddress ? Color.Black : Color.Red;
                // 地址
                if (fileInfo is BaseTftpFileInfo)
                {
                    cell = this.fileGridView.Rows[i].Cells[this.columnAddress.Name];

                    cell.Style.ForeColor = (fileInfo as BaseTftpFileInfo).IsValidAddress ? Color.Black : Color.Red;
                }
                // 设置提示
                this.SetFileToolTipText(i);
            }
        }
        #endregion

        /// <summary>
        /// 通道改变
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void ChannelRadioBox_CheckedChanged(object sender, EventArgs e)
        {
            // Returns at once while the constructor or LoadProjectFiles is setting radios.
            if (this.valueChanging)
            {
                return;
            }
            // The board address panel is shown only for TFTP.
            this.tftpPanel.Visible = this.tftpRadioBox.Checked;

            // UART shows no medium radios at all; USB and TFTP show NOR, NAND and EMMC, and only
            // USB also shows SDIO.
            var isNand = this.usbSerialPortRadioBox.Checked || this.tftpRadioBox.Checked;
            this.norFlashBox.Visible = isNand;
            this.nandFlashBox.Visible = isNand;
            this.emmcBox.Visible = isNand;
            this.sdioBox.Visible = isNand&&!(this.tftpRadioBox.Checked);
            // Every switch stores the channel. Switching to TFTP also brings back the last TFTP
            // medium; the UART and USB medium comes from the project's SDL entry.
            this.SaveLastDownloadType();
            if (this.tftpRadioBox.Checked)
            {
                this.LoadLastTftpMediumType();
            }
            this.SetFileColumnVisible();
            // As with the medium radios, both the unchecked and the checked channel raise this
            // event; only the checked one reloads the project names.
            if ((sender as RadioButton).Checked)
            {
                this.LoadProjectFiles();
            }
        }

        #region 下载项目
        /// <summary>
        /// 选择项目
        /// </summary>
        /// <param name="projectInfo">下载项目</param>
        private void SelectProject<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo) where TFileInfo : BaseFileInfo
        {

            // The project's files are bound first so the grid rows exist when CheckDownloadFiles
            // restyles them.
            this.BindFileListDataSource(projectInfo);
            // The project is checked at once, which refreshes file lengths and may show a warning
            // about invalid selected files; projectLoading keeps that check from writing radio
            // state into the SDL entry.
            projectLoading = true;
            this.CheckDownloadFiles(projectInfo, true);
            projectLoading = false;
        }

        /// <summary>
        /// Each of these four getters indexes its list with projectNamesBox.SelectedIndex, so
        /// callers need a project selected from the list for the current channel and medium; an
        /// index of -1 is out of range.
        /// </summary>
        private UartProjectInfo GetUartProjectInfo()
        {
            return this.projectList.UartProjects[this.projectNamesBox.SelectedIndex];
        }
        private TftpNorProjectInfo GetTftpNorProjectInfo()
        {
            return this.projectList.TftpNorProjects[this.projectNamesBox.SelectedIndex];
        }
        private TftpNandProjectInfo GetTftpNandProjectInfo()
        {
            return this.projectList.TftpNandProjects[this.projectNamesBox.SelectedIndex];
        }
        private TftpEmmcProjectInfo GetTftpEmmcProjectInfo()
        {
            return this.projectList.TftpEmmcProjects[this.projectNamesBox.SelectedIndex];
        }

        /// <summary>
        /// 项目名称列表框选择改变
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void ProjectNamesBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while LoadProjectFiles clears and refills the items.
            if (this.valueChanging)
            {
                return;
            }
            // 保存最后一次项目名称
            if (!string.IsNullOrEmpty(this.projectNamesBox.Text))
            {
                if (!this.tftpRadioBox.Checked)
                {
                    settings.SetValue("LastSerialPortProjectName", this.projectNamesBox.Text);
                }
                else
                {
                    // TFTP
                    if (this.norFlashBox.Checked)
                    {
                        // NOR
                        settings.SetValue("LastTftpNorProjectName", this.projectNamesBox.Text);
                    }
                    else if (this.nandFlashBox.Checked)
                    {
                        // NAND
                        settings.SetValue("LastTftpNandProjectName", this.projectNamesBox.Text);
                    }
                    else if (this.emmcBox.Checked)
                    {
                        settings.SetValue("LastTftpEmmcProjectName", this.projectNamesBox.Text);
                    }
                   
                }
            }

            // 初始化文件类型数据源
            this.BindFileListDataSource<BaseFileInfo>(null);

           

            // In UART or USB mode the project's SDL entry also sets the medium radios.
            if (!this.tftpRadioBox.Checked && this.projectList.UartProjects.Count > 0)
            {
                // UART 串口
                UartProjectInfo uartProjectInfo = this.GetUartProjectInfo();
                this.SelectProject(uartProjectInfo);
                this.LoadSdlMediumType(uartProjectInfo);
            }
            else if (this.norFlashBox.Checked && this.projectList.TftpNorProjects.Count > 0)
            {
                // TFTP NOR Flash
                this.SelectProject(this.GetTftpNorProjectInfo());
            }
            else if (this.nandFlashBox.Checked && this.projectList.TftpNandProjects.Count > 0)
            {
                // TFTP NAND FLASH
                this.SelectProject(this.GetTftpNandProjectInfo());
            }
            else if (this.emmcBox.Checked && this.projectList.TftpEmmcProjects.Count > 0)
            {
                //TFTP EMMC FLASH
                this.SelectProject(this.GetTftpEmmcProjectInfo());
            }

            // Sets the input limits for the newly selected project.
            this.SetMaxInputLength();
        }
        #endregion

        /// <summary>
        /// 属性设置单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SettingBox_Click(object sender, EventArgs e)
        {
            // Opens the settings dialog modally; it is disposed when closed.
            using (var form = new SettingForm())
            {
                form.ShowDialog();
            }
        }

        #region 下载文件配置
        /// <summary>
        /// 检查 UART 类型文件
        /// </summary>
        /// <param name="allUartFiles">所有串口类型文件</param>
        /// <returns>是否有效</returns>
        private bool CheckUartFiles(List<UartFileInfo> allUartFiles)
        {
            // A null list means the project's files are not UART files (see CheckDownloadFiles),
            // and the check passes.
            if (allUartFiles == null)
            {
                return true;
            }
            var errorFiles = new List<string>();
            // At least one PDL and one SDL file must be among the valid selected files.
            var fileInfos = allUartFiles.FindAll(fileInfo => fileInfo.IsPdl);
            if (fileInfos == null || fileInfos.Count < 1)
            {
                errorFiles.Add("PDL");
            }
            fileInfos = allUartFiles.FindAll(fileInfo => fileInfo.IsSdl);
            if (fileInfos == null || fileInfos.Count < 1)
            {
                errorFiles.Add("SDL");
            }
            if (errorFiles.Count < 1)
            {
                return true;
            }
            // Missing types are listed together, joined by "、". For example, a set with a PDL but
            // no SDL gives "请选择有效的“SDL”。".
            CMessageBox.ShowErrorBox(this, "请选择有效的“" + string.Join("、", errorFiles.ToArray()) + "”。", "错误");
            return false;
        }

        /// <summary>
        /// 检查下载文件
        /// </summary>
        /// <param name="projectInfo">项目信息</param>
        /// <param name="checkUart">检查 UART 类型文件</param>
        /// <returns>是否有效</returns>
        private bool CheckDownloadFiles<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo, bool checkUart) where TFileInfo : BaseFileInfo
        {
            // 更新文件长度
            projectInfo.RefreshFileLengths();
            // Lengths are refreshed from disk before the pending cell edit is committed, so the
            // red highlighting and the tests below use current values.
            this.EndFileRowEdit(true);
            // 获取选择的文件
            var findingFiles = projectInfo.Files.FindAll(fileInfo => 
                fileInfo.Selected && (!fileInfo.IsValidFileLength || !fileInfo.IsValidStartAddress || fileInfo is BaseTftpFileInfo && !(fileInfo as BaseTftpFileInfo).IsValidAddress));
            // Any selected file with a bad length, start address or, for TFTP, address blocks the
            // action and shows the warning.
            if (findingFiles != null && findingFiles.Count > 0)
            {
                CMessageBox.ShowWarningBox(this, "选择的下载文件有错误的配置项目，请修正带有红色警告文字的项目。", "警告");
                return false;
            }
            // After that, at least one selected file must pass every check.
            findingFiles = projectInfo.Files.FindAll(
                fileInfo => fileInfo.Selected && fileInfo.IsValidFileLength && fileInfo.IsValidStartAddress && (fileInfo is UartFileInfo || fileInfo is BaseTftpFileInfo && (fileInfo as BaseTftpFileInfo).IsValidAddress));
            if (findingFiles == null || findingFiles.Count < 1)
            {
                CMessageBox.ShowWarningBox(this, "请选择有效的下载文件。", "警告");
                return false;
            }
            // The cast succeeds only for UART projects; for TFTP file types it gives null, and
            // CheckUartFiles then passes.
            return !checkUart || this.CheckUartFiles(findingFiles as List<UartFileInfo>);
        }

        /// <summary>
        /// 加载项目文件
        /// </summary>
        /// <remarks>加载路径和文件名称</remarks>
        private bool LoadProjectFiles()
        {
            // projectName becomes the last name saved for the current mode and is used to restore
            // the selection.
            var projectName = string.Empty;
            var projectNames = new List<string>();
            if (this.projectList != null)
            {
                if (!this.tftpRadioBox.Checked)
                {
                    // UART 串口
                    foreach (var item in this.projectList.UartProjects)
                    {
                        projectNames.Add(item.Name);
                    }
                    projectName = settings.LastSerialPortProjectName;
                }
                else
                {
                    // TFTP
                    if (this.norFlashBox.Checked)
                    {
                        // NOR
                        foreach (var item in this.projectList.TftpNorProjects)
                        {
                            projectNames.Add(item.Name);
                        }
                        projectName = settings.LastTftpNorProjectName;
                    }
                    else if (this.nandFlashBox.Checked)
                    {
                        // NAND
                        foreach (var item in this.projectList.TftpNandProjects)
                        {
                            projectNames.Add(item.Name);
                        }
                        projectName = settings.LastTftpNandProjectName;
                    }
                    else if (this.emmcBox.Checked)
                    {
                        // EMMC
                        foreach (var item in this.projectList.TftpEmmcProjects)
                        {
                            projectNames.Add(item.Name);
                        }
                        projectName = settings.LastTftpEmmcProjectName;
                    }
                   
                }
            }
            // The title shows the loaded config path, or no path when loading failed.
            this.ShowTitle(this.projectList == null ? string.Empty : this.projectList.ConfigFileName, false);
            // Project controls are enabled only when the current mode has project names.
            this.InitializeDownloadEnabled(projectNames.Count > 0);
            // Setting valueChanging while the items are replaced keeps the selection handler from
            // running on a half-built list.
            this.valueChanging = true;
            this.projectNamesBox.Items.Clear();
            if (projectNames.Count > 0)
            {
                this.projectNamesBox.Items.AddRange(projectNames.ToArray());
            }
            this.valueChanging = false;
            // Setting SelectedIndex runs ProjectNamesBox_SelectedIndexChanged, which binds the
            // project, while projectLoading keeps SDL medium writes off.
            this.projectLoading = true;
            // The match ignores case: names A and B with a saved name "b" select index 1. With no
            // match the index stays -1.
            this.projectNamesBox.SelectedIndex = projectNames.FindIndex(name => name.ToLower() == projectName.ToLower());
            if (this.projectNamesBox.SelectedIndex < 0)
            {
                if (projectNames.Count > 0)
                {
                    // Without a saved match the first project is selected; with no projects at all
                    // the grid is emptied instead.
                    this.projectNamesBox.SelectedIndex = 0;
                }
                else
                {
                    this.BindFileListDataSource<BaseFileInfo>(null);
                }
            }            
            this.projectLoading = false;
            // Runs after the selection is made, because SetMakeNandBoxEnabled reads
            // projectNamesBox.SelectedIndex.
            this.SetMakeNandBoxEnabled(projectNames.Count > 0);
            // 清空日志和进度
            this.ClearUiLogAndProgress();
            // 设置起始地址和地址的输入长度
            this.SetMaxInputLength();
            // Always returns true; LoadProjectList reports the failure case itself.
            return true;
        }

        /// <summary>
        /// 加载项目列表
        /// </summary>
        /// <param name="configFileName">配置文件名</param>
        /// <returns>是否加载成功</returns>
        private bool LoadProjectList(string configFileName)
        {
            // A null result means the config could not be loaded. LoadProjectFiles still runs,
            // clearing and disabling the project controls.
            this.projectList = FileReader.LoadProjectList(configFileName);
            var rval = this.LoadProjectFiles();
            if (this.projectList != null)
            {
                return rval;
            }
            // The message shows the full path so the user can see which file to fix.
            CMessageBox.ShowErrorBox(this, "请配置 " + CFile.GetFullPath(configFileName) + " 中的项目。", "错误");
            return false;
        }

        /// <summary>
        /// 加载下载文件配置单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void LoadConfigFileBox_Click(object sender, EventArgs e)
        {
            // Nothing changes when the dialog is cancelled.
            if (this.loadConfigFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            this.LoadProjectList(this.loadConfigFileDialog.FileName);
        }

        /// <summary>
        /// 保存下载文件配置
        /// </summary>
        /// <param name="configFileName">配置文件名</param>
        /// <param name="showInformationBox">是否显示提示信息框</param>
        /// <returns>是否保存成功</returns>
        private bool SaveConfigFile(string configFileName, bool showInformationBox)
        {
            // The flag is true when a save button is clicked: the pending edit is committed and,
            // for TFTP, board addresses are checked and saved, stopping on an invalid address.
            // Download passes false because it has already done both steps.
            if (showInformationBox)
            {
                this.EndFileRowEdit(true);
                if (this.tftpRadioBox.Checked && !this.SaveBoardInfo())
                {
                    return false;
                }
            }
            // On success the confirmation appears only for button clicks; a failure message is
            // shown in both cases.
            if (FileReader.SaveProjectList(configFileName, this.projectList))
            {
                if (showInformationBox)
                {
                    CMessageBox.ShowInformationBox(this, "保存下载文件配置成功。", "提示");
                }
                return true;
            }
            CMessageBox.ShowErrorBox(this, "保存下载文件配置失败。", "错误");
            return false;
        }

        /// <summary>
        /// 保存下载文件配置单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SaveConfigFileBox_Click(object sender, EventArgs e)
        {
            // Overwrites the file the project list was loaded from; the button is enabled only
            // when projects exist.
            this.SaveConfigFile(this.projectList.ConfigFileName, true);
        }

        /// <summary>
        /// 另存为下载文件配置
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void SaveAsConfigFileBox_Click(object sender, EventArgs e)
        {
            // Nothing is saved when the dialog is cancelled.
            if (this.saveConfigFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            this.SaveConfigFile(this.saveConfigFileDialog.FileName, true);
        }
        #endregion

        /// <summary>
        /// 初始化“添加文件行”按钮
        /// </summary>
        private void InitializeAddFileRowBox()
        {
            // The button is placed over the operator column's empty header: with a 1184-pixel grid
            // and the 40-pixel column, Left is 1145, Width is 38 and Height is 24 − 2 = 22. It is
            // anchored top-right so it follows the grid when resized.
            this.addFileRowBox.Left = this.fileGridView.Width - this.columnOperator.Width + 1;
            this.addFileRowBox.Top = 1;
            this.addFileRowBox.Width = this.columnOperator.Width - 2;
            this.addFileRowBox.Height = this.fileGridView.ColumnHeadersHeight - 2;
            this.addFileRowBox.BackColor = Color.White;
            this.addFileRowBox.FlatStyle = FlatStyle.Flat;
            this.addFileRowBox.FlatAppearance.BorderColor = Color.White;
            this.addFileRowBox.Image = Resources.Add;
            this.addFileRowBox.Click += this.AddFileRowBox_Click;
            this.addFileRowBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Parenting to the grid puts the button over the grid's header row.
            this.addFileRowBox.Parent = this.fileGridView;
        }

        /// <summary>
        /// 设置添加文件行框靠左坐标
        /// </summary>
        private void SetAddFileRowBoxLeft()
        {
            // Sums the widths of the visible columns before the operator column, skipping hidden
            // ones. For example, 800 pixels of visible columns plus the 30-pixel row header give
            // Left = 831.
            int displayColumnWidth = 0;
            foreach (DataGridViewColumn column in fileGridView.Columns)
            {
                if (column == this.columnOperator)
                {
                    break;
                }
                if (column.Visible)
                {
                    displayColumnWidth += column.Width;
                }
            }
            this.addFileRowBox.Left = this.fileGridView.RowHeadersWidth + displayColumnWidth + 1;
        }

        /// <summary>
        /// 添加文件行
        /// </summary>
        /// <param name="projectInfo">项目信息</param>
        private void AddFileRow<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo)
            where TFileInfo : BaseFileInfo, new()
        {
            var fileInfoList = projectInfo.Files;
            // The new TFileInfo requires a public parameterless constructor. The row is selected,
            // appended last, and the whole grid is bound again so the row appears with its style.
            var newFileInfo = new TFileInfo();
            newFileInfo.Selected = true;
            fileInfoList.Add(newFileInfo);
            this.BindFileListDataSource(projectInfo);
        }

        /// <summary>
        /// 添加文件行单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void AddFileRowBox_Click(object sender, EventArgs e)
        {
           
            // Adds to the project for the current channel and medium, then moves the add button
            // into line with the columns.
            if (!this.tftpRadioBox.Checked)
            {
                // UART 串口
                this.AddFileRow(this.GetUartProjectInfo());
            }
            else if (this.norFlashBox.Checked)
            {
                // TFTP NOR Flash
                this.AddFileRow(this.GetTftpNorProjectInfo());
            }
            else if (this.nandFlashBox.Checked)
            {
                // TFTP NAND FLASH
                this.AddFileRow(this.GetTftpNandProjectInfo());
            }
            else if (this.emmcBox.Checked)
            {
                // TFTP EMMC flash
                this.AddFileRow(this.GetTftpEmmcProjectInfo());
            }
            this.SetAddFileRowBoxLeft();
        }

        /// <summary>
        /// 删除文件行
        /// </summary>
        /// <param name="projectInfo">项目信息</param>
        /// <param name="rowIndex">要删除的表格的行索引</param>
        private void DeleteFileRow<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo, int rowIndex) where TFileInfo : BaseFileInfo
        {
            // The grid row index is used as the file index, which holds because the grid is bound
            // to Files in order.
            projectInfo.Files.RemoveAt(rowIndex);
            this.BindFileListDataSource(projectInfo);
        }

        /// <summary>
        /// 删除文件行
        /// </summary>
        /// <param name="rowIndex">要删除的表格的行索引</param>
        private void DeleteFileRow(int rowIndex)
        {
            // The name shown in the question comes from the grid cell; an empty cell gives an
            // empty name.
            string fileName = (this.fileGridView.Rows[rowIndex].Cells[this.columnFileName.Name].Value ?? string.Empty).ToString();
            if (!CMessageBox.ShowQuestionBox(this, "确定要删除文件“" + fileName + "”？", "问题", MessageBoxIcon.Question))
            {
                return;
            }
            if (!this.tftpRadioBox.Checked)
            {
                // UART 串口
                this.DeleteFileRow(this.GetUartProjectInfo(), rowIndex);
            }
            else if (this.norFlashBox.Checked)
            {
                // TFTP NOR Flash
                this.DeleteFileRow(this.GetTftpNorProjectInfo(), rowIndex);
            }
            else if (this.nandFlashBox.Checked)
            {
                // TFTP NAND FLASH
                this.DeleteFileRow(this.GetTftpNandProjectInfo(), rowIndex);
            }
            else if (this.emmcBox.Checked)
            {
                //TFTP EMMC FLASH
                this.DeleteFileRow(this.GetTftpEmmcProjectInfo(), rowIndex);
            }
            // The button is moved again after the grid is rebound.
            this.SetAddFileRowBoxLeft();
        }

        /// <summary>
        /// 选择文件行
        /// </summary>
        /// <param name="projectInfo">项目信息</param>
        /// <param name="rowIndex">要更新的表格的行索引</param>
        /// <param name="fileLength">文件长度</param>
        private void SelectFileRow<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo, int rowIndex, ulong fileLength) where TFileInfo : BaseFileInfo
        {
            // Updates the chosen row's file with the new path and length, lets AdjustSelected fix
            // its selection, and restyles all rows.
            TFileInfo fileInfo = projectInfo.Files[rowIndex];
            fileInfo.FullFileName = this.openFileDialog.FileName;           
            fileInfo.FileLength = fileLength;
            fileInfo.AdjustSelected();
            this.SetFileCellStyles(projectInfo);
        }

        /// <summary>
        /// 选择文件行
        /// </summary>
        /// <param name="rowIndex">要更新的表格的行索引</param>
        private void SelectFileRow(int rowIndex)
        {
            // 打开文件
            if (this.openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // The length is read before the row is changed, so an unusable file leaves the row as
            // it was.
            UInt64 fileLength = BaseFileInfo.GetFileLength(this.openFileDialog.FileName);
            // The length is unsigned, so anything below 1 means 0: an empty file or one whose
            // length could not be read.
            if (fileLength < 1)
            {
                CMessageBox.ShowErrorBox(this, "打开文件“" + this.openFileDialog.FileName + "”失败。", "错误");
                return;
            }
            // 更新文件行
            if (!this.tftpRadioBox.Checked)
            {
                // UART 串口
                this.SelectFileRow(this.GetUartProjectInfo(), rowIndex, fileLength);
            }
            else if (this.norFlashBox.Checked)
            {
                // TFTP NOR FLASH
                this.SelectFileRow(this.GetTftpNorProjectInfo(), rowIndex, fileLength);
            }
            else if (this.nandFlashBox.Checked)
            {
                // TFTP NAND FLASH
                this.SelectFileRow(this.GetTftpNandProjectInfo(), rowIndex, fileLength);
            }
            else if (this.emmcBox.Checked)
            {
                // TFTP EMMC FLASH
                this.SelectFileRow(this.GetTftpEmmcProjectInfo(), rowIndex, fileLength);
            }
            // Redraws the grid so the new path and length appear.
            this.fileGridView.Refresh();
        }

        /// <summary>
        /// 编辑文件行结束
        /// </summary>
        /// <param name="setEndEdit">设置结束编辑</param>
        private void EndFileRowEdit(bool setEndEdit)
        {
            // true commits the open cell edit. false comes from EditBox_ValueChanged while the
            // edit is still open, and AdjustSelected is run on the current row's file instead.
            if (setEndEdit)
            {
                this.fileGridView.EndEdit();
            }
            // For UART and USB, a change to a file's type or selection can change which entry is
            // the SDL, so the medium is stored again before restyling.
            if (!this.tftpRadioBox.Checked)
            {
                // UART 串口
                UartProjectInfo uartProjectInfo = this.GetUartProjectInfo();
                if (!setEndEdit)
                {
                    uartProjectInfo.Files[this.fileGridView.CurrentCell.RowIndex].AdjustSelected();
                }
                this.SaveSdlMediumType(uartProjectInfo);
                this.SetFileCellStyles(uartProjectInfo);
            }
            else if (this.norFlashBox.Checked)
            {
                // TFTP NOR FLASH
                this.SetFileCellStyles(this.GetTftpNorProjectInfo());
            }
            else if (this.nandFlashBox.Checked)
            {
                // TFTP NAND FLASH
                this.SetFileCellStyles(this.GetTftpNandProjectInfo());
            }
            else if (this.emmcBox.Checked)
            {
                // TFTP EMMC FLASH
                this.SetFileCellStyles(this.GetTftpEmmcProjectInfo());
            }
            this.fileGridView.Refresh();
        }

        /// <summary>
        /// 设置文件单元格提示文字
        /// </summary>
        /// <param name="rowIndex">行索引</param>
        private void SetFileToolTipText(int rowIndex)
        {
            // 获取文件
            string fileName = (this.fileGridView.Rows[rowIndex].Cells[this.columnFileName.Name].Value ?? string.Empty).ToString();
            // Rows without a file name keep their tooltip as it is.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            try
            {
                // Missing files get no tooltip; errors while reading the time are logged, not
                // shown to the user.
                if (!System.IO.File.Exists(fileName))
                {
                    return;
                }
                DateTime lastWriteTime = System.IO.File.GetLastWriteTime(fileName);
                // The tooltip shows the last write time to the second, for example
                // "修改时间：2000-01-31 08:05:09".
                string value = "修改时间：" + lastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                this.fileGridView.Rows[rowIndex].Cells[this.columnFileName.Name].ToolTipText = value;
            }
            catch (Exception exception)
            {
                CLog.Error("Get last write time failed for file: {0}.", exception, fileName);
            }
        }

        /// <summary>
        /// 文件单元格单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void FileGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {            
            // 不处理标题
            if (e.RowIndex < 0)
            {
                // Header clicks are ignored.
                return;
            }
            // “选择文件”列
            if (e.ColumnIndex == this.columnSelectFile.Index)
            {
                this.SelectFileRow(e.RowIndex);
            }
            else if (e.ColumnIndex == this.columnOperator.Index)
            {
                this.DeleteFileRow(e.RowIndex);               
            }          
        }

        /// <summary>
        /// The grid reuses its editing controls. The Tag marks a control that has already been
        /// handled, so later showings return early, and each -= before += keeps a handler from
        /// being attached twice.
        /// </summary>
        private void FileGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (this.fileGridView.CurrentCell.RowIndex < 0)
            {
                return;
            }
            if (e.Control.Tag == e.Control)
            {
                return;
            }
            // File type changes update styling as soon as a new item is picked, without waiting
            // for the cell to be left.
            if (this.fileGridView.CurrentCell.OwningColumn == this.columnFileType)
            {
                // 文件类型
                ComboBox comboBox = e.Control as ComboBox;
                comboBox.SelectedIndexChanged -= this.EditBox_ValueChanged;
                comboBox.SelectedIndexChanged += this.EditBox_ValueChanged;
            }
            else if (this.fileGridView.CurrentCell.OwningColumn == this.columnStartAddress)
            {                
                // 起始地址
                e.Control.KeyPress -= this.Control_KeyPress;
                e.Control.KeyPress += this.Control_KeyPress;
                e.Control.TextChanged -= this.EditBox_ValueChanged;
                e.Control.TextChanged += this.EditBox_ValueChanged;
            }
            else if (this.fileGridView.CurrentCell.OwningColumn == this.columnAddress)
            {
                
                // 地址
                e.Control.KeyPress -= this.Control_KeyPress;
                e.Control.KeyPress += this.Control_KeyPress;
                e.Control.TextChanged -= this.EditBox_ValueChanged;
                e.Control.TextChanged += this.EditBox_ValueChanged;
            }
            e.Control.Tag = e.Control;
        }

        /// <summary>
        /// 控件按键
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void Control_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The length check applies only to the start address column in UART and USB mode; TFTP
            // relies on the column's MaxInputLength.
            if (!(sender is TextBox) || this.tftpRadioBox.Checked)
            {
                return;
            }
            // Backspace (character 8) is always allowed, so the user can shorten an entry that is
            // already at the limit.
            if (!(this.fileGridView.CurrentCell.OwningColumn == this.columnStartAddress)
                || this.fileGridView.CurrentCell.RowIndex < 0 || e.KeyChar == 8)
            {
                return;
            }
            TextBox whichBox = sender as TextBox;
            var uartProjectInfo = this.GetUartProjectInfo();
            UartFileInfo currentFile = uartProjectInfo.Files[this.fileGridView.CurrentCell.RowIndex];
            // Typing stops once the text reaches the limit set by this file's own start address
            // byte count: 4 bytes give 10 characters. This can be tighter than the column's
            // MaxInputLength, which uses the project's byte count.
            if (whichBox.Text.Length >= GetHexLength(uartProjectInfo.GetStartAddressLength(currentFile)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 编辑框值改变
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void EditBox_ValueChanged(object sender, EventArgs e)
        {
            // On every value change while editing, the row is restyled at once through
            // EndFileRowEdit(false), leaving the edit open.
            if (this.fileGridView.CurrentCell.RowIndex < 0)
            {
                return;
            }
            this.EndFileRowEdit(false);
        }

        /// <summary>
        /// 文件单元格鼠标移动
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void FileGridView_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }
            if (e.ColumnIndex != this.columnFileName.Index)
            {
                return;
            }
            // The tooltip is refreshed on hover so it shows the file's current write time.
            this.SetFileToolTipText(e.RowIndex);
        }

        /// <summary>
        /// 文件单元格数据错误
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void FileGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // nothing to do, just prevent the error dialog from showing.
        }

        /// <summary>
        /// 初始化下载状态
        /// </summary>
        /// <param name="enabled">启用控件</param>
        private void InitializeDownloadEnabled(bool enabled)
        {
            // Used when projects are loaded: without any project names the project, save and
            // download controls and the add-row button are turned off.
            this.projectNamesBox.Enabled = enabled;
            this.saveConfigFileBox.Enabled = enabled;
            this.saveAsConfigFileBox.Enabled = enabled;
            this.downloadBox.Enabled = enabled;
            this.addFileRowBox.Enabled = enabled;
        }

        /// <summary>
        /// 设置下载状态
        /// </summary>
        /// <param name="enabled">启用控件</param>
        private void SetDownloadEnabled(bool enabled)
        {
            // During a download every input is locked except downloadBox, which stays enabled
            // because it now works as the stop button.
            this.uartSerialPortRadioBox.Enabled = enabled;
            this.usbSerialPortRadioBox.Enabled = enabled;
            this.tftpRadioBox.Enabled = enabled;

            this.projectNamesBox.Enabled = enabled;
            this.serialPortBox.Enabled = enabled;
            this.serialPortGridView.Enabled = enabled;
            this.settingBox.Enabled = enabled;
            this.loadConfigFileBox.Enabled = enabled;
            this.saveConfigFileBox.Enabled = enabled;
            this.saveAsConfigFileBox.Enabled = enabled;
            this.SetMakeNandBoxEnabled(enabled);
            this.clearUiLogBox.Enabled = enabled;

            this.tftpPanel.Enabled = enabled;
            this.fileGridView.Enabled = enabled;
            // 选择文件图片和删除图片
            this.columnSelectFile.Image = enabled ? Resources.OpenFileEnabled : Resources.OpenFileUnenabled;
            this.columnOperator.Image = enabled ? Resources.DeleteEnabled : Resources.DeleteUnenabled;
        }

        /// <summary>
        /// 设置“制作 NAND 烧片器镜像”框状态
        /// </summary>
        /// <param name="enabled">启用控件</param>
        private void SetMakeNandBoxEnabled(bool enabled)
        {
            // The make button also needs a selected project, because MakeNandBox_Click reads the
            // selected project.
            this.makeNandBox.Enabled = enabled && this.projectNamesBox.SelectedIndex > -1;
        }

        /// <summary>
        /// 下载中状态
        /// </summary>
        private void StartDownloadStatus()
        {
            // 同步消息开始
            this.syncMessageFinished = false;
            // syncMessageFinished = false lets the first finished report end the session. The
            // timer stops so the port list is not rebuilt while ports are in use.
            this.serialPortFilterTimer.Enabled = false;
            // 显示标题
            this.ShowTitle(this.projectList.ConfigFileName, true);
            // 显示进度
            this.SetProgress(this.progressBar.Minimum);
            // 图像
            this.downloadBox.Image = Resources.Stop;
            this.toolTipBox.SetToolTip(this.downloadBox, "停止下载数据");
            // 不可用状态
            this.SetDownloadEnabled(false);
        }

        /// <summary>
        /// 结束下载状态
        /// </summary>
        private void EndDownloadStatus(int progress)
        {
            // 同步消息完成
            this.syncMessageFinished = true;
            // 显示进度
            this.SetProgress(progress);
            // 图像
            this.downloadBox.Image = Resources.Download;
            this.toolTipBox.SetToolTip(this.downloadBox, "开始下载数据");
            // 可用状态
            this.SetDownloadEnabled(true);
            // 关闭下载
            this.CloseDownload();
            // 关闭进行中标题
            this.ShowTitle(this.projectList.ConfigFileName, false);
            this.serialPortFilterTimer.Enabled = true;
        }

        /// <summary>
        /// 设置进度
        /// </summary>
        /// <param name="progress">进度</param>
        /// <returns>进度</returns>
        private int SetProgress(int progress)
        {
            // Clamps to the bar's range; with Minimum 0, −5 shows as 0 and anything above Maximum
            // shows as Maximum. The clamped value is returned.
            progress = Math.Max(this.progressBar.Minimum, progress);
            progress = Math.Min(progress, this.progressBar.Maximum);
            this.progressBar.Value = progress;
            return progress;
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="projectInfo">项目信息</param>
        private void Download<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo) where TFileInfo : BaseFileInfo
        {
            // While a download runs, the button means stop: after confirmation all clients are
            // closed and the bar reset to 0; if the user declines, nothing changes.
            if (this.IsDownloading())
            {
                if (CMessageBox.ShowQuestionBox(this, "正在下载中，确定要取消吗？", "问题", MessageBoxIcon.Question))
                {
                    this.CloseDownload();
                    this.EndDownloadStatus(0);
                    return;
                }
            }
            else
            {
                // Each step runs only if the previous one succeeded: TFTP board addresses, the
                // file check, a silent save of the config, then opening the ports. Each failure
                // has already shown its own message.
                if((this.tftpRadioBox.Checked && !this.SaveBoardInfo())||!this.CheckDownloadFiles(projectInfo, true)
                    ||!this.SaveConfigFile(this.projectList.ConfigFileName,false)||!this.OpenDownload())
                {
                    return;
                }
                // The old log and progress are cleared before the controls are locked and the
                // clients started.
                this.ClearUiLogAndProgress();
                this.StartDownloadStatus();
               
                // 开始下载
                if (!this.StartDownload(projectInfo))
                {
                    this.EndDownloadStatus(this.progressBar.Minimum);
                }
            }
        }

        /// <summary>
        /// 下载框单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void DownloadBox_Click(object sender, EventArgs e)
        {
            // UART、USB
            if (!this.tftpRadioBox.Checked)
            {
                this.Download(this.GetUartProjectInfo());
                return;
            }

            // TFTP
            //TFTP NOR FLASH
            if (this.norFlashBox.Checked)
            {
                this.Download(this.GetTftpNorProjectInfo());
                return;
            }
            // TFTP NAND FLASH
            if (this.nandFlashBox.Checked)
            {
                this.Download(this.GetTftpNandProjectInfo());
                return;
            }
            //TFTP EMMC FLASH
            if (this.emmcBox.Checked)
            {
                this.Download(this.GetTftpEmmcProjectInfo());
            }
        }

        /// <summary>
        /// 制作 NAND/eMMC
        /// </summary>
        /// <param name="projectInfo">下载项目</param>
        private void MakeNand<TFileInfo>(BaseProjectInfo<TFileInfo> projectInfo) where TFileInfo : BaseFileInfo
        {
            // checkUart is false, so making an image does not require a PDL and an SDL file.
            if (!this.CheckDownloadFiles(projectInfo,false))
            {
                return;
            }
         
            // Only selected files whose CanMake is true are passed, by full path, to the
            // image-making dialog.
            string[] fileNames = projectInfo.Files.Where(file => file.Selected && file.CanMake()).Select(file => file.FullFileName).ToArray();
            if (fileNames.IsNullOrEmpty())
            {
                // The UART wording tells the user that PDL and SDL files are not offered for
                // making.
                if (projectInfo is BaseProjectInfo<UartFileInfo>)
                {
                    CMessageBox.ShowWarningBox(this, "请选择需要制作的文件（PDL、SDL 类型文件除外）。", "警告");
                }
                else
                {
                    CMessageBox.ShowWarningBox(this, "请选择需要制作的文件。", "警告");
                }
                return;
            }
            // The dialog is modal and disposed after it closes.
            using (var form = new MakeNandFlashForm(fileNames))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// 制作 NAND/eMMC 框单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void MakeNandBox_Click(object sender, EventArgs e)
        {
            if (!this.tftpRadioBox.Checked)
            {
                // UART 串口
                this.MakeNand(this.GetUartProjectInfo());
                return;
            }

            // TFTP
            if (this.norFlashBox.Checked)
            {
                // TFTP NOR Flash
                this.MakeNand(this.GetTftpNorProjectInfo());
                return;
            }
            else if (this.nandFlashBox.Checked)
            {
                // TFTP NAND Flash
                this.MakeNand(this.GetTftpNandProjectInfo());
                return;
            }
            else if (this.emmcBox.Checked)
            {
                // TFTP EMMC
                this.MakeNand(this.GetTftpEmmcProjectInfo());
            }
        }
        #region UI 日志
        /// <summary>
        /// UI 日志事件
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="channel">通道</param>
        /// <param name="level">级别</param>
        /// <param name="content">内容</param>
        /// <remarks>使用 BeginInvoke 是为了避免另一个线程消息死锁</remarks>
        private void OnUiLogEvent(DateTime time, string channel, string level, string content)
        {
            // Queued on the UI thread without waiting for it. The row is added, then the current
            // cell moves to the new last row so the grid scrolls to it.
            this.BeginInvoke(new Action(() =>
            {                
                this.uiLogGridView.Rows.Add(time,channel, level, content);
                this.uiLogGridView.CurrentCell = this.uiLogGridView.Rows[this.uiLogGridView.Rows.Count - 1].Cells[this.columnTime.Name];
            }));
        }

        /// <summary>
        /// 清空 UI 日志与进度
        /// </summary>
        /// <remarks>开始下载前调用</remarks>
        private void ClearUiLogAndProgress()
        {
            // Reuses the clear button's handler, then resets the bar to its minimum.
            this.ClearUiLogBox_Click(null, null);
            this.SetProgress(this.progressBar.Minimum);
        }

        /// <summary>
        /// 清空 UI 日志框单击
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void ClearUiLogBox_Click(object sender, EventArgs e)
        {
            this.uiLogGridView.Rows.Clear();
        }
        #endregion

        /// <summary>
        /// UI 日志视图单元格绘制
        /// </summary>
        /// <param name="sender">消息源</param>
        /// <param name="e">事件参数</param>
        private void UiLogGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Header cells are painted with default colours.
            if (e.RowIndex < 0)
            {
                return;
            }
            // Colours are chosen by exact match on the level text. Any other level keeps the default
            // colour.
            var level = this.uiLogGridView.Rows[e.RowIndex].Cells[this.columnLevel.Name].Value.ToString();
            switch (level)
            {
                case "错误":
                    e.CellStyle.ForeColor = Color.Red;
                    break;
                case "警告":
                    e.CellStyle.ForeColor = Color.DarkOrange;
                    break;
                case "提示":
                    e.CellStyle.ForeColor = Color.Green;
                    break;
                case "消息":
                    e.CellStyle.ForeColor = Color.Blue;
                    break;
            }
        }

        /// <summary>
        /// 进度事件
        /// </summary>
        /// <param name="message">消息</param>
        /// <remarks>使用 BeginInvoke 是为了避免另一个线程消息死锁</remarks>
        private void OnProgressEvent(string message)
        {
            // Every client callback runs on the UI thread. Each one either ends the session when
            // all clients have finished or shows the slowest client's progress.
            this.BeginInvoke(new Action(() =>
            {
                if (this.IsDownloadFinished())
                {
                    // When every client succeeded, the bar is filled and the client's message is
                    // shown, or "结束下载。" when the message is empty; syncMessageFinished ensures
                    // only the first such report does this.
                    if (this.IsDownloadSuccess())
                    {
                        // 不需要同步消息
                        if (!this.syncMessageFinished)
                        {
                            this.EndDownloadStatus(this.progressBar.Maximum);
                            CMessageBox.ShowInformationBox(this, message.IsNullOrEmpty() ? "结束下载。" : message, "提示");
                        }
                    }
                    else if (!this.syncMessageFinished)
                    {
                        // The outcome is read before EndDownloadStatus clears the clients.
                        bool fail = this.IsDownloadFail();
                        bool cancel = this.IsDownloadCancel();
                        // The names of the failed clients are joined with "，" before
                        // EndDownloadStatus disposes the list.
                        string clients =  this.downloadClientList.FindAll(client => client.IsFail).Select(client => client.Name).ToArray().Join("，");
                        this.EndDownloadStatus(this.progressBar.Minimum);
                        // If every client failed, one error is shown. If only some failed and none
                        // was cancelled, the failed ones are named: client A succeeding and B
                        // failing gives "“B”下载失败。". A cancel with only some failed ends the
                        // session silently.
                        if (fail)
                        {
                            CMessageBox.ShowErrorBox(this, message.IsNullOrEmpty() ? "下载失败。" : message, "错误");
                        }
                        else if (!cancel)
                        {
                            CMessageBox.ShowErrorBox(this, message.IsNullOrEmpty() ? "“"+clients+ "”下载失败。" : message, "错误");
                        }
                    }
                }
                else
                {
                    // Until every client has finished, the bar shows the lowest progress among the
                    // clients.
                    this.SetProgress(this.GetDownloadProgress());
                }

            }));
        }

        /// <summary>
        /// 初始化界面组件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tooBarPanel = new Panel();
            this.clearUiLogBox = new Button();
            this.makeNandBox = new Button();
            this.downloadBox = new Button();
            this.saveAsConfigFileBox = new Button();
            this.saveConfigFileBox = new Button();
            this.loadConfigFileBox = new Button();
            this.settingBox = new Button();
            this.projectPanel = new Panel();
            this.projectNamesBox = new ComboBox();
            this.serialPortBox = new ComboBox();
            this.channelPanel = new Panel();
            this.tftpRadioBox = new RadioButton();
            this.usbSerialPortRadioBox = new RadioButton();
            this.uartSerialPortRadioBox = new RadioButton();
            this.serialPortGridView = new DataGridView();
            this.columnPortSelected = new DataGridViewCheckBoxColumn();
            this.columnPortName = new DataGridViewTextBoxColumn();
            this.fileGridView = new DataGridView();
            this.columnSelected = new DataGridViewCheckBoxColumn();
            this.columnFileType = new DataGridViewComboBoxColumn();
            this.columnFileId = new DataGridViewTextBoxColumn();
            this.columnFileName = new DataGridViewTextBoxColumn();
            this.columnSelectFile = new DataGridViewImageColumn();
            this.columnFileLength = new DataGridViewTextBoxColumn();
            this.columnStartAddress = new DataGridViewTextBoxColumn();
            this.columnAddress = new DataGridViewTextBoxColumn();
            this.columnFillMemoryValue = new DataGridViewTextBoxColumn();
            this.columnSpiInfo = new DataGridViewTextBoxColumn();
            this.columnOperator = new DataGridViewImageColumn();
            this.uiLogGridView = new DataGridView();
            this.columnTime = new DataGridViewTextBoxColumn();
            this.columnChannel = new DataGridViewTextBoxColumn();
            this.columnLevel = new DataGridViewTextBoxColumn();
            this.columnContent = new DataGridViewTextBoxColumn();
            this.statusBar = new StatusStrip();
            this.progressBar = new ToolStripProgressBar();
            this.toolTipBox = new ToolTip(this.components);
            this.splitter1 = new Splitter();
            this.serialPortFilterTimer = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new OpenFileDialog();
            this.boardPanel = new Panel();
            this.tftpPanel = new Panel();
            this.boardMacAddressBox = new AddressBox.MACAddressTextBox();
            this.boardGatewayBox = new AddressBox.IPv4AddressTextBox();
            this.boardSubnetMaskBox = new AddressBox.IPv4AddressTextBox();
            this.boardIPAddressBox = new AddressBox.IPv4AddressTextBox();
            this.saveBoardInfoBox = new Button();
            this.boardMacAddressTitleBox = new Label();
            this.boardGatewayTitleBox = new Label();
            this.boardSubnetMaskTitleBox = new Label();
            this.boardIPAddressTitleBox = new Label();
            this.mediumPanel = new Panel();
            this.sdioBox = new RadioButton();
            this.emmcBox = new RadioButton();
            this.nandFlashBox = new RadioButton();
            this.norFlashBox = new RadioButton();
            this.loadConfigFileDialog = new OpenFileDialog();
            this.saveConfigFileDialog = new SaveFileDialog();
            this.tooBarPanel.SuspendLayout();
            this.projectPanel.SuspendLayout();
            this.channelPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.serialPortGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fileGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiLogGridView)).BeginInit();
            this.statusBar.SuspendLayout();
            this.boardPanel.SuspendLayout();
            this.tftpPanel.SuspendLayout();
            this.mediumPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tooBarPanel
            // 
            this.tooBarPanel.Controls.Add(this.clearUiLogBox);
            this.tooBarPanel.Controls.Add(this.makeNandBox);
            this.tooBarPanel.Controls.Add(this.downloadBox);
            this.tooBarPanel.Controls.Add(this.saveAsConfigFileBox);
            this.tooBarPanel.Controls.Add(this.saveConfigFileBox);
            this.tooBarPanel.Controls.Add(this.loadConfigFileBox);
            this.tooBarPanel.Controls.Add(this.settingBox);
            this.tooBarPanel.Controls.Add(this.projectPanel);
            this.tooBarPanel.Controls.Add(this.channelPanel);
            this.tooBarPanel.Dock = DockStyle.Top;
            this.tooBarPanel.Location = new Point(0, 0);
            this.tooBarPanel.Name = "tooBarPanel";
            this.tooBarPanel.Size = new Size(1184, 40);
            this.tooBarPanel.TabIndex = 0;
            this.tooBarPanel.Click += new EventHandler(this.Panel_Click);
            // 
            // clearUiLogBox
            // 
            this.clearUiLogBox.Dock = DockStyle.Left;
            this.clearUiLogBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.clearUiLogBox.FlatStyle = FlatStyle.Flat;
            this.clearUiLogBox.Image = Resources.Clear;
            this.clearUiLogBox.Location = new Point(1088, 0);
            this.clearUiLogBox.Name = "clearUiLogBox";
            this.clearUiLogBox.Size = new Size(40, 40);
            this.clearUiLogBox.TabIndex = 8;
            this.toolTipBox.SetToolTip(this.clearUiLogBox, "清空日志视图");
            this.clearUiLogBox.UseVisualStyleBackColor = true;
            this.clearUiLogBox.Click += new EventHandler(this.ClearUiLogBox_Click);
            // 
            // makeNandBox
            // 
            this.makeNandBox.Dock = DockStyle.Left;
            this.makeNandBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.makeNandBox.FlatStyle = FlatStyle.Flat;
            this.makeNandBox.Image = Resources.MakeNand;
            this.makeNandBox.Location = new Point(1048, 0);
            this.makeNandBox.Name = "makeNandBox";
            this.makeNandBox.Size = new Size(40, 40);
            this.makeNandBox.TabIndex = 7;
            this.toolTipBox.SetToolTip(this.makeNandBox, "制作 Nand 烧片器镜像");
            this.makeNandBox.UseVisualStyleBackColor = true;
            this.makeNandBox.Click += new EventHandler(this.MakeNandBox_Click);
            // 
            // downloadBox
            // 
            this.downloadBox.Dock = DockStyle.Left;
            this.downloadBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.downloadBox.FlatStyle = FlatStyle.Flat;
            this.downloadBox.Image = Resources.Download;
            this.downloadBox.Location = new Point(1008, 0);
            this.downloadBox.Name = "downloadBox";
            this.downloadBox.Size = new Size(40, 40);
            this.downloadBox.TabIndex = 6;
            this.toolTipBox.SetToolTip(this.downloadBox, "开始下载数据");
            this.downloadBox.UseVisualStyleBackColor = true;
            this.downloadBox.Click += new EventHandler(this.DownloadBox_Click);
            // 
            // saveAsConfigFileBox
            // 
            this.saveAsConfigFileBox.Dock = DockStyle.Left;
            this.saveAsConfigFileBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.saveAsConfigFileBox.FlatStyle = FlatStyle.Flat;
            this.saveAsConfigFileBox.Image = Resources.SaveAs;
            this.saveAsConfigFileBox.Location = new Point(968, 0);
            this.saveAsConfigFileBox.Name = "saveAsConfigFileBox";
            this.saveAsConfigFileBox.Size = new Size(40, 40);
            this.saveAsConfigFileBox.TabIndex = 5;
            this.toolTipBox.SetToolTip(this.saveAsConfigFileBox, "另存为下载文件配置");
            this.saveAsConfigFileBox.UseVisualStyleBackColor = true;
            this.saveAsConfigFileBox.Click += new EventHandler(this.SaveAsConfigFileBox_Click);
            // 
            // saveConfigFileBox
            // 
            this.saveConfigFileBox.Dock = DockStyle.Left;
            this.saveConfigFileBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.saveConfigFileBox.FlatStyle = FlatStyle.Flat;
            this.saveConfigFileBox.Image = Resources.Save;
            this.saveConfigFileBox.Location = new Point(928, 0);
            this.saveConfigFileBox.Name = "saveConfigFileBox";
            this.saveConfigFileBox.Size = new Size(40, 40);
            this.saveConfigFileBox.TabIndex = 4;
            this.toolTipBox.SetToolTip(this.saveConfigFileBox, "保存下载文件配置");
            this.saveConfigFileBox.UseVisualStyleBackColor = true;
            this.saveConfigFileBox.Click += new EventHandler(this.SaveConfigFileBox_Click);
            // 
            // loadConfigFileBox
            // 
            this.loadConfigFileBox.Dock = DockStyle.Left;
            this.loadConfigFileBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.loadConfigFileBox.FlatStyle = FlatStyle.Flat;
            this.loadConfigFileBox.Image = Resources.Load;
            this.loadConfigFileBox.Location = new Point(888, 0);
            this.loadConfigFileBox.Name = "loadConfigFileBox";
            this.loadConfigFileBox.Size = new Size(40, 40);
            this.loadConfigFileBox.TabIndex = 3;
            this.toolTipBox.SetToolTip(this.loadConfigFileBox, "打开下载文件配置");
            this.loadConfigFileBox.UseVisualStyleBackColor = true;
            this.loadConfigFileBox.Click += new EventHandler(this.LoadConfigFileBox_Click);
            // 
            // settingBox
            // 
            this.settingBox.Dock = DockStyle.Left;
            this.settingBox.FlatAppearance.BorderColor = SystemColors.Control;
            this.settingBox.FlatStyle = FlatStyle.Flat;
            this.settingBox.Image = Resources.Setting;
            this.settingBox.Location = new Point(848, 0);
            this.settingBox.Name = "settingBox";
            this.settingBox.Size = new Size(40, 40);
            this.settingBox.TabIndex = 2;
            this.toolTipBox.SetToolTip(this.settingBox, "属性设置");
            this.settingBox.UseVisualStyleBackColor = true;
            this.settingBox.Click += new EventHandler(this.SettingBox_Click);
            // 
            // projectPanel
            // 
            this.projectPanel.Controls.Add(this.projectNamesBox);
            this.projectPanel.Controls.Add(this.serialPortBox);
            this.projectPanel.Dock = DockStyle.Left;
            this.projectPanel.Location = new Point(268, 0);
            this.projectPanel.Name = "projectPanel";
            this.projectPanel.Size = new Size(580, 40);
            this.projectPanel.TabIndex = 1;
            this.projectPanel.Click += new EventHandler(this.Panel_Click);
            // 
            // projectNamesBox
            // 
            this.projectNamesBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.projectNamesBox.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.projectNamesBox.FormattingEnabled = true;
            this.projectNamesBox.Location = new Point(319, 9);
            this.projectNamesBox.Name = "projectNamesBox";
            this.projectNamesBox.Size = new Size(252, 22);
            this.projectNamesBox.TabIndex = 2;
            this.projectNamesBox.SelectedIndexChanged += new EventHandler(this.ProjectNamesBox_SelectedIndexChanged);
            // 
            // serialPortBox
            // 
            this.serialPortBox.DropDownHeight = 1;
            this.serialPortBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.serialPortBox.Font = new Font("宋体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.serialPortBox.FormattingEnabled = true;
            this.serialPortBox.IntegralHeight = false;
            this.serialPortBox.ItemHeight = 14;
            this.serialPortBox.Location = new Point(285, 9);
            this.serialPortBox.Name = "serialPortBox";
            this.serialPortBox.Size = new Size(20, 22);
            this.serialPortBox.TabIndex = 0;
            this.serialPortBox.DropDown += new EventHandler(this.SerialPortBox_DropDown);
            this.serialPortBox.DropDownClosed += new EventHandler(this.SerialPortBox_DropDownClosed);
            // 
            // channelPanel
            // 
            this.channelPanel.Controls.Add(this.tftpRadioBox);
            this.channelPanel.Controls.Add(this.usbSerialPortRadioBox);
            this.channelPanel.Controls.Add(this.uartSerialPortRadioBox);
            this.channelPanel.Dock = DockStyle.Left;
            this.channelPanel.Location = new Point(0, 0);
            this.channelPanel.Name = "channelPanel";
            this.channelPanel.Size = new Size(268, 40);
            this.channelPanel.TabIndex = 0;
            this.channelPanel.Click += new EventHandler(this.Panel_Click);
            // 
            // tftpRadioBox
            // 
            this.tftpRadioBox.AutoSize = true;
            this.tftpRadioBox.Location = new Point(206, 12);
            this.tftpRadioBox.Name = "tftpRadioBox";
            this.tftpRadioBox.Size = new Size(47, 16);
            this.tftpRadioBox.TabIndex = 2;
            this.tftpRadioBox.Text = "TFTP";
            this.tftpRadioBox.UseVisualStyleBackColor = true;
            this.tftpRadioBox.CheckedChanged += new EventHandler(this.ChannelRadioBox_CheckedChanged);
            // 
            // usbSerialPortRadioBox
            // 
            this.usbSerialPortRadioBox.AutoSize = true;
            this.usbSerialPortRadioBox.Location = new Point(112, 12);
            this.usbSerialPortRadioBox.Name = "usbSerialPortRadioBox";
            this.usbSerialPortRadioBox.Size = new Size(71, 16);
            this.usbSerialPortRadioBox.TabIndex = 1;
            this.usbSerialPortRadioBox.Text = "USB 串口";
            this.usbSerialPortRadioBox.UseVisualStyleBackColor = true;
            this.usbSerialPortRadioBox.CheckedChanged += new EventHandler(this.ChannelRadioBox_CheckedChanged);
            // 
            // uartSerialPortRadioBox
            // 
            this.uartSerialPortRadioBox.AutoSize = true;
            this.uartSerialPortRadioBox.Checked = true;
            this.uartSerialPortRadioBox.Location = new Point(12, 12);
            this.uartSerialPortRadioBox.Name = "uartSerialPortRadioBox";
            this.uartSerialPortRadioBox.Size = new Size(77, 16);
            this.uartSerialPortRadioBox.TabIndex = 0;
            this.uartSerialPortRadioBox.TabStop = true;
            this.uartSerialPortRadioBox.Text = "UART 串口";
            this.uartSerialPortRadioBox.UseVisualStyleBackColor = true;
            this.uartSerialPortRadioBox.CheckedChanged += new EventHandler(this.ChannelRadioBox_CheckedChanged);
            // 
            // serialPortGridView
            // 
            this.serialPortGridView.AllowUserToAddRows = false;
            this.serialPortGridView.AllowUserToDeleteRows = false;
            this.serialPortGridView.AllowUserToResizeColumns = false;
            this.serialPortGridView.AllowUserToResizeRows = false;
            this.serialPortGridView.BackgroundColor = Color.White;
            this.serialPortGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.serialPortGridView.ColumnHeadersVisible = false;
            this.serialPortGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.columnPortSelected,
            this.columnPortName});
            this.serialPortGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            this.serialPortGridView.Location = new Point(268, 161);
            this.serialPortGridView.MultiSelect = false;
            this.serialPortGridView.Name = "serialPortGridView";
            this.serialPortGridView.RowHeadersVisible = false;
            this.serialPortGridView.RowTemplate.Height = 20;
            this.serialPortGridView.ScrollBars = ScrollBars.None;
            this.serialPortGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.serialPortGridView.Size = new Size(280, 150);
            this.serialPortGridView.TabIndex = 1;
            this.serialPortGridView.CellClick += new DataGridViewCellEventHandler(this.SerialPortGridView_CellClick);
            this.serialPortGridView.CellContentClick += new DataGridViewCellEventHandler(this.SerialPortGridView_CellContentClick);
            this.serialPortGridView.Leave += new EventHandler(this.SerialPortGridView_Leave);
            // 
            // columnPortSelected
            // 
            this.columnPortSelected.DataPropertyName = "Selected";
            this.columnPortSelected.HeaderText = "选择";
            this.columnPortSelected.Name = "columnPortSelected";
            this.columnPortSelected.ReadOnly = true;
            this.columnPortSelected.Resizable = DataGridViewTriState.False;
            this.columnPortSelected.Width = 40;
            // 
            // columnPortName
            // 
            this.columnPortName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnPortName.DataPropertyName = "Name";
            this.columnPortName.HeaderText = "名称";
            this.columnPortName.Name = "columnPortName";
            this.columnPortName.ReadOnly = true;
            this.columnPortName.Resizable = DataGridViewTriState.False;
            this.columnPortName.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // fileGridView
            // 
            this.fileGridView.AllowUserToAddRows = false;
            this.fileGridView.AllowUserToDeleteRows = false;
            this.fileGridView.AllowUserToResizeRows = false;
            this.fileGridView.BackgroundColor = Color.WhiteSmoke;
            this.fileGridView.BorderStyle = BorderStyle.None;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = Color.White;
            dataGridViewCellStyle1.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.fileGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.fileGridView.ColumnHeadersHeight = 24;
            this.fileGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.fileGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.columnSelected,
            this.columnFileType,
            this.columnFileId,
            this.columnFileName,
            this.columnSelectFile,
            this.columnFileLength,
            this.columnStartAddress,
            this.columnAddress,
            this.columnFillMemoryValue,
            this.columnSpiInfo,
            this.columnOperator});
            this.fileGridView.Dock = DockStyle.Top;
            this.fileGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            this.fileGridView.Location = new Point(0, 80);
            this.fileGridView.MultiSelect = false;
            this.fileGridView.Name = "fileGridView";
            this.fileGridView.RowHeadersWidth = 30;
            this.fileGridView.RowTemplate.Height = 24;
            this.fileGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.fileGridView.Size = new Size(1184, 341);
            this.fileGridView.TabIndex = 2;
            this.fileGridView.CellClick += new DataGridViewCellEventHandler(this.FileGridView_CellClick);
            this.fileGridView.CellMouseMove += new DataGridViewCellMouseEventHandler(this.FileGridView_CellMouseMove);
            this.fileGridView.DataError += new DataGridViewDataErrorEventHandler(this.FileGridView_DataError);
            this.fileGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.FileGridView_EditingControlShowing);
            // 
            // columnSelected
            // 
            this.columnSelected.DataPropertyName = "Selected";
            this.columnSelected.HeaderText = "选择";
            this.columnSelected.Name = "columnSelected";
            this.columnSelected.Width = 50;
            // 
            // columnFileType
            // 
            this.columnFileType.DataPropertyName = "FileType";
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.columnFileType.DefaultCellStyle = dataGridViewCellStyle2;
            this.columnFileType.HeaderText = "文件类型";
            this.columnFileType.Items.AddRange(new object[] {
            "PDL",
            "SDL",
            "IMG"});
            this.columnFileType.Name = "columnFileType";
            this.columnFileType.Resizable = DataGridViewTriState.True;
            this.columnFileType.Width = 80;
            // 
            // columnFileId
            // 
            this.columnFileId.DataPropertyName = "FileId";
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.columnFileId.DefaultCellStyle = dataGridViewCellStyle3;
            this.columnFileId.HeaderText = "文件 ID";
            this.columnFileId.Name = "columnFileId";
            this.columnFileId.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnFileId.Width = 80;
            // 
            // columnFileName
            // 
            this.columnFileName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnFileName.DataPropertyName = "FullFileName";
            this.columnFileName.HeaderText = "文件名称";
            this.columnFileName.Name = "columnFileName";
            this.columnFileName.ReadOnly = true;
            this.columnFileName.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // columnSelectFile
            // 
            this.columnSelectFile.HeaderText = "选择文件";
            this.columnSelectFile.Image = Resources.OpenFileEnabled;
            this.columnSelectFile.Name = "columnSelectFile";
            this.columnSelectFile.ReadOnly = true;
            this.columnSelectFile.Resizable = DataGridViewTriState.True;
            this.columnSelectFile.Width = 70;
            // 
            // columnFileLength
            // 
            this.columnFileLength.DataPropertyName = "FileLength";
            this.columnFileLength.HeaderText = "文件长度(字节)";
            this.columnFileLength.Name = "columnFileLength";
            this.columnFileLength.ReadOnly = true;
            this.columnFileLength.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnFileLength.Width = 120;
            // 
            // columnStartAddress
            // 
            this.columnStartAddress.DataPropertyName = "StartAddress";
            this.columnStartAddress.HeaderText = "起始地址";
            this.columnStartAddress.Name = "columnStartAddress";
            this.columnStartAddress.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnStartAddress.Width = 120;
            // 
            // columnAddress
            // 
            this.columnAddress.DataPropertyName = "Address";
            this.columnAddress.HeaderText = "Flash 地址";
            this.columnAddress.Name = "columnAddress";
            this.columnAddress.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnAddress.Width = 120;
            // 
            // columnFillMemoryValue
            // 
            this.columnFillMemoryValue.DataPropertyName = "FillMemoryValue";
            this.columnFillMemoryValue.HeaderText = "内存填充值";
            this.columnFillMemoryValue.Name = "columnFillMemoryValue";
            this.columnFillMemoryValue.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnFillMemoryValue.Width = 80;
            // 
            // columnSpiInfo
            // 
            this.columnSpiInfo.DataPropertyName = "SpiInfo";
            this.columnSpiInfo.HeaderText = "SPI 信息";
            this.columnSpiInfo.Name = "columnSpiInfo";
            this.columnSpiInfo.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // columnOperator
            // 
            this.columnOperator.HeaderText = "";
            this.columnOperator.Image = Resources.DeleteEnabled;
            this.columnOperator.Name = "columnOperator";
            this.columnOperator.Resizable = DataGridViewTriState.True;
            this.columnOperator.Width = 40;
            // 
            // uiLogGridView
            // 
            this.uiLogGridView.AllowUserToAddRows = false;
            this.uiLogGridView.AllowUserToDeleteRows = false;
            this.uiLogGridView.AllowUserToResizeRows = false;
            this.uiLogGridView.BackgroundColor = Color.White;
            this.uiLogGridView.BorderStyle = BorderStyle.None;
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.BackColor = SystemColors.Control;
            dataGridViewCellStyle4.Font = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle4.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = DataGridViewTriState.True;
            this.uiLogGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.uiLogGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.uiLogGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.columnTime,
            this.columnChannel,
            this.columnLevel,
            this.columnContent});
            this.uiLogGridView.Dock = DockStyle.Fill;
            this.uiLogGridView.GridColor = Color.WhiteSmoke;
            this.uiLogGridView.Location = new Point(0, 424);
            this.uiLogGridView.MultiSelect = false;
            this.uiLogGridView.Name = "uiLogGridView";
            this.uiLogGridView.ReadOnly = true;
            this.uiLogGridView.RowHeadersWidth = 30;
            this.uiLogGridView.RowTemplate.Height = 23;
            this.uiLogGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.uiLogGridView.Size = new Size(1184, 246);
            this.uiLogGridView.TabIndex = 4;
            this.uiLogGridView.CellPainting += new DataGridViewCellPaintingEventHandler(this.UiLogGridView_CellPainting);
            // 
            // columnTime
            // 
            this.columnTime.DataPropertyName = "Time";
            dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.Format = "T";
            dataGridViewCellStyle5.NullValue = null;
            this.columnTime.DefaultCellStyle = dataGridViewCellStyle5;
            this.columnTime.HeaderText = "时间";
            this.columnTime.Name = "columnTime";
            this.columnTime.ReadOnly = true;
            this.columnTime.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnTime.Width = 80;
            // 
            // columnChannel
            // 
            this.columnChannel.DataPropertyName = "Channel";
            dataGridViewCellStyle6.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.columnChannel.DefaultCellStyle = dataGridViewCellStyle6;
            this.columnChannel.HeaderText = "通道";
            this.columnChannel.Name = "columnChannel";
            this.columnChannel.ReadOnly = true;
            this.columnChannel.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnChannel.Width = 150;
            // 
            // columnLevel
            // 
            this.columnLevel.DataPropertyName = "Level";
            dataGridViewCellStyle7.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.columnLevel.DefaultCellStyle = dataGridViewCellStyle7;
            this.columnLevel.HeaderText = "级别";
            this.columnLevel.Name = "columnLevel";
            this.columnLevel.ReadOnly = true;
            this.columnLevel.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.columnLevel.Width = 60;
            // 
            // columnContent
            // 
            this.columnContent.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnContent.DataPropertyName = "Content";
            this.columnContent.HeaderText = "内容";
            this.columnContent.Name = "columnContent";
            this.columnContent.ReadOnly = true;
            this.columnContent.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new ToolStripItem[] {
            this.progressBar});
            this.statusBar.Location = new Point(0, 670);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new Size(1184, 22);
            this.statusBar.TabIndex = 3;
            // 
            // progressBar
            // 
            this.progressBar.AutoSize = false;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(1364, 16);
            this.progressBar.Step = 1;
            // 
            // splitter1
            // 
            this.splitter1.Dock = DockStyle.Top;
            this.splitter1.Location = new Point(0, 421);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new Size(1184, 3);
            this.splitter1.TabIndex = 3;
            this.splitter1.TabStop = false;
            // 
            // serialPortFilterTimer
            // 
            this.serialPortFilterTimer.Enabled = true;
            this.serialPortFilterTimer.Interval = 1000;
            this.serialPortFilterTimer.Tick += new EventHandler(this.SerialPortFilterTimer_Tick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "所有文件(*.*)|*.*";
            // 
            // boardPanel
            // 
            this.boardPanel.BorderStyle = BorderStyle.FixedSingle;
            this.boardPanel.Controls.Add(this.tftpPanel);
            this.boardPanel.Controls.Add(this.mediumPanel);
            this.boardPanel.Dock = DockStyle.Top;
            this.boardPanel.Location = new Point(0, 40);
            this.boardPanel.Name = "boardPanel";
            this.boardPanel.Size = new Size(1184, 40);
            this.boardPanel.TabIndex = 1;
            this.boardPanel.Click += new EventHandler(this.Panel_Click);
            // 
            // tftpPanel
            // 
            this.tftpPanel.Controls.Add(this.boardMacAddressBox);
            this.tftpPanel.Controls.Add(this.boardGatewayBox);
            this.tftpPanel.Controls.Add(this.boardSubnetMaskBox);
            this.tftpPanel.Controls.Add(this.boardIPAddressBox);
            this.tftpPanel.Controls.Add(this.saveBoardInfoBox);
            this.tftpPanel.Controls.Add(this.boardMacAddressTitleBox);
            this.tftpPanel.Controls.Add(this.boardGatewayTitleBox);
            this.tftpPanel.Controls.Add(this.boardSubnetMaskTitleBox);
            this.tftpPanel.Controls.Add(this.boardIPAddressTitleBox);
            this.tftpPanel.Dock = DockStyle.Left;
            this.tftpPanel.Location = new Point(215, 0);
            this.tftpPanel.Name = "tftpPanel";
            this.tftpPanel.Size = new Size(967, 38);
            this.tftpPanel.TabIndex = 1;
            this.tftpPanel.Visible = false;
            // 
            // boardMacAddressBox
            // 
            this.boardMacAddressBox.AutoSize = true;
            this.boardMacAddressBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.boardMacAddressBox.BackColor = SystemColors.Window;
            this.boardMacAddressBox.BorderStyle = BorderStyle.FixedSingle;
            this.boardMacAddressBox.Cursor = Cursors.IBeam;
            this.boardMacAddressBox.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.boardMacAddressBox.IsColonSeperator = true;
            this.boardMacAddressBox.Location = new Point(687, 8);
            this.boardMacAddressBox.Margin = new Padding(2);
            this.boardMacAddressBox.Name = "boardMacAddressBox";
            this.boardMacAddressBox.Size = new Size(174, 21);
            this.boardMacAddressBox.TabIndex = 7;
            // 
            // boardGatewayBox
            // 
            this.boardGatewayBox.AutoSize = true;
            this.boardGatewayBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.boardGatewayBox.BackColor = SystemColors.Window;
            this.boardGatewayBox.BorderStyle = BorderStyle.FixedSingle;
            this.boardGatewayBox.Cursor = Cursors.IBeam;
            this.boardGatewayBox.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.boardGatewayBox.IPAddress = ((System.Net.IPAddress)(resources.GetObject("boardGatewayBox.IPAddress")));
            this.boardGatewayBox.Location = new Point(469, 8);
            this.boardGatewayBox.Margin = new Padding(2);
            this.boardGatewayBox.Name = "boardGatewayBox";
            this.boardGatewayBox.Size = new Size(136, 21);
            this.boardGatewayBox.TabIndex = 5;
            // 
            // boardSubnetMaskBox
            // 
            this.boardSubnetMaskBox.AutoSize = true;
            this.boardSubnetMaskBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.boardSubnetMaskBox.BackColor = SystemColors.Window;
            this.boardSubnetMaskBox.BorderStyle = BorderStyle.FixedSingle;
            this.boardSubnetMaskBox.Cursor = Cursors.IBeam;
            this.boardSubnetMaskBox.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.boardSubnetMaskBox.IPAddress = ((System.Net.IPAddress)(resources.GetObject("boardSubnetMaskBox.IPAddress")));
            this.boardSubnetMaskBox.Location = new Point(274, 8);
            this.boardSubnetMaskBox.Margin = new Padding(2);
            this.boardSubnetMaskBox.Name = "boardSubnetMaskBox";
            this.boardSubnetMaskBox.Size = new Size(136, 21);
            this.boardSubnetMaskBox.TabIndex = 3;
            // 
            // boardIPAddressBox
            // 
            this.boardIPAddressBox.AutoSize = true;
            this.boardIPAddressBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.boardIPAddressBox.BackColor = SystemColors.Window;
            this.boardIPAddressBox.BorderStyle = BorderStyle.FixedSingle;
            this.boardIPAddressBox.Cursor = Cursors.IBeam;
            this.boardIPAddressBox.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.boardIPAddressBox.IPAddress = ((System.Net.IPAddress)(resources.GetObject("boardIPAddressBox.IPAddress")));
            this.boardIPAddressBox.Location = new Point(59, 8);
            this.boardIPAddressBox.Margin = new Padding(2);
            this.boardIPAddressBox.Name = "boardIPAddressBox";
            this.boardIPAddressBox.Size = new Size(136, 21);
            this.boardIPAddressBox.TabIndex = 1;
            // 
            // saveBoardInfoBox
            // 
            this.saveBoardInfoBox.Location = new Point(889, 8);
            this.saveBoardInfoBox.Name = "saveBoardInfoBox";
            this.saveBoardInfoBox.Size = new Size(50, 23);
            this.saveBoardInfoBox.TabIndex = 8;
            this.saveBoardInfoBox.Text = "保存";
            this.saveBoardInfoBox.UseVisualStyleBackColor = true;
            this.saveBoardInfoBox.Click += new EventHandler(this.SaveBoardInfoBox_Click);
            // 
            // boardMacAddressTitleBox
            // 
            this.boardMacAddressTitleBox.AutoSize = true;
            this.boardMacAddressTitleBox.Location = new Point(630, 13);
            this.boardMacAddressTitleBox.Name = "boardMacAddressTitleBox";
            this.boardMacAddressTitleBox.Size = new Size(53, 12);
            this.boardMacAddressTitleBox.TabIndex = 6;
            this.boardMacAddressTitleBox.Text = "MAC 地址";
            // 
            // boardGatewayTitleBox
            // 
            this.boardGatewayTitleBox.AutoSize = true;
            this.boardGatewayTitleBox.Location = new Point(435, 13);
            this.boardGatewayTitleBox.Name = "boardGatewayTitleBox";
            this.boardGatewayTitleBox.Size = new Size(29, 12);
            this.boardGatewayTitleBox.TabIndex = 4;
            this.boardGatewayTitleBox.Text = "网关";
            // 
            // boardSubnetMaskTitleBox
            // 
            this.boardSubnetMaskTitleBox.AutoSize = true;
            this.boardSubnetMaskTitleBox.Location = new Point(217, 13);
            this.boardSubnetMaskTitleBox.Name = "boardSubnetMaskTitleBox";
            this.boardSubnetMaskTitleBox.Size = new Size(53, 12);
            this.boardSubnetMaskTitleBox.TabIndex = 2;
            this.boardSubnetMaskTitleBox.Text = "子网掩码";
            // 
            // boardIPAddressTitleBox
            // 
            this.boardIPAddressTitleBox.AutoSize = true;
            this.boardIPAddressTitleBox.Location = new Point(8, 13);
            this.boardIPAddressTitleBox.Name = "boardIPAddressTitleBox";
            this.boardIPAddressTitleBox.Size = new Size(47, 12);
            this.boardIPAddressTitleBox.TabIndex = 0;
            this.boardIPAddressTitleBox.Text = "IP 地址";
            // 
            // mediumPanel
            // 
            this.mediumPanel.Controls.Add(this.sdioBox);
            this.mediumPanel.Controls.Add(this.emmcBox);
            this.mediumPanel.Controls.Add(this.nandFlashBox);
            this.mediumPanel.Controls.Add(this.norFlashBox);
            this.mediumPanel.Dock = DockStyle.Left;
            this.mediumPanel.Location = new Point(0, 0);
            this.mediumPanel.Name = "mediumPanel";
            this.mediumPanel.Size = new Size(215, 38);
            this.mediumPanel.TabIndex = 0;
            // 
            // sdioBox
            // 
            this.sdioBox.AutoSize = true;
            this.sdioBox.Location = new Point(162, 11);
            this.sdioBox.Name = "sdioBox";
            this.sdioBox.Size = new Size(47, 16);
            this.sdioBox.TabIndex = 3;
            this.sdioBox.Text = "SDIO";
            this.sdioBox.UseVisualStyleBackColor = true;
            this.sdioBox.Visible = false;
            this.sdioBox.CheckedChanged += new EventHandler(this.UartMediumTypeRadioBox_CheckedChanged);
            // 
            // emmcBox
            // 
            this.emmcBox.AutoSize = true;
            this.emmcBox.Location = new Point(109, 11);
            this.emmcBox.Name = "emmcBox";
            this.emmcBox.Size = new Size(47, 16);
            this.emmcBox.TabIndex = 2;
            this.emmcBox.Text = "EMMC";
            this.emmcBox.UseVisualStyleBackColor = true;
            this.emmcBox.CheckedChanged += new EventHandler(this.UartMediumTypeRadioBox_CheckedChanged);
            // 
            // nandFlashBox
            // 
            this.nandFlashBox.AutoSize = true;
            this.nandFlashBox.Location = new Point(56, 11);
            this.nandFlashBox.Name = "nandFlashBox";
            this.nandFlashBox.Size = new Size(47, 16);
            this.nandFlashBox.TabIndex = 1;
            this.nandFlashBox.Text = "NAND";
            this.nandFlashBox.UseVisualStyleBackColor = true;
            this.nandFlashBox.CheckedChanged += new EventHandler(this.UartMediumTypeRadioBox_CheckedChanged);
            // 
            // norFlashBox
            // 
            this.norFlashBox.AutoSize = true;
            this.norFlashBox.Checked = true;
            this.norFlashBox.Location = new Point(8, 11);
            this.norFlashBox.Name = "norFlashBox";
            this.norFlashBox.Size = new Size(41, 16);
            this.norFlashBox.TabIndex = 0;
            this.norFlashBox.TabStop = true;
            this.norFlashBox.Text = "NOR";
            this.norFlashBox.UseVisualStyleBackColor = true;
            this.norFlashBox.CheckedChanged += new EventHandler(this.UartMediumTypeRadioBox_CheckedChanged);
            // 
            // loadConfigFileDialog
            // 
            this.loadConfigFileDialog.DefaultExt = "json";
            this.loadConfigFileDialog.Filter = "配置文件(*.json)|*.json";
            // 
            // saveConfigFileDialog
            // 
            this.saveConfigFileDialog.DefaultExt = "json";
            this.saveConfigFileDialog.Filter = "配置文件(*.json)|*.json";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1184, 692);
            this.Controls.Add(this.serialPortGridView);
            this.Controls.Add(this.uiLogGridView);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.fileGridView);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.boardPanel);
            this.Controls.Add(this.tooBarPanel);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.MinimumSize = new Size(1200, 700);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "下载工具";
            this.Activated += new EventHandler(this.MainForm_Activated);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new EventHandler(this.MainForm_Load);
            this.SizeChanged += new EventHandler(this.MainForm_SizeChanged);
            this.tooBarPanel.ResumeLayout(false);
            this.projectPanel.ResumeLayout(false);
            this.channelPanel.ResumeLayout(false);
            this.channelPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.serialPortGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fileGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiLogGridView)).EndInit();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.boardPanel.ResumeLayout(false);
            this.tftpPanel.ResumeLayout(false);
            this.tftpPanel.PerformLayout();
            this.mediumPanel.ResumeLayout(false);
            this.mediumPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
