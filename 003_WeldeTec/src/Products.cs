/*
 * Builds a fixed, static catalogue of device product descriptors (`haProduct`) and charger
 * descriptors (`chgrProduct`), then groups them into public lists, one list per product line or
 * brand. Named string arrays hold feature names. `CreateFeatureEnables` flattens several of these
 * arrays and turns them into a `bool` array whose slot k is true when the `Features` member with
 * value k was named. Each `haProduct` is built with one of these flag arrays plus numbers and
 * `productConstants` values. All of this runs as static field initialization in declaration order,
 * so the name arrays must come before the flag arrays, the flag arrays before the products, and
 * the products before the lists that hold them. Every list holds references to the same product
 * instances, and `ELROTO_ProductList` is the same list object as `RENLEDEX_ProductList`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeldeTec;

namespace WeldeTec
{
    /// <summary>
    /// Holds only static members, so there is no instance state. Everything is filled by the type's
    /// static field initializers, which run top to bottom in this class. A field that is read
    /// before its own initializer has run is still null, so a field moved above a field that uses
    /// it breaks that user.
    /// </summary>
    public class Products
    {
        /// <summary>
        /// Base feature set for the older generations: eight names. The 1496 and w_2800/w_3120 flag
        /// arrays build on it. Unlike `fw2532CommonFeatures` it has brownoutTonePlayable and lacks
        /// toneGain. The enza and next-generation sets do not build on it, so they do not inherit
        /// isRechargeable or serNumBits_9_19_Inverted from here.
        /// </summary>
        private static string[] commonFeatures =
        {
            "isValid",                              // 2532: true
            "isSupported",                          // 2532: true
            "isWired",                              // 2532: true
            "brownoutTonePlayable",
            "isICLThChangeable",                    // 2532: true
            "isDualMic",                            // 2532: true (not actually a feature, but indicates non-ZPZ AFC)
            "isRechargeable",                       // 2532: true
            "serNumBits_9_19_Inverted"              // 2532: true
        };
        /// <summary>
        /// Holds only isMultiTip. It is added to the 8/16-channel 1496 sets but not to
        /// `riazo4_1496_features`, so the RIAZO4 1496 entry ends up without isMultiTip.
        /// </summary>
        private static string[] fw1496Features =
        {
            "isMultiTip",                           // 1496: no    2500: yes
        };
        /// <summary>
        /// Used in place of `commonFeatures`, never together with it, by the _2532 flag arrays. As
        /// a result, those products get toneGain but not brownoutTonePlayable, and they lack
        /// defaultPresetChangeable because no fw2800/fw3120 set is added to them.
        /// </summary>
        private static string[] fw2532CommonFeatures =
        {
            "isValid",                              // 2532: true
            "isSupported",                          // 2532: true
            "isWired",                              // 2532: true
            "isICLThChangeable",                    // 2532: true
            "isDualMic",                            // 2532: true (not actually a feature, but indicates non-ZPZ AFC)
            "isRechargeable",                       // 2532: true
            "serNumBits_9_19_Inverted",             // 2532: true
            "toneGain"                              // 2532: true   changes noise applitude to model AutoCalibration settings
        };
        /// <summary>
        /// Layered on top of `commonFeatures` for the _w_2800 products. It adds toneGain and
        /// defaultPresetChangeable, which `commonFeatures` does not carry.
        /// </summary>
        private static string[] fw2800Features =
        {
            "toneGain",                             // 2532: true   changes noise applitude to model AutoCalibration settings
            "defaultPresetChangeable",              // 2532: true (device does not have 2 programs even though it uses code to change the setting)
        };
        /// <summary>
        /// The same two names as `fw2800Features` plus isResetSupported. The _w_3120 flag arrays
        /// use this set instead of `fw2800Features`, not in addition to it, so isResetSupported is
        /// the only difference between a 2800 set and its 3120 twin.
        /// </summary>
        private static string[] fw3120Features =
        {
            "toneGain",                             // 2532: true   changes noise applitude to model AutoCalibration settings
            "defaultPresetChangeable",              // 2532: true (device does not have 2 programs even though it uses code to change the setting)
            "isResetSupported"                      // 3120
        };
        /// <summary>
        /// Extension set for the standard IMPREZO entries. It brings isMultiTip along with it, so
        /// the imprezo flag arrays need no separate isMultiTip entry.
        /// </summary>
        private static string[] extFeatures =
        {
            "isMultiTip",
            "isMultiLink",                          // 2532: true   supports second device via Y-cable for stnd. df BTE (digital BTE)
            "audioConf"                             // 2532: true   .syscfg[41] setting carries digital BTE drivers (BE181 vs BE361)
        };
        /// <summary>
        /// Same as `extFeatures` except that isPower takes the place of isMultiLink. Products built
        /// with this set are therefore flagged as power devices but are not flagged isMultiLink.
        /// </summary>
        private static string[] extPowerFeatures =
        {
            "isMultiTip",
            "isPower",                              // 2532: true   used for drivers which have different power modes/sound quality, op mode bits, added noise
            "audioConf"                             // 2532: true   .syscfg[41] setting carries digital BTE drivers (BE181 vs BE361)
        };
        /// <summary>
        /// `extFeatures` plus TCoil. Only the _2800 and _3120 T-variant flag arrays use it; there
        /// is no _2532 T set.
        /// </summary>
        private static string[] extTCoilFeatures =
        {
            "isMultiTip",
            "isMultiLink",                          // 2532: true   supports second device via Y-cable for stnd. df BTE (digital BTE)
            "audioConf",                            // 2532: true   .syscfg[41] setting carries digital BTE drivers (BE181 vs BE361) for sCoil
            "TCoil"                                 // 3120: true   .syscfg[46] setting selects the sCoil type
        };
        /// <summary>
        /// Stand-alone base set for the enza 3120 products, never combined with `commonFeatures`.
        /// Compared with `commonFeatures` plus `fw3120Features`, it leaves out isDualMic,
        /// isRechargeable and serNumBits_9_19_Inverted.
        /// </summary>
        private static string[] enzaCommonFeatures =
{
            "isValid",                              // 2532: true
            "isSupported",                          // 2532: true
            "isWired",                              // 2532: true
            "brownoutTonePlayable",                 // 2800  df/d06 from lab has an issue (POSDEV-18645)
            "isICLThChangeable",                    // 2532: true
            "toneGain",                             // 2532: true   changes noise applitude to model AutoCalibration settings
            "defaultPresetChangeable",              // 2532: true (device does not have 2 programs even though it uses code to change the setting)
            "isResetSupported"                      // 3120
};

        /// <summary>
        /// Twelve-name base set for the next-generation entries. It has neither isRechargeable nor
        /// serNumBits_9_19_Inverted nor audioConf. The first two come only from per-product extras,
        /// and audioConf comes from `nextGenFeatures`/`nextGenFeatures_TM` or an explicit list.
        /// </summary>
        private static string[] nextGenCommonFeatures =
        {
            "isValid",                              // 2532: true
            "isSupported",                          // 2532: true
            "isWired",                              // 2532: true
            "brownoutTonePlayable",                 // 2800  df/d06 from lab has an issue (POSDEV-18645)
            "isICLThChangeable",                    // 2532: true
            "isDualMic",                            // true but not used in T28 or beyond
            "isMultiTip",
            "isMultiLink",                          // 2532: true   supports second device via Y-cable for stnd. df BTE (digital BTE)
            "toneGain",                             // 2532: true   changes noise applitude to model AutoCalibration settings
            "defaultPresetChangeable",              // 2532: true (device does not have 2 programs even though it uses code to change the setting)
            "isResetSupported",                     // 3120
            "isExpRatioAdjustable"
        };

        /// <summary>
        /// Next-generation extension without isTMSupported. The prezia-based flag arrays use it, so
        /// every product built from them (PREZIA, STRAZA, ARISS, ORATI entries) is left without
        /// isTMSupported.
        /// </summary>
        private static string[] nextGenFeatures =
        {
            "audioConf",                            // 2532: true   .syscfg[41] setting carries digital BTE drivers (BE181 vs BE361)
            "isSideChangeable",                     // true but not used in T28 or beyond
            "isI2CSupported",                       // true but not used in T28 or beyond
            "featureBitsPresent",
        };
        /// <summary>
        /// Identical to `nextGenFeatures` apart from the extra isTMSupported entry. When one of the
        /// two changes, the other usually has to change with it to keep that single difference.
        /// </summary>
        private static string[] nextGenFeatures_TM =
        {
            "audioConf",                            // 2532: true   .syscfg[41] setting carries digital BTE drivers (BE181 vs BE361)
            "isSideChangeable",                     // true but not used in T28 or beyond
            "isI2CSupported",                       // true but not used in T28 or beyond
            "featureBitsPresent",
            "isTMSupported",                        // 3800 is always set except for AR/SS

        };
        /// <summary>
        /// Used on its own for the enza32 entries, not on top of `nextGenCommonFeatures`. So these
        /// products do not get isDualMic, isMultiTip, isMultiLink or isSideChangeable, but they do
        /// get isTMSupported and isNRRampThresholdChangeable without any extra list.
        /// </summary>
        private static string[] enzaNextGenFeatures =
        {
            "isValid",                              // 2532: true
            "isSupported",                          // 2532: true
            "isWired",                              // 2532: true
            "brownoutTonePlayable",                 // 2800  df/d06 from lab has an issue (POSDEV-18645)
            "isICLThChangeable",                    // 2532: true
            "toneGain",                             // 2532: true   changes noise applitude to model AutoCalibration settings
            "defaultPresetChangeable",              // 2532: true (device does not have 2 programs even though it uses code to change the setting)
            "isResetSupported",                     // 3120
            "audioConf",                            // 2532: true   .syscfg[41] setting carries digital BTE drivers (BE181 vs BE361)
            "isI2CSupported",                       // true but not used in T28 or beyond
            "featureBitsPresent",
            "isTMSupported",                        // 3800 is always set except for AR/SS
            "isNRRampThresholdChangeable",
            "isExpRatioAdjustable"
        };
        
        // Enable features based on device generation and driver configuration
        private static bool[] none_features = CreateFeatureEnables(new string[][] { new string[] { "isSupported" } });

        /// <summary>
        /// Only isValid and isZeneta, with no isSupported, which is the reverse of `none_features`.
        /// Any name that is not a `Features` member name is skipped by `CreateFeatureEnables`
        /// without error, so a misspelt name here leaves its flag false silently.
        /// </summary>
        private static bool[] zeneta_features = CreateFeatureEnables(new string[][] {
            new string[] { "isValid", "isZeneta" }
        });

        /// <summary>
        /// An explicit list rather than `commonFeatures`. It omits isWired, brownoutTonePlayable
        /// and isICLThChangeable, so the Z1 ITC entry gets five flags at most.
        /// </summary>
        private static bool[] z1itc_features = CreateFeatureEnables(new string[][] {
            new string[] { "isValid", "isSupported", "isDualMic", "isRechargeable", "serNumBits_9_19_Inverted" }
        });

        /// <summary>
        /// Exactly `commonFeatures`. The result has the same true slots as `riazo4_1496_features`,
        /// but it is a separate array because each call returns a new one.
        /// </summary>
        private static bool[] z1mitc_features = CreateFeatureEnables(new string[][] {
            commonFeatures
        });

        /// <summary>
        /// The `commonFeatures` names minus isICLThChangeable, written out in full. Because of
        /// that, a later edit to `commonFeatures` does not reach this set.
        /// </summary>
        private static bool[] z1mbte_features = CreateFeatureEnables(new string[][] {
            new string[] { "isValid", "isSupported", "isWired", "brownoutTonePlayable", "isDualMic", "isRechargeable", "serNumBits_9_19_Inverted" }
        });

        /// <summary>
        /// `commonFeatures` plus isPower. With all names known to `Features`, this sets nine slots
        /// true.
        /// </summary>
        private static bool[] z1pbte_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            new string[] { "isPower" /* */ } // Power BTE
        });

        /// <summary>
        /// Only `commonFeatures`. Unlike the 8/16-channel 1496 sets, `fw1496Features` is not added,
        /// so isMultiTip stays false for the RIAZO4 1496 entry.
        /// </summary>
        private static bool[] riazo4_1496_features = CreateFeatureEnables(new string[][] {
            commonFeatures
        });

        /// <summary>
        /// One array shared by four entries: riazo8_1496, riazo16_1496, clareza8_1496 and
        /// clareza16_1496. The same reference is passed to each of their constructors.
        /// </summary>
        private static bool[] riazo_clareza_8_16_1496_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw1496Features
        });

        /// <summary>
        /// The 1496 set plus isPower, shared by the POTENZ8 and POTENZ16 1496 entries.
        /// </summary>
        private static bool[] potenz8_16_1496_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw1496Features,
            new string[] { "isPower" /* */ } // Power BTE
        });

        /// <summary>
        /// `commonFeatures` with `fw2800Features` and no isMultiTip. That missing flag is what
        /// separates it from the 8/16-channel 2800 sets.
        /// </summary>
        private static bool[] riazo4_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features
        });

        /// <summary>
        /// Used both by riazo4_w_3120 and by renledex_toric4_w_3120, which therefore always report
        /// identical feature flags.
        /// </summary>
        private static bool[] riazo4_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features
        });

        /// <summary>
        /// isMultiTip has to be listed here because neither `commonFeatures` nor `fw2800Features`
        /// contains it.
        /// </summary>
        private static bool[] riazo8_16_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features,
            new string[] { "isMultiTip" /* */ } // Tulip Fit
        });

        /// <summary>
        /// The 3120 twin of the set above. It differs only by the isResetSupported that comes from
        /// `fw3120Features`.
        /// </summary>
        private static bool[] riazo8_16_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features,
            new string[] { "isMultiTip" /* */ } // Tulip Fit
        });

        /// <summary>
        /// Built from `fw2532CommonFeatures`, so brownoutTonePlayable and defaultPresetChangeable
        /// stay false. The 2532 CLAREZA8 and CLAREZA16 entries share this array.
        /// </summary>
        private static bool[] clareza8_16_w_2532_features = CreateFeatureEnables(new string[][] {
            fw2532CommonFeatures,
            new string[] { "isMultiTip" /* */ } // multiTipFit
        });

        /// <summary>
        /// The same name lists as `riazo8_16_w_2800_features`, built into a separate array for the
        /// CLAREZA 2800 entries.
        /// </summary>
        private static bool[] clareza8_16_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features,
            new string[] { "isMultiTip" /* */ } // Tulip Fit
        });

        /// <summary>
        /// The same name lists as `riazo8_16_w_3120_features`, built into a separate array for the
        /// CLAREZA 3120 entries.
        /// </summary>
        private static bool[] clareza8_16_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features,
            new string[] { "isMultiTip" /* */ } // Tulip Fit
        });

        /// <summary>
        /// The tulip-fit set plus isPower. `commonFeatures` already carries isDualMic, so this ends
        /// up with both isDualMic and isPower true.
        /// </summary>
        private static bool[] potenz8_16_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features,
            new string[] { "isMultiTip", "isPower" /* */ } // Tulip Fit & Power BTE
        });

        /// <summary>
        /// The 3120 power set; compared with the 2800 one it adds only isResetSupported.
        /// </summary>
        private static bool[] potenz8_16_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features,
            new string[] { "isMultiTip", "isPower" /* */ } // Tulip Fit & Power BTE
        });

        /// <summary>
        /// `fw2532CommonFeatures` with `extFeatures`. The 16- and 20-channel 2532 IMPREZO entries
        /// share this array.
        /// </summary>
        private static bool[] imprezo16_20_w_2532_features = CreateFeatureEnables(new string[][] {
            fw2532CommonFeatures,
            extFeatures
        });

        /// <summary>
        /// Worked count: 8 names from `commonFeatures`, 2 from `fw2800Features` and 3 from
        /// `extFeatures` are all distinct, so 13 slots are set when every name is a `Features`
        /// member.
        /// </summary>
        private static bool[] imprezo16_20_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features,
            extFeatures
        });

        /// <summary>
        /// The same as the 2800 set plus isResetSupported; shared by IMPREZO16 and IMPREZO20 at
        /// 3120.
        /// </summary>
        private static bool[] imprezo16_20_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features,
            extFeatures // standard DF BTE
        });

        /// <summary>
        /// The power counterpart of the 2532 IMPREZO set: isPower is set and isMultiLink is not.
        /// </summary>
        private static bool[] imprezoP_16_20_w_2532_features = CreateFeatureEnables(new string[][] {
            fw2532CommonFeatures,
            extPowerFeatures
        });

        /// <summary>
        /// Power 2800 set: `commonFeatures`, `fw2800Features` and `extPowerFeatures`, giving 13
        /// names with isPower in place of isMultiLink.
        /// </summary>
        private static bool[] imprezoP_16_20_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features,
            extPowerFeatures
        });

        /// <summary>
        /// Power 3120 set, shared by IMPREZO16P and IMPREZO20P at 3120.
        /// </summary>
        private static bool[] imprezoP_16_20_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features,
            extPowerFeatures // standard DF BTE
        });

        /// <summary>
        /// The T-coil 2800 set. It keeps isMultiLink and adds TCoil to the standard extension
        /// names.
        /// </summary>
        private static bool[] imprezoT_16_20_w_2800_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw2800Features,
            extTCoilFeatures
        });

        /// <summary>
        /// The T-coil 3120 set; only the fw3120 names separate it from the 2800 one.
        /// </summary>
        private static bool[] imprezoT_16_20_w_3120_features = CreateFeatureEnables(new string[][] {
            commonFeatures,
            fw3120Features,
            extTCoilFeatures // Digital BTE with scoil
        });

        /// <summary>
        /// `enzaCommonFeatures` plus audioConf. The items of the outer array may be named arrays or
        /// inline ones; `CreateFeatureEnables` flattens both the same way.
        /// </summary>
        private static bool[] enza_20_w_3120_features = CreateFeatureEnables(new string[][] {
            enzaCommonFeatures, new string[] { "audioConf" } // audioConf - standard DF BTE
        });

        /// <summary>
        /// Adds both audioConf and isPower to the enza base set.
        /// </summary>
        private static bool[] enzaP_20_w_3120_features = CreateFeatureEnables(new string[][] {
            enzaCommonFeatures, new string[] { "audioConf", "isPower" } // standard DF BTE with Power
        });

        /// <summary>
        /// The enza base set with nothing added, shared by ENZA16 and ENZA4. Neither gets audioConf
        /// or isPower.
        /// </summary>
        private static bool[] enza_4_16_w_3120_features = CreateFeatureEnables(new string[][] {
            enzaCommonFeatures
        });

        /// <summary>
        /// isPower without audioConf, which is the reverse of what the 20-channel enza sets do.
        /// </summary>
        private static bool[] enzaP_4_16_w_3120_features = CreateFeatureEnables(new string[][] {
            enzaCommonFeatures, new string[] { "isPower" }  // PMBTE Power
        });

        /// <summary>
        /// Worked count: 12 names from `nextGenCommonFeatures`, 5 from `nextGenFeatures_TM` and
        /// isRechargeable give 18 set slots if every name is a `Features` member. The same array is
        /// shared by TREZIO16, TREZIO24 and TREZIO32 at 3550.
        /// </summary>
        private static bool[] trezio16_24_32_w_3550_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isRechargeable" }
             // standard TREZIO DF BTE 
        });

        /// <summary>
        /// Adds isNRRampThresholdChangeable and isOpenFitBugPresent to the 3550 set. The 3675 and
        /// 3710 TREZIO entries share it.
        /// </summary>
        private static bool[] trezio16_24_32_w_3675_3710_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isRechargeable", "isNRRampThresholdChangeable", "isOpenFitBugPresent" } //  standard TREZIO DF BTE 
        });

        /// <summary>
        /// The 3800 set keeps isNRRampThresholdChangeable but drops isOpenFitBugPresent. Besides
        /// the TREZIO 3800 entries, the LYRIS entries also receive this array.
        /// </summary>
        private static bool[] trezio16_24_32_w_3800_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isRechargeable", "isNRRampThresholdChangeable" } // standard TREZIO DF BTE (bugfix for openfit syscfg45:[5] (never used))
        });

        /// <summary>
        /// The ARENZ sets use isUserSwitchPresent where the TREZIO sets use isRechargeable.
        /// Everything else follows the same 3550 pattern.
        /// </summary>
        private static bool[] arenz16_24_32_w_3550_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isUserSwitchPresent" } // standard ARENZ DF BTE
        });

        /// <summary>
        /// ARENZ 3675/3710 set; it adds the same two names as the matching TREZIO set.
        /// </summary>
        private static bool[] arenz16_24_32_w_3675_3710_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isUserSwitchPresent", "isNRRampThresholdChangeable", "isOpenFitBugPresent" } // standard ARENZ DF BTE
        });

        /// <summary>
        /// ARENZ 3800 set, also passed to the VISKA entries.
        /// </summary>
        private static bool[] arenz16_24_32_w_3800_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isUserSwitchPresent", "isNRRampThresholdChangeable" } // standard ARENZ DF BTE (bugfix for openfit syscfg45:[5] (never used))
        });

        /// <summary>
        /// Uses `nextGenFeatures`, so isTMSupported is false. Otherwise it matches the ARENZ
        /// 3675/3710 set.
        /// </summary>
        private static bool[] prezia16_24_32_w_3710_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures, // no TOTAL MATCH included for the PREZIA product
            new string[] { "isUserSwitchPresent", "isNRRampThresholdChangeable", "isOpenFitBugPresent" } // standard PREZIA DF BTE
        });

        /// <summary>
        /// PREZIA 3800 set. It is also passed to STRAZA24, the ARISS entries and ORATI24.
        /// </summary>
        private static bool[] prezia16_24_32_w_3800_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures, // no TOTAL MATCH included for the PREZIA product
            new string[] { "isUserSwitchPresent", "isNRRampThresholdChangeable" } // standard PREZIA DF BTE (bugfix for openfit syscfg45:[5] (never used))
        });

        /// <summary>
        /// Not combined with either next-generation extension, so isSideChangeable and
        /// isI2CSupported stay false. serNumBits_9_19_Inverted, which the other next-generation
        /// sets lack, is turned on. Shared by SENZA32, TORZA24 and VIZARA16.
        /// </summary>
        private static bool[] senza32_w4200_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            new string[] { "serNumBits_9_19_Inverted", "audioConf", "featureBitsPresent", "isTMSupported", "isRechargeable", "isNRRampThresholdChangeable" } // standard SENZA/TORZA/VIZARA DF BTE, VEC driver
        });

        /// <summary>
        /// Same three parts as `trezio16_24_32_w_3800_features`, built into its own array.
        /// </summary>
        private static bool[] renledex_lyris16_24_32_w_3800_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isRechargeable", "isNRRampThresholdChangeable" }  // (bugfix for openfit syscfg45:[5] (never used))
        });

        /// <summary>
        /// Same three parts as `arenz16_24_32_w_3800_features`, built into its own array.
        /// </summary>
        private static bool[] renledex_viska16_24_32_w_3800_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures_TM,
            new string[] { "isUserSwitchPresent", "isNRRampThresholdChangeable" }  // (bugfix for openfit syscfg45:[5] (never used))
        });

        /// <summary>
        /// Same three parts as `prezia16_24_32_w_3800_features`, built into its own array.
        /// </summary>
        private static bool[] renledex_ariss16_24_32_w_3800_features = CreateFeatureEnables(new string[][] {
            nextGenCommonFeatures,
            nextGenFeatures, // no TOTAL MATCH included for the PREZIA product
            new string[] { "isUserSwitchPresent", "isNRRampThresholdChangeable" } // (bugfix for openfit syscfg45:[5] (never used))
        });

        /// <summary>
        /// `enzaNextGenFeatures` alone, giving 14 set slots when all names are `Features` members.
        /// </summary>
        private static bool[] enza32_w_3800_features = CreateFeatureEnables(new string[][] {
            enzaNextGenFeatures
        });

        /// <summary>
        /// The enza next-generation set plus isPower, for the ENZA32P entry.
        /// </summary>
        private static bool[] enza32P_w_3800_features = CreateFeatureEnables(new string[][] {
            enzaNextGenFeatures, new string[] { "isPower" } // power
        });

        // Currently available devices
        // pId, PSerNumDeviceType, Psernummin, Psernummax, Pmax90OSPL, Pnetpcesslev, Exchangeable_Drivers, Feature[XX], FitRange
        static haProduct none = new haProduct("NONE", 0, 0, 0, none_features, 0, productConstants.zeroMaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.zeroMaxGain, productConstants.zeroFitRange, productConstants.zeroTipGainDeltaFromFoam);
        /// <summary>
        /// Differs from `none` only in its display string. Both use `none_features`, so the only
        /// flag each can have true is isSupported.
        /// </summary>
        static haProduct other = new haProduct("OTHER", 0, 0, 0, none_features, 0, productConstants.zeroMaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.zeroMaxGain, productConstants.zeroFitRange, productConstants.zeroTipGainDeltaFromFoam);
                                                                                                                                                                                                                                                                                                                                    
        /// <summary>
        /// Uses the 13-argument `haProduct` overload: it has no second integer after the flag array
        /// and no trailing integer and map, which the 1496 and later entries pass. The second
        /// argument is 0 here, the same as in `none`, `other` and the ZENETA entries.
        /// </summary>
        static haProduct z1itc = new haProduct("Z1 ITC", 0, 4, 0, z1itc_features, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.z1MaxGain, productConstants.stdFitRange, productConstants.z1TipGainDeltaFromFoam);
        /// <summary>
        /// This entry and the next share the display string and the second argument 131072 and
        /// differ only in the fourth argument, 968 versus 1030. A lookup that wants exactly one of
        /// them has to compare that fourth value as well.
        /// </summary>
        static haProduct z1mitc_968 = new haProduct("Z1 MITC", 131072, 4, 968, z1mitc_features, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.z1MaxGain, productConstants.stdFitRange, productConstants.z1TipGainDeltaFromFoam);
        /// <summary>
        /// Twin of z1mitc_968. The same flag array and constants are used, and only the fourth
        /// argument differs.
        /// </summary>
        static haProduct z1mitc_1030 = new haProduct("Z1 MITC", 131072, 4, 1030, z1mitc_features, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.z1MaxGain, productConstants.stdFitRange, productConstants.z1TipGainDeltaFromFoam);
        /// <summary>
        /// The MBTE pair again shares the display string and 65536, and is told apart only by 656
        /// and 813 in the fourth argument.
        /// </summary>
        static haProduct z1mbte_656 = new haProduct("Z1 MBTE", 65536, 4, 656, z1mbte_features, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.z1MaxGain, productConstants.stdFitRange, productConstants.z1TipGainDeltaFromFoam);
        /// <summary>
        /// Twin of z1mbte_656 with 813 as the fourth argument.
        /// </summary>
        static haProduct z1mbte_813 = new haProduct("Z1 MBTE", 65536, 4, 813, z1mbte_features, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.z1MaxGain, productConstants.stdFitRange, productConstants.z1TipGainDeltaFromFoam);
        /// <summary>
        /// The power variant takes the power OSPL, gain, fit-range and tip-delta constants and
        /// `DefaultAfcVoyPotenz`, instead of the standard constants the other Z1 entries use.
        /// </summary>
        static haProduct z1pbte_1002 = new haProduct("Z1 PBTE", 196608, 4, 1002, z1pbte_features, 16, productConstants.power16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyPotenz, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam);
        /// <summary>
        /// Same as z1pbte_1002 except for 1496 in the fourth argument.
        /// </summary>
        static haProduct z1pbte_1496 = new haProduct("Z1 PBTE", 196608, 4, 1496, z1pbte_features, 16, productConstants.power16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyPotenz, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam);

        /// <summary>
        /// Both ZENETA entries pass 0 for all three leading integers and share `zeneta_features`.
        /// They are told apart only by their display strings.
        /// </summary>
        static haProduct zenetamitc = new haProduct("ZENETA µITC", 0, 0, 0, zeneta_features, 8, productConstants.std8MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam);
        /// <summary>
        /// Twin of zenetamitc with a different display string.
        /// </summary>
        static haProduct zenetambte = new haProduct("ZENETA µBTE", 0, 0, 0, zeneta_features, 8, productConstants.std8MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam);

        /// <summary>
        /// Uses the 16-argument overload, which adds an integer after the flag array and, after the
        /// tip-gain constant, an integer (0 here) and a `productConstants` map. Entries from this
        /// one down to potenz16_1496 pass 4 as the third argument and 40, 8 where the _w_ entries
        /// pass 5 and 64, 16.
        /// </summary>
        static haProduct riazo4_1496 = new haProduct("RIAZO4", 1, 4, 1496, riazo4_1496_features, 4, 4, productConstants.std4MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyRiazo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C4_B16_Map); // No Duplicate product situation
        /// <summary>
        /// RIAZO entries take `DefaultAfcVoyRiazo`, while the CLAREZA 1496 entries below take
        /// `DefaultAfcVoyClareza` with otherwise matching arguments.
        /// </summary>
        static haProduct riazo8_1496 = new haProduct("RIAZO8", 2, 4, 1496, riazo_clareza_8_16_1496_features, 8, 16, productConstants.std8MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyRiazo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// The 16-channel RIAZO 1496 entry uses `std16MaxReceiverOSPL` and `C16_B16_Map`. All other
        /// arguments match riazo8_1496 apart from the leading id and the channel value.
        /// </summary>
        static haProduct riazo16_1496 = new haProduct("RIAZO16", 3, 4, 1496, riazo_clareza_8_16_1496_features, 16, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyRiazo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// Same arguments as riazo8_1496 except the display string, the second argument (4) and the
        /// AFC default.
        /// </summary>
        static haProduct clareza8_1496 = new haProduct("CLAREZA8", 4, 4, 1496, riazo_clareza_8_16_1496_features, 8, 16, productConstants.std8MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// Same arguments as riazo16_1496 except the display string, the second argument (5) and
        /// the AFC default.
        /// </summary>
        static haProduct clareza16_1496 = new haProduct("CLAREZA16", 5, 4, 1496, riazo_clareza_8_16_1496_features, 16, 16, productConstants.std16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyClareza, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// The power 1496 entries switch to power OSPL, gain, fit-range and tip-delta constants and
        /// `DefaultAfcVoyPotenz`.
        /// </summary>
        static haProduct potenz8_1496 = new haProduct("POTENZ8", 6, 4, 1496, potenz8_16_1496_features, 8, 16, productConstants.power8MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyPotenz, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// The 16-channel power 1496 entry; it differs from potenz8_1496 in its display string, the
        /// second argument, the channel value, the OSPL constant and the map.
        /// </summary>
        static haProduct potenz16_1496 = new haProduct("POTENZ16", 7, 4, 1496, potenz8_16_1496_features, 16, 16, productConstants.power16MaxReceiverOSPL, 40, 8, productConstants.DefaultAfcVoyPotenz, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// riazo4_w_2800 and riazo4_w_3120 share the display string "RIAZO4" and the second
        /// argument 10. Only the fourth argument and the flag array tell them apart, so code that
        /// picks an entry by name alone gets whichever comes first in the list it searches.
        /// </summary>
        static haProduct riazo4_w_2800 = new haProduct("RIAZO4", 10, 5, 2800, riazo4_w_2800_features, 4, 4, productConstants.std4MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C4_B16_Map); // No Duplicate product
        /// <summary>
        /// The 3120 RIAZO4 entry. Its flag array is also used by renledex_toric4_w_3120.
        /// </summary>
        static haProduct riazo4_w_3120 = new haProduct("RIAZO4", 10, 5, 3120, riazo4_w_3120_features, 4, 4, productConstants.std4MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C4_B16_Map); // No Duplicate product
        /// <summary>
        /// All _w_ entries pass 5 as the third argument and use `DefaultAfcWolImprezo`, whatever
        /// the product family.
        /// </summary>
        static haProduct riazo8_w_2800 = new haProduct("RIAZO8", 11, 5, 2800, riazo8_16_w_2800_features, 8, 16, productConstants.std8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// Same as riazo8_w_2800 apart from the fourth argument and the 3120 flag array.
        /// </summary>
        static haProduct riazo8_w_3120 = new haProduct("RIAZO8", 11, 5, 3120, riazo8_16_w_3120_features, 8, 16, productConstants.std8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// RIAZO16 at 2800 shares the RIAZO8 flag array; it differs in channel value, OSPL constant
        /// and map.
        /// </summary>
        static haProduct riazo16_w_2800 = new haProduct("RIAZO16", 12, 5, 2800, riazo8_16_w_2800_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// RIAZO16 at 3120 shares the RIAZO8 3120 flag array.
        /// </summary>
        static haProduct riazo16_w_3120 = new haProduct("RIAZO16", 12, 5, 3120, riazo8_16_w_3120_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// The CLAREZA8 entries at 2532, 2800 and 3120 share the second argument 13; the fourth
        /// argument selects the firmware-specific flag array.
        /// </summary>
        static haProduct clareza8_w_2532 = new haProduct("CLAREZA8", 13, 5, 2532, clareza8_16_w_2532_features, 8, 16, productConstants.std8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// CLAREZA8 at 2800, with the `fw2800Features`-based array.
        /// </summary>
        static haProduct clareza8_w_2800 = new haProduct("CLAREZA8", 13, 5, 2800, clareza8_16_w_2800_features, 8, 16, productConstants.std8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// CLAREZA8 at 3120, with the `fw3120Features`-based array.
        /// </summary>
        static haProduct clareza8_w_3120 = new haProduct("CLAREZA8", 13, 5, 3120, clareza8_16_w_3120_features, 8, 16, productConstants.std8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);

        /// <summary>
        /// CLAREZA16 entries share 14 and the CLAREZA flag arrays, and use `std16MaxReceiverOSPL`
        /// and `C16_B16_Map`.
        /// </summary>
        static haProduct clareza16_w_2532 = new haProduct("CLAREZA16", 14, 5, 2532, clareza8_16_w_2532_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// CLAREZA16 at 2800.
        /// </summary>
        static haProduct clareza16_w_2800 = new haProduct("CLAREZA16", 14, 5, 2800, clareza8_16_w_2800_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// CLAREZA16 at 3120.
        /// </summary>
        static haProduct clareza16_w_3120 = new haProduct("CLAREZA16", 14, 5, 3120, clareza8_16_w_3120_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// There is no 2532 POTENZ entry. The POTENZ series starts at 2800 and uses the power
        /// constants throughout.
        /// </summary>
        static haProduct potenz8_w_2800 = new haProduct("POTENZ8", 15, 5, 2800, potenz8_16_w_2800_features, 8, 16, productConstants.power8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// POTENZ8 at 3120; only the fourth argument and the flag array differ from the 2800 entry.
        /// </summary>
        static haProduct potenz8_w_3120 = new haProduct("POTENZ8", 15, 5, 3120, potenz8_16_w_3120_features, 8, 16, productConstants.power8MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C8_B16_Map);
        /// <summary>
        /// POTENZ16 shares the POTENZ8 flag arrays but takes the 16-channel OSPL and map.
        /// </summary>
        static haProduct potenz16_w_2800 = new haProduct("POTENZ16", 16, 5, 2800, potenz8_16_w_2800_features, 16, 16, productConstants.power16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// POTENZ16 at 3120.
        /// </summary>
        static haProduct potenz16_w_3120 = new haProduct("POTENZ16", 16, 5, 3120, potenz8_16_w_3120_features, 16, 16, productConstants.power16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// IMPREZO16 entries at all three firmware values share the second argument 17.
        /// </summary>
        static haProduct imprezo16_w_2532 = new haProduct("IMPREZO16", 17, 5, 2532, imprezo16_20_w_2532_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// IMPREZO16 at 2800.
        /// </summary>
        static haProduct imprezo16_w_2800 = new haProduct("IMPREZO16", 17, 5, 2800, imprezo16_20_w_2800_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// IMPREZO16 at 3120.
        /// </summary>
        static haProduct imprezo16_w_3120 = new haProduct("IMPREZO16", 17, 5, 3120, imprezo16_20_w_3120_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// The 20-channel entries switch to `std20MaxReceiverOSPL`, `std20MaxGain` and
        /// `C20_B20_Map`, while keeping the standard fit range and tip delta.
        /// </summary>
        static haProduct imprezo20_w_2532 = new haProduct("IMPREZO20", 18, 5, 2532, imprezo16_20_w_2532_features, 20, 20, productConstants.std20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std20MaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);
        /// <summary>
        /// IMPREZO20 at 2800.
        /// </summary>
        static haProduct imprezo20_w_2800 = new haProduct("IMPREZO20", 18, 5, 2800, imprezo16_20_w_2800_features, 20, 20, productConstants.std20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std20MaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);
        /// <summary>
        /// IMPREZO20 at 3120.
        /// </summary>
        static haProduct imprezo20_w_3120 = new haProduct("IMPREZO20", 18, 5, 3120, imprezo16_20_w_3120_features, 20, 20, productConstants.std20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std20MaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);

        /// <summary>
        /// The 16-channel power IMPREZO entries pair the power flag arrays with the 16-channel
        /// power constants.
        /// </summary>
        static haProduct imprezo16P_w_2532 = new haProduct("IMPREZO16P", 19, 5, 2532, imprezoP_16_20_w_2532_features, 16, 16, productConstants.power16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// IMPREZO16P at 2800.
        /// </summary>
        static haProduct imprezo16P_w_2800 = new haProduct("IMPREZO16P", 19, 5, 2800, imprezoP_16_20_w_2800_features, 16, 16, productConstants.power16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// IMPREZO16P at 3120.
        /// </summary>
        static haProduct imprezo16P_w_3120 = new haProduct("IMPREZO16P", 19, 5, 3120, imprezoP_16_20_w_3120_features, 16, 16, productConstants.power16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// The 20-channel power entries use `power20MaxReceiverOSPL` and `power20MaxGain`, but keep
        /// the same power fit range and tip delta as the 16-channel ones.
        /// </summary>
        static haProduct imprezo20P_w_2532 = new haProduct("IMPREZO20P", 20, 5, 2532, imprezoP_16_20_w_2532_features, 20, 20, productConstants.power20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.power20MaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);
        /// <summary>
        /// IMPREZO20P at 2800.
        /// </summary>
        static haProduct imprezo20P_w_2800 = new haProduct("IMPREZO20P", 20, 5, 2800, imprezoP_16_20_w_2800_features, 20, 20, productConstants.power20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.power20MaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);
        /// <summary>
        /// IMPREZO20P at 3120.
        /// </summary>
        static haProduct imprezo20P_w_3120 = new haProduct("IMPREZO20P", 20, 5, 3120, imprezoP_16_20_w_3120_features, 20, 20, productConstants.power20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.power20MaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);

        /// <summary>
        /// The T-coil entries use the standard, non-power constants; only the flag array separates
        /// them from plain IMPREZO16.
        /// </summary>
        static haProduct imprezo16T_w_2800 = new haProduct("IMPREZO16T", 21, 5, 2800, imprezoT_16_20_w_2800_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// IMPREZO16T at 3120.
        /// </summary>
        static haProduct imprezo16T_w_3120 = new haProduct("IMPREZO16T", 21, 5, 3120, imprezoT_16_20_w_3120_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);

        /// <summary>
        /// IMPREZO20T with the 20-channel standard constants.
        /// </summary>
        static haProduct imprezo20T_w_2800 = new haProduct("IMPREZO20T", 22, 5, 2800, imprezoT_16_20_w_2800_features, 20, 20, productConstants.std20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std20MaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);
        /// <summary>
        /// IMPREZO20T at 3120.
        /// </summary>
        static haProduct imprezo20T_w_3120 = new haProduct("IMPREZO20T", 22, 5, 3120, imprezoT_16_20_w_3120_features, 20, 20, productConstants.std20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std20MaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);

        /// <summary>
        /// The ENZA 3120 entries run from 23 to 27 in the second argument and exist only at 3120.
        /// </summary>
        static haProduct enza20_w_3120 = new haProduct("ENZA20", 23, 5, 3120, enza_20_w_3120_features, 20, 20, productConstants.std20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std20MaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);
        /// <summary>
        /// The power ENZA20 entry pairs the audioConf and isPower flag array with the 20-channel
        /// power constants.
        /// </summary>
        static haProduct enza20P_w_3120 = new haProduct("ENZA20P", 24, 5, 3120, enzaP_20_w_3120_features, 20, 20, productConstants.power20MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.power20MaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C20_B20_Map);

        /// <summary>
        /// ENZA16 shares `enza_4_16_w_3120_features` with ENZA4 below.
        /// </summary>
        static haProduct enza16_w_3120 = new haProduct("ENZA16", 25, 5, 3120, enza_4_16_w_3120_features, 16, 16, productConstants.std16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// ENZA16P, the power counterpart with the power constants.
        /// </summary>
        static haProduct enza16P_w_3120 = new haProduct("ENZA16P", 26, 5, 3120, enzaP_4_16_w_3120_features, 16, 16, productConstants.power16MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.powerMaxGain, productConstants.powerFitRange, productConstants.powerTipGainDeltaFromFoam, 0, productConstants.C16_B16_Map);
        /// <summary>
        /// ENZA4 uses the 4-channel OSPL and `C4_B16_Map`, like the other 4-channel entries.
        /// </summary>
        static haProduct enza4_w_3120 = new haProduct("ENZA4", 27, 5, 3120, enza_4_16_w_3120_features, 4, 4, productConstants.std4MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C4_B16_Map);

        /// <summary>
        /// The second argument is 51, outside the 23–27 range of the older ENZA entries. Its second
        /// integer after the tip-gain constant is 131072, where the 4-to-20-channel entries pass 0.
        /// </summary>
        static haProduct enza32_w_3800 = new haProduct("ENZA32", 51, 5, 3800, enza32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131072, productConstants.C32_B32_Map);
        /// <summary>
        /// This entry combines `pwr32MaxGain` and `powerFitRange` with `std32MaxReceiverOSPL` and
        /// `std32TipGainDeltaFromFoam`. Its trailing integer is 131080 rather than ENZA32's 131072.
        /// </summary>
        static haProduct enza32P_w_3800 = new haProduct("ENZA32P", 52, 5, 3800, enza32P_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.pwr32MaxGain, productConstants.powerFitRange, productConstants.std32TipGainDeltaFromFoam, 131080, productConstants.C32_B32_Map);

        /// <summary>
        /// For each channel count, the TREZIO entries at 3550, 3675, 3710 and 3800 repeat the same
        /// display string, second argument, trailing integer and map. Only the fourth argument and
        /// the flag array change.
        /// </summary>
        static haProduct trezio16_w_3550 = new haProduct("TREZIO16", 29, 5, 3550, trezio16_24_32_w_3550_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65556, productConstants.C16_B32_Map);
        /// <summary>
        /// The 24-channel TREZIO trailing integer is 98324; 16 channels use 65556 and 32 use
        /// 131092.
        /// </summary>
        static haProduct trezio24_w_3550 = new haProduct("TREZIO24", 30, 5, 3550, trezio16_24_32_w_3550_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98324, productConstants.C24_B32_Map);
        /// <summary>
        /// The 32-channel TREZIO entry; the channel value is 32 and the map is `C32_B32_Map`.
        /// </summary>
        static haProduct trezio32_w_3550 = new haProduct("TREZIO32", 31, 5, 3550, trezio16_24_32_w_3550_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C32_B32_Map);

        /// <summary>
        /// TREZIO16 at 3675 uses the 3675/3710 flag array that adds isOpenFitBugPresent.
        /// </summary>
        static haProduct trezio16_w_3675 = new haProduct("TREZIO16", 29, 5, 3675, trezio16_24_32_w_3675_3710_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65556, productConstants.C16_B32_Map);
        /// <summary>
        /// TREZIO24 at 3675.
        /// </summary>
        static haProduct trezio24_w_3675 = new haProduct("TREZIO24", 30, 5, 3675, trezio16_24_32_w_3675_3710_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98324, productConstants.C24_B32_Map);
        /// <summary>
        /// TREZIO32 at 3675.
        /// </summary>
        static haProduct trezio32_w_3675 = new haProduct("TREZIO32", 31, 5, 3675, trezio16_24_32_w_3675_3710_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C32_B32_Map);

        /// <summary>
        /// At 3710 the TREZIO entries reuse the same flag array as at 3675.
        /// </summary>
        static haProduct trezio16_w_3710 = new haProduct("TREZIO16", 29, 5, 3710, trezio16_24_32_w_3675_3710_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65556, productConstants.C16_B32_Map);
        /// <summary>
        /// TREZIO24 at 3710.
        /// </summary>
        static haProduct trezio24_w_3710 = new haProduct("TREZIO24", 30, 5, 3710, trezio16_24_32_w_3675_3710_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98324, productConstants.C24_B32_Map);
        /// <summary>
        /// TREZIO32 at 3710.
        /// </summary>
        static haProduct trezio32_w_3710 = new haProduct("TREZIO32", 31, 5, 3710, trezio16_24_32_w_3675_3710_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C32_B32_Map);

        /// <summary>
        /// At 3800 the TREZIO flag array drops isOpenFitBugPresent.
        /// </summary>
        static haProduct trezio16_w_3800 = new haProduct("TREZIO16", 29, 5, 3800, trezio16_24_32_w_3800_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65556, productConstants.C16_B32_Map);
        /// <summary>
        /// TREZIO24 at 3800.
        /// </summary>
        static haProduct trezio24_w_3800 = new haProduct("TREZIO24", 30, 5, 3800, trezio16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98324, productConstants.C24_B32_Map);
        /// <summary>
        /// TREZIO32 at 3800.
        /// </summary>
        static haProduct trezio32_w_3800 = new haProduct("TREZIO32", 31, 5, 3800, trezio16_24_32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C32_B32_Map);

        /// <summary>
        /// ARENZ, PREZIA, STRAZA, VISKA, ARISS and ORATI entries use the trailing integers 65636,
        /// 98404 and 131172 by channel count. TREZIO and LYRIS use 65556, 98324 and 131092.
        /// </summary>
        static haProduct arenz16_w_3550 = new haProduct("ARENZ16", 32, 5, 3550, arenz16_24_32_w_3550_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// ARENZ24 at 3550.
        /// </summary>
        static haProduct arenz24_w_3550 = new haProduct("ARENZ24", 33, 5, 3550, arenz16_24_32_w_3550_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// ARENZ32 at 3550.
        /// </summary>
        static haProduct arenz32_w_3550 = new haProduct("ARENZ32", 34, 5, 3550, arenz16_24_32_w_3550_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// ARENZ16 at 3675, with the flag array that adds isOpenFitBugPresent.
        /// </summary>
        static haProduct arenz16_w_3675 = new haProduct("ARENZ16", 32, 5, 3675, arenz16_24_32_w_3675_3710_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// ARENZ24 at 3675.
        /// </summary>
        static haProduct arenz24_w_3675 = new haProduct("ARENZ24", 33, 5, 3675, arenz16_24_32_w_3675_3710_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// ARENZ32 at 3675.
        /// </summary>
        static haProduct arenz32_w_3675 = new haProduct("ARENZ32", 34, 5, 3675, arenz16_24_32_w_3675_3710_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// ARENZ at 3710 reuses the 3675 flag array.
        /// </summary>
        static haProduct arenz16_w_3710 = new haProduct("ARENZ16", 32, 5, 3710, arenz16_24_32_w_3675_3710_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// ARENZ24 at 3710.
        /// </summary>
        static haProduct arenz24_w_3710 = new haProduct("ARENZ24", 33, 5, 3710, arenz16_24_32_w_3675_3710_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// ARENZ32 at 3710.
        /// </summary>
        static haProduct arenz32_w_3710 = new haProduct("ARENZ32", 34, 5, 3710, arenz16_24_32_w_3675_3710_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// ARENZ at 3800 takes the flag array without isOpenFitBugPresent.
        /// </summary>
        static haProduct arenz16_w_3800 = new haProduct("ARENZ16", 32, 5, 3800, arenz16_24_32_w_3800_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// ARENZ24 at 3800.
        /// </summary>
        static haProduct arenz24_w_3800 = new haProduct("ARENZ24", 33, 5, 3800, arenz16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// ARENZ32 at 3800.
        /// </summary>
        static haProduct arenz32_w_3800 = new haProduct("ARENZ32", 34, 5, 3800, arenz16_24_32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// PREZIA exists only at 3710 and 3800. It takes the ARENZ trailing integers but a flag
        /// array without isTMSupported.
        /// </summary>
        static haProduct prezia16_w_3710 = new haProduct("PREZIA16", 35, 5, 3710, prezia16_24_32_w_3710_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// PREZIA24 at 3710.
        /// </summary>
        static haProduct prezia24_w_3710 = new haProduct("PREZIA24", 36, 5, 3710, prezia16_24_32_w_3710_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// PREZIA32 at 3710.
        /// </summary>
        static haProduct prezia32_w_3710 = new haProduct("PREZIA32", 37, 5, 3710, prezia16_24_32_w_3710_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// PREZIA16 at 3800; its flag array is shared with STRAZA24, ARISS and ORATI.
        /// </summary>
        static haProduct prezia16_w_3800 = new haProduct("PREZIA16", 35, 5, 3800, prezia16_24_32_w_3800_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// PREZIA24 at 3800.
        /// </summary>
        static haProduct prezia24_w_3800 = new haProduct("PREZIA24", 36, 5, 3800, prezia16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// PREZIA32 at 3800.
        /// </summary>
        static haProduct prezia32_w_3800 = new haProduct("PREZIA32", 37, 5, 3800, prezia16_24_32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// A 24-channel entry whose settings match prezia24_w_3800 except for the display string
        /// and the second argument, 49.
        /// </summary>
        static haProduct straza24_w_3800 = new haProduct("STRAZA24", 49, 5, 3800, prezia16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// The only 4200-generation flag array, shared by all three entries here. The trailing
        /// integer 131092 matches the 32-channel TREZIO value.
        /// </summary>
        static haProduct senza32_w_4200 = new haProduct("SENZA32", 50, 5, 4200, senza32_w4200_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C32_B32_Map);
        /// <summary>
        /// Takes 24 channels and `C24_B32_Map` but the same trailing integer, 131092, as SENZA32,
        /// where the 24-channel TREZIO entries use 98324.
        /// </summary>
        static haProduct torza24_w_4200 = new haProduct("TORZA24", 53, 5, 4200, senza32_w4200_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C24_B32_Map);
        /// <summary>
        /// Takes 16 channels and `C16_B32_Map` with the same flag array and trailing integer as
        /// SENZA32.
        /// </summary>
        static haProduct vizara16_w_4200 = new haProduct("VIZARA16", 54, 5, 4200, senza32_w4200_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C16_B32_Map);

        /// <summary>
        /// The LYRIS entries pass the TREZIO 3800 flag array and the TREZIO trailing integers; only
        /// the display string and second argument (38–40) differ.
        /// </summary>
        static haProduct renledex_lyris16_w_3800 = new haProduct("LYRIS16", 38, 5, 3800, trezio16_24_32_w_3800_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65556, productConstants.C16_B32_Map);
        /// <summary>
        /// LYRIS24, mirroring trezio24_w_3800.
        /// </summary>
        static haProduct renledex_lyris24_w_3800 = new haProduct("LYRIS24", 39, 5, 3800, trezio16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98324, productConstants.C24_B32_Map);
        /// <summary>
        /// LYRIS32, mirroring trezio32_w_3800.
        /// </summary>
        static haProduct renledex_lyris32_w_3800 = new haProduct("LYRIS32", 40, 5, 3800, trezio16_24_32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131092, productConstants.C32_B32_Map);

        /// <summary>
        /// The VISKA entries mirror the ARENZ 3800 entries, down to the flag array and trailing
        /// integers, under the second arguments 41–43.
        /// </summary>
        static haProduct renledex_viska16_w_3800 = new haProduct("VISKA16", 41, 5, 3800, arenz16_24_32_w_3800_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// VISKA24, mirroring arenz24_w_3800.
        /// </summary>
        static haProduct renledex_viska24_w_3800 = new haProduct("VISKA24", 42, 5, 3800, arenz16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// VISKA32, mirroring arenz32_w_3800.
        /// </summary>
        static haProduct renledex_viska32_w_3800 = new haProduct("VISKA32", 43, 5, 3800, arenz16_24_32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);

        /// <summary>
        /// The ARISS entries mirror the PREZIA 3800 entries under the second arguments 44–46.
        /// </summary>
        static haProduct renledex_ariss16_w_3800 = new haProduct("ARISS16", 44, 5, 3800, prezia16_24_32_w_3800_features, 16, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 65636, productConstants.C16_B32_Map);
        /// <summary>
        /// ARISS24, mirroring prezia24_w_3800.
        /// </summary>
        static haProduct renledex_ariss24_w_3800 = new haProduct("ARISS24", 45, 5, 3800, prezia16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);
        /// <summary>
        /// ARISS32, mirroring prezia32_w_3800.
        /// </summary>
        static haProduct renledex_ariss32_w_3800 = new haProduct("ARISS32", 46, 5, 3800, prezia16_24_32_w_3800_features, 32, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 131172, productConstants.C32_B32_Map);
        /// <summary>
        /// A 24-channel entry with the PREZIA 3800 flag array under the second argument 47.
        /// </summary>
        static haProduct renledex_orati24_w_3800 = new haProduct("ORATI24", 47, 5, 3800, prezia16_24_32_w_3800_features, 24, 32, productConstants.std32MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.std32MaxGain, productConstants.stdFitRange, productConstants.std32TipGainDeltaFromFoam, 98404, productConstants.C24_B32_Map);

        /// <summary>
        /// Every argument but the display string and the second argument (48) matches
        /// riazo4_w_3120, including the shared flag array.
        /// </summary>
        static haProduct renledex_toric4_w_3120 = new haProduct("TORIC4", 48, 5, 3120, riazo4_w_3120_features, 4, 4, productConstants.std4MaxReceiverOSPL, 64, 16, productConstants.DefaultAfcWolImprezo, productConstants.stdMaxGain, productConstants.stdFitRange, productConstants.stdTipGainDeltaFromFoam, 0, productConstants.C4_B16_Map); // No Duplicate product

        // Remote Fit Chargers
        static chgrProduct none_charger = new chgrProduct(); // default chgrProduct {NONE, "NONE", "NONE", false false}
        /// <summary>
        /// Arguments are display string, part string, version string and two flags. The TEST and
        /// 005A chargers pass false, true; 005B and 005C pass true, false.
        /// </summary>
        static chgrProduct trezio_30003_TEST = new chgrProduct("TREZIO CHARGER", "30003-TEST", "1.0", false, true);
        /// <summary>
        /// Same flags and version string as the TEST charger; only the part string differs.
        /// </summary>
        static chgrProduct trezio_30003_005A = new chgrProduct("TREZIO CHARGER", "30003-005A", "1.0", false, true);
        /// <summary>
        /// The first of the two chargers with the flags true, false. Only these two appear in
        /// `RENLEDEX_ChargerProductList`.
        /// </summary>
        static chgrProduct trezio_30003_005B = new chgrProduct("TREZIO CHARGER", "30003-005B", "1.1", true, false);
        /// <summary>
        /// Same flags as 005B with version string "1.5".
        /// </summary>
        static chgrProduct trezio_30003_005C = new chgrProduct("TREZIO CHARGER", "30003-005C", "1.5", true, false);

        /// <summary>
        /// General list: `none` comes first and `other` last, with the newest entries (3550 to
        /// 4200) before the 3120 and older ones. Code that takes index 0 as "no product" holds for
        /// this list but not for `PT_ProductList`. The list is public and mutable, and its entries
        /// are the same instances held by the other lists.
        /// </summary>
        public static List<haProduct> ProductList = new List<haProduct>()
        {
            none,
            trezio32_w_3550,
            trezio32_w_3675,
            trezio32_w_3710,
            trezio32_w_3800,
            trezio24_w_3550,
            trezio24_w_3675,
            trezio24_w_3710,
            trezio24_w_3800,
            trezio16_w_3550,
            trezio16_w_3675,
            trezio16_w_3710,
            trezio16_w_3800,
            arenz32_w_3550,
            arenz32_w_3675,
            arenz32_w_3710,
            arenz32_w_3800,
            arenz24_w_3550,
            arenz24_w_3675,
            arenz24_w_3710,
            arenz24_w_3800,
            arenz16_w_3550,
            arenz16_w_3675,
            arenz16_w_3710,
            arenz16_w_3800,
            prezia32_w_3710,
            prezia32_w_3800,
            prezia24_w_3710,
            prezia24_w_3800,
            prezia16_w_3710,
            prezia16_w_3800,

            straza24_w_3800,
            enza32_w_3800,
            enza32P_w_3800,
            renledex_lyris32_w_3800,
            renledex_lyris24_w_3800,
            renledex_lyris16_w_3800,
            renledex_viska32_w_3800,
            renledex_viska24_w_3800,
            renledex_viska16_w_3800,
            renledex_ariss32_w_3800,
            renledex_ariss24_w_3800,
            renledex_ariss16_w_3800,

            renledex_orati24_w_3800,

            renledex_toric4_w_3120,

            senza32_w_4200,
            torza24_w_4200,
            vizara16_w_4200,

            imprezo20_w_2532,
            imprezo20_w_2800,
            imprezo20_w_3120,
            imprezo20T_w_2800,
            imprezo20T_w_3120,
            imprezo20P_w_2532,
            imprezo20P_w_2800,
            imprezo20P_w_3120,
            clareza16_1496,
            clareza16_w_2532,
            clareza16_w_2800,
            clareza16_w_3120,
            clareza8_1496,
            clareza8_w_2532,
            clareza8_w_2800,
            clareza8_w_3120,
            enza20_w_3120,
            enza20P_w_3120,
            potenz16_1496,
            potenz16_w_2800,
            potenz16_w_3120,
            potenz8_1496,
            potenz8_w_2800,
            potenz8_w_3120,
            riazo16_1496,
            riazo16_w_2800,
            riazo16_w_3120,
            riazo8_1496,
            riazo8_w_2800,
            riazo8_w_3120,
            riazo4_1496,
            riazo4_w_2800,
            riazo4_w_3120,
            z1mbte_656,
            z1mbte_813,
            z1pbte_1002,
            z1pbte_1496,
            z1mitc_968,
            z1mitc_1030,
            z1itc,
            zenetamitc,
            zenetambte,
            other
        };

        /// <summary>
        /// Holds `none`, the VISKA, ARISS, ORATI and TORIC entries, and `other`. It is also
        /// reachable as `ELROTO_ProductList`.
        /// </summary>
        public static List<haProduct> RENLEDEX_ProductList = new List<haProduct>()
        {
            none,
            renledex_viska32_w_3800,
            renledex_viska24_w_3800,
            renledex_viska16_w_3800,
            renledex_ariss32_w_3800,
            renledex_ariss24_w_3800,
            renledex_ariss16_w_3800,
            renledex_orati24_w_3800,
            renledex_toric4_w_3120,
            other
        };

        /// <summary>
        /// Assigns the same `List` reference, not a copy, so an Add or Remove through either field
        /// is seen through both.
        /// </summary>
        public static List<haProduct> ELROTO_ProductList = RENLEDEX_ProductList;

        /// <summary>
        /// A subset that takes only ARENZ32 from the ARENZ entries and only PREZIA16 from the
        /// PREZIA entries, with no LYRIS, STRAZA, ENZA or pre-3550 entries. It still begins with
        /// `none` and ends with `other`.
        /// </summary>
        public static List<haProduct> WELRELIO_ProductList = new List<haProduct>()
        {
            none,
            trezio32_w_3550,
            trezio32_w_3675,
            trezio32_w_3710,
            trezio32_w_3800,
            trezio24_w_3550,
            trezio24_w_3675,
            trezio24_w_3710,
            trezio24_w_3800,
            trezio16_w_3550,
            trezio16_w_3675,
            trezio16_w_3710,
            trezio16_w_3800,
            arenz32_w_3550,
            arenz32_w_3675,
            arenz32_w_3710,
            arenz32_w_3800,
            prezia16_w_3710,
            prezia16_w_3800,
            renledex_viska32_w_3800,
            renledex_viska24_w_3800,
            renledex_viska16_w_3800,
            renledex_ariss32_w_3800,
            renledex_ariss24_w_3800,
            renledex_ariss16_w_3800,
            renledex_orati24_w_3800,
            senza32_w_4200,
            torza24_w_4200,
            vizara16_w_4200,
            other
        };

        /// <summary>
        /// Same entries in the same order as `ProductList` except that enza32_w_3800 and
        /// enza32P_w_3800 are left out. An edit to one list therefore has to be copied by hand to
        /// keep the two matched.
        /// </summary>
        public static List<haProduct> PRIBELIO_ProductList = new List<haProduct>()
        {
            none,
            trezio32_w_3550,
            trezio32_w_3675,
            trezio32_w_3710,
            trezio32_w_3800,
            trezio24_w_3550,
            trezio24_w_3675,
            trezio24_w_3710,
            trezio24_w_3800,
            trezio16_w_3550,
            trezio16_w_3675,
            trezio16_w_3710,
            trezio16_w_3800,
            arenz32_w_3550,
            arenz32_w_3675,
            arenz32_w_3710,
            arenz32_w_3800,
            arenz24_w_3550,
            arenz24_w_3675,
            arenz24_w_3710,
            arenz24_w_3800,
            arenz16_w_3550,
            arenz16_w_3675,
            arenz16_w_3710,
            arenz16_w_3800,
            prezia32_w_3710,
            prezia32_w_3800,
            prezia24_w_3710,
            prezia24_w_3800,
            prezia16_w_3710,
            prezia16_w_3800,
            straza24_w_3800,
            renledex_lyris32_w_3800,
            renledex_lyris24_w_3800,
            renledex_lyris16_w_3800,
            renledex_viska32_w_3800,
            renledex_viska24_w_3800,
            renledex_viska16_w_3800,
            renledex_ariss32_w_3800,
            renledex_ariss24_w_3800,
            renledex_ariss16_w_3800,
            renledex_orati24_w_3800,
            renledex_toric4_w_3120,
            senza32_w_4200,
            torza24_w_4200,
            vizara16_w_4200,
            imprezo20_w_2532,
            imprezo20_w_2800,
            imprezo20_w_3120,
            imprezo20T_w_2800,
            imprezo20T_w_3120,
            imprezo20P_w_2532,
            imprezo20P_w_2800,
            imprezo20P_w_3120,
            clareza16_1496,
            clareza16_w_2532,
            clareza16_w_2800,
            clareza16_w_3120,
            clareza8_1496,
            clareza8_w_2532,
            clareza8_w_2800,
            clareza8_w_3120,
            enza20_w_3120,
            enza20P_w_3120,
            potenz16_1496,
            potenz16_w_2800,
            potenz16_w_3120,
            potenz8_1496,
            potenz8_w_2800,
            potenz8_w_3120,
            riazo16_1496,
            riazo16_w_2800,
            riazo16_w_3120,
            riazo8_1496,
            riazo8_w_2800,
            riazo8_w_3120,
            riazo4_1496,
            riazo4_w_2800,
            riazo4_w_3120,
            z1mbte_656,
            z1mbte_813,
            z1pbte_1002,
            z1pbte_1496,
            z1mitc_968,
            z1mitc_1030,
            z1itc,
            zenetamitc,
            zenetambte,
            other
        };

        /// <summary>
        /// Has neither `none` nor `other`, so index 0 is trezio32_w_3550. It also leaves out every
        /// 1496, Z1 and ZENETA entry but keeps the two ENZA32 entries.
        /// </summary>
        public static List<haProduct> PT_ProductList = new List<haProduct>()
        {
            trezio32_w_3550,
            trezio32_w_3675,
            trezio32_w_3710,
            trezio32_w_3800,
            trezio24_w_3550,
            trezio24_w_3675,
            trezio24_w_3710,
            trezio24_w_3800,
            trezio16_w_3550,
            trezio16_w_3675,
            trezio16_w_3710,
            trezio16_w_3800,
            arenz32_w_3550,
            arenz32_w_3675,
            arenz32_w_3710,
            arenz32_w_3800,
            arenz24_w_3550,
            arenz24_w_3675,
            arenz24_w_3710,
            arenz24_w_3800,
            arenz16_w_3550,
            arenz16_w_3675,
            arenz16_w_3710,
            arenz16_w_3800,
            prezia32_w_3710,
            prezia32_w_3800,
            prezia24_w_3710,
            prezia24_w_3800,
            prezia16_w_3710,
            prezia16_w_3800,
            straza24_w_3800,
            renledex_lyris32_w_3800,
            renledex_lyris24_w_3800,
            renledex_lyris16_w_3800,
            renledex_viska32_w_3800,
            renledex_viska24_w_3800,
            renledex_viska16_w_3800,
            renledex_ariss32_w_3800,
            renledex_ariss24_w_3800,
            renledex_ariss16_w_3800,
            renledex_orati24_w_3800,
            renledex_toric4_w_3120,
            enza32_w_3800,
            enza32P_w_3800,
            senza32_w_4200,
            torza24_w_4200,
            vizara16_w_4200,
            imprezo20_w_2532,
            imprezo20_w_2800,
            imprezo20_w_3120,
            imprezo20T_w_2800,
            imprezo20T_w_3120,
            imprezo20P_w_2532,
            imprezo20P_w_2800,
            imprezo20P_w_3120,
            clareza16_w_2532,
            clareza16_w_2800,
            clareza16_w_3120,
            clareza8_w_2532,
            clareza8_w_2800,
            clareza8_w_3120,
            enza20_w_3120,
            enza20P_w_3120,
            potenz16_w_2800,
            potenz16_w_3120,
            potenz8_w_2800,
            potenz8_w_3120,
            riazo16_w_2800,
            riazo16_w_3120,
            riazo8_w_2800,
            riazo8_w_3120,
            riazo4_w_2800,
            riazo4_w_3120
        };

        /// <summary>
        /// Only this charger list starts with none_charger. The others begin with a real charger,
        /// and their order differs: PT starts with 005A and PRIBELIO with TEST.
        /// </summary>
        public static List<chgrProduct> ChargerProductList = new List<chgrProduct>()
        {
            none_charger, trezio_30003_TEST, trezio_30003_005A, trezio_30003_005B, trezio_30003_005C
        };

        /// <summary>
        /// Starts with 005A, then TEST; the 005B and 005C order matches the other lists.
        /// </summary>
        public static List<chgrProduct> PT_ChargerProductList = new List<chgrProduct>()
        {
            trezio_30003_005A, trezio_30003_TEST, trezio_30003_005B, trezio_30003_005C
        };

        /// <summary>
        /// The same order as `ChargerProductList` without the leading `none_charger`.
        /// </summary>
        public static List<chgrProduct> PRIBELIO_ChargerProductList = new List<chgrProduct>()
        {
            trezio_30003_TEST, trezio_30003_005A, trezio_30003_005B, trezio_30003_005C
        };

        /// <summary>
        /// Only the two chargers whose flags are true, false.
        /// </summary>
        public static List<chgrProduct> RENLEDEX_ChargerProductList = new List<chgrProduct>()
        {
            trezio_30003_005B, trezio_30003_005C
        };

        // enables (set bool to true) features from the known feature list by device type/driver combo.        
        static private bool[] CreateFeatureEnables(string[][] enabledFeatures)
        {
            // The array length follows the number of names in `Features`, so adding an enum member
            // lengthens every flag array built here at the next type initialization.
            Int32 numberOfFeatures = Enum.GetNames(typeof(Features)).Length;

            // One slot per `Features` name. Slot k stands for the member whose underlying value is
            // k.
            bool[] featureEnables = new bool[numberOfFeatures];
            // Clears every slot to false so that only the names matched below end up true. With an
            // empty input the method returns this all-false array.
            Array.Clear(featureEnables, 0, featureEnables.Length);

            // linq to the rescue.
            string[] set = enabledFeatures.SelectMany(x => x).ToArray();

            // Runs once per name in the flattened list. A name given twice, for example toneGain
            // in two combined arrays, just sets the same slot true again, and the order of names
            // has no effect on the result.
            foreach( string key in set)
            {
                // A linear scan of every enum value for each name, costing names times features
                // comparisons. It runs once per flag array, during static initialization.
                for (int k = 0; k < numberOfFeatures; k++)
                {
                    // Casting k turns it into the enum value k. `ToString` yields the member name
                    // only when a member has that value, so a name matches only if its member's
                    // value equals its slot index.
                    Features feature = (Features)k;

                    // String `==` is an ordinal, case-sensitive comparison, so "tcoil" would not
                    // match "TCoil". A name with no match sets nothing and raises no error.
                    if (key == feature.ToString())
                    {
                        // Sets the slot whose index equals the matched member's value.
                        featureEnables[k] = true;
                        // Stops at the first match, because enum names are unique and no later k
                        // can match the same key.
                        break;
                    }
                }
            }
            // Each call returns a newly allocated array, so each flag-array field holds its own
            // array even when two fields are built from the same names.
            return featureEnables;
        }
    }
}
