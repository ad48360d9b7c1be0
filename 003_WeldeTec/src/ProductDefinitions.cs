namespace WeldeTec
{
    public class chgrProduct
    {
        public string description;          // product name
        public string version;              // firmware version
        public string blVersion;            // bootloader version
        public bool usesChargerCommTrapdoor; // for clients who support Zeneta-compatible chargers
        public bool usesDownloadUtility;    // product will not establish a link to host
        /// <summary>
        /// Leaves the strings null and both flags false, so callers must check the strings before
        /// use.
        /// </summary>
        public chgrProduct()
        {
            description = null;
            version = null;
            blVersion = null;
            usesChargerCommTrapdoor = false;
            usesDownloadUtility = false;
        }
        /// <summary>
        /// Parameter order is description, firmware version, bootloader version, trapdoor flag,
        /// download-utility flag.
        /// </summary>
        public chgrProduct(string d, string v, string blv, bool b, bool du)
        {
            description = d;
            version = v;
            blVersion = blv;
            usesChargerCommTrapdoor = b;
            usesDownloadUtility = du;
        }
    }

    public class haProduct
    {
        // general aids
        public string description;
        public uint hwVersion;
        public uint hwChip;
        public uint fwVersion;

        // feature set ("true" means enabled)
        public bool isValid;               // (first slot is always true) free slot for new uses
        public bool isSupported;           // (second slot is always true) convenience feature indicator
        public bool isZeneta;              // Zeneta feature enabled
        public bool isMultiTip;            // tip detection enabled
        public bool isMultiLink;           // link key based product
        public bool isWired;               // (unsupported now) requires USB connection
        public bool isPower;               // (unsupported now) uses no cells
        public bool TCoil;                 // (uses tons of RAM) whether Telecoil control is enabled; not supported in fw 2.50 and below 
        public bool audioConf;
        public bool toneGain;              // tone gain feature supported; not supported in fw 2.50 and below 
        public bool brownoutTonePlayable;  // brownout tone is playable (if aavailable)
        public bool defaultPresetChangeable;
        public bool isICLThChangeable;
        public bool isResetSupported;      // product can be reset to factory pristine state
        public bool isDualMic;             // Dual microphone feature (32-sample)
        public bool isRechargeable;        // battery is rechargeable
        public bool isSideChangeable;      // both instruments must be in the same radio state so that "side" can be changed
        public bool isI2CSupported;        // always false
        public bool featureBitsPresent;    // feature bitmap support
        public bool serNumBits_9_19_Inverted; // bit inversion used in serial number calculation
        public bool isTMSupported;         // Tinnitus Masker is supported
        public bool isUserSwitchPresent;   // on the side user switch is present
        public bool isNRRampThresholdChangeable;
        public bool isOpenFitBugPresent;
        public bool isExpRatioAdjustable;

        // product constants
        public int numChannels;            // number of all instrument filters, including LF, HF, TM
        public int numChannelsForFitting;  // number of filters involved in fitting
        public int[][] maxReceiverOSPL;      // values in dB for all hearing levels and all channels
        public int numAFCCoeffts;
        public int numMicSensFreqs;        // number of defined mic sense frequencies in ICD
        public int[][][] defaultAFC;         // default afc tables for instrument [experienced, inexperienced, ucl][afc coefficient id][channel]
        public int[][] defaultMaxGain;       // default output gain per high and low inputs [num freq bands][2] (62,70,78,86,94 ^ 95)
        public int[][] fitRange;             // fitting range (at 1K) [min,max][severe,high,mild](severe,high,mild)
        public int[][] tipGainDeltaFromFoam; // (zentip,other) * (left,right)
        public BandToChannelMap bandToChannelMapping; // defaults to C16-B16
        public int featuresBitMap;
        public double defaultExpRatio; // defaults to C-Fit default

        /// <summary>
        /// Leaves every field at its default: null arrays and strings, false flags, zero counts and
        /// a defaultExpRatio of 0, not the 1.5 or 1.0526 the other constructors set.
        /// </summary>
        public haProduct() { }

        /// <summary>
        /// The arrays are stored by reference, not copied, so changes to them by the caller after
        /// construction show up in this product.
        /// </summary>
        public haProduct(string name, uint hwVer, uint chip, uint fwVer, bool[] featureSet,
          int numChs, int numChsForFitting, int[][] maxRxSPL, int numAFC, int numMicSensF, int[][][] defAFCCoeffts,
          int[][] defMaxGain, int[][] fitRg, int[][] tipGainDelta, int bitMap, BandToChannelMap bcm)
        {
            description = name;
            hwVersion = hwVer;
            hwChip = chip;
            fwVersion = fwVer;

            // SetEnables runs before the constant fields are assigned so that isExpRatioAdjustable
            // is already set when defaultExpRatio is chosen at the end of the constructor; moving
            // it later would always pick 1.0526.
            SetEnables(featureSet);

            numChannels = numChs;
            numChannelsForFitting = numChsForFitting;
            maxReceiverOSPL = maxRxSPL;
            numAFCCoeffts = numAFC;
            numMicSensFreqs = numMicSensF;
            defaultAFC = defAFCCoeffts;
            defaultMaxGain = defMaxGain;
            fitRange = fitRg;
            tipGainDeltaFromFoam = tipGainDelta;
            bandToChannelMapping = bcm;
            featuresBitMap = bitMap;
            // The default expansion ratio depends only on the adjustability flag read from
            // featureSet[24]: 1.5 when the ratio can be adjusted, otherwise 1.0526.
            defaultExpRatio = isExpRatioAdjustable ? 1.5 : 1.0526;
        }

        /// <summary>
        /// Copies flags by fixed position, so featureSet must hold at least 25 entries (indexes 0
        /// to 24) or an IndexOutOfRangeException is thrown; a null array throws a
        /// NullReferenceException. Entries past index 24 are ignored, and reordering the array
        /// shifts every flag after the change.
        /// </summary>
        private void SetEnables(bool[] featureSet)
        {
            isValid = featureSet[0];
            isSupported = featureSet[1];
            isZeneta = featureSet[2];
            isMultiTip = featureSet[3];
            isMultiLink = featureSet[4];
            isWired = featureSet[5];
            isPower = featureSet[6];
            TCoil = featureSet[7];
            audioConf = featureSet[8];
            toneGain = featureSet[9];
            brownoutTonePlayable = featureSet[10];
            defaultPresetChangeable = featureSet[11];
            isICLThChangeable = featureSet[12];
            isResetSupported = featureSet[13];
            isDualMic = featureSet[14];
            isRechargeable = featureSet[15];
            isSideChangeable = featureSet[16];
            isI2CSupported = featureSet[17];
            featureBitsPresent = featureSet[18];
            serNumBits_9_19_Inverted = featureSet[19];
            isTMSupported = featureSet[20];
            isUserSwitchPresent = featureSet[21];
            isNRRampThresholdChangeable = featureSet[22];
            isOpenFitBugPresent = featureSet[23];
            // Index 24 is the last slot read; the expansion ratio default in both constructors
            // relies on it.
            isExpRatioAdjustable   = featureSet[24];
        }

        // App developers can call this constructor for every product, via branched logic (refer to C-Fit), to use default values.
        // Only those features in the feature bit map can then be changed by the application using voiceless prescribing
        public haProduct(string name, uint hwVer, uint chip, uint fwVer, bool[] featureSet,
          int numChs, int[][] maxRxSPL, int numAFC, int numMicSensF, int[][][] defAFCCoeffts,
          int[][] defMaxGain, int[][] fitRg, int[][] tipGainDelta)
        {
            description = name;
            hwVersion = hwVer;
            hwChip = chip;
            fwVersion = fwVer;

            SetEnables(featureSet);

            numChannels = numChs;
            // In this form every channel takes part in fitting, so the fitting count equals the
            // total channel count.
            numChannelsForFitting = numChs;
            maxReceiverOSPL = maxRxSPL;
            numAFCCoeffts = numAFC;
            numMicSensFreqs = numMicSensF;
            defaultAFC = defAFCCoeffts;
            defaultMaxGain = defMaxGain;
            fitRange = fitRg;
            tipGainDeltaFromFoam = tipGainDelta;
            // With a zero bitmap, no feature is marked as changeable through the feature bit map
            // in products built by this constructor.
            featuresBitMap = 0; // important
            // The band-to-channel mapping is fixed to the C16-B16 map here; the longer constructor
            // takes it as an argument instead.
            bandToChannelMapping = productConstants.C16_B16_Map;
            defaultExpRatio = isExpRatioAdjustable ? 1.5 : 1.0526;
        }
    }
}
