// Stand-in for the SystemCrc library (the maker's own, not to be had): a table-driven CRC of any width
// from 8 to 64 bits as a HashAlgorithm, and the CRC-16/XMODEM frame check of the serial protocol.
using System.Collections.Generic;
using System.Security.Cryptography;
using SystemCore;

namespace SystemCrc
{
    public enum CrcAlgorithms
    {
        Crc32,
    }

    public class Parameters
    {
        public Parameters(int width, ulong polynomial, ulong init, bool reflectIn, bool reflectOut, ulong xorOut)
        {
            this.Width = width;
            this.Polynomial = polynomial;
            this.Init = init;
            this.ReflectIn = reflectIn;
            this.ReflectOut = reflectOut;
            this.XorOut = xorOut;
        }

        public int Width { get; private set; }

        public ulong Polynomial { get; private set; }

        public ulong Init { get; private set; }

        public bool ReflectIn { get; private set; }

        public bool ReflectOut { get; private set; }

        public ulong XorOut { get; private set; }
    }

    public static class CrcStdParams
    {
        public static readonly Dictionary<CrcAlgorithms, Parameters> StandartParameters = new Dictionary<CrcAlgorithms, Parameters>
        {
            { CrcAlgorithms.Crc32, new Parameters(32, 0x04C11DB7, 0xFFFFFFFF, true, true, 0xFFFFFFFF) },
        };
    }

    public class Crc : HashAlgorithm
    {
        private static readonly Crc xmodem = new Crc(new Parameters(16, 0x1021, 0, false, false, 0));

        private readonly Parameters parameters;
        private readonly ulong mask;
        private readonly ulong[] table = new ulong[256];
        private ulong value;

        public Crc(Parameters parameters)
        {
            this.parameters = parameters;
            this.HashSizeValue = parameters.Width;
            this.mask = ulong.MaxValue >> (64 - parameters.Width);
            ulong topBit = 1UL << (parameters.Width - 1);
            for (uint i = 0; i < 256; ++i)
            {
                ulong crc = (parameters.ReflectIn ? Crc.Reflect(i, 8) : i) << (parameters.Width - 8);
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & topBit) != 0 ? (crc << 1) ^ parameters.Polynomial : crc << 1;
                }
                this.table[i] = (parameters.ReflectIn ? Crc.Reflect(crc, parameters.Width) : crc) & this.mask;
            }
            this.Initialize();
        }

        public static ushort Crc16(byte[] buffer, int index, int length)
        {
            return (ushort)Crc.xmodem.Final(Crc.xmodem.Update(Crc.xmodem.Start(), buffer, index, length));
        }

        public static ushort Crc16(WorkBuffer workBuffer)
        {
            return Crc.Crc16(workBuffer.Buffer, workBuffer.Index, workBuffer.Length);
        }

        public override void Initialize()
        {
            this.value = this.Start();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            this.value = this.Update(this.value, array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            ulong crc = this.Final(this.value);
            byte[] hash = new byte[(this.parameters.Width + 7) / 8];
            for (int i = hash.Length - 1; i >= 0; --i)
            {
                hash[i] = (byte)crc;
                crc >>= 8;
            }
            return hash;
        }

        private static ulong Reflect(ulong value, int width)
        {
            ulong reflected = 0;
            for (int i = 0; i < width; ++i, value >>= 1)
            {
                reflected = (reflected << 1) | (value & 1);
            }
            return reflected;
        }

        private ulong Start()
        {
            return this.parameters.ReflectIn ? Crc.Reflect(this.parameters.Init, this.parameters.Width) : this.parameters.Init;
        }

        private ulong Update(ulong crc, byte[] buffer, int index, int length)
        {
            for (int i = index; i < index + length; ++i)
            {
                if (this.parameters.ReflectIn)
                {
                    crc = this.table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                }
                else
                {
                    crc = (this.table[((crc >> (this.parameters.Width - 8)) ^ buffer[i]) & 0xFF] ^ (crc << 8)) & this.mask;
                }
            }
            return crc;
        }

        private ulong Final(ulong crc)
        {
            if (this.parameters.ReflectIn != this.parameters.ReflectOut)
            {
                crc = Crc.Reflect(crc, this.parameters.Width);
            }
            return (crc ^ this.parameters.XorOut) & this.mask;
        }
    }
}
