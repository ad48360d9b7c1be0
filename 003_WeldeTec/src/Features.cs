/*
 * Names device capabilities as an enum and defines bit masks that combine hardware options with a
 * channel-count field into one integer per product family. The enum's members take implicit values
 * 0 to 24 in declaration order, so inserting one renumbers every member after it.
 */
namespace WeldeTec
{
    public enum Features
    {
        isValid,
        isSupported,
        isZeneta,
        isMultiTip,
        isMultiLink,
        isWired,
        isPower,
        TCoil,
        audioConf,
        toneGain,
        brownoutTonePlayable,
        defaultPresetChangeable,
        isICLThChangeable,
        isResetSupported,
        isDualMic,
        isRechargeable,
        isSideChangeable,
        isI2CSupported,
        featureBitsPresent,
        serNumBits_9_19_Inverted,
        isTMSupported,
        isUserSwitchPresent,
        isNRRampThresholdChangeable,
        isOpenFitBugPresent,
        isExpRatioAdjustable
    }

    static class FeatureBits
    {
        /// <summary>
        /// Bits 0 to 6 are single flags that can be ORed together freely.
        /// </summary>
        internal const int TCOIL = 0x00000001;
        internal const int MAG_SWITCH = 0x00000002;
        internal const int DUAL_MIC = 0x00000004;
        internal const int POWER_LINK = 0x00000008;
        internal const int BTY_RECHARGEABLE = 0x000000010;
        internal const int USER_SWITCH = 0x000000020;
        internal const int DMNF_COEFFICIENT_SET_1 = 0x000000040;

        /// <summary>
        /// The channel count is a multi-bit field equal to the count shifted left by 12: 32 gives
        /// 0x20000 and 24 gives 0x18000. Because CHANNELS_24 contains the 0x10000 bit, (x &amp;
        /// CHANNELS_16) != 0 is also true for 24 channels, so compare the whole field for equality
        /// instead.
        /// </summary>
        internal const int CHANNELS_32 = 0x00020000;
        internal const int CHANNELS_24 = 0x00018000;
        internal const int CHANNELS_16 = 0x00010000;

        /// <summary>
        /// Example: trezio_32_features is 0x20000 | 0x4 | 0x10 = 0x20014.
        /// </summary>
        internal const int trezio_32_features = CHANNELS_32 | DUAL_MIC | BTY_RECHARGEABLE;
        internal const int trezio_24_features = CHANNELS_24 | DUAL_MIC | BTY_RECHARGEABLE;
        internal const int trezio_16_features = CHANNELS_16 | DUAL_MIC | BTY_RECHARGEABLE;

        internal const int arenz_32_features = CHANNELS_32 | DUAL_MIC | USER_SWITCH | DMNF_COEFFICIENT_SET_1;
        internal const int arenz_24_features = CHANNELS_24 | DUAL_MIC | USER_SWITCH | DMNF_COEFFICIENT_SET_1;
        internal const int arenz_16_features = CHANNELS_16 | DUAL_MIC | USER_SWITCH | DMNF_COEFFICIENT_SET_1;

        internal const int enza_32_features = CHANNELS_32;
        internal const int enzaP_32_features = CHANNELS_32 | POWER_LINK;

        internal const int orati_24_features = CHANNELS_24;
        internal const int oratiP_24_features = CHANNELS_24 | POWER_LINK;
        internal const int orati_16_features = CHANNELS_16;
        internal const int oratiP_16_features = CHANNELS_16 | POWER_LINK;
    }
}
