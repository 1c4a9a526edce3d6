/*
 * Copies a file already held in DDR memory into eMMC by sending bootloader shell commands over the
 * serial channel. DownloadFlash first sends "mmc info", and it sends "mmc write" only if that step
 * succeeded and Downloading is still true. Each request waits for the "uboot#" prompt and passes a
 * progress value from GetFileProgress, based on the file length and a per-step percentage.
 */
namespace GarvaRo
{
  using System;

  internal class TftpEmmcProtocol : TftpProtocol<TftpEmmcFileInfo>
  {
    public TftpEmmcProtocol(SerialPortChannel serialPortChannel)
      : base(serialPortChannel)
    {
    }

    private const string RequestDetectEmmcInfo = "mmc info\r ";
    private const string RequestWriteEmmc = "mmc write 0x{0} 0x{1:X} 0x{2:X}\r ";

    private const uint DetectEmmcInfoProgressPercent = 15;
    private const uint WriteEmmcProgressPercent = 40;

    private bool DownloadDetectEmmcInfo(UInt64 fileLength)
    {
      // 发送检测 EMMC 类型的命令
      bool ok = DownloadProcessBool(
                  "DetectEmmcInfo",
                  RequestDetectEmmcInfo,
                  GetFileProgress(fileLength, DetectEmmcInfoProgressPercent),
                  "uboot#");

      // A failed detect is reported as an unsupported eMMC type, whatever the cause.
      if (!ok)
      {
        UiLog("错误", "不支持的 EMMC 类型。");
      }

      return ok;
    }

    private bool DownloadWriteEmmc(UInt64 ddrAddress, UInt64 emmcAddress, UInt64 fileLength)
    {
      // 清除消息缓存
      LastMessage = string.Empty;

      // Rounds the length up to whole 512-byte blocks, e.g. 1000 becomes 1000+511=1511, masked to
      // 1024, giving 2 blocks; a zero length gives 0 blocks.
      UInt64 blkCnt = ((fileLength + 512 - 1) & ~(UInt32)511) / 512;
      string recPattern = DownloadProcessString(
                          "WriteEmmc",
                          // 这个 EMMC 控制器最大一次只能写 0xFF00(65280) 块。超过之后会写后 0xFF00 块，没有写成功的部分写默认值(0x00)
                          // 此时，写速度达到 3.5 MB/s(比写地址到 ddr 1 MB/s 的速度快 3.5 倍)
                          string.Format(RequestWriteEmmc, GetDdrAddress(ddrAddress), emmcAddress, blkCnt),
                          GetFileProgress(fileLength, WriteEmmcProgressPercent),
                          "uboot#");

      // A null reply counts as failure, and nothing is logged here.
      if (recPattern == null)
      {
        return false;
      }

      if (recPattern.Contains("OK"))
      {
        UiLog("消息", "写 EMMC 数据完成。");

        // 正常结束
        return true;
      }

      // A reply with neither "OK" nor "ERROR" also returns false, but leaves LastMessage empty.
      if (recPattern.Contains("ERROR"))
      {
        LastMessage = "写 EMMC 数据失败。";
        UiLog("错误", LastMessage);
      }

      // 错误结束
      return false;
    }

    /// <summary>
    /// StartAddressValue is the DDR source and AddressValue the eMMC destination; Downloading is
    /// checked again before each step so a stopped download skips the rest.
    /// </summary>
    protected override bool DownloadFlash(TftpEmmcFileInfo fileInfo)
    {
      bool ok = false;

      if (Downloading)
      {
        ok = DownloadDetectEmmcInfo(fileInfo.FileLength);
      }

      if (Downloading && ok)
      {
        ok = DownloadWriteEmmc(fileInfo.StartAddressValue, fileInfo.AddressValue, fileInfo.FileLength);
      }

      return ok;
    }
  }
}
