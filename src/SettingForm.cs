/*
 * Dialog that edits Settings.Default in place through a PropertyGrid. Edits reach the shared
 * settings object at once, so on close the form either saves them or reloads the saved values to
 * drop them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GarvaRo.Properties;

namespace GarvaRo
{
    // 属性设置窗口：确定保存设置，取消放弃修改
    internal class SettingForm : Form
    {
        private PropertyGrid settingGrid = new PropertyGrid();
        private Button okBox = new Button();
        private Button cancelBox = new Button();

        public SettingForm()
        {
            this.settingGrid.Dock = DockStyle.Top;
            this.settingGrid.Height = 420;
            this.settingGrid.ToolbarVisible = false;
            // The grid writes straight into Settings.Default, so code reading settings sees an
            // edit before OK is pressed.
            this.settingGrid.SelectedObject = Settings.Default;
            this.okBox.Text = "确定";
            this.okBox.Location = new Point(230, 430);
            // A button with a DialogResult closes a modal form with that result, which
            // OnFormClosed reads.
            this.okBox.DialogResult = DialogResult.OK;
            this.cancelBox.Text = "取消";
            this.cancelBox.Location = new Point(320, 430);
            this.cancelBox.DialogResult = DialogResult.Cancel;
            this.Controls.Add(this.settingGrid);
            this.Controls.Add(this.okBox);
            this.Controls.Add(this.cancelBox);
            this.AcceptButton = this.okBox;
            this.CancelButton = this.cancelBox;
            this.ClientSize = new Size(420, 465);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "属性设置";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Any other result, including closing with the title-bar button, counts as a cancel.
            if (this.DialogResult == DialogResult.OK)
            {
                Settings.Default.Save();
            }
            else
            {
                Settings.Default.Reload();
            }
            base.OnFormClosed(e);
        }
    }
}
