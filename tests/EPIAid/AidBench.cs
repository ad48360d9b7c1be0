using System.Collections.Generic;
using PRIBELIO;
using WeldeTec;

namespace EPI.Tests
{
    /// <summary>
    /// The simulated bench for EPI's hearing-aid side: a DSP programmer box (Program.Programmer 3)
    /// with a TREZIO32 on the left and an ARENZ32 on the right (FW 3800), as stubs/bench.ini has
    /// them, and a fresh document.
    /// </summary>
    internal static class AidBench
    {
        internal const int DSP = 3;

        internal static void Write(bool left, bool right, params string[] extra)
        {
            List<string> lines = new List<string> { "programmer.dsp = yes" };
            lines.AddRange(Aid("left", left, 31, 131092, "TZ0001"));
            lines.AddRange(Aid("right", right, 34, 131172, "AZ0002"));
            lines.AddRange(extra);
            ZHBench.Write(lines.ToArray());
            ZH.callingProgram = CallingProgram.PRIBELIO;
            ZH.haProductList = new List<haProduct>();
            Program.Programmer = DSP;
            Program.m_exitValue = ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA;
            Program.Doc = new PRIBELIODoc();
        }

        private static string[] Aid(string side, bool present, int hw, int features, string serial)
        {
            return new[]
            {
                side + " = " + (present ? "yes" : "no"), side + ".fw = 3800", side + ".hw = " + hw, side + ".features = " + features,
                side + ".serial = " + serial, side + ".caldate = 05/03/24", side + ".tip = 1", side + ".link = 0", side + ".battery = 1.3"
            };
        }
    }
}
