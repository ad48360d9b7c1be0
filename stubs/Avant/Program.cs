// Stand-in for the MedRx Avant program (audiometer "A2D" and real-ear "REM" measurement), which is
// outside the suite. EPI starts it as "Avant.exe <A2D|REM> <Avant unit>"; this stand-in only shows
// what it was started for and appends that line to Avant.log beside it (or to AVANT_LOG).
using System;
using System.IO;

namespace AvantStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            string unit = args.Length > 1 ? args[1] : "";
            string text = (mode == "A2D" ? "Audiometer (A2D)" : mode == "REM" ? "Real-ear measurement (REM)" : "Unknown mode '" + mode + "'") +
                " on " + (unit.Length > 0 ? unit : "no unit");
            Console.WriteLine("Avant stand-in: " + text);

            string log = Environment.GetEnvironmentVariable("AVANT_LOG");
            if (string.IsNullOrEmpty(log))
            {
                log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Avant.log");
            }
            File.AppendAllText(log, DateTime.Now.ToString("s") + " " + mode + " " + unit + Environment.NewLine);
            return (mode == "A2D" || mode == "REM") ? 0 : 1;
        }
    }
}
