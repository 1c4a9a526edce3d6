/*
 * Describes one file of a download project as kept in the JSON config and checked before download.
 * Selection, file name and address texts are serialized. FileLength and the parsed values are
 * JsonIgnore, and lengths are read from disk through GetFileLength. Addresses are hex text parsed
 * by ParseHex against a byte limit; UART files add type and medium rules, and TFTP files add a
 * target address and fill value.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using SystemCore;

namespace GarvaRo
{
    // 文件信息基类
    internal class BaseFileInfo
    {
        // 是否选择
        public bool Selected { get; set; }

        // 文件名称
        public string FullFileName { get; set; }

        // 文件长度
        [JsonIgnore]
        public ulong FileLength { get; set; }

        // 起始地址（十六进制文本）
        public string StartAddress { get; set; }

        // 起始地址的字节数，由所在项目给出
        internal int StartAddressLength { get; set; } = 4;

        /// <summary>
        /// Parsed with an 8-byte limit whatever StartAddressLength says; invalid or empty text
        /// reads as 0.
        /// </summary>
        [JsonIgnore]
        public ulong StartAddressValue
        {
            get { return ParseHex(this.StartAddress, 8) ?? 0; }
        }

        /// <summary>
        /// A missing file (length 0) or one of 4 GiB or more fails.
        /// </summary>
        [JsonIgnore]
        public bool IsValidFileLength
        {
            get { return this.FileLength > 0 && this.FileLength <= uint.MaxValue; }
        }

        /// <summary>
        /// Uses the project's byte count: with 4, 0x12345678 passes but 123456789, with nine
        /// digits, fails.
        /// </summary>
        [JsonIgnore]
        public bool IsValidStartAddress
        {
            get { return ParseHex(this.StartAddress, this.StartAddressLength) != null; }
        }

        // 调整选择状态
        public virtual void AdjustSelected()
        {
        }

        // 是否可以制作镜像
        public virtual bool CanMake()
        {
            return true;
        }

        // 获取文件长度，文件不存在时为 0
        public static ulong GetFileLength(string fileName)
        {
            // Any error resolving or reading the path also gives 0, which IsValidFileLength
            // rejects.
            try
            {
                FileInfo fileInfo = new FileInfo(CFile.GetFullPath(fileName));
                return fileInfo.Exists ? (ulong)fileInfo.Length : 0;
            }
            catch (Exception e)
            {
                CLog.Error("Get length of file {0} failed.", e, fileName);
                return 0;
            }
        }

        // 解析十六进制文本（可带 0x），超过 byteCount 字节时为 null
        protected static ulong? ParseHex(string text, int byteCount)
        {
            // Null counts as empty, which fails below; one 0x prefix is stripped.
            string digits = (text ?? string.Empty).Trim();
            if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                digits = digits.Substring(2);
            }
            ulong value;
            // Leading zeros count toward the limit of byteCount × 2 digits, so 0x00001 fails for 2
            // bytes; AllowHexSpecifier takes no sign. Example: 0x1F gives 31.
            if (digits.Length < 1 || digits.Length > byteCount * 2 || !ulong.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }
            return value;
        }
    }

    // 串口文件信息
    internal class UartFileInfo : BaseFileInfo
    {
        // 文件类型：PDL、SDL、IMG
        public string FileType { get; set; } = "IMG";

        // 文件 ID
        public int FileId { get; set; }

        // 介质类型：NOR、NAND、EMMC、SDIO
        public string MediumType { get; set; }

        // 发送给板子的介质编号
        [JsonIgnore]
        public uint Medium
        {
            // Matching is case-sensitive; an unknown or missing MediumType gives 0, the same as
            // NOR.
            get { return (uint)Math.Max(0, Array.IndexOf(new[] { "NOR", "NAND", "EMMC", "SDIO" }, this.MediumType)); }
        }

        [JsonIgnore]
        public bool IsPdl
        {
            get { return this.FileType == "PDL"; }
        }

        [JsonIgnore]
        public bool IsSdl
        {
            get { return this.FileType == "SDL"; }
        }

        [JsonIgnore]
        public bool IsPdlOrSdl
        {
            get { return this.IsPdl || this.IsSdl; }
        }

        // PDL 与 SDL 文件有效时总是选择，无效时不选择
        public override void AdjustSelected()
        {
            // Other file types keep the user's choice.
            if (this.IsPdlOrSdl)
            {
                this.Selected = this.IsValidFileLength && this.IsValidStartAddress;
            }
        }

        public override bool CanMake()
        {
            return !this.IsPdlOrSdl;
        }
    }

    // TFTP 文件信息基类
    internal class BaseTftpFileInfo : BaseFileInfo
    {
        // Flash 或 EMMC 地址（十六进制文本）
        public string Address { get; set; }

        /// <summary>
        /// Unlike StartAddressValue, this always allows 8 bytes; invalid text reads as 0, and only
        /// IsValidAddress tells that apart from a real 0.
        /// </summary>
        [JsonIgnore]
        public ulong AddressValue
        {
            get { return ParseHex(this.Address, 8) ?? 0; }
        }

        [JsonIgnore]
        public bool IsValidAddress
        {
            get { return ParseHex(this.Address, 8) != null; }
        }

        // 内存填充值
        public byte FillMemoryValue { get; set; } = 0xFF;
    }

    internal class TftpNorFileInfo : BaseTftpFileInfo
    {
        // SPI 信息
        public int SpiInfo { get; set; }
    }

    internal class TftpNandFileInfo : BaseTftpFileInfo
    {
    }

    internal class TftpEmmcFileInfo : BaseTftpFileInfo
    {
    }
}
