// Part of the stand-in only (no such class in the real COMMIF SDK): a simulated hearing aid on one
// side of the programmer bench. It has a 64 KB EEPROM (firmware image with its version word at
// byte 0xB005, then the aid's persistent data from 0xC000), a RAM copy of that data loaded at every
// boot, and MDSP/uDSP data memory. A Wolverine aid takes command packets of 20-bit words over I2C
// (after the 0xA5 mode byte, firmware 3550 and later) or SDA and answers them (SimAidCommands.cs);
// a Voyageur aid keeps and answers 32-byte pages over SDA. State lives per process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SoundDesign.COMMIFNet.TestLibrary")]
[assembly: InternalsVisibleTo("Himsa.NOAHlink.Interop")]

namespace SoundDesign.COMMIFNet
{
    internal sealed partial class SimAid
    {
        internal const byte I2CAddress = 0x2A;
        internal const int FwVersionAddress = 0xB005;
        private const int DataAddress = 0xC000;
        private static readonly SimAid[] aids = new SimAid[2];
        private static readonly string[] sideKeys = { "left", "right" };

        private readonly string signature;
        internal readonly int Side;
        internal readonly ChipType Chip;
        internal readonly byte[] Eeprom = new byte[0x10000];
        internal byte[] Program = new byte[0];
        private readonly Dictionary<string, int[]> ram = new Dictionary<string, int[]>();
        private readonly Dictionary<int, int> dspMem = new Dictionary<int, int>();
        private readonly object sync = new object();
        private bool i2cMode;
        private int[] reply;
        private bool rebootAfterReply;

        /// <summary>Firmware version read from the EEPROM at the last boot.</summary>
        internal int FwVersion { get; private set; }
        /// <summary>Held in reset by TestLib (firmware stopped).</summary>
        internal bool Halted { get; set; }
        /// <summary>Set up for test access over SDA by TestLib.</summary>
        internal bool TestAccess { get; set; }

        /// <summary>The aid on a side (0 left, 1 right), or null when the bench has none there.</summary>
        internal static SimAid At(int side)
        {
            string p = sideKeys[side];
            if (!Bench.GetBool(p, false)) return null;
            string sig = "";
            foreach (string k in Bench.Keys(p + ".")) sig += k + "=" + Bench.Get(k) + ";";
            lock (aids)
            {
                if (aids[side] == null || aids[side].signature != sig) aids[side] = new SimAid(side, sig);
                return aids[side];
            }
        }

        private SimAid(int side, string sig)
        {
            Side = side;
            signature = sig;
            string p = sideKeys[side] + ".";
            Chip = Bench.Get(p + "chip", "Wolverine").StartsWith("Voy", StringComparison.OrdinalIgnoreCase) ? ChipType.CT_VOYAGEUR_REV_1_OR_2 : ChipType.CT_WOLVERINE;
            int fw = Bench.GetInt(p + "fw", 3800);
            if (Chip == ChipType.CT_VOYAGEUR_REV_1_OR_2)
            {
                ManufactureVoyageur(p, fw);
                return;
            }
            // Firmware image: a pattern derived from the version, with the version word at 0xB005 and
            // the block descriptor table at byte 3 (count, checksum, code checksum; descriptors of
            // three words from byte 11, 8 bytes apart): one block, the code from byte 0x20 up to the
            // version word, loaded from the EEPROM to program memory address 0.
            uint x = (uint)fw * 2654435761u;
            for (int i = 0; i < DataAddress; i++) { x = x * 1103515245u + 12345u; Eeprom[i] = (byte)(x >> 24); }
            SetWordAt(Eeprom, FwVersionAddress, fw);
            int codeWords = (FwVersionAddress - 0x20) * 8 / 20, codeSum = 0;
            for (int i = 0; i < codeWords; i++) codeSum += GetWord(Eeprom, 0x20 * 8 + 20 * i);
            int[] desc = { 0x10000 | codeWords, 0x20, 0x80000 }, head = { 1, desc[0] + desc[1] + desc[2], codeSum };
            for (int i = 0; i < 3; i++) { PutWord(Eeprom, 3 * 8 + 20 * i, head[i]); PutWord(Eeprom, 11 * 8 + 20 * i, desc[i]); }
            Manufacture(p);
            Boot();
        }

        internal double SdaBitTime
        {
            get { return Chip == ChipType.CT_WOLVERINE ? 1.0 : 2.0; }
        }

        // ----- 20-bit word packing: two words in 5 bytes, from a bit offset -----

        internal static int GetWord(byte[] b, int bit)
        {
            int v = 0;
            for (int n = 0; n < 5; n++)
            {
                int nib = (bit >> 2) + n, idx = nib >> 1;
                int val = idx < b.Length ? ((nib & 1) == 0 ? b[idx] >> 4 : b[idx] & 0xF) : 0;
                v = (v << 4) | val;
            }
            return (v & 0x80000) != 0 ? v | unchecked((int)0xFFF00000) : v;
        }

        internal static void PutWord(byte[] b, int bit, int w)
        {
            for (int n = 0; n < 5; n++)
            {
                int nib = (bit >> 2) + n, idx = nib >> 1;
                if (idx >= b.Length) return;
                int val = (w >> (4 * (4 - n))) & 0xF;
                b[idx] = (byte)((nib & 1) == 0 ? (b[idx] & 0x0F) | (val << 4) : (b[idx] & 0xF0) | val);
            }
        }

        /// <summary>EEPROM word at a byte address, stored as in the firmware's dump layout.</summary>
        internal static int GetWordAt(byte[] b, int byteAddress) { return GetWord(b, byteAddress * 8) & 0xFFFFF; }
        internal static void SetWordAt(byte[] b, int byteAddress, int w) { PutWord(b, byteAddress * 8, w); }

        // ----- persistent data: RAM keys and their place in the EEPROM -----

        private static readonly List<KeyValuePair<string, int>> layout = BuildLayout();

        private static List<KeyValuePair<string, int>> BuildLayout()
        {
            List<KeyValuePair<string, int>> l = new List<KeyValuePair<string, int>>();
            Action<string, int> add = (k, n) => l.Add(new KeyValuePair<string, int>(k, n));
            foreach (string k in new[] { "cfg.hw", "cfg.cal", "cfg.tip", "cfg.features", "cfg.defpreset", "cfg.acgain", "cfg.reboottone",
                "cfg.conftone", "cfg.tcoil_en", "cfg.magsw", "cfg.audioconf", "cfg.datalog_en", "cfg.tm_gain", "cfg.tm_thresh", "cfg.tm_mod", "cfg.nrramp" })
                add(k, 1);
            add("cfg.serial", 2); add("cfg.chipid", 2); add("cfg.tm_filter", 20); add("cfg.userswitch", 20);
            for (int i = 0; i < 4; i++) add("cfg.dmnf" + i, 20);
            add("cal.rcvr", 16); add("cal.mic", 16); add("cal.tcoil", 1); add("cal.dmm", 65);
            for (int i = 0; i < FitIndexes; i++)
            {
                for (int t = 0; t < 12; t++) add("fit." + i + "." + t, t == IclTag ? 2 : 32);
                add("fit." + i + ".ts", 2);
            }
            add("fit.aud", 16); add("fit.reag", 16); add("fit.map", 6);
            add("en", 22);
            add("afir.omni", 64); add("afir.omni.ts", 2); add("afir.dir", 64); add("afir.dir.ts", 2); add("afir.lambda", 1);
            add("afir.coef", 64); add("afir.dmnf", 20);
            add("log", 100);
            return l;
        }

        /// <summary>RAM words for a key (created as zeros on first use).</summary>
        private int[] R(string key)
        {
            int[] v;
            if (!ram.TryGetValue(key, out v))
            {
                int n = 1;
                foreach (KeyValuePair<string, int> e in layout) if (e.Key == key) n = e.Value;
                ram[key] = v = new int[n];
            }
            return v;
        }

        /// <summary>Copies the RAM keys of a group ("cfg", "cal", "fit", "en", "afir", "log") to or
        /// from the EEPROM.</summary>
        private void Persist(string group, bool save)
        {
            int word = 0;
            foreach (KeyValuePair<string, int> e in layout)
            {
                if (e.Key == group || e.Key.StartsWith(group + ".", StringComparison.Ordinal))
                {
                    int[] v = R(e.Key);
                    for (int i = 0; i < e.Value; i++)
                    {
                        int bit = DataAddress * 8 + (word + i) * 20;
                        if (save) PutWord(Eeprom, bit, v[i]);
                        else v[i] = GetWord(Eeprom, bit);
                    }
                }
                word += e.Value;
            }
        }

        private static readonly string[] groups = { "cfg", "cal", "fit", "en", "afir", "log" };
        private static readonly double[] MicCal = { -37, -36.5, -36, -35.5, -35, -35, -34.5, -34, -34, -33.5, -33, -33.5, -34, -35, -36, -38 };
        private static readonly double[] RcvrCal = { 108, 110, 112, 114, 116, 117, 118, 118, 117, 116, 114, 112, 110, 107, 104, 100 };

        /// <summary>Writes the factory data from the bench into RAM and EEPROM.</summary>
        private void Manufacture(string p)
        {
            R("cfg.hw")[0] = Bench.GetInt(p + "hw", 31);
            R("cfg.features")[0] = Bench.GetInt(p + "features", 0);
            R("cfg.tip")[0] = Bench.GetInt(p + "tip", 1) | (Bench.GetInt(p + "link", 0) << 4);
            R("cfg.cal")[0] = EncodeCalDate(Bench.Get(p + "caldate", "01/01/24"));
            int[] sn = EncodeSerial(Bench.Get(p + "serial", Side == 0 ? "L00001" : "R00001"), Bench.GetInt(p + "side", Side), Bench.GetBool(p + "serial_inverted", false));
            Array.Copy(sn, R("cfg.serial"), 2);
            long id = Bench.GetLong(p + "chipid", 0x1236789A + Side);
            R("cfg.chipid")[0] = (int)((id >> 20) & 0xFFFFF);
            R("cfg.chipid")[1] = (int)(id & 0xFFFFF);
            R("cfg.defpreset")[0] = 1;
            R("cfg.acgain")[0] = R("cfg.reboottone")[0] = R("cfg.conftone")[0] = 0x40000;   // 0.5
            R("cfg.audioconf")[0] = 16;
            R("cfg.magsw")[0] = 1;
            R("cfg.nrramp")[0] = 0x20000;   // 0.25
            for (int i = 0; i < 20; i++) R("cfg.userswitch")[i] = -1;
            for (int i = 0; i < 16; i++)
            {
                R("cal.mic")[i] = (int)(MicCal[i] * 256);
                R("cal.rcvr")[i] = (int)((RcvrCal[i] + 0.25 * Side) * 256);
            }
            R("cal.tcoil")[0] = 0x20000;    // 0.5 in Q18
            for (int i = 0; i < FitIndexes; i++)
            {
                int[] irt = R("fit." + i + ".0"), ist = R("fit." + i + ".1"), ort = R("fit." + i + ".2"), cr = R("fit." + i + ".4"), ex = R("fit." + i + ".5");
                for (int c = 0; c < 32; c++) { irt[c] = ort[c] = 55 * 256; ist[c] = 140 * 256; cr[c] = ex[c] = 0x10000; }
                R("fit." + i + "." + IclTag)[1] = 16;
            }
            for (int i = 0; i < 6; i++) R("fit.map")[i] = i;
            for (int i = 0; i < 22; i++) R("en")[i] = i == EnTM ? 0 : 1;
            R("log")[LogBootVoltage] = (int)(Battery * 100);
            foreach (string g in groups) Persist(g, true);
        }

        /// <summary>Starts the firmware: reads the version, loads RAM from the EEPROM.</summary>
        private void Boot()
        {
            FwVersion = GetWordAt(Eeprom, FwVersionAddress);
            ram.Clear();
            foreach (string g in groups) Persist(g, false);
            preset = R("cfg.defpreset")[0];
            i2cMode = false;
            reply = null;
            Halted = false;
            TestAccess = false;
            int[] log = R("log");
            log[LogUsage]++;
            for (int i = LogBootVoltage + 4; i > LogBootVoltage; i--) log[i] = log[i - 1];
            log[LogBootVoltage] = (int)(Battery * 100);
            Persist("log", true);
        }

        /// <summary>Restart after a reset by TestLib or a reboot command.</summary>
        internal void Reboot()
        {
            lock (sync)
            {
                if (Chip == ChipType.CT_WOLVERINE) Boot();
                else { Halted = false; TestAccess = false; voyPta = false; }
            }
        }

        internal double Battery
        {
            get { return Bench.GetDouble(sideKeys[Side] + ".battery", 1.30); }
        }

        internal static int[] EncodeSerial(string sn, int side, bool inverted)
        {
            int[] w = new int[2];
            sn = (sn + "000000").Substring(0, 6).ToUpperInvariant();
            for (int h = 0; h < 2; h++)
            {
                int v = ((sn[3 * h] - 48) << 13) | ((sn[3 * h + 1] - 48) << 7) | ((sn[3 * h + 2] - 48) << 1) | (side == 0 ? 1 : 0);
                bool bit9 = (v & 0x200) != 0;
                if (bit9 != inverted) v |= 0x80000;
                w[h] = (v & 0x80000) != 0 ? v | unchecked((int)0xFFF00000) : v;
            }
            return w;
        }

        /// <summary>dd/mm/yy as BCD year and month with the day in the low nibble (Voyageur: day less 1
        /// in the high nibble, then BCD month and year), or the raw word as 0x...</summary>
        internal static int EncodeCalDate(string s, bool voyageur = false)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            string[] d = s.Split('/');
            int day = int.Parse(d[0], CultureInfo.InvariantCulture), m = int.Parse(d[1], CultureInfo.InvariantCulture), y = int.Parse(d[2], CultureInfo.InvariantCulture) % 100;
            if (voyageur) return (((day - 1) & 0xF) << 16) | ((m / 10) << 12) | ((m % 10) << 8) | ((y / 10) << 4) | (y % 10);
            return ((y / 10) << 16) | ((y % 10) << 12) | ((m / 10) << 8) | ((m % 10) << 4) | (day & 0xF);
        }

        // ----- I2C (DSP box and NOAHlink) -----

        private static DeviceException Nack()
        {
            return new DeviceException("I2C: no acknowledge from device 0x" + I2CAddress.ToString("X2"));
        }

        internal void I2CWrite(byte[] data, int nBytes)
        {
            lock (sync)
            {
                if (Chip != ChipType.CT_WOLVERINE || Halted || FwVersion < 3550) throw Nack();
                if (rebootAfterReply) { rebootAfterReply = false; Boot(); }
                if (nBytes == 1 && data[0] == 0xA5)
                {
                    i2cMode = true;
                    reply = null;
                    return;
                }
                if (!i2cMode) throw Nack();
                int n = Math.Min(nBytes, data.Length) * 8 / 20;
                if (n < 2 || GetWord(data, 0) != 0x10000) throw Nack();
                int[] w = new int[n - 1];
                for (int i = 1; i < n; i++) w[i - 1] = GetWord(data, 20 * i);
                reply = Execute(w, true);
            }
        }

        /// <summary>Reads the reply to the last command, packed from byte 0, padded or cut to nBytes.</summary>
        internal byte[] I2CRead(int nBytes)
        {
            lock (sync)
            {
                if (Chip != ChipType.CT_WOLVERINE || !i2cMode || reply == null) throw Nack();
                byte[] b = new byte[nBytes];
                for (int i = 0; i < reply.Length; i++) PutWord(b, 20 * i, reply[i]);
                if (rebootAfterReply) { rebootAfterReply = false; Boot(); }
                return b;
            }
        }

        // ----- SDA (DSP box and HiPro) -----

        /// <summary>One SDA transfer: outData holds preambleBits of preamble and then the page. The
        /// result is the 3-byte status preamble and the page the aid drives back.</summary>
        internal byte[] SdaTransfer(byte[] outData, int preambleBits, int totalBits)
        {
            lock (sync)
            {
                byte[] r = new byte[Math.Max(3, (totalBits + 7) / 8)];
                int pre = (outData[0] << 16) | (outData[1] << 8) | outData[2];
                if ((pre & 0xF) != 0xB) { r[2] = 0x0B; return r; }   // bad preamble: preambleGood clear
                r[2] = 0xCB;   // CRC good, preamble good, CRC not enabled
                int bits = totalBits - preambleBits;
                if (Chip == ChipType.CT_VOYAGEUR_REV_1_OR_2) VoyageurSda(pre, outData, bits, r);
                else WolverineSda(pre, outData, bits, r);
                return r;
            }
        }

        private void WolverineSda(int pre, byte[] outData, int bits, byte[] r)
        {
            bool read = (pre & 0x800000) != 0;
            bool command = (pre & 0x100000) != 0;
            int cmd = (pre >> 4) & 0xFFFF;
            if (read)
            {
                if (reply != null)
                    for (int i = 0; i < reply.Length && 20 * i + 20 <= bits; i++) PutWord(r, 24 + 20 * i, reply[i]);
                if (rebootAfterReply) { rebootAfterReply = false; Boot(); }
                return;
            }
            if (rebootAfterReply) { rebootAfterReply = false; Boot(); }
            int n = bits / 20;
            int[] w = new int[n];
            for (int i = 0; i < n; i++) w[i] = GetWord(outData, 24 + 20 * i);
            if (!command)
            {
                // Hardware control page: command 3 with word 2 restarts the chip.
                if (cmd == 3 && n > 0 && w[0] == 2) Boot();
                return;
            }
            reply = Halted ? null : Execute(w, false);
        }

        // ----- Voyageur: 32-byte pages addressed by the command of the preamble -----
        // A command ending in 0 reads a page; one ending in 2 writes the page that the command 2 less
        // reads or, sent without a page, runs an action (0x04B2 enters PTA mode, 0x08B2 reboots).
        // The ICL page written by 0x0072 holds a control word and the threshold, which 0x1070 reads.
        // The status (0x00B0) and battery (0x00D0) pages are made when they are read. A page never
        // written reads as zeros, so the AFC scale (word 3 of 0x0080) is 0: coefficients keep their
        // top 20 bits.

        private readonly Dictionary<int, byte[]> voyPages = new Dictionary<int, byte[]>();
        private int voyReadCommand;
        private bool voyPta;

        private void ManufactureVoyageur(string p, int fw)
        {
            long chip = Bench.GetLong(p + "chipid", 0x1236789A + Side);
            // ID page: hardware and firmware version, the 40-bit chip id from word 5, option bits in word 7
            voyPages[0x10C0] = VoyWords(Bench.GetInt(p + "hw", 0), fw, 0, 0, 0, (int)(chip >> 20), (int)chip, Bench.GetInt(p + "features", 0));
            voyPages[0x00C0] = VoyWords(EncodeSerial(Bench.Get(p + "serial", Side == 0 ? "L00001" : "R00001"), Bench.GetInt(p + "side", Side), false));
            voyPages[0x08C0] = VoyWords(EncodeCalDate(Bench.Get(p + "caldate", "01/01/24"), true));
            voyPages[0x1A90] = VoyWords(Bench.GetInt(p + "tip", 1));
            for (int n = 0; n < 3; n++)   // mic sensitivity, then receiver calibration in two pages
            {
                int[] w = new int[8];
                for (int i = 0; i < 8; i++) w[i] = (int)((n == 0 ? MicCal[i] : RcvrCal[8 * n - 8 + i] + 0.25 * Side) * 256);
                voyPages[n == 0 ? 0x48C0 : 0x18C0 + 0x800 * n] = VoyWords(w);
            }
            FwVersion = fw;
        }

        private static byte[] VoyWords(params int[] words)
        {
            byte[] b = new byte[32];
            for (int i = 0; i < words.Length; i++) PutWord(b, 20 * i, words[i]);
            return b;
        }

        private void VoyageurSda(int pre, byte[] outData, int bits, byte[] r)
        {
            int action = (pre >> 21) & 7, raw = (pre >> 4) & 0x7FFF, cmd = 0;
            for (int b = 0; b < 15; b++) cmd |= ((raw >> b) & 1) << (14 - b);
            byte[] page;
            switch (action)
            {
                case 1:   // write page
                    page = new byte[32];
                    Array.Copy(outData, 3, page, 0, Math.Min(32, Math.Max(0, Math.Min(outData.Length - 3, bits / 8))));
                    voyPages[cmd - 2] = page;
                    break;
                case 3:   // short command: selects the page that the next read returns, or runs an action
                    if ((cmd & 0xF) == 0) voyReadCommand = cmd;
                    else if (cmd == 0x04B2) voyPta = true;
                    else if (cmd == 0x08B2) Reboot();
                    break;
                case 4:   // read page
                    if (voyReadCommand == 0x00B0) page = VoyWords(voyPta ? 0x2000 : 0);
                    else if (voyReadCommand == 0x00D0) page = VoyWords((int)Math.Min(255, Math.Round(Battery * 255 / 1.5)));
                    else if (voyReadCommand == 0x1070) page = voyPages.TryGetValue(0x0070, out page) ? VoyWords(GetWord(page, 20)) : null;
                    else voyPages.TryGetValue(voyReadCommand, out page);
                    if (page != null) Array.Copy(page, 0, r, 3, Math.Min(32, r.Length - 3));
                    break;
            }
        }
    }
}
