// Stand-in for the SystemCore library's CSerialPort (the maker's own, not to be had): a serial port on
// System.IO.Ports.SerialPort whose failures are logged and returned as false, 0 or null.
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace SystemCore
{
    public class CSerialPort : IDisposable
    {
        private readonly StringBuilder pendingText = new StringBuilder();
        private Decoder decoder;

        public SerialPort Port { get; private set; }

        public string PortName { get; private set; }

        public static string[] EnumeratePorts()
        {
            try
            {
                return SerialPort.GetPortNames().OrderBy(name => name).ToArray();
            }
            catch (Exception e)
            {
                CLog.Error("Enumerate serial ports failed.", e);
                return null;
            }
        }

        public bool Open(string portName, int baudRate, int readBufferSize, int readTimeout, int writeBufferSize, int writeTimeout, Parity parity, int dataBits, StopBits stopBits, Handshake handshake)
        {
            this.Dispose();
            this.PortName = portName;
            try
            {
                this.Port = new SerialPort(portName, baudRate, parity, dataBits, stopBits)
                {
                    ReadBufferSize = readBufferSize,
                    ReadTimeout = readTimeout,
                    WriteBufferSize = writeBufferSize,
                    WriteTimeout = writeTimeout,
                    Handshake = handshake,
                };
                this.Port.Open();
                this.decoder = this.Port.Encoding.GetDecoder();
                CLog.Info("Opened serial port {0} at {1} baud.", portName, baudRate);
                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Open serial port {0} failed.", e, portName);
                this.Dispose();
                return false;
            }
        }

        public bool Write(string text)
        {
            return this.Run(() => this.Port.Write(text), false, -1);
        }

        public bool Write(byte[] buffer, int timeout)
        {
            return this.Write(buffer, 0, buffer.Length, timeout);
        }

        public bool Write(byte[] buffer, int index, int count, int timeout)
        {
            return this.Run(() => this.Port.Write(buffer, index, count), false, timeout);
        }

        public int Read(byte[] buffer, int offset, int count, int timeout)
        {
            int length = 0;
            this.Run(() => length = this.Port.Read(buffer, offset, count), true, timeout);
            return length;
        }

        public string ReadTo(string value)
        {
            DateTime timeout = DateTime.Now.AddMilliseconds(this.Port.ReadTimeout);
            while (true)
            {
                int index = this.pendingText.ToString().IndexOf(value, StringComparison.Ordinal);
                if (index >= 0)
                {
                    string text = this.pendingText.ToString(0, index);
                    this.pendingText.Remove(0, index + value.Length);
                    return text;
                }
                if (DateTime.Now >= timeout || !this.ReadPendingText())
                {
                    return null;
                }
            }
        }

        public char[] ReadChar(int maxLength)
        {
            int available = 0;
            this.Run(() => available = this.Port.BytesToRead, true, -1);
            if (available > 0)
            {
                this.ReadPendingText();
            }
            int length = Math.Min(maxLength, this.pendingText.Length);
            if (length < 1)
            {
                return null;
            }
            char[] chars = this.pendingText.ToString(0, length).ToCharArray();
            this.pendingText.Remove(0, length);
            return chars;
        }

        public void Close()
        {
            this.pendingText.Clear();
            if (this.Port != null && this.Port.IsOpen)
            {
                this.Run(() => this.Port.Close(), false, -1);
                CLog.Info("Closed serial port {0}.", this.PortName);
            }
        }

        public void Dispose()
        {
            this.Close();
            if (this.Port != null)
            {
                this.Port.Dispose();
            }
        }

        private bool ReadPendingText()
        {
            byte[] buffer = new byte[4096];
            int length = this.Read(buffer, 0, buffer.Length, -1);
            char[] chars = new char[this.decoder.GetCharCount(buffer, 0, length)];
            this.decoder.GetChars(buffer, 0, length, chars, 0);
            this.pendingText.Append(chars);
            return length > 0;
        }

        private bool Run(Action action, bool read, int timeout)
        {
            int portTimeout = -1;
            try
            {
                portTimeout = read ? this.Port.ReadTimeout : this.Port.WriteTimeout;
                this.SetTimeout(read, timeout);
                action();
                return true;
            }
            catch (TimeoutException) when (read)
            {
                return false;
            }
            catch (Exception e)
            {
                CLog.Error("Serial port {0} failed.", e, this.PortName);
                return false;
            }
            finally
            {
                this.SetTimeout(read, timeout < 0 ? -1 : portTimeout);
            }
        }

        private void SetTimeout(bool read, int timeout)
        {
            if (timeout >= 0 && read)
            {
                this.Port.ReadTimeout = timeout;
            }
            else if (timeout >= 0)
            {
                this.Port.WriteTimeout = timeout;
            }
        }
    }
}
