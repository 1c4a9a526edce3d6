/*
 * Opens the serial link with every line parameter taken from the application settings. The
 * settings' text values for parity, stop bits and handshake are turned into System.IO.Ports enums.
 * It also exposes the open port's baud rate and a flag that tells the protocol whether frames use
 * 0x7E flags and escaping.
 */
using System;
using System.IO.Ports;
using SystemCore;

namespace GarvaRo
{
    // 串口通道类
    internal class SerialPortChannel : CSerialPort
    {
        // 配置信息
        private static GarvaRo.Properties.Settings settings = GarvaRo.Properties.Settings.Default;

        // 打开串口
        public bool Open(string portName)
        {
            // Uses the one ReadWriteTimeout setting for both timeout arguments. It passes 65536
            // (UInt16.MaxValue + 1, computed as int, so it does not wrap) in both slots beside
            // them.
            return Open(
                portName,
                settings.BaudRate,
                UInt16.MaxValue + 1,
                settings.ReadWriteTimeout,
                UInt16.MaxValue + 1,
                settings.ReadWriteTimeout,
                GetParity(),
                settings.DataBits,
                GetStopBits(),
                GetHandshake());
        }

        // 设置和获取波特率
        public int BaudRate { get { return Port.BaudRate; } set { Port.BaudRate = value; } }

        // 获取奇偶校验
        private static Parity GetParity()
        {
            // Any text other than the four listed, including an empty setting, gives Parity.None.
            switch (settings.Parity)
            {
                case "奇":
                    return Parity.Odd;

                case "偶":
                    return Parity.Even;

                case "标志":
                    return Parity.Mark;

                case "空格":
                    return Parity.Space;
            }

            return Parity.None;
        }

        // 获取停止位
        private static StopBits GetStopBits()
        {
            // Unlisted text, such as "1", falls through to StopBits.One.
            switch (settings.StopBits)
            {
                case "无":
                    return StopBits.None;

                case "1.5":
                    return StopBits.OnePointFive;

                case "2":
                    return StopBits.Two;
            }

            return StopBits.One;
        }

        // 获取握手
        private static Handshake GetHandshake()
        {
            // The hardware option maps to RTS flow control; anything unlisted means no handshake.
            switch (settings.Handshake)
            {
                case "Xon/Xoff":
                    return Handshake.XOnXOff;

                case "硬件":
                    return Handshake.RequestToSend;

                case "硬件和Xon/Xoff":
                    return Handshake.RequestToSendXOnXOff;
            }

            return Handshake.None;
        }

        // 串口类型
        public bool IsUart { get; set; } = true;
    }
}
