/*
 * Collects NAND image parameters from the dialog and runs McBch.MakeImage once for each file name
 * passed to the constructor. The controls start from the last-saved settings. Choosing a target
 * folder is the only handler that enables the make button. Clicking it parses the page/ECC and
 * block-size text into a McBch.TImageInfo, saves the other choices, builds each image, and reports
 * the results.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GarvaRo
{
    internal partial class MakeNandFlashForm : Form
    {
        /// <summary>
        /// File names given to the constructor; each one is processed in order by MakeBox_Click.
        /// </summary>
        private String[] fileNames;

        public MakeNandFlashForm(String[] fileNames)
        {
            InitializeComponent();
            this.fileNames = fileNames;
            // A saved setting that matches no drop-down item leaves SelectedIndex at -1, so the
            // first item is selected instead.
            if (pageSizeEccTypeBox.SelectedIndex < 0)
            {
                pageSizeEccTypeBox.SelectedIndex = 0;
            }
            if (blockSizeBox.SelectedIndex < 0)
            {
                blockSizeBox.SelectedIndex = 0;
            }
            // Making stays disabled until a target folder is known, because every image is written
            // to targetPathBox.Text.
            makeBox.Enabled = !SystemCore.CObject.IsNullOrEmpty(targetPathBox.Text);
            if (SystemCore.CObject.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
            {
                // Without a saved path, the folder dialog opens at the application's own
                // directory.
                folderBrowserDialog.SelectedPath = Application.StartupPath;
            }
        }

        private void SelectTargetPathBox_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            targetPathBox.Text = folderBrowserDialog.SelectedPath;

            Properties.Settings settings = Properties.Settings.Default;
            // The target path is saved as soon as it is picked, apart from the settings written in
            // SaveLastSettings.
            settings.LastTftpNandTargetPath = folderBrowserDialog.SelectedPath;
            settings.Save();
            makeBox.Enabled = true;
        }

        private void SaveLastSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;

            SystemCore.CSettings appSettings = new SystemCore.CSettings();
            appSettings.LoadSettings(typeof(Properties.Settings));
            appSettings.SetValue("LastTftpNandPageSizeEccType", pageSizeEccTypeBox.Text);
            appSettings.SetValue("LastTftpNandOobSize", oobSizeBox.Value);
            appSettings.SetValue("LastTftpNandBlockSize", blockSizeBox.Text);
            appSettings.SetValue("LastTftpNandSplImageFlag", splImageFlagBox.Checked);
            appSettings.SetValue("LastTftpNandSplWithUboot", splWithUbootBox.Checked);
            appSettings.SetValue("LastTftpNandSplCopys", splCopysBox.Value);
            appSettings.SaveSettings();
            // Reload runs after SaveSettings so that Settings.Default reads the values just
            // written.
            settings.Reload();
        }

        private void MakeBox_Click(object sender, EventArgs e)
        {
            McBch.TImageInfo info = new McBch.TImageInfo();

            // Removing "K" and "bit" before splitting turns "4K/24bit/1K" into 4, 24 and 1, which
            // become a page size of 4096, ECC strength 24 and step size 1024.
            String[] pageEcc = pageSizeEccTypeBox.Text.Replace("K", String.Empty).Replace("bit", string.Empty).Split(new char[] { '/' });
            Int32.TryParse(pageEcc[0], out info.page_size);
            Int32.TryParse(pageEcc[1], out info.ecc_strength);
            Int32.TryParse(pageEcc[2], out info.ecc_step_size);
            info.page_size *= 1024;
            info.ecc_step_size *= 1024;
            info.oob_size = (Int32)oobSizeBox.Value;
            if (blockSizeBox.Text.Contains("K"))
            {
                // "512K" becomes 512 × 1024 = 524288 bytes, and "2M" becomes 2 × 1048576 = 2097152
                // bytes.
                Int32.TryParse(blockSizeBox.Text.Replace("K", String.Empty), out info.eraseblock_size);
                info.eraseblock_size *= 1024;
            }
            else if (blockSizeBox.Text.Contains("M"))
            {
                Int32.TryParse(blockSizeBox.Text.Replace("M", String.Empty), out info.eraseblock_size);
                info.eraseblock_size *= 1024 * 1024;
            }
            info.spl_image_flag = splImageFlagBox.Checked ? 1 : 0;
            // Pages per erase block: 524288 / 4096 = 128.
            info.block_page = info.eraseblock_size / info.page_size;
            info.spl_with_uboot = splWithUbootBox.Checked ? 1 : 0;
            info.spl_copys = (Int32)splCopysBox.Value;

            SaveLastSettings();

            String success = string.Empty;
            String fail = string.Empty;
            foreach (String filename in fileNames)
            {
                Int32 result = McBch.MakeImage(info, filename, targetPathBox.Text);
                // A result of 0 is a success and -1 is a per-file failure. Any other result stops
                // the loop and warns about the OOB size, so later files are not built and no
                // summary is shown.
                if (result == 0)
                {
                    success += "\r\n    " + filename;
                }
                else if (result != -1)
                {
                    SystemWin.CMessageBox.ShowWarningBox(this, "OOB Size 参数配置错误，请重新配置。", "警告");
                    return;
                }
                else
                {
                    fail += "\r\n    " + filename;
                }
            }
            if (SystemCore.CObject.IsNullOrEmpty(fail))
            {
                SystemWin.CMessageBox.ShowInformationBox(this, "制作完成。", "提示");
                return;
            }
            SystemWin.CMessageBox.ShowErrorBox(this, String.Format("制作完成。\r\n成功：{0}\r\n失败：{1}", success, fail), "错误");
        }
    }
}
