// Part of the stand-in only: a simulated hearing aid on one side of the programmer bench.
using System;

namespace SoundDesign.COMMIFNet
{
    public sealed class SimAid
    {
        public const byte I2CAddress = 0x2A;
        private static readonly SimAid[] aids = new SimAid[2];

        public static SimAid At(int side)
        {
            string p = side == 0 ? "left" : "right";
            if (!Bench.GetBool(p, false)) return null;
            return aids[side] ?? (aids[side] = new SimAid());
        }

        public ChipType Chip { get { return ChipType.CT_WOLVERINE; } }
        public double SdaBitTime { get { return 1.0; } }
        public byte[] Eeprom = new byte[0x10000];
        public void I2CWrite(byte[] data, int nBytes) { }
        public byte[] I2CRead(int nBytes, int timeoutMs) { return new byte[nBytes]; }
        public byte[] SdaTransfer(byte[] outData, int preambleBits, int totalBits) { return new byte[(totalBits + 7) / 8]; }
        public void Reset(int mode) { }
    }
}
