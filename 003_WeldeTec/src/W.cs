/*
 * Collects a frequency index enum, count enums and integer command constants. Each top-level CMD_
 * code is followed by its sub-codes, and the constants end with address bits, preamble codes, a
 * payload size and firmware-version limits. Sub-codes restart from 0 or 1 under each command, so
 * the same number means different things under different commands. Sub-code values also match
 * top-level codes such as CMD_NOP, so a sub-code only has meaning alongside its command.
 */
using System;

namespace WeldeTec
{
    /// <summary>
    /// Each member's value is its position, 0 to 18, in ascending order of the frequency in its
    /// name, so (int)Freqs.F1000 is 9, not 1000.
    /// </summary>
    internal enum Freqs
    {
        F125 = 0,
        F160 = 1,
        F200 = 2,
        F250 = 3,
        F300 = 4,
        F400 = 5,
        F500 = 6,
        F630 = 7,
        F750 = 8,
        F1000 = 9,
        F1250 = 10,
        F1500 = 11,
        F2000 = 12,
        F2500 = 13,
        F3000 = 14,
        F4000 = 15,
        F5000 = 16,
        F6000 = 17,
        F8000 = 18
    }

    /// <summary>
    /// Unlike Freqs, each value equals the count in its name, so a cast yields the count directly:
    /// (int)Num_Channels.Num_Ch_24 is 24, and Num_Ch_0 gives zero.
    /// </summary>
    public enum Num_Channels
    {
        Num_Ch_0 = 0,
        Num_Ch_4 = 4,
        Num_Ch_8 = 8,
        Num_Ch_16 = 16,
        Num_Ch_20 = 20,
        Num_Ch_24 = 24,
        Num_Ch_32 = 32
    }

    /// <summary>
    /// As with Num_Channels, each value is the count itself: 0, 40 or 64.
    /// </summary>
    public enum Num_AFC_Coeffts
    {
        Num_AFC_0 = 0,
        Num_AFC_40 = 40,
        Num_AFC_64 = 64
    }

    public enum Num_Cal_Freqs
    {
        Num_Cal_0 = 0,
        Num_Cal_8 = 8,
        Num_Cal_16 = 16
    }

    static class W
    {
        internal const int CMD_NOP = 0;

        internal const int CMD_READ_MEM = 1;

        internal const int CMD_WRITE_MEM = 2;

        internal const int CMD_TONE_GEN = 3;
        /// <summary>
        /// Sub-codes of CMD_TONE_GEN. Value 3 is not assigned, and 0 here equals CMD_NOP.
        /// </summary>
        internal const int CMD_TONE_GEN_REBOOT = 0;
        internal const int CMD_TONE_GEN_CONF = 1;
        internal const int CMD_TONE_GEN_ERR = 2;
        internal const int CMD_TONE_GEN_SEQ = 4;
        internal const int CMD_TONE_GEN_BROWNOUT = 5;

        /// <summary>
        /// Most get/set pairs are adjacent, with the getter one below the setter (CMD_GET_FIT 13,
        /// CMD_SET_FIT 14). CMD_SET_GC 32 and CMD_GET_GC 33 reverse that order, so no parity rule
        /// holds for every pair.
        /// </summary>
        internal const int CMD_GET_BTV = 9;

        internal const int CMD_SET_BTV = 10;
        /// <summary>
        /// Sub-codes of CMD_SET_BTV. Values 1 to 6 are paired increase/decrease steps, while 0 and
        /// 7 are the TM pair placed at either end.
        /// </summary>
        internal const int CMD_BTV_TM_VOLDEC = 0;
        internal const int CMD_BTV_BASSINC = 1;
        internal const int CMD_BTV_BASSDEC = 2;
        internal const int CMD_BTV_TREBINC = 3;
        internal const int CMD_BTV_TREBDEC = 4;
        internal const int CMD_BTV_VOLINC = 5;
        internal const int CMD_BTV_VOLDEC = 6;
        internal const int CMD_BTV_TM_VOLINC = 7;

        internal const int CMD_GET_PRESET = 11;

        internal const int CMD_SET_PRESET = 12;
        internal const int CMD_PRESET_RESET = 0;
        internal const int CMD_PRESET_TCOIL_OVERRIDE = 1;
        internal const int CMD_PRESET_PARTY = 2;
        internal const int CMD_PRESET_MUSIC = 3;
        internal const int CMD_PRESET_DINING = 4;
        internal const int CMD_PRESET_TCOIL_OVERLAY = 5;
        internal const int CMD_PRESET_USER_SWITCH = 6;

        internal const int CMD_GET_FIT = 13;

        internal const int CMD_SET_FIT = 14;
        /// <summary>
        /// Sub-codes of CMD_SET_FIT run without gaps from 0 to 16.
        /// </summary>
        internal const int CMD_FIT_IRTSPL = 0;
        internal const int CMD_FIT_ISTSPL = 1;
        internal const int CMD_FIT_ORTSPL = 2;
        internal const int CMD_FIT_EQ = 3;
        internal const int CMD_FIT_COMPRATIO = 4;
        internal const int CMD_FIT_EXPRATIO = 5;
        internal const int CMD_FIT_ICL = 6;
        internal const int CMD_FIT_TDFB_TC = 7;
        internal const int CMD_FIT_IRTFS = 8;
        internal const int CMD_FIT_ISTFS = 9;
        internal const int CMD_FIT_ORTFS = 10;
        internal const int CMD_FIT_MAXGAINFS = 11;
        internal const int CMD_FIT_AUD = 12;
        internal const int CMD_FIT_MAXREAG = 13;
        internal const int CMD_FIT_MAP = 14;
        internal const int CMD_FIT_PROPAGATE = 15;
        internal const int CMD_FIT_COMPUTE_AND_PROPAGATE = 16;

        internal const int CMD_GET_DIAG = 19;

        internal const int CMD_GET_CAL = 21;

        internal const int CMD_SET_CAL = 22;
        internal const int CMD_CAL_RCVR = 0;
        internal const int CMD_CAL_MIC = 1;
        internal const int CMD_CAL_TCOIL = 2;
        internal const int CMD_CAL_DMM = 3;
        internal const int CMD_CAL_RETSPL = 4;
        internal const int CMD_CAL_RETSPL_COMBINED = 5;
        internal const int CMD_CAL_RCVR_HLMAX = 6;
        internal const int CMD_CAL_APPLY = 7;

        internal const int CMD_GET_EEPROM = 23;

        internal const int CMD_SET_EEPROM = 24;
        internal const int CMD_EEPROM_ALL_CAL = 0;
        internal const int CMD_EEPROM_ALL_FIT = 1;
        internal const int CMD_EEPROM_ZAPS_ENABLES = 2;
        internal const int CMD_EEPROM_AFIR = 3;

        internal const int CMD_SET_REBOOT = 26;
        internal const int CMD_REBOOT_ALL = 0;
        internal const int CMD_RESET_ALL = 1;

        internal const int CMD_GET_ZAPS_ENABLES = 27;

        internal const int CMD_SET_ZAPS_ENABLES = 28;
        /// <summary>
        /// Sub-codes of CMD_SET_ZAPS_ENABLES start at 1, not 0, and skip 19 and 20.
        /// </summary>
        internal const int CMD_ZAPS_AFIR_MODE = 1;
        internal const int CMD_ZAPS_AFIR_CONSTRAINT = 2;
        internal const int CMD_ZAPS_DMM = 3;
        internal const int CMD_ZAPS_DMNF_NULL = 4;
        internal const int CMD_ZAPS_TS = 5;
        internal const int CMD_ZAPS_ICL = 6;
        internal const int CMD_ZAPS_NR = 7;
        internal const int CMD_ZAPS_NR_VAD = 8;
        internal const int CMD_ZAPS_NR_MINGAIN = 9;
        internal const int CMD_ZAPS_DMNF = 10;
        internal const int CMD_ZAPS_NR_RAMP = 11;
        internal const int CMD_ZAPS_WNR = 12;
        internal const int CMD_ZAPS_MIC_SANITY = 13;
        internal const int CMD_ZAPS_TINNITUS_MGMT = 14;
        internal const int CMD_ZAPS_ADC_PREAMP = 15;

        /// <summary>
        /// Because 14 and 15 each carry two names, a switch over these constants cannot have case
        /// labels for both names of a pair, since the compiler rejects duplicate case values.
        /// </summary>
        internal const int CMD_ZAPS_COMPR = 14;  // Same as CMD_ZAPS_TINNITUS_MGMT
        internal const int CMD_ZAPS_ANF = 15;  // Same as CMD_ZAPS_ADC_PREAMP
        internal const int CMD_ZAPS_CGA = 16;
        internal const int CMD_ZAPS_DMNF_ADAPT = 17;
        internal const int CMD_ZAPS_CONSTRAINT_CONTROL = 18;
        internal const int CMD_ZAPS_OCL_ENABLE = 21;

        internal const int CMD_SET_CODEC = 30;
        internal const int CMD_CODEC_HBRIDGE_ON = 0;
        internal const int CMD_CODEC_HBRIDGE_OFF = 1;

        internal const int CMD_AFIR_TRAIN = 31;
        internal const int CMD_AFIR_TRAIN_OMNI = 0;
        internal const int CMD_AFIR_TRAIN_DIR = 1;
        internal const int CMD_AFIR_TRAIN_OMNIDIR = 2;

        internal const int CMD_SET_GC = 32;

        internal const int CMD_GET_GC = 33;
        internal const int CMD_GC_OMNI = 0;
        internal const int CMD_GC_DIR = 1;
        internal const int CMD_GC_DMNF_DELAY = 2;
        internal const int CMD_GC_LAMBDA = 3;

        internal const int CMD_DMNF = 34;
        internal const int CMD_DMNF_TRAIN_START = 0;
        internal const int CMD_DMNF_TRAIN_STOP = 1;
        internal const int CMD_DMNF_TRAIN_FETCH = 2;
        internal const int CMD_DMNF_GET_COEFFTS = 3;
        internal const int CMD_DMNF_SET_COEFFTS = 4;

        internal const int CMD_AFIR_COEFFTS = 35;
        internal const int CMD_GET_AFIR_COEFFTS = 0;
        internal const int CMD_SET_AFIR_COEFFTS = 1;

        internal const int CMD_GET_HA_CONFIG = 36;

        internal const int CMD_SET_HA_CONFIG = 37;
        /// <summary>
        /// Sub-codes of CMD_SET_HA_CONFIG run without gaps from 0 to 25, so a new one would need 26
        /// to avoid a collision.
        /// </summary>
        internal const int CMD_HA_CONFIG_TCOIL = 0;
        internal const int CMD_HA_CONFIG_MAG_SW = 1;
        internal const int CMD_HA_CONFIG_AUDIO_CONF = 2;
        internal const int CMD_HA_CONFIG_DATA_LOGGING = 3;
        internal const int CMD_HA_CONFIG_AUDIO_CONF_GAIN = 4;
        internal const int CMD_HA_CONFIG_REBOOT_TONE_GAIN = 5;
        internal const int CMD_HA_CONFIG_CONF_TONE_GAIN = 6;
        internal const int CMD_HA_CONFIG_HW_VER = 7;
        internal const int CMD_HA_CONFIG_TIP = 8;
        internal const int CMD_HA_CONFIG_CALDATE = 9;
        internal const int CMD_HA_CONFIG_SER = 10;
        internal const int CMD_HA_CONFIG_DEFAULT_PRESET = 11;
        internal const int CMD_HA_CONFIG_AUDIO_CONF_GAIN_PREF = 12;
        internal const int CMD_HA_CONFIG_REBOOT_TONE_GAIN_PREF = 13;
        internal const int CMD_HA_CONFIG_CONF_TONE_GAIN_PREF = 14;
        internal const int CMD_HA_CONFIG_TCOIL_ENABLE_PREF = 15;
        internal const int CMD_HA_CONFIG_MAG_SW_ENABLE_PREF = 16;
        internal const int CMD_HA_CONFIG_AUDIO_CONF_PREF = 17;
        internal const int CMD_HA_CONFIG_TINNITUS_GAIN_PREF = 18;
        internal const int CMD_HA_CONFIG_TINNITUS_THRESHOLD_PREF = 19;
        internal const int CMD_HA_CONFIG_TINNITUS_MODULATION_PREF = 20;
        internal const int CMD_HA_CONFIG_TINNITUS_FILTER_PREF = 21;

        internal const int CMD_HA_CONFIG_USER_SWITCH_SETTINGS_PREF = 22;
        internal const int CMD_HA_CONFIG_HW_FEATURES = 23;
        internal const int CMD_HA_CONFIG_DMNF_COEFFTS = 24;
        internal const int CMD_HA_CONFIG_NR_RAMP_THRESHOLD_PREF = 25;

        internal const int CMD_UDSP_MEM = 38;
        /// <summary>
        /// CMD_UDSP_MEM has two separate sub-code sets that both start at 0. One is an access
        /// direction (read 0, write 1) and the other a memory region (0 to 3), so CMD_UDSP_MEM_READ
        /// equals CMD_UDSP_MEM_IPC.
        /// </summary>
        internal const int CMD_UDSP_MEM_READ = 0;
        internal const int CMD_UDSP_MEM_WRITE = 1;
        internal const int CMD_UDSP_MEM_IPC = 0;
        internal const int CMD_UDSP_MEM_FDC = 1;
        internal const int CMD_UDSP_MEM_TDC = 2;
        internal const int CMD_UDSP_MEM_OPC = 3;

        internal const int CMD_GET_HA_DATALOG = 40;

        internal const int CMD_SET_HA_DATALOG = 41;

        internal const int CMD_PCIF_SEC = 42;
        /// <summary>
        /// Unlock is 0 and lock is 1. CMD_GET_PCIF_MODE, which follows, is a top-level command, not
        /// a sub-code.
        /// </summary>
        internal const int CMD_PCIF_SEC_UNLOCK = 0;
        internal const int CMD_PCIF_SEC_LOCK = 1;
        internal const int CMD_GET_PCIF_MODE = 43;

        /// <summary>
        /// These values occupy separate bits and can be ORed into one byte: destination in bit 0,
        /// length in bits 1 and 2 (0, 2, 4, 6 are 0 to 3 shifted left by one) and direction in bit
        /// 3. Example: PA_DEST_MDSP | PA_LEN_256 | PA_DIR_READ = 1 | 2 | 8 = 11. The zero-valued
        /// PA_DEST_HW, PA_LEN_0 and PA_DIR_WRITE add nothing, so leaving a field out selects them.
        /// </summary>
        internal const int PA_DEST_HW = 0;
        internal const int PA_DEST_MDSP = 1;
        internal const int PA_LEN_0 = 0;
        internal const int PA_LEN_256 = 2;
        internal const int PA_LEN_512 = 4;
        internal const int PA_LEN_2048 = 6;
        internal const int PA_DIR_WRITE = 0;
        internal const int PA_DIR_READ = 8;

        /// <summary>
        /// DEFAULT and NOP share the value 0.
        /// </summary>
        internal const int PREAMBLE_CMD_DEFAULT = 0;
        internal const int PREAMBLE_CMD_NOP = 0;
        internal const int PREAMBLE_CMD_RW_PCIF = 1;
        internal const int PREAMBLE_CMD_UNLOCK = 2;
        internal const int PREAMBLE_CMD_SOFT_RESET = 3;

        internal const int MAX_PAYLOAD_SIZE = 102;

        /// <summary>
        /// These two bound a version range. LOWEST_TEST_FWVERSION (0x4000) is above
        /// HIGHEST_SUPPORTED_FWVERSION (0x1068), so any version at or past it falls outside that
        /// range.
        /// </summary>
        internal const UInt32 LOWEST_SUPPORTED_FWVERSION = 0x000009E4;

        internal const UInt32 HIGHEST_SUPPORTED_FWVERSION = 0x00001068;
        internal const UInt32 LOWEST_TEST_FWVERSION = 0x00004000;

        internal const Byte PCIF_I2C_ADDR_VAL = 0x2A;
        internal const Byte PCIF_I2C_CMD_VAL = 0xA5;
    };
}
