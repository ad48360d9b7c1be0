/*
 * Hardware version identifiers. Apart from zero, three members sit in bits 16 and 17, while all
 * others count up from 1 to 54, so the two groups never share a value.
 */
namespace WeldeTec
{
    public enum HWVersion
    {
        NO_HWVERSION = 0,
        /// <summary>
        /// These are 1, 2 and 3 shifted left by 16.
        /// </summary>
        Z1_MBTE = 0x00010000,
        Z1_MITC = 0x00020000,
        Z1_PBTE = 0x00030000,
        /// <summary>
        /// The sequential numbering runs without gaps to VIZARA16 = 54, so a member added after it
        /// with no explicit value would take 55.
        /// </summary>
        RIAZO4 = 1,
        RIAZO8 = 2,
        RIAZO16 = 3,
        CLAREZA8 = 4,
        CLAREZA16 = 5,
        POTENZ8 = 6,
        POTENZ16 = 7,
        Z1_PBTE_REV2 = 8,
        UNUSED0 = 9,
        RIAZO4_WOL = 10,
        RIAZO8_WOL = 11,
        RIAZO16_WOL = 12,
        CLAREZA8_WOL = 13,
        CLAREZA16_WOL = 14,
        POTENZ8_WOL = 15,
        POTENZ16_WOL = 16,
        IMPREZO16 = 17,
        IMPREZO20 = 18,
        IMPREZO16P = 19,
        IMPREZO20P = 20,
        IMPREZO16T = 21,
        IMPREZO20T = 22,
        ENZA20 = 23,
        ENZA20P = 24,
        ENZA16 = 25,
        ENZA16P = 26,
        ENZA4 = 27,
        ENZA4P = 28,
        TREZIO16 = 29,
        TREZIO24 = 30,
        TREZIO32 = 31,
        ARENZ16 = 32,
        ARENZ24 = 33,
        ARENZ32 = 34,
        PREZIA16 = 35,
        PREZIA24 = 36,
        PREZIA32 = 37,
        LYRIS16 = 38,
        LYRIS24 = 39,
        LYRIS32 = 40,
        VISKA16 = 41,
        VISKA24 = 42,
        VISKA32 = 43,
        ARISS16 = 44,
        ARISS24 = 45,
        ARISS32 = 46,
        ORATI24 = 47,
        TORIC4 = 48,
        STRAZA24 = 49,
        SENZA32 = 50,
        ENZA32 = 51,
        ENZA32P = 52,
        TORZA24 = 53,
        VIZARA16 = 54
    }
}
