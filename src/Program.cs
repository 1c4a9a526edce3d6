/*
 * Starts the program by handing ShowMainForm to CProgram.RunMainForm; that callback deletes
 * expired log files, then runs the main window.
 */
namespace GarvaRo
{
  using System;
  using System.Windows.Forms;

  using SystemCore;
  using SystemWin;

  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      // 运行主窗口
      CProgram.RunMainForm(typeof(Program), ShowMainForm, true, true);
    }

    /// <summary>
    /// Returns true only after Application.Run returns, that is, once MainForm has closed.
    /// </summary>
    private static bool ShowMainForm()
    {
      // 清除 Log 目录下过期的文件
      CLog.ClearLogFiles(@"\Log", Properties.Settings.Default.LogKeepDays, "*.log");

      // 显示主窗口
      Application.Run(new MainForm());

      // 正常结束
      return true;
    }
  }
}
