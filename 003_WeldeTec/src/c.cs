/*
 * Shared constants: 20-bit word limits, numeric format codes, chip type aliases, DLL names,
 * voltage thresholds, a USB vendor and product ID, and a file name prefix.
 */
namespace WeldeTec
{
    static class c
    {
        // Fixed point exponents
        internal const int MAX_UNSIGNED_WORD20 = 0x000FFFFF;
        /// <summary>
        /// Signed 20-bit range: MAX_WORD20 is 2^19 − 1 = 524287 and MIN_WORD20 is −2^19 = −524288,
        /// while the unsigned maximum above is 2^20 − 1 = 1048575.
        /// </summary>
        internal const int MAX_WORD20 = 0x0007FFFF;
        internal const int MIN_WORD20 = -0x00080000;

        /// <summary>
        /// The format codes are distinct negative values from -1 to -12, and the number is not the
        /// Q value: F_Q12 is -5.
        /// </summary>
        internal const int F_Q19 = -1;
        internal const int F_Q18 = -2;
        internal const int F_Q17 = -3;
        internal const int F_Q16 = -4;
        internal const int F_Q12 = -5;
        internal const int F_Q12_Log2 = -6;
        internal const int F_Q13_Log2 = -7;
        internal const int F_Q12_Log2_dB = -8;
        internal const int F_Q8 = -9;
        internal const int F_INT = -10;
        internal const int F_TIMESTAMP = -11;
        internal const int F_TER = -12;

        internal const SoundDesign.COMMIFNet.ChipType CT_UNKNOWN = SoundDesign.COMMIFNet.ChipType.CT_UNKNOWN;
        internal const SoundDesign.COMMIFNet.ChipType CT_VOYAGEUR = SoundDesign.COMMIFNet.ChipType.CT_VOYAGEUR_REV_1_OR_2;
        internal const SoundDesign.COMMIFNet.ChipType CT_WOLVERINE = SoundDesign.COMMIFNet.ChipType.CT_WOLVERINE;

        internal const string NALNL1dll = "NALNL1v150.dll";
        internal const string COMMIFdll = "COMMIF.dll";

        internal const double WolverineSafeProgVoltage = 1.2;
        internal const double VoyageurSafeProgVoltage = 1.2;
        internal const double WolverineSafeFWUpdateVoltage = 1.25;

        internal const ushort ValtarenUSBVendorID = 11207;
        internal const ushort ChargerProductID = 0;

        internal const string fwUpdateFile = "FirmwareUpdate_";
    }
}
