// Part of the stand-in only: the command interpreter of the simulated Wolverine firmware. A packet
// is: acknowledge word, command group, then group-specific words. The reply starts with the
// complement of the acknowledge word; its length and layout follow the aid's firmware version
// (before 3550: 10 fitting channels and the older config/diagnostic layouts; from 3550: 32).
using System;
using System.Collections.Generic;

namespace SoundDesign.COMMIFNet
{
    internal sealed partial class SimAid
    {
        private const int FitIndexes = 4, IclTag = 6, EnTM = 14, EnCompr = 16;
        private const int End = -0x80000;
        private const int LogBass = 9, LogUsage = 52, LogBootVoltage = 78;

        private int preset, userSwitch, prompt, bass, treble, volume = 4, tmVolume = 4;
        private bool dmnfTraining;

        private bool NewFw { get { return FwVersion >= 3550; } }
        private int Channels { get { return NewFw ? 32 : 10; } }

        private static readonly string[] oldCfgItems = { "cfg.tcoil_en", "cfg.magsw", "cfg.audioconf", "cfg.datalog_en", "cfg.acgain", "cfg.reboottone", "cfg.conftone",
            "cfg.hw", "cfg.tip", "cfg.cal", "cfg.serial", "cfg.defpreset" };
        private static readonly string[] newCfgItems = { null, null, null, null, null, null, null, "cfg.hw", "cfg.tip", "cfg.cal", "cfg.serial", "cfg.defpreset",
            "cfg.acgain", "cfg.reboottone", "cfg.conftone", "cfg.tcoil_en", "cfg.magsw", "cfg.audioconf", "cfg.tm_gain", "cfg.tm_thresh", "cfg.tm_mod",
            "cfg.tm_filter", "cfg.userswitch", "cfg.features", "cfg.dmnf", "cfg.nrramp" };

        /// <summary>Runs one command packet (w[0] is the acknowledge word) and returns the reply
        /// words, or null when the firmware does not know the command.</summary>
        private int[] Execute(int[] w, bool viaI2C)
        {
            int p = 1;
            Func<int> next = () => p < w.Length ? w[p++] : 0;
            Func<bool> atEnd = () => p >= w.Length || w[p] == End;
            List<int> o = new List<int>();
            o.Add(Sign(~w[0]));
            int group = next(), sub;
            switch (group)
            {
                case 1:   // MDSP memory read: count, linear, format, then addresses
                case 2:   // MDSP memory write
                    {
                        int count = next(), linear = next();
                        next();
                        int addr = linear == 1 ? next() : 0;
                        for (int i = 0; i < count; i++)
                        {
                            int a = linear == 1 ? addr + i : next();
                            if (group == 1) { int v; o.Add(dspMem.TryGetValue(a, out v) ? v : 0); }
                            else dspMem[a] = next();
                        }
                        break;
                    }
                case 3:   // tone generator: 0 reboot, 1 confirmation, 2 error, 5 brownout, 4 sequence
                case 30:  // codec H-bridge on/off
                case 42:  // PC interface unlock (key words) / lock: the simulation checks no key
                    break;
                case 9:   // bass, treble, volume (and tinnitus volume)
                    o.Add(bass); o.Add(treble); o.Add(volume);
                    if (NewFw) o.Add(tmVolume);
                    break;
                case 10:  // step bass, treble, volume or tinnitus volume
                    sub = next();
                    if (sub == 1 || sub == 2) bass = Step(bass, sub == 1 ? 1 : -1, -4, 4);
                    if (sub == 3 || sub == 4) treble = Step(treble, sub == 3 ? 1 : -1, -4, 4);
                    if (sub == 5 || sub == 6) volume = Step(volume, sub == 5 ? 1 : -1, 0, 8);
                    if (sub == 7 || sub == 0) tmVolume = Step(tmVolume, sub == 7 ? 1 : -1, 0, 8);
                    int[] log = R("log");
                    log[LogBass + bass + 4]++; log[LogBass + 9 + treble + 4]++; log[LogBass + 18 + volume]++;
                    Persist("log", true);
                    break;
                case 11:  // current preset
                    o.Add(preset);
                    if (FwVersion >= 3550 && FwVersion <= 3800) { o.Add(userSwitch); o.Add(prompt); }
                    break;
                case 12:  // select preset (0: back to the default preset, 6: user switch)
                    sub = next();
                    preset = sub == 0 ? R("cfg.defpreset")[0] : sub;
                    if (sub == 6) { userSwitch = (userSwitch + 1) % 20; prompt = R("cfg.userswitch")[userSwitch] & 0xF; }
                    R("log")[Math.Max(0, Math.Min(5, preset))]++;
                    Persist("log", true);
                    break;
                case 13:
                    if (!GetFit(next, o)) return null;
                    break;
                case 14:
                    if (!SetFit(next, atEnd)) return null;
                    break;
                case 19:
                    Diagnostics(o);
                    break;
                case 21:  // calibration
                    sub = next();
                    if (sub == 0) o.AddRange(R("cal.rcvr"));
                    else if (sub == 1) o.AddRange(R("cal.mic"));
                    else if (sub == 2) o.AddRange(R("cal.tcoil"));
                    else if (sub == 3) o.AddRange(R("cal.dmm"));
                    else if (sub == 6)
                    {
                        // Highest hearing level the receiver can reach: max output less the
                        // reference threshold and 10 dB of headroom.
                        int[] refSpl = { 26, 20, 15, 12, 9, 7, 6, 5, 5, 6, 8, 10, 13, 16, 20, 24 };
                        for (int i = 0; i < 16; i++) o.Add(R("cal.rcvr")[i] - (refSpl[i] + 10) * 256);
                    }
                    else return null;
                    break;
                case 22:
                    sub = next();
                    if (sub == 7) break;   // apply
                    string ck = sub == 0 ? "cal.rcvr" : sub == 1 ? "cal.mic" : sub == 2 ? "cal.tcoil" : sub == 3 ? "cal.dmm" : null;
                    if (ck == null) return null;
                    Read(R(ck), next, atEnd);
                    break;
                case 23:  // load from EEPROM
                case 24:  // save to EEPROM
                    sub = next();
                    string g = sub == 0 ? "cal" : sub == 1 ? "fit" : sub == 2 && group == 24 ? "en" : sub == 3 ? "afir" : null;
                    if (g == null) return null;
                    Persist(g, group == 24);
                    break;
                case 26:
                    if (next() == 0) rebootAfterReply = true;   // reboot once the reply is read
                    else
                    {
                        bool mode = i2cMode;   // reset restarts the firmware but keeps the PC interface
                        Boot();
                        i2cMode = mode;
                    }
                    break;
                case 27:  // algorithm enables
                    for (int i = 0; i < (NewFw ? 22 : 19); i++) o.Add(R("en")[i]);
                    break;
                case 28:  // set enables: (id, value) pairs up to a terminator
                    while (!atEnd())
                    {
                        int id = next();
                        if (id < 0 || id >= (NewFw ? 22 : 19)) break;
                        R("en")[id] = next();
                    }
                    break;
                case 31:  // AFIR training: gain, attack level (Q19), timestamp
                    {
                        sub = next();
                        int gain = next(), attack = next(), t0 = next(), t1 = next();
                        if (sub == 0 || sub == 2) Train("afir.omni", gain, attack, t0, t1, 0.0);
                        if (sub == 1 || sub == 2) Train("afir.dir", gain, attack, t0, t1, 0.7);
                        break;
                    }
                case 32:  // set feedback (gain canceller) filters
                    sub = next();
                    if (sub == 3) { R("afir.lambda")[0] = next(); break; }
                    string fk = sub == 0 ? "afir.omni" : sub == 1 ? "afir.dir" : null;
                    if (fk == null) return null;
                    Read(R(fk), next, atEnd);
                    R(fk + ".ts")[0] = next(); R(fk + ".ts")[1] = next();
                    break;
                case 33:
                    {
                        sub = next();
                        string k = sub == 0 ? "afir.omni" : sub == 1 ? "afir.dir" : null;
                        if (k == null) return null;
                        long sum = 0;
                        foreach (int c in R(k)) sum += c;
                        o.AddRange(R(k)); o.AddRange(R(k + ".ts"));
                        o.Add((int)Math.Max(-0x80000, Math.Min(0x7FFFF, sum >> 2)));   // Q19 sum as Q17
                        break;
                    }
                case 34:  // directional mic noise filter
                    sub = next();
                    if (sub == 0) dmnfTraining = true;
                    else if (sub == 1) { if (dmnfTraining) Array.Copy(DmnfEstimate(), R("afir.dmnf"), 20); dmnfTraining = false; }
                    else if (sub == 2) o.AddRange(DmnfEstimate());
                    else if (sub == 3) o.AddRange(R("afir.dmnf"));
                    else if (sub == 4) Read(R("afir.dmnf"), next, atEnd);
                    else return null;
                    break;
                case 35:
                    sub = next();
                    if (sub == 0) o.AddRange(R("afir.coef"));
                    else if (sub == 1) Read(R("afir.coef"), next, atEnd);
                    else return null;
                    break;
                case 36:
                    if (next() == 24) o.AddRange(R("cfg.dmnf" + (next() & 3)));
                    else Config(o);
                    break;
                case 37:  // set config items: (item, values) up to a terminator, saved at once
                    {
                        string[] items = NewFw ? newCfgItems : oldCfgItems;
                        while (!atEnd())
                        {
                            int id = next();
                            if (id < 0 || id >= items.Length || items[id] == null) break;
                            string k = items[id] == "cfg.dmnf" ? "cfg.dmnf" + (next() & 3) : items[id];
                            Read(R(k), next, atEnd);
                        }
                        Persist("cfg", true);
                        o.Add(0);
                        break;
                    }
                case 38:  // uDSP memory: core, read(0)/write(1), count, bank, address, data
                    {
                        int core = next(), write = next(), count = next(), bank = next(), addr = next();
                        for (int i = 0; i < count; i++)
                        {
                            int a = 0x1000000 * (core + 1) + (bank << 16) + addr + i, v;
                            if (write == 1) dspMem[a] = next();
                            else o.Add(dspMem.TryGetValue(a, out v) ? v : 0);
                        }
                        break;
                    }
                case 40:  // data log record (0 is the running record)
                    {
                        int[] rec = next() == 0 ? R("log") : new int[100];
                        o.AddRange(rec);
                        break;
                    }
                case 41:  // clear the data log; answers the number of boots it held
                    o.Add(R("log")[LogUsage]);
                    Array.Clear(R("log"), 0, 100);
                    Persist("log", true);
                    break;
                case 43:  // PC interface mode: 1 when the packet came over I2C
                    o.Add(viaI2C && i2cMode ? 1 : 0);
                    break;
                default:
                    return null;
            }
            return o.ToArray();
        }

        private static int Sign(int v)
        {
            v &= 0xFFFFF;
            return (v & 0x80000) != 0 ? v | unchecked((int)0xFFF00000) : v;
        }

        private static int Step(int v, int d, int min, int max)
        {
            return Math.Max(min, Math.Min(max, v + d));
        }

        private static void Read(int[] dest, Func<int> next, Func<bool> atEnd)
        {
            for (int i = 0; i < dest.Length && !atEnd(); i++) dest[i] = next();
        }

        private int[] Take(string key, int n)
        {
            int[] v = new int[n];
            Array.Copy(R(key), v, Math.Min(n, R(key).Length));
            return v;
        }

        /// <summary>Command 13: sub-command, fit index (or 1 for the global tables).</summary>
        private bool GetFit(Func<int> next, List<int> o)
        {
            int sub = next(), idx = next(), n = Channels;
            if (sub == 12) { o.AddRange(R("fit.aud")); return true; }
            if (sub == 13) { o.AddRange(R("fit.reag")); return true; }
            if (sub == 14) { o.AddRange(R("fit.map")); return true; }
            if (idx < 0 || idx >= FitIndexes) return false;
            string f = "fit." + idx + ".";
            switch (sub)
            {
                case 0:   // timestamp, IRT, IST, ORT
                case 7:   // the same, then EQ, ratios, ICL, TDFB and audiogram (before 3550)
                    o.AddRange(R(f + "ts"));
                    o.AddRange(Take(f + "0", n)); o.AddRange(Take(f + "1", n)); o.AddRange(Take(f + "2", n));
                    if (sub == 7)
                    {
                        o.AddRange(Take(f + "3", 10)); o.AddRange(Take(f + "4", n)); o.AddRange(Take(f + "5", n));
                        o.Add(R(f + IclTag)[0]); o.AddRange(Take(f + "7", 10)); o.AddRange(R("fit.aud"));
                    }
                    return true;
                case 4:   // compression and expansion ratios, ICL threshold
                    o.AddRange(Take(f + "4", n)); o.AddRange(Take(f + "5", n)); o.Add(R(f + IclTag)[0]);
                    return true;
                case 8:   // thresholds in full-scale units (and max gain, EQ gain before 3550)
                    o.AddRange(Take(f + "8", n)); o.AddRange(Take(f + "9", n)); o.AddRange(Take(f + "10", n));
                    if (!NewFw)
                    {
                        o.AddRange(Take(f + "11", 10));
                        int eqMax = int.MinValue;
                        foreach (int e in Take(f + "3", 10)) eqMax = Math.Max(eqMax, e);
                        o.Add(eqMax);
                    }
                    return true;
                case 11:
                    o.AddRange(Take(f + "11", n));
                    return true;
            }
            return false;
        }

        /// <summary>Command 14: first tag, fit index, timestamp, then tagged value blocks until a word
        /// that is not a tag (terminator, -1 or 16). Tags 12-14 are the global audiogram, max REAG
        /// and fit map; 15 and 16 transmit and apply the fit.</summary>
        private bool SetFit(Func<int> next, Func<bool> atEnd)
        {
            int tag = next();
            if (tag == 15 || tag == 16) return true;
            int idx = next();
            int t0 = next(), t1 = next();
            if (tag >= 12 && tag <= 14)
            {
                Read(R(tag == 12 ? "fit.aud" : tag == 13 ? "fit.reag" : "fit.map"), next, atEnd);
                return true;
            }
            if (idx < 0 || idx >= FitIndexes) return false;
            string f = "fit." + idx + ".";
            R(f + "ts")[0] = t0; R(f + "ts")[1] = t1;
            while (tag >= 0 && tag <= 11)
            {
                int n = tag == IclTag ? 1 : tag == 3 || tag == 7 ? 10 : Channels;
                int[] v = R(f + tag);
                for (int i = 0; i < n && !atEnd(); i++) v[i] = next();
                tag = atEnd() ? -1 : next();
            }
            return true;
        }

        private void Config(List<int> o)
        {
            o.AddRange(R("cfg.serial")); o.Add(FwVersion); o.Add(R("cfg.hw")[0]); o.Add(R("cfg.cal")[0]); o.Add(R("cfg.tip")[0]);
            if (!NewFw)
            {
                foreach (string k in new[] { "cfg.tcoil_en", "cfg.magsw", "cfg.audioconf", "cfg.datalog_en" }) o.Add(R(k)[0]);
                o.AddRange(R("cfg.chipid"));
                foreach (string k in new[] { "cfg.acgain", "cfg.reboottone", "cfg.conftone", "cfg.defpreset" }) o.Add(R(k)[0]);
                return;
            }
            o.Add(R("cal.tcoil")[0]); o.Add(R("cfg.features")[0]); o.AddRange(R("cfg.chipid"));
            foreach (string k in new[] { "cfg.defpreset", "cfg.acgain", "cfg.reboottone", "cfg.conftone", "cfg.tcoil_en", "cfg.magsw",
                "cfg.audioconf", "cfg.tm_gain", "cfg.tm_thresh", "cfg.tm_mod" }) o.Add(R(k)[0]);
            if (FwVersion >= 3675) o.Add(R("cfg.nrramp")[0]);
            o.AddRange(R("cfg.tm_filter")); o.AddRange(R("cfg.userswitch"));
        }

        /// <summary>Command 19: levels and states of the running algorithms and the battery.</summary>
        private void Diagnostics(List<int> o)
        {
            int[] en = R("en");
            bool muted = en[NewFw ? EnCompr : 14] == 0;
            int level = muted ? -40960 : -24576;   // log2 of the input level, Q12
            o.Add(0); o.Add(0);
            o.Add(en[11] != 0 ? 0x40000 : 0); o.Add(en[10] != 0 ? 0x20000 : 0);
            o.Add(level); o.Add(level - 512);
            o.AddRange(new int[NewFw ? 28 : 7]);
            for (int i = 0; i < 5; i++) o.Add(en[NewFw ? 17 : 15]);
            o.Add(en[12]); o.Add(0);
            o.AddRange(new int[5]);
            o.Add(en[9]); o.Add(R("afir.lambda")[0]); o.Add(0);
            o.Add((int)Math.Min(0x7FFFF, Battery * (1 << 18)));
            o.Add(Battery < 1.1 ? 1 : 0);
            if (NewFw)
            {
                o.Add(en[EnTM] != 0 ? R("cfg.tm_gain")[0] : 0);
                o.Add(en[15]); o.Add(0);
            }
        }

        /// <summary>Feedback path estimate: a decaying ringing response whose size follows the
        /// training gain and attack level.</summary>
        private void Train(string key, int gain, int attack, int t0, int t1, double phase)
        {
            int[] c = R(key);
            double scale = attack * Math.Max(1, gain) / 8.0;
            for (int k = 0; k < c.Length; k++)
                c[k] = (int)Math.Max(-0x80000, Math.Min(0x7FFFF, scale * Math.Exp(-k / 6.0) * Math.Cos(0.9 * k + phase + Side)));
            R(key + ".ts")[0] = t0; R(key + ".ts")[1] = t1;
        }

        /// <summary>Noise filter estimate from the difference of the two microphones' calibration.</summary>
        private int[] DmnfEstimate()
        {
            int[] c = new int[20];
            int[] mic = R("cal.mic");
            for (int k = 0; k < 20; k++) c[k] = (mic[k % 16] - mic[(k + 1) % 16]) * 64;
            return c;
        }
    }
}
