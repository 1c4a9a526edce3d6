/*
 * Runs a firmware download over the serial channel as request and acknowledge exchanges. Each
 * request is built as command, big-endian payload length, payload and CRC16, then copied into a
 * wire buffer; in UART mode that buffer is wrapped in 0x7E flags with 0x7E and 0x7C escaped.
 * Responses are unescaped the same way and then checked for response code, length and CRC.
 * OnDownloadFiles runs the PDL, SDL and remaining-file stages; each handshakes, connects, then
 * sends every file as Start, Continue chunks, Finish, and Execute or Complete. The four work
 * buffers are shared by every exchange, and only the handshake reads on a second thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using log4net.Core;
using SystemCore;
using SystemCrc;
using SystemWin;

namespace GarvaRo
{
    // 串口协议类
    internal class SerialPortProtocol : BaseProtocol<UartFileInfo>
    {
        // 起始转义字符
        private const byte StartKeywrod = 0x7E;
        // 结束转义字符
        private const byte EndKeywrod = 0x7E;
        // 转义字符 0x7E
        private const byte Keywrod7E = 0x7E;
        // 转义字符 0x7C
        private const byte Keywrod7C = 0x7C;
        // 0x7E 的 UART 协议转义映射
        private static readonly byte[] Keywrod7EEscape = new byte[] { 0x7C, 0x7B };
        // 0x7C 的 UART 协议转义映射
        private static readonly byte[] Keywrod7CEscape = new byte[] { 0x7C, 0x00 };
        // 请求握手时的字符序列
        private static readonly byte[] RequestHandshake = new byte[] { 0x7E, 0x7E, 0x7E };
        // 响应握手时的 UART 字符序列
        private static readonly byte[] UartResponseHandshake = new byte[] { 0x7E, (byte)'e', (byte)'n', (byte)'t', (byte)'e', (byte)'r', (byte)'_', (byte)'d', (byte)'o', (byte)'w', (byte)'n', (byte)'l', (byte)'o', (byte)'a', (byte)'d', 0x7E };
        // 响应握手时的 USB 字符序列
        private static readonly byte[] UsbResponseHandshake = new byte[] { 0x7E, (byte)'e', (byte)'n', (byte)'t', (byte)'e', (byte)'r', (byte)'_', (byte)'u', (byte)'s', (byte)'b', (byte)'_', (byte)'d', (byte)'o', (byte)'w', (byte)'n', (byte)'l', (byte)'o', (byte)'a', (byte)'d', 0x7E };
        // 连接请求命令
        private static readonly byte[] RequestConnect = new byte[] { 0x46, 0xF0 };
        // 开始请求命令
        private static readonly byte[] RequestStart = new byte[] { 0x46, 0xF1 };
        // 继续请求命令
        private static readonly byte[] RequestContinue = new byte[] { 0x46, 0xF2 };
        // 结束请求命令
        private static readonly byte[] RequestFinish = new byte[] { 0x46, 0xF3 };
        // 执行请求命令
        private static readonly byte[] RequestExecute = new byte[] { 0x46, 0xF4 };
        // 修改波特率请求命令
        private static readonly byte[] RequestModifyBaudRate = new byte[] { 0x46, 0xF5 };
        // 完成请求命令
        private static readonly byte[] RequestComplete = new byte[] { 0x46, 0xF6 };
        // 成功响应
        private static readonly byte[] ResponseAck = new byte[] { 0x00, (byte)'a' };
        // 失败响应
        private static readonly byte[] ResponseNack = new byte[] { (byte)'n', (byte)'a' };

        // 串口缓冲区
        private WorkBuffer sourceRequestBuffer;     // 原始请求数据缓冲区
        private WorkBuffer targetRequestBuffer;     // 转义后的请求数据缓冲区
        private WorkBuffer sourceResponseBuffer;    // 原始响应数据缓冲区
        private WorkBuffer targetResponseBuffer;    // 转义后的响应数据缓冲区

        /// <summary>
        /// handshaking is set by DownloadHandshake and cleared by the reader thread on a valid
        /// reply, or by the writer when it gives up. It is volatile so each thread's loop sees the
        /// other's write.
        /// </summary>
        private Thread handshakeThread;             // 握手线程
        private volatile bool handshaking;          // 握手标志位
        /// <summary>
        /// Holds the text of the last failed Complete status; OnDownloadFiles resets it and returns
        /// it as the result message.
        /// </summary>
        private string lastMessage = string.Empty;  // 错误消息

        // 构造函数
        public SerialPortProtocol(SerialPortChannel serialPortChannel)
            : base(serialPortChannel)
        {
            // The configured length is clamped to 32..32768: a setting of 10 gives 32, and 100000
            // gives 32768. The wire request buffer and both response buffers get twice that,
            // because escaping can turn every byte into two.
            uint maxSerialPortBufferLength = Math.Max(32, Settings.SerialPortMaxBufferLength);
            maxSerialPortBufferLength = Math.Min(maxSerialPortBufferLength, 32768);
            sourceRequestBuffer = new WorkBuffer(maxSerialPortBufferLength);
            targetRequestBuffer = new WorkBuffer(maxSerialPortBufferLength * 2);
            sourceResponseBuffer = new WorkBuffer(maxSerialPortBufferLength * 2);
            targetResponseBuffer = new WorkBuffer(maxSerialPortBufferLength * 2);
        }

        // 串口类型
        private bool IsUart { get { return SerialPortChannel.IsUart; } }

        // 校验长度
        private int MinFrameLength
        {
            get
            {
                // Counts the bytes around the payload: 6 without flags and 8 in UART mode. A bare
                // ACK frame is exactly this long, and a frame's length field holds its total
                // length minus this value.
                int minFrameLength = 2 + 2 + 2; // 响应 2 长度 2 CRC16 2

                if (IsUart)
                {
                    minFrameLength += 2; // 起始标志 1 结束标志 1
                }

                return minFrameLength;
            }
        }

        // 转换整数为字节数组
        private static void FromUInt16ToBigEndian(ushort value, WorkBuffer workBuffer)
        {
            // Writes at the buffer's Size position and then grows Length, so successive calls
            // append fields in order.
            CEndian.FromUInt16ToBigEndian(value, workBuffer.Buffer, workBuffer.Size);
            workBuffer.Length += 2;
        }

        // 转换整数为字节数组
        private static void FromUInt32ToBigEndian(uint value, WorkBuffer workBuffer)
        {
            CEndian.FromUInt32ToBigEndian(value, workBuffer.Buffer, workBuffer.Size);
            workBuffer.Length += 4;
        }

        // 转换整数为字节数组
        private static void FromXBytesToBigEndian(ulong value, WorkBuffer workBuffer, int length)
        {
            // Writes all 8 big-endian bytes, then for shorter widths moves the low-order bytes
            // down to Size, dropping the high ones. Value 0x12345678 at width 4 is first written
            // as 00 00 00 00 12 34 56 78, then 12 34 56 78 is copied to Size. The buffer needs 8
            // free bytes, even for narrow widths.
            CEndian.FromUInt64ToBigEndian(value, workBuffer.Buffer, workBuffer.Size);
            if (length < 8)
            {
                Array.Copy(workBuffer.Buffer, workBuffer.Size + 8 - length, workBuffer.Buffer, workBuffer.Size, length);
                workBuffer.Length += length;
            }
            else
            {
                workBuffer.Length += 8;
            }
        }

        // 返回指定文件起始地址的长度
        private int GetStartAddressLength(UartFileInfo fileInfo)
        {
            // Casts ProjectInfo to UartProjectInfo. The returned width decides how many address
            // bytes FromXBytesToBigEndian emits.
            return (ProjectInfo as UartProjectInfo).GetStartAddressLength(fileInfo);
        }

        // 检查并转换请求数据
        // 请求数据中的 0x7E 替换为 0x7C,0x7B
        // 请求数据中的 0x7C 替换为 0x7C,0x00
        private int CheckAndTransferRequest(byte[] sourceBuffer, int sourceIndex, int sourceLength, byte[] targetBuffer, int targetIndex)
        {
            // Only in UART mode are 0x7E and 0x7C expanded; otherwise every byte is copied
            // unchanged. Source 12 7E 34 becomes 12 7C 7B 34. The return value is the number of
            // bytes written starting at targetIndex.
            int sourceEndIndex = sourceIndex + sourceLength;
            int targetBeginIndex = targetIndex;
            byte[] keywrod7EOr7CEscape = null;

            // The loop also stops silently when the target is full, so the count can be shorter
            // than the expanded source.
            for (int i = sourceIndex; i < sourceEndIndex && targetIndex < targetBuffer.Length; ++i)
            {
                if (IsUart && sourceBuffer[i] == Keywrod7E)
                {
                    keywrod7EOr7CEscape = Keywrod7EEscape;
                }
                else if (IsUart && sourceBuffer[i] == Keywrod7C)
                {
                    keywrod7EOr7CEscape = Keywrod7CEscape;
                }
                else
                {
                    keywrod7EOr7CEscape = null;
                    targetBuffer[targetIndex++] = sourceBuffer[i];
                }

                if (keywrod7EOr7CEscape != null)
                {
                    targetBuffer[targetIndex++] = keywrod7EOr7CEscape[0];

                    // If only the first byte of an escape pair fits, the frame cannot be
                    // completed, so both buffers are logged and 0 is returned.
                    if (targetIndex < targetBuffer.Length)
                    {
                        targetBuffer[targetIndex++] = keywrod7EOr7CEscape[1];
                    }
                    else
                    {
                        CLog.Error("Transfer error: source buffer={0}, target buffer={1}.", BufferToHex(Level.Error, sourceBuffer, sourceIndex, sourceLength), BufferToHex(Level.Error, targetBuffer, targetBeginIndex, targetIndex - targetBeginIndex));
                        return 0;
                    }
                }
            }

            targetIndex -= targetBeginIndex;

            return targetIndex;
        }

        // 检查并转换请求数据
        // 请求数据中的 0x7E 替换为 0x7C,0x7B
        // 请求数据中的 0x7C 替换为 0x7C,0x00
        private bool CheckAndTransferRequest(WorkBuffer sourceBuffer, WorkBuffer targetBuffer)
        {
            // Appends after whatever the target already holds, which is the start flag in UART
            // mode. An empty source also yields false, because nothing is written.
            int length = CheckAndTransferRequest(sourceBuffer.Buffer, sourceBuffer.Index, sourceBuffer.Length, targetBuffer.Buffer, targetBuffer.Index);
            targetBuffer.Length += length;
            return length > 0;
        }

        // 初始化请求缓冲区
        private void InitializeRequestBuffer()
        {
            sourceRequestBuffer.Clear();
            // Leaves four free bytes before the payload so BuildRequest can later prepend the
            // command and length in place without moving the payload.
            sourceRequestBuffer.Index = 2 + 2; // 命令 2 长度 2
        }

        // 生成请求缓冲区
        private void BuildRequest(byte[] command)
        {
            // Steps backwards from Index: first the length field, whose value is the payload
            // length alone, then the two command bytes, then the CRC16 appended at the end. For a
            // ModifyBaudRate of 115200 the source becomes 46 F5 00 04 00 01 C2 00 followed by two
            // CRC bytes.
            sourceRequestBuffer.Index -= 2;
            CEndian.FromUInt16ToBigEndian((ushort)sourceRequestBuffer.Length, sourceRequestBuffer.Buffer, sourceRequestBuffer.Index);
            sourceRequestBuffer.Length += 2;
            sourceRequestBuffer.Index -= 2;
            sourceRequestBuffer.Buffer[sourceRequestBuffer.Index] = command[0];
            sourceRequestBuffer.Buffer[sourceRequestBuffer.Index + 1] = command[1];
            sourceRequestBuffer.Length += 2;
            FromUInt16ToBigEndian(Crc.Crc16(sourceRequestBuffer), sourceRequestBuffer);

            // 请求数据前后加 0x7E
            // 请求数据中的 0x7E 替换为 0x7C,0x7B
            // 请求数据中的 0x7C 替换为 0x7C,0x00
            targetRequestBuffer.Clear();
            // In UART mode Index is moved past the start flag so the escaped body lands after it.
            // The end flag follows the body, and Index is reset to 0 so WriteRequest sends the
            // whole frame.
            if (IsUart)
            {
                targetRequestBuffer.Buffer[targetRequestBuffer.Length++] = StartKeywrod;
                targetRequestBuffer.Index = targetRequestBuffer.Length;
            }
            CheckAndTransferRequest(sourceRequestBuffer, targetRequestBuffer);
            if (IsUart)
            {
                targetRequestBuffer.Buffer[targetRequestBuffer.Length++] = EndKeywrod;
            }
            targetRequestBuffer.Index = 0;
        }

        // 发送请求
        private bool WriteRequest(string requestName, bool infoLevelLog)
        {
            CLog.Trace("Start writing {0}.", requestName);
            // A failed write is not logged here; the caller just gets false.
            if (!SerialPortChannel.Write(targetRequestBuffer.Buffer, targetRequestBuffer.Index, targetRequestBuffer.Length, -1))
            {
                return false;
            }

            Level level = infoLevelLog ? Level.Info : Level.Trace;
            // Frames longer than 32 bytes, such as Continue chunks, are logged as their total
            // length plus the first and last 16 bytes.
            if (targetRequestBuffer.Length > 32)
            {
                string strEnd = BufferToHex(level, targetRequestBuffer.Buffer, targetRequestBuffer.Size - 16, 16);
                string strBegin = BufferToHex(level, targetRequestBuffer.Buffer, targetRequestBuffer.Index, 16);
                CLog.WriteFormat(level, "Writed {0}: [{1}] => {2}...{3}.", requestName, targetRequestBuffer.Length, strBegin, strEnd);
            }
            else
            {
                CLog.WriteFormat(level, "Writed {0}: {1}.", requestName, BufferToHex(level, targetRequestBuffer));
            }
            return true;
        }

        // 发送握手请求
        private bool WriteRequestHandshake()
        {
            CLog.Trace("Start writing Handshake.");
            // The handshake request is three raw 0x7E bytes, sent without command, length, CRC or
            // escaping.
            if (!SerialPortChannel.Write(RequestHandshake, -1))
            {
                return false;
            }

            CLog.Info("Writed Handshake: {0}.", BufferToHex(Level.Info, RequestHandshake, 0, -1));
            return true;
        }

        // 起始标志、结束标志的长度
        private int SizeOfKeywrod()
        {
            // This is the offset of the response code from the frame start and of the end flag
            // from the CRC, and every response check uses it.
            if (!IsUart)
            {
                return 0;
            }

            return 1;
        }

        // 长度校验
        private bool CheckResponseLength(byte[] buffer, int index = 0, int length = -1)
        {
            // A negative length means the whole array from index. The length field follows the
            // optional start flag and the two code bytes, and it must equal the frame length minus
            // MinFrameLength. An 8-byte UART ACK must therefore carry 00 00.
            if (length < 0)
            {
                length = buffer.Length;
            }

            // 计算校验长度
            ushort expectedLength = (ushort)(length - MinFrameLength);
            // 获取校验长度
            ushort realLength = CEndian.FromBigEndianToUInt16(buffer, index + SizeOfKeywrod() + 2);
            // 比较长度
            if (expectedLength == realLength)
            {
                return true;
            }

            CLog.Error("Read error length: expect={0:X4}, real={1:X4}.", expectedLength, realLength);
            return false;
        }

        // 长度校验
        private bool CheckResponseLength(WorkBuffer workBuffer)
        {
            return CheckResponseLength(workBuffer.Buffer, workBuffer.Index, workBuffer.Length);
        }

        // 内容 CRC16 校验
        private bool CheckResponseCrc16(byte[] buffer, int index = 0, int length = -1)
        {
            if (length < 0)
            {
                length = buffer.Length;
            }

            // CRC16 covers the response code, length and payload, from just after the start flag
            // up to the CRC, which sits just before the end flag. For an 8-byte UART frame at
            // index 0, offset is 3, so the CRC is computed over bytes 1..4 and read from bytes
            // 5..6.
            int offset = SizeOfKeywrod() + 2;
            // 计算 CRC16
            ushort expectedCrc16 = Crc.Crc16(buffer, index + SizeOfKeywrod(), length - offset - SizeOfKeywrod());
            // 获取 CRC16
            ushort realCrc16 = CEndian.FromBigEndianToUInt16(buffer, index + length - offset);
            // 比较 CRC16
            if (expectedCrc16 == realCrc16)
            {
                return true;
            }

            CLog.Error("Read error CRC16: expect={0:X4}, real={1:X4}.", expectedCrc16, realCrc16);
            return false;
        }

        // 内容 CRC16 校验
        private bool CheckResponseCrc16(WorkBuffer workBuffer)
        {
            return CheckResponseCrc16(workBuffer.Buffer, workBuffer.Index, workBuffer.Length);
        }

        // 读响应数据
        private bool ReadResponseData(string responseName, int maxLength)
        {
            // 设置最大长度
            maxLength = Math.Min(maxLength, sourceResponseBuffer.Buffer.Length) + MinFrameLength;
            // The caller passes the payload size; capped by the buffer and raised by
            // MinFrameLength, it becomes the unescaped frame size. For an ACK, 0 becomes 8 in UART
            // mode and 6 otherwise.
            CLog.Trace("Start reading {0}: {1} bytes.", responseName, maxLength);

            byte lastData = 0;
            sourceResponseBuffer.Clear();
            targetResponseBuffer.Clear();
            // The deadline covers the whole response, not each chunk.
            DateTime dtTimeout = DateTime.Now.AddMilliseconds(Settings.SerialPortResponseTimeout);

            // Each Read appends at the source buffer's Size and asks only for the bytes still
            // missing from the unescaped frame. The loop also ends when Downloading is cleared.
            while (Downloading && DateTime.Now < dtTimeout && targetResponseBuffer.Length < maxLength)
            {
                int length = SerialPortChannel.Read(sourceResponseBuffer.Buffer, sourceResponseBuffer.Size, maxLength - targetResponseBuffer.Length, -1);

                // 未读到数据
                if (length < 1)
                {
                    // Sleeps at least 1 ms so an idle port does not spin.
                    Thread.Sleep(Math.Max(1, Settings.ReadWriteInterval));
                    continue;
                }

                // 检查并转换响应数据
                CLog.Trace("Read {0} data: {1}.", responseName, BufferToHex(Level.Trace, sourceResponseBuffer.Buffer, sourceResponseBuffer.Size, length));
                // lastData carries the previous byte across reads, so an escape pair split between
                // two reads is still restored.
                if (CheckAndTransferResponse(length, maxLength, ref lastData))
                {
                    return true;
                }
            }

            // 检查超时
            CLog.Error("Read {0} timeout: {1}.", responseName, BufferToHex(Level.Error, sourceResponseBuffer));
            // This is reached on timeout, on cancellation, or when a UART frame fills maxLength
            // without an end flag. The raw bytes read so far are logged.
            return false;
        }

        // 检查并转换响应数据
        // 响应数据前后为 0x7E
        // 响应数据中的 0x7C,0x7B 还原为 0x7E
        // 响应数据中的 0x7C,0x00 还原为 0x7C
        private bool CheckAndTransferResponse(int readLength, int maxLength, ref byte lastData)
        {
            // Walks the bytes just read, starting at the source buffer's Size. Until a frame has
            // begun, UART mode skips every byte that is not a 0x7E start flag, while non-UART mode
            // takes the first byte; Index marks where the frame starts.
            int sourceIndex = sourceResponseBuffer.Size;

            for (int i = 0; i < readLength; ++i)
            {
                if (sourceResponseBuffer.Length < 1)
                {
                    if (IsUart && sourceResponseBuffer.Buffer[sourceIndex] == StartKeywrod)
                    {
                        sourceResponseBuffer.Index = sourceIndex;
                        ++sourceResponseBuffer.Length;
                        targetResponseBuffer.Buffer[targetResponseBuffer.Length++] = StartKeywrod;
                        lastData = StartKeywrod;
                    }
                    else if (!IsUart)
                    {
                        byte rd = sourceResponseBuffer.Buffer[sourceIndex];
                        sourceResponseBuffer.Index = sourceIndex;
                        ++sourceResponseBuffer.Length;
                        targetResponseBuffer.Buffer[targetResponseBuffer.Length++] = rd;
                        lastData = rd;
                    }
                }
                else
                {
                    // A later 0x7E ends the frame in UART mode. An escape is undone by overwriting
                    // the 0x7C already copied, so wire bytes 7E 00 61 7C 7B give 7E 00 61 7E.
                    // lastData then holds the pair's second byte, so it cannot start another
                    // escape.
                    ++sourceResponseBuffer.Length;

                    if (IsUart && sourceResponseBuffer.Buffer[sourceIndex] == EndKeywrod)
                    {
                        targetResponseBuffer.Buffer[targetResponseBuffer.Length++] = EndKeywrod;
                        return true;
                    }
                    else if (IsUart && lastData == Keywrod7EEscape[0] && sourceResponseBuffer.Buffer[sourceIndex] == Keywrod7EEscape[1])
                    {
                        targetResponseBuffer.Buffer[targetResponseBuffer.Length - SizeOfKeywrod()] = Keywrod7E;
                    }
                    else if (IsUart && lastData == Keywrod7CEscape[0] && sourceResponseBuffer.Buffer[sourceIndex] == Keywrod7CEscape[1])
                    {
                        targetResponseBuffer.Buffer[targetResponseBuffer.Length - SizeOfKeywrod()] = Keywrod7C;
                    }
                    else
                    {
                        targetResponseBuffer.Buffer[targetResponseBuffer.Length++] = sourceResponseBuffer.Buffer[sourceIndex];
                    }

                    lastData = sourceResponseBuffer.Buffer[sourceIndex];
                }

                ++sourceIndex;
            }

            // Non-UART responses have no end flag, so the frame is complete only when exactly
            // maxLength bytes have been collected.
            if (!IsUart && targetResponseBuffer.Length == maxLength)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The expected reply payload is 16 bytes in UART mode and 20 otherwise. In UART mode its
        /// inner 0x7E bytes arrive escaped and are restored by the unescape step.
        /// </summary>
        private byte[] GetExpectedResponseHandshake()
        {
            if (IsUart)
            {
                return UartResponseHandshake;
            }

            return UsbResponseHandshake;
        }

        // 响应数据
        private bool CheckResponseHandshake()
        {
            byte[] responseHandshake = GetExpectedResponseHandshake();

            // Only a frame of exactly MinFrameLength plus the reply length passes, which is 24
            // bytes in UART mode and 26 otherwise. It also needs the ACK code, a matching length
            // field, a valid CRC and a byte-for-byte match of the payload.
            if (targetResponseBuffer.Length != MinFrameLength + responseHandshake.Length)
            {
                return false;
            }

            int bufIndex = targetResponseBuffer.Index;

            if (targetResponseBuffer.Buffer[bufIndex + SizeOfKeywrod()] != ResponseAck[0] || targetResponseBuffer.Buffer[bufIndex + SizeOfKeywrod() + 1] != ResponseAck[1])
            {
                return false;
            }

            // 校验 长度
            if (!CheckResponseLength(targetResponseBuffer))
            {
                return false;
            }

            // 校验 CRC16
            if (!CheckResponseCrc16(targetResponseBuffer))
            {
                return false;
            }

            // The payload starts after the optional start flag, two code bytes and two length
            // bytes.
            int offset = SizeOfKeywrod() + 2 + 2; // 起始标志 响应 长度
            for (int i = 0; i < responseHandshake.Length; ++i)
            {
                if (targetResponseBuffer.Buffer[bufIndex + offset + i] != responseHandshake[i])
                {
                    return false;
                }
            }

            CLog.Info("Read Handshake: {0}.", BufferToHex(Level.Info, sourceResponseBuffer));
            return true;
        }

        // 响应数据
        private bool CheckResponseAck(bool infoLevelLog)
        {
            // An ACK carries no payload, so only a frame exactly MinFrameLength long can match,
            // and its code must be 00 followed by 'a'.
            if (targetResponseBuffer.Length != MinFrameLength)
            {
                return false;
            }

            int bufIndex = targetResponseBuffer.Index;

            if (targetResponseBuffer.Buffer[bufIndex + SizeOfKeywrod()] != ResponseAck[0] || targetResponseBuffer.Buffer[bufIndex + SizeOfKeywrod() + 1] != ResponseAck[1])
            {
                return false;
            }

            // 校验 长度
            if (!CheckResponseLength(targetResponseBuffer))
            {
                return false;
            }

            // 校验 CRC16
            if (!CheckResponseCrc16(targetResponseBuffer))
            {
                return false;
            }

            Level level = infoLevelLog ? Level.Info : Level.Trace;
            CLog.WriteFormat(level, "Read ACK: {0}.", BufferToHex(level, sourceResponseBuffer));
            return true;
        }

        // 响应数据
        private bool CheckResponseNack(bool infoLevelLog)
        {
            // A NACK has the same bare shape as an ACK but with the code 'n','a'.
            if (targetResponseBuffer.Length != MinFrameLength)
            {
                return false;
            }

            int bufIndex = targetResponseBuffer.Index;

            if (targetResponseBuffer.Buffer[bufIndex + SizeOfKeywrod()] != ResponseNack[0] || targetResponseBuffer.Buffer[bufIndex + SizeOfKeywrod() + 1] != ResponseNack[1])
            {
                return false;
            }

            // 校验 长度
            if (!CheckResponseLength(targetResponseBuffer))
            {
                return false;
            }

            // 校验 CRC16
            if (!CheckResponseCrc16(targetResponseBuffer))
            {
                return false;
            }

            Level level = infoLevelLog ? Level.Info : Level.Trace;
            CLog.WriteFormat(level, "Read NACK: {0}.", BufferToHex(level, sourceResponseBuffer));
            return true;
        }

        // 检查响应
        private bool CheckResponse(int maxLength, bool isHandshake, bool infoLevelLog, string responseName, Func<bool> onCheckOtherResponse)
        {
            // An empty name is replaced for logging only.
            if (CObject.IsNullOrEmpty(responseName))
            {
                responseName = isHandshake ? "Handshake" : "ACK";
            }

            // 读取响应数据
            if (!ReadResponseData(responseName, maxLength))
            {
                return false;
            }

            // 校验自定义响应
            if (onCheckOtherResponse != null)
            {
                // A custom check replaces the built-in ones entirely, so no NACK detection or
                // unknown-response logging happens on that path.
                return onCheckOtherResponse();
            }

            // 校验响应数据
            if (isHandshake)
            {
                if (CheckResponseHandshake())
                {
                    return true;
                }
            }
            else
            {
                if (CheckResponseAck(infoLevelLog))
                {
                    return true;
                }
            }

            // 校验失败响应数据
            if (CheckResponseNack(infoLevelLog))
            {
                // A recognised NACK skips the unknown-response error, but the caller sees false
                // either way.
                return false;
            }

            CLog.Error("Read unknown response: {0}.", BufferToHex(Level.Error, sourceResponseBuffer));
            return false;
        }

        // 读响应
        private bool ReadResponse(int maxLength, bool isHandshake, bool infoLevelLog, string responseName = "", Func<bool> onCheckOtherResponse = null)
        {
            // maxLength is the expected payload size, 0 for a bare ACK.
            return CheckResponse(maxLength, isHandshake, infoLevelLog, responseName, onCheckOtherResponse);
        }

        // 握手
        private DownloadResult DownloadHandshake()
        {
            // Splits the handshake across two threads: a reader thread waits for the reply while
            // this thread resends the request. Resends happen every SerialPortHandshakeInterval
            // ms, at least 1, until the reader clears handshaking or the download stops.
            UiLog("消息", "开始握手……");

            handshaking = true;
            handshakeThread = new Thread(OnThreadHandshake);
            handshakeThread.Name = "Handshake";
            handshakeThread.Start();

            // tryCount counts failed writes over the whole handshake and is never reset, so
            // HandshakeTryCount failures in total, not in a row, end it with NotReady.
            int tryCount = 0;

            while (Downloading && handshaking)
            {
                if (!WriteRequestHandshake())
                {
                    if (++tryCount >= Settings.HandshakeTryCount)
                    {
                        UiLog("错误", "握手失败：不能发送握手信号。");
                        // The reader thread is stopped before the next stage starts its own.
                        handshaking = false;
                        OnStopDownload();
                        return DownloadResult.NotReady;
                    }
                }

                Thread.Sleep(Math.Max(1, Settings.SerialPortHandshakeInterval));
            }

            // 等待线程
            OnStopDownload();

            // 检查结果
            if (Downloading && !handshaking)
            {
                // OnStopDownload has joined the reader, so it no longer touches the shared
                // response buffers when Connect starts. Success needs the flag cleared while the
                // download was still running; a cancelled download returns Fail without a message.
                UiLog("提示", "握手成功。");
                return DownloadResult.Success;
            }
            else if (Downloading && handshaking)
            {
                UiLog("错误", "握手失败。");
            }

            return DownloadResult.Fail;
        }

        // 握手线程
        private void OnThreadHandshake()
        {
            // Each read allows the reply length as payload, plus 2 in UART mode. A failed or
            // timed-out read simply starts another one until CheckResponseHandshake passes.
            int length = IsUart ? Keywrod7EEscape.Length : 0;
            byte[] responseHandshake = GetExpectedResponseHandshake();

            while (Downloading && handshaking)
            {
                if (ReadResponse(responseHandshake.Length + length, true, true))
                {
                    handshaking = false;
                }
            }
        }

        // 连接
        private bool DownloadConnect()
        {
            UiLog("消息", "开始连接……");

            // Connect carries no payload, so its source frame is 46 F0 00 00 plus CRC, and success
            // needs a bare ACK.
            InitializeRequestBuffer();
            BuildRequest(RequestConnect);
            if (!DownloadProcess(() =>
            {
                if (WriteRequest("Connect", true) && ReadResponse(0, false, true))
                {
                    UiLog("提示", "连接成功。");
                    return true;
                }

                return false;
            }))
            {
                if (Downloading)
                {
                    UiLog("错误", "连接失败。");
                }

                return false;
            }

            return true;
        }

        // 修改波特率
        private bool DownloadModifyBaudRate(int baudRate)
        {
            // A configured rate below 1 leaves the rate unchanged and counts as success.
            if (baudRate < 1)
            {
                return true;
            }

            InitializeRequestBuffer();
            FromUInt32ToBigEndian((uint)baudRate, sourceRequestBuffer);
            BuildRequest(RequestModifyBaudRate);

            // 先修改远程波特率
            if (!DownloadProcess(() =>
                {
                    if (WriteRequest("ModifyBaudRate", true) && ReadResponse(0, false, true))
                    {
                        UiLog("提示", "修改波特率成功。");
                        return true;
                    }

                    return false;
                }))
            {
                if (Downloading)
                {
                    UiLog("错误", "修改远程波特率失败。");
                }

                return false;
            }

            // 再修改本地波特率
            bool result;
            // The local rate changes only after the remote side has acknowledged at the old rate.
            // If the port's setter throws, the error is reported and false is returned instead of
            // the exception propagating.
            try
            {
                SerialPortChannel.BaudRate = baudRate;
                result = true;
            }
            catch (Exception e)
            {
                // Only the message text before the first CRLF is shown; if there is none, or it is
                // at position 0, the whole message is used.
                int nPos = e.Message.IndexOf("\r\n");
                nPos = nPos > 0 ? nPos : e.Message.Length;
                UiLog("错误", "修改本地波特率失败：波特率" + e.Message.Substring(0, nPos));
                result = false;
            }
            return result;
        }

        // 开始
        private bool DownloadStart(UartFileInfo fileInfo, uint medium)
        {
            InitializeRequestBuffer();

            // The payload is either the start address (PDL/SDL, at the project's width) or a
            // 32-bit file id, followed in both cases by the 32-bit file length.
            if (fileInfo.IsPdlOrSdl)
            {
                FromXBytesToBigEndian(fileInfo.StartAddressValue, sourceRequestBuffer, GetStartAddressLength(fileInfo));
            }
            else
            {
                uint fileId = (uint)fileInfo.FileId;
                // Without UART framing the id is repacked: its low byte moves to bits 16..23 and
                // the medium's low byte fills bits 0..7. Id 0x05 with medium 0x02 becomes
                // 0x00050002.
                if (!IsUart)
                {
                    fileId = (fileId & 0xff) << 16; // 0x00----
                    fileId |= medium & 0xff; // 0x--000000
                }
                FromUInt32ToBigEndian(fileId, sourceRequestBuffer);
            }

            FromUInt32ToBigEndian((uint)fileInfo.FileLength, sourceRequestBuffer);
            BuildRequest(RequestStart);
            return DownloadProcess(() =>
            {
                return WriteRequest("Start", true) && ReadResponse(0, false, true);
            });
        }

        // 发送
        private bool DownloadContinue(UartFileInfo fileInfo)
        {
            // Sends the file as one Continue request per chunk and waits for an ACK before adding
            // the chunk's length to the progress count.
            using (FileReader file = new FileReader())
            {
                if (Downloading && !file.Open(fileInfo.FullFileName))
                {
                    UiLog("错误", "打开“" + fileInfo.FullFileName + "”失败。");
                    return false;
                }

                while (Downloading)
                {
                    // 从文件中读取数据
                    InitializeRequestBuffer();
                    // A chunk is at most the source capacity minus MinFrameLength, which leaves
                    // room for the 4 header bytes before Index and the 2 CRC bytes after the data.
                    int readLength = file.Read(sourceRequestBuffer, sourceRequestBuffer.Buffer.Length - MinFrameLength);
                    if (readLength < 0)
                    {
                        return false;
                    }
                    // Zero bytes means end of file and ends the stage successfully, while a
                    // negative count is a read error.
                    if (readLength == 0)
                    {
                        return true;
                    }

                    // 发送到远程串口
                    BuildRequest(RequestContinue);
                    if (!DownloadProcess(() =>
                    {
                        return WriteRequest("Continue", false) && ReadResponse(0, false, false);
                    }))
                    {
                        return false;
                    }
                    AddDownloadedFileLength(readLength);
                }
            }

            // Reached only once Downloading has been cleared.
            return false;
        }

        // 结束
        private bool DownloadFinish(UartFileInfo fileInfo)
        {
            InitializeRequestBuffer();
            // Finish, like Connect, has an empty payload.
            BuildRequest(RequestFinish);
            return DownloadProcess(() =>
            {
                return WriteRequest("Finish", true) && ReadResponse(0, false, true);
            });
        }

        // 执行
        private bool DownloadExecute(UartFileInfo fileInfo)
        {
            InitializeRequestBuffer();
            // Execute sends the same start address, at the same width, that Start sent for this
            // PDL/SDL file.
            FromXBytesToBigEndian(fileInfo.StartAddressValue, sourceRequestBuffer, GetStartAddressLength(fileInfo));
            BuildRequest(RequestExecute);
            return DownloadProcess(() =>
            {
                return WriteRequest("Execute", true) && ReadResponse(0, false, true);
            });
        }

        // 读完成响应
        private uint? ReadCompleteResponse()
        {
            // Expects exactly a 4-byte payload and returns it as a big-endian status. Only length
            // and CRC are checked, not the two response-code bytes. A timeout, a wrong size or a
            // failed check gives null.
            if (!ReadResponseData("Complete ACK", 4))
            {
                return null;
            }
            if (targetResponseBuffer.Length != MinFrameLength + 4)
            {
                return null;
            }

            int bufIndex = targetResponseBuffer.Index;

            // 校验 长度 和 CRC16
            if (CheckResponseLength(targetResponseBuffer) && CheckResponseCrc16(targetResponseBuffer))
            {
                return CEndian.FromBigEndianToUInt32(targetResponseBuffer.Buffer, bufIndex + SizeOfKeywrod() + 2 + 2);
            }

            CLog.Error("Read unknown response: {0}.", BufferToHex(Level.Error, sourceResponseBuffer));
            return null;
        }

        // 完成
        private bool DownloadComplete(UartFileInfo fileInfo)
        {
            InitializeRequestBuffer();
            BuildRequest(RequestComplete);
            uint? result = DownloadProcess(() =>
            {
                if (!WriteRequest("Complete", true))
                {
                    return null;
                }

                return ReadCompleteResponse();
            });
            lastMessage = string.Empty;

            // Status 0 is success and 1..3 have fixed messages. Null or any other value falls to
            // the unknown-error message, including values above int.MaxValue that the cast makes
            // negative. Failure text is kept in lastMessage.
            if (result != null)
            {
                switch ((int)result)
                {
                    case 0x00:
                        UiLog("消息", "写数据完成。");
                        return true;

                    case 0x01:
                        lastMessage = "不支持的 flash 类型。";
                        UiLog("错误", lastMessage);
                        return false;

                    case 0x02:
                        lastMessage = "写数据超时。";
                        UiLog("错误", lastMessage);
                        return false;

                    case 0x03:
                        lastMessage = "其他错误类型。";
                        UiLog("错误", lastMessage);
                        return false;
                }
            }

            lastMessage = "未知错误类型。";
            UiLog("错误", lastMessage);
            return false;
        }

        // 下载文件
        private bool DownloadFile(UartFileInfo fileInfo, uint medium)
        {
            UiLog("消息", "开始下载“" + fileInfo.FullFileName + "”……");

            // Each step runs only if the previous one succeeded and Downloading is still set.
            // PDL/SDL files end with Execute, and other files end with Complete.
            bool result = Downloading ? DownloadStart(fileInfo, medium) : false;
            if (Downloading && result)
            {
                result = DownloadContinue(fileInfo);
            }
            if (Downloading && result)
            {
                result = DownloadFinish(fileInfo);
            }
            if (Downloading && result)
            {
                if (fileInfo.IsPdlOrSdl)
                {
                    result = DownloadExecute(fileInfo);
                }
                else
                {
                    result = DownloadComplete(fileInfo);
                }
            }

            // No failure message is logged when the download was stopped.
            if (result)
            {
                UiLog("提示", "下载“" + fileInfo.FullFileName + "”成功。");
            }
            else if (Downloading)
            {
                UiLog("错误", "下载“" + fileInfo.FullFileName + "”失败。");
            }
            return result;
        }

        // 下载文件列表
        private DownloadResult DownloadFiles(string fileType, uint medium, List<UartFileInfo> files)
        {
            UiLog("消息", "开始下载“" + fileType + "”……");

            // 握手
            DownloadResult result = Downloading ? DownloadHandshake() : DownloadResult.Fail;

            // 连接
            if (Downloading && result == DownloadResult.Success)
            {
                result = DownloadConnect() ? DownloadResult.Success : DownloadResult.Fail;
            }

            // 修改波特率
            if (Downloading && result == DownloadResult.Success && fileType == "PDL")
            {
                // Only the PDL stage changes the baud rate, after its connect.
                result = DownloadModifyBaudRate(Settings.ModifyBaudRate) ? DownloadResult.Success : DownloadResult.Fail;
            }

            // 下载文件列表
            for (int i = 0; Downloading && result == DownloadResult.Success && i < files.Count; ++i)
            {
                // The first failed file stops the rest of the list.
                result = DownloadFile(files[i], medium) ? DownloadResult.Success : DownloadResult.Fail;
            }

            if (result == DownloadResult.Success)
            {
                UiLog("提示", "下载“" + fileType + "”成功。");
            }
            return result;
        }

        // 下载方法
        protected override CValueMessage<bool> OnDownloadFiles(List<UartFileInfo> allFiles)
        {
            // 获取 PDL 文件列表
            List<UartFileInfo> files = allFiles.FindAll(fileInfo => fileInfo.IsPdl);
            lastMessage = string.Empty;

            // 下载 PDL 文件
            DownloadResult resultPdl = Downloading ? DownloadFiles("PDL", 0, files) : DownloadResult.Fail;

            // 获取 SDL 文件列表
            DownloadResult resultSdl = DownloadResult.Fail;
            DownloadResult resultImg = DownloadResult.Fail;
            uint mediumSdl = 0;
            // A PDL stage that returned NotReady, because its handshake could never be sent, does
            // not stop the SDL stage; only Fail does. The same holds for SDL before the IMG stage.
            if (Downloading && resultPdl != DownloadResult.Fail)
            {
                files = allFiles.FindAll(fileInfo => fileInfo.IsSdl);
                if (files != null && files.Count > 0)
                {
                    // The first SDL file's medium is passed to the IMG stage; it stays 0 when
                    // there are no SDL files.
                    mediumSdl = files[0].Medium;
                }

                // 下载 SDL 文件
                resultSdl = DownloadFiles("SDL", 0, files);
            }

            // 获取其他文件列表
            if (Downloading && resultPdl != DownloadResult.Fail && resultSdl != DownloadResult.Fail)
            {
                // IMG takes every file that is neither PDL nor SDL.
                files = allFiles.FindAll(fileInfo => !fileInfo.IsPdl && !fileInfo.IsSdl);

                // 下载其他文件
                resultImg = DownloadFiles("IMG", mediumSdl, files);
            }

            // 校验下载结果
            // The IMG stage runs last and must succeed, after a PDL or SDL stage that did.
            bool result = (resultPdl == DownloadResult.Success || resultSdl == DownloadResult.Success) && resultImg == DownloadResult.Success;
            // The message is the last Complete failure text, or empty if none occurred.
            return new CValueMessage<bool>()
            {
                Value = result,
                Message = lastMessage
            };
        }

        // 停止下载事件
        protected override void OnStopDownload()
        {
            // Blocks until the handshake reader thread ends; that thread leaves its loop once
            // handshaking or Downloading is cleared.
            handshakeThread.Join();
        }

        // 读响应
        private bool Test(bool isHandshake, string responseName = "")
        {
            Thread.Sleep(10);

            if (CObject.IsNullOrEmpty(responseName))
            {
                responseName = isHandshake ? "Handshake" : "ACK";
            }

            CLog.Trace("Read {0} test response.", responseName);
            return true;
        }
    }
}
