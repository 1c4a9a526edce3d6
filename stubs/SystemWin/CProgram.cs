// Stand-in for the SystemWin library (the maker's own, not to be had): CProgram, CMessageBox and
// CDataGridView.
using System;
using System.Windows.Forms;
using SystemCore;

namespace SystemWin
{
    public static class CProgram
    {
        public static void RunMainForm(Type programType, Func<bool> showMainForm, bool enableVisualStyles, bool catchExceptions)
        {
            if (enableVisualStyles)
            {
                Application.EnableVisualStyles();
            }
            Application.SetCompatibleTextRenderingDefault(false);
            if (catchExceptions)
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += (sender, e) => CProgram.ShowException(e.Exception);
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => CProgram.ShowException(e.ExceptionObject as Exception);
            }
            string name = programType.Assembly.GetName().Name;
            CLog.Info("Started {0}.", name);
            bool result = showMainForm();
            CLog.Info("Exited {0}: {1}.", name, result);
        }

        private static void ShowException(Exception e)
        {
            CLog.Error("Unhandled exception.", e);
            CMessageBox.ShowErrorBox(null, e == null ? "未知错误。" : e.Message, "错误");
        }
    }

    public static class CMessageBox
    {
        public static void ShowInformationBox(IWin32Window owner, string text, string caption)
        {
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowWarningBox(IWin32Window owner, string text, string caption)
        {
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowErrorBox(IWin32Window owner, string text, string caption)
        {
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static bool ShowQuestionBox(IWin32Window owner, string text, string caption, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, MessageBoxButtons.YesNo, icon) == DialogResult.Yes;
        }
    }

    public static class CDataGridView
    {
        public static void GoToFirstRow(DataGridView gridView)
        {
            DataGridViewColumn column = gridView.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
            if (gridView.Rows.Count > 0 && column != null)
            {
                gridView.CurrentCell = gridView.Rows[0].Cells[column.Index];
            }
        }
    }
}
