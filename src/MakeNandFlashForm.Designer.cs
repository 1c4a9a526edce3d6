namespace GarvaRo
{
    partial class MakeNandFlashForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox blockSizeBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown oobSizeBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox pageSizeEccTypeBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cancelBox;
        private System.Windows.Forms.Button makeBox;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.CheckBox splWithUbootBox;
        private System.Windows.Forms.CheckBox splImageFlagBox;
        private System.Windows.Forms.Button selectTargetPathBox;
        private System.Windows.Forms.TextBox targetPathBox;
        private System.Windows.Forms.NumericUpDown splCopysBox;
        private System.Windows.Forms.Label label4;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakeNandFlashForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.splCopysBox = new System.Windows.Forms.NumericUpDown();
            this.selectTargetPathBox = new System.Windows.Forms.Button();
            this.targetPathBox = new System.Windows.Forms.TextBox();
            this.splWithUbootBox = new System.Windows.Forms.CheckBox();
            this.splImageFlagBox = new System.Windows.Forms.CheckBox();
            this.blockSizeBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.oobSizeBox = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pageSizeEccTypeBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cancelBox = new System.Windows.Forms.Button();
            this.makeBox = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splCopysBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.oobSizeBox)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.splCopysBox);
            this.groupBox1.Controls.Add(this.selectTargetPathBox);
            this.groupBox1.Controls.Add(this.targetPathBox);
            this.groupBox1.Controls.Add(this.splWithUbootBox);
            this.groupBox1.Controls.Add(this.splImageFlagBox);
            this.groupBox1.Controls.Add(this.blockSizeBox);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.oobSizeBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.pageSizeEccTypeBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(10, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(467, 232);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // splCopysBox
            // 
            this.splCopysBox.Location = new System.Drawing.Point(149, 168);
            this.splCopysBox.Maximum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.splCopysBox.Name = "splCopysBox";
            this.splCopysBox.Size = new System.Drawing.Size(300, 21);
            this.splCopysBox.TabIndex = 9;
            this.splCopysBox.Value = global::GarvaRo.Properties.Settings.Default.LastTftpNandSplCopys;
            // 
            // selectTargetPathBox
            // 
            this.selectTargetPathBox.Location = new System.Drawing.Point(70, 197);
            this.selectTargetPathBox.Name = "selectTargetPathBox";
            this.selectTargetPathBox.Size = new System.Drawing.Size(75, 23);
            this.selectTargetPathBox.TabIndex = 10;
            this.selectTargetPathBox.Text = "目标路径";
            this.selectTargetPathBox.UseVisualStyleBackColor = true;
            this.selectTargetPathBox.Click += new System.EventHandler(this.SelectTargetPathBox_Click);
            // 
            // targetPathBox
            // 
            this.targetPathBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::GarvaRo.Properties.Settings.Default, "LastTftpNandTargetPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.targetPathBox.Location = new System.Drawing.Point(149, 199);
            this.targetPathBox.Name = "targetPathBox";
            this.targetPathBox.ReadOnly = true;
            this.targetPathBox.Size = new System.Drawing.Size(300, 21);
            this.targetPathBox.TabIndex = 11;
            this.targetPathBox.Text = global::GarvaRo.Properties.Settings.Default.LastTftpNandTargetPath;
            // 
            // splWithUbootBox
            // 
            this.splWithUbootBox.AutoSize = true;
            this.splWithUbootBox.Checked = global::GarvaRo.Properties.Settings.Default.LastTftpNandSplWithUboot;
            this.splWithUbootBox.Location = new System.Drawing.Point(55, 143);
            this.splWithUbootBox.Name = "splWithUbootBox";
            this.splWithUbootBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.splWithUbootBox.Size = new System.Drawing.Size(108, 16);
            this.splWithUbootBox.TabIndex = 7;
            this.splWithUbootBox.Text = "SPL With Uboot";
            this.splWithUbootBox.UseVisualStyleBackColor = true;
            // 
            // splImageFlagBox
            // 
            this.splImageFlagBox.AutoSize = true;
            this.splImageFlagBox.Checked = global::GarvaRo.Properties.Settings.Default.LastTftpNandSplImageFlag;
            this.splImageFlagBox.Location = new System.Drawing.Point(55, 117);
            this.splImageFlagBox.Name = "splImageFlagBox";
            this.splImageFlagBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.splImageFlagBox.Size = new System.Drawing.Size(108, 16);
            this.splImageFlagBox.TabIndex = 6;
            this.splImageFlagBox.Text = "SPL Image Flag";
            this.splImageFlagBox.UseVisualStyleBackColor = true;
            // 
            // blockSizeBox
            // 
            this.blockSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.blockSizeBox.FormattingEnabled = true;
            this.blockSizeBox.Items.AddRange(new object[] {
            "128K",
            "256K",
            "512K",
            "1M",
            "2M"});
            this.blockSizeBox.Location = new System.Drawing.Point(149, 84);
            this.blockSizeBox.Name = "blockSizeBox";
            this.blockSizeBox.Size = new System.Drawing.Size(300, 20);
            this.blockSizeBox.TabIndex = 5;
            this.blockSizeBox.Text = global::GarvaRo.Properties.Settings.Default.LastTftpNandBlockSize;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(62, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "Block Size(B)";
            // 
            // oobSizeBox
            // 
            this.oobSizeBox.Location = new System.Drawing.Point(149, 52);
            this.oobSizeBox.Maximum = new decimal(new int[] {
            512,
            0,
            0,
            0});
            this.oobSizeBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.oobSizeBox.Name = "oobSizeBox";
            this.oobSizeBox.Size = new System.Drawing.Size(300, 21);
            this.oobSizeBox.TabIndex = 3;
            this.oobSizeBox.Value = global::GarvaRo.Properties.Settings.Default.LastTftpNandOobSize;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(86, 172);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 12);
            this.label4.TabIndex = 8;
            this.label4.Text = "SPL 备份";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(74, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "OOB Size(B)";
            // 
            // pageSizeEccTypeBox
            // 
            this.pageSizeEccTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pageSizeEccTypeBox.FormattingEnabled = true;
            this.pageSizeEccTypeBox.Items.AddRange(new object[] {
            "2K/8bit/1K",
            "2K/24bit/1K",
            "4K/8bit/1K",
            "4K/24bit/1K"});
            this.pageSizeEccTypeBox.Location = new System.Drawing.Point(149, 21);
            this.pageSizeEccTypeBox.Name = "pageSizeEccTypeBox";
            this.pageSizeEccTypeBox.Size = new System.Drawing.Size(300, 20);
            this.pageSizeEccTypeBox.TabIndex = 1;
            this.pageSizeEccTypeBox.Text = global::GarvaRo.Properties.Settings.Default.LastTftpNandPageSizeEccType;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(131, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Page Size(B)/ECC Type";
            // 
            // cancelBox
            // 
            this.cancelBox.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBox.Location = new System.Drawing.Point(384, 246);
            this.cancelBox.Name = "cancelBox";
            this.cancelBox.Size = new System.Drawing.Size(75, 23);
            this.cancelBox.TabIndex = 2;
            this.cancelBox.Text = "取消";
            this.cancelBox.UseVisualStyleBackColor = true;
            // 
            // makeBox
            // 
            this.makeBox.Enabled = false;
            this.makeBox.Location = new System.Drawing.Point(297, 246);
            this.makeBox.Name = "makeBox";
            this.makeBox.Size = new System.Drawing.Size(75, 23);
            this.makeBox.TabIndex = 1;
            this.makeBox.Text = "制作";
            this.makeBox.UseVisualStyleBackColor = true;
            this.makeBox.Click += new System.EventHandler(this.MakeBox_Click);
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.SelectedPath = global::GarvaRo.Properties.Settings.Default.LastTftpNandTargetPath;
            // 
            // MakeNandFlashForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 277);
            this.Controls.Add(this.cancelBox);
            this.Controls.Add(this.makeBox);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MakeNandFlashForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "制作 Nand 烧片器镜像";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splCopysBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.oobSizeBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
