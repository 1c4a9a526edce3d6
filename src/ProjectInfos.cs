/*
 * A named project holding its file list and the start-address byte count those files are checked
 * against. Every read of Files pushes that count into each file, so IsValidStartAddress follows
 * the project's current value. The setter turns null into an empty list. RefreshFileLengths reads
 * sizes from disk because the config does not store them.
 */
using System.Collections.Generic;

namespace GarvaRo
{
    // 下载项目基类
    internal class BaseProjectInfo<TFileInfo> where TFileInfo : BaseFileInfo
    {
        private List<TFileInfo> files = new List<TFileInfo>();

        // 项目名称
        public string Name { get; set; }

        // 起始地址的字节数
        public int StartAddressLength { get; set; } = 4;

        // 文件列表；每个文件都按本项目的起始地址长度校验
        public List<TFileInfo> Files
        {
            get
            {
                this.files.ForEach(file => file.StartAddressLength = this.StartAddressLength);
                return this.files;
            }
            set
            {
                this.files = value ?? new List<TFileInfo>();
            }
        }

        // 从磁盘更新文件长度
        public void RefreshFileLengths()
        {
            this.files.ForEach(file => file.FileLength = BaseFileInfo.GetFileLength(file.FullFileName));
        }
    }

    internal class UartProjectInfo : BaseProjectInfo<UartFileInfo>
    {
        // 返回指定文件起始地址的字节数
        public int GetStartAddressLength(UartFileInfo fileInfo)
        {
            // Gives the project's value whatever file is passed.
            return this.StartAddressLength;
        }
    }

    internal class TftpNorProjectInfo : BaseProjectInfo<TftpNorFileInfo>
    {
    }

    internal class TftpNandProjectInfo : BaseProjectInfo<TftpNandFileInfo>
    {
    }

    internal class TftpEmmcProjectInfo : BaseProjectInfo<TftpEmmcFileInfo>
    {
    }
}
