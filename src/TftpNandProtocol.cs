/*
 * Programs NAND flash from a file held in DDR memory in three serial commands: detect the device,
 * erase the target range, then write. Each step runs only while Downloading is true and the
 * previous step succeeded, so any failure ends the sequence with false. Erase and write both take
 * the byte length directly, formatted as hex, rather than a block count.
 */
namespace GarvaRo
{
  using System;

  internal class TftpNandProtocol : TftpProtocol<TftpNandFileInfo>
  {
    public TftpNandProtocol(SerialPortChannel serialPortChannel)
      : base(serialPortChannel)
    {
    }

    private const string RequestDetectNandFlash = "nand device\r ";
    /// <summary>
    /// Erases fileLength bytes starting at the flash address, both written in hex.
    /// </summary>
    private const string RequestEraseNandFlash = "nand erase 0x{0:X} 0x{1:X}\r ";
    /// <summary>
    /// The DDR address goes in exactly as GetDdrAddress returns it, with no X formatting, after a
    /// literal "0x".
    /// </summary>
    private const string RequestWriteNandFlash = "nand write 0x{0} 0x{1:X} 0x{2:X}\r ";

    private bool DownloadDetectNandFlash(UInt64 fileLength)
    {
      // 发送检测 NAND Flash 型号的命令
      return DownloadDetectFlash("DetectNandFlash", RequestDetectNandFlash, fileLength);
    }

    private bool DownloadEraseNandFlash(UInt64 flashAddress, UInt64 fileLength)
    {
      return DownloadEraseFlash("EraseNandFlash", string.Format(RequestEraseNandFlash, flashAddress, fileLength), fileLength);
    }

    private bool DownloadWriteNandFlash(UInt64 ddrAddress, UInt64 flashAddress, UInt64 fileLength)
    {
      // 清除消息缓存
      LastMessage = string.Empty;

      // This step uses a fixed 30 percent share for the progress value passed to GetFileProgress.
      string recPattern = DownloadProcessString(
                          "WriteNandFlash",
                          string.Format(RequestWriteNandFlash, GetDdrAddress(ddrAddress), flashAddress, fileLength),
                          GetFileProgress(fileLength, 30),
                          "uboot#");

      if (recPattern == null)
      {
        return false;
      }

      if (recPattern.Contains("OK"))
      {
        UiLog("消息", "写 NAND Flash 数据完成。");

        // 正常结束
        return true;
      }

      // A reply containing neither marker returns false with LastMessage left empty.
      if (recPattern.Contains("ERROR"))
      {
        LastMessage = "写 NAND Flash 数据失败。";
        UiLog("错误", LastMessage);
      }

      // 错误结束
      return false;
    }

    /// <summary>
    /// AddressValue is the flash destination for both erase and write, and StartAddressValue is the
    /// DDR source.
    /// </summary>
    protected override bool DownloadFlash(TftpNandFileInfo fileInfo)
    {
      bool ok = false;

      if (Downloading)
      {
        ok = DownloadDetectNandFlash(fileInfo.FileLength);
      }

      if (Downloading && ok)
      {
        ok = DownloadEraseNandFlash(fileInfo.AddressValue, fileInfo.FileLength);
      }

      if (Downloading && ok)
      {
        ok = DownloadWriteNandFlash(fileInfo.StartAddressValue, fileInfo.AddressValue, fileInfo.FileLength);
      }

      return ok;
    }
  }
}
