/*
 * Programs SPI NOR flash from a file held in DDR memory with three commands: "sf probe" with the
 * file's SpiInfo, "sf erase" over the file length, and "sf write". DownloadFlash runs them in that
 * order, and each runs only if Downloading is still true and the previous step returned true.
 * Reply parsing is left to the inherited Detect, Erase and Write helpers.
 */
namespace GarvaRo
{
  using System;

  internal class TftpNorProtocol : TftpProtocol<TftpNorFileInfo>
  {
    public TftpNorProtocol(SerialPortChannel serialPortChannel)
      : base(serialPortChannel)
    {
    }

    /// <summary>
    /// SpiInfo is formatted in decimal, unlike the hex addresses and lengths below.
    /// </summary>
    private const string RequestDetectNorFlash = "sf probe {0}\r ";
    private const string RequestEraseNorFlash = "sf erase 0x{0:X} 0x{1:X}\r ";
    private const string RequestWriteNorFlash = "sf write 0x{0} 0x{1:X} 0x{2:X}\r ";

    private bool DownloadDetectNorFlash(int spiInfo, UInt64 fileLength)
    {
      // 发送检测 NOR Flash 型号的命令
      return DownloadDetectFlash("DetectNorFlash", string.Format(RequestDetectNorFlash, spiInfo), fileLength);
    }

    private bool DownloadEraseNorFlash(UInt64 flashAddress, UInt64 fileLength)
    {
      return DownloadEraseFlash("EraseNorFlash", string.Format(RequestEraseNorFlash, flashAddress, fileLength), fileLength);
    }

    private bool DownloadWriteNorFlash(UInt64 ddrAddress, UInt64 flashAddress, UInt64 fileLength)
    {
      // On failure this returns false at once, so the completion message is logged only on
      // success.
      if (!DownloadWriteFlash("WriteNorFlash", string.Format(RequestWriteNorFlash, GetDdrAddress(ddrAddress), flashAddress, fileLength), fileLength))
      {
        return false;
      }

      UiLog("消息", "写 NOR Flash 数据完成。");

      // 正常结束
      return true;
    }

    protected override bool DownloadFlash(TftpNorFileInfo fileInfo)
    {
      bool ok = false;

      if (Downloading)
      {
        ok = DownloadDetectNorFlash(fileInfo.SpiInfo, fileInfo.FileLength);
      }

      if (Downloading && ok)
      {
        ok = DownloadEraseNorFlash(fileInfo.AddressValue, fileInfo.FileLength);
      }

      if (Downloading && ok)
      {
        ok = DownloadWriteNorFlash(fileInfo.StartAddressValue, fileInfo.AddressValue, fileInfo.FileLength);
      }

      return ok;
    }
  }
}
