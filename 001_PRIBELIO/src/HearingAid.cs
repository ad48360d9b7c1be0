using System;
using SoundDesign.COMMIFNet;
using WeldeTec;

namespace PRIBELIO
{
    /// <summary>
    /// The application's view of one hearing aid (side 0 left, 1 right). It derives from the
    /// library's aid, so the fields WeldeTec fills (product, tip, link, serialNumber, chipType ...)
    /// are its own: while open, this object is ZH.hearingAid[side]. Every device call goes through
    /// the handle that zOpen returned.
    /// </summary>
    public class HearingAid : WeldeTec.HearingAid
    {
        /// <summary>
        /// Result of OpenConnection; one value for each WeldeTec exception.
        /// </summary>
        public enum OpenStatus
        {
            OK,
            NoAid,
            ProgrammerBoxError,
            TimingError,
            UnsupportedProduct,
            NoahLinkError,
            NoahLinkChannelError,
            UnknownError
        }

        /// <summary>
        /// Level the aid stores for an audiogram point without a value (the document uses
        /// Int32.MinValue, which does not fit the aid's 20-bit word).
        /// </summary>
        public const int NoAudiogramLevel = -999;

        // Unlock words for the PC interface, the ones ZH itself re-opens with
        private static readonly int[] unlockKey = new int[] { 0, 0 };

        private static readonly string[] tipNames = new string[] { "OPEN", "FOAM", "CLOSED" };
        private static readonly string[] linkNames = new string[] { "STD", "PWR" };

        internal int handle = -1;

        public bool isMuted = false;
        /// <summary>
        /// True once trained AFC coefficients (neither zero nor the defaults) were read from the
        /// connected aid; cleared when the aid, product or tip changes or when default
        /// coefficients are written.
        /// </summary>
        public bool isAFCTrgCurrent = false;

        public int[] ptaAudiogram = new int[16];
        public ValtarenFitting.FitData fitData = new ValtarenFitting.FitData();
        public double[] fitMap = new double[6];

        // AFC coefficient paths front, rear and both (Q31), and the product's defaults
        public int[][] afcCoefficients = new int[][] { new int[64], new int[64], new int[64] };
        public int[][] defaultAFCCoefficients = new int[][] { new int[64], new int[64], new int[64] };
        /// <summary>
        /// Energy of each of the three AFC paths as read from the aid; a path never trained is 0.
        /// </summary>
        public double[] afcTrainingResults = new double[3];

        // Calibration read at open
        public double[] micSens = new double[16];
        public double[] rcvrSens = new double[16];
        public double[] retspl = new double[16];
        public double[] couplerTable2CCto711 = new double[16];

        // Product tables per band, with the last band repeated to close the 8 kHz end
        public int[] maxGain = new int[0];
        public int[] tipGainDeltaFromFoamTable = new int[0];

        // Wolverine settings, 53 values (see WolGetSettings)
        public double[] settings = new double[53];

        // Data log (see WolGetDataLog)
        public double[] dataLogPreset = new double[6];
        public double[] dataLogAnfCgaWnr = new double[3];
        public double[] dataLogBtv = new double[27];
        public double[] dataLogSanity = new double[2];
        public double[] dataLogFLevel = new double[7];
        public double[] dataLogRLevel = new double[7];
        public double[] dataLogUsage = new double[17];
        public double[] dataLogCharging = new double[9];
        public double[] dataLogBootVoltage = new double[5];
        public double[] dataLogRuntime = new double[17];

        public HearingAid(haProduct p, int side)
            : base(p, side)
        {
            for (int i = 0; i < ptaAudiogram.Length; i++)
            {
                ptaAudiogram[i] = Int32.MinValue;
            }
            SetProductTables();
        }

        #region Properties

        public haProduct Product
        {
            get { return product; }
            set { product = value; }
        }

        public bool isValid { get { return product != ZH.NoProduct && product.isValid; } }
        public bool supported { get { return product != ZH.NoProduct && product.isSupported; } }
        public bool isTinnitusMaskerFeatured { get { return product.isTMSupported; } }
        public bool multiLink { get { return product.isMultiLink; } }
        public bool multiTip { get { return product.isMultiTip; } }
        /// <summary>
        /// The aid cannot report its tip, but EPI scales its fitting per tip (the product has
        /// gain deltas for more than one tip), so the tip is chosen in EPI.
        /// </summary>
        public bool PRIBELIOOnlyMultiTip
        {
            get { return !product.isMultiTip && product != ZH.NoProduct && product.tipGainDeltaFromFoam != null && product.tipGainDeltaFromFoam.Length > 1; }
        }
        public bool dataLogEnabled { get { return chipType == ChipType.CHIP_WOLVERINE; } }
        public bool settingsEnabled { get { return chipType == ChipType.CHIP_WOLVERINE; } }
        /// <summary>
        /// Fitting channels as SetORT counts them: the bands of the fitting (16 on a 4-channel product).
        /// </summary>
        public int fittingChannels { get { return fitData.numBands; } }
        /// <summary>
        /// ORT per fitting channel; row 0 is the fitting held in fitData.
        /// </summary>
        public double[][] ort { get { return new double[][] { fitData.FW_ORT }; } }

        #endregion Properties

        #region Tip and Link names

        public static string GetTipByValue(int tip)
        {
            if (tip == HATip.OPEN_BUGFIX)
            {
                tip = HATip.OPEN;
            }
            return (tip >= 0 && tip < tipNames.Length) ? tipNames[tip] : "NONE";
        }

        public static int GetTipByName(string name)
        {
            return Array.IndexOf(tipNames, name);
        }

        public static string GetLinkByValue(int link)
        {
            return (link >= 0 && link < linkNames.Length) ? linkNames[link] : "NONE";
        }

        public static int GetLinkByName(string name)
        {
            return Array.IndexOf(linkNames, name);
        }

        #endregion Tip and Link names

        #region Connection

        /// <summary>
        /// Opens this side on Program.Programmer, reads the configuration and calibration. The
        /// lockout is set when the aid found differs (product, tip, link or serial number) from the
        /// one the document held; the tables then follow the aid found. With detect false (a send)
        /// the fitting is also recalculated here for the aid found. On failure the document's
        /// configuration is kept.
        /// </summary>
        public OpenStatus OpenConnection(bool detect, out bool detectLockout)
        {
            haProduct oldProduct = product;
            int oldTip = tip, oldLink = link;
            string oldSerial = serialNumber, oldCalDate = calibrationDate;
            OpenStatus status = OpenStatus.OK;

            detectLockout = false;
            ZH.hearingAid[side] = this;
            try
            {
                handle = ZH.zOpen(side, unlockKey, Program.Programmer);
                ZH.zGetConfig(handle);
                ZH.zGetCalibration(handle, micSens, rcvrSens, retspl, couplerTable2CCto711);
            }
            catch (ZHEx.HearingAidNotDetectedException) { status = OpenStatus.NoAid; }
            catch (ZHEx.ProgrammerBoxException) { status = OpenStatus.ProgrammerBoxError; }
            catch (ZHEx.TimingException) { status = OpenStatus.TimingError; }
            catch (ZHEx.UnsupportedProductException) { status = OpenStatus.UnsupportedProduct; }
            catch (ZHEx.NoahLinkChannelException) { status = OpenStatus.NoahLinkChannelError; }
            catch (ZHEx.NoahLinkException) { status = OpenStatus.NoahLinkError; }
            catch (Exception) { status = OpenStatus.UnknownError; }

            if (status != OpenStatus.OK)
            {
                handle = -1;
                validConfig = false;
                product = oldProduct;
                tip = oldTip;
                link = oldLink;
                serialNumber = oldSerial;
                calibrationDate = oldCalDate;
                return status;
            }

            detectLockout = product != oldProduct || tip != oldTip || link != oldLink || serialNumber != oldSerial;
            if (detectLockout)
            {
                isAFCTrgCurrent = false;
                SetProductTables();
                if (!detect && oldProduct != ZH.NoProduct)
                {
                    Program.Doc.CalculateFittingData(side, Program.Doc.EvalFitRecalculation(oldProduct, product));
                }
            }
            return status;
        }

        /// <summary>
        /// Safe on an aid that was never opened.
        /// </summary>
        public void CloseConnection()
        {
            if (handle > 0)
            {
                try
                {
                    ZH.zClose(handle);
                }
                catch (Exception) { }
            }
            handle = -1;
        }

        #endregion Connection

        #region Data transfer

        /// <summary>
        /// Reads the chosen parts from the open aid; false when any read fails.
        /// </summary>
        public bool ReadDataFromHearingAid(bool audiogram, bool fitting, bool afc, bool map, int fitIndex)
        {
            try
            {
                if (audiogram)
                {
                    double[] levels = new double[16];
                    ZH.zGetAudiogram(handle, levels);
                    for (int i = 0; i < 16; i++)
                    {
                        ptaAudiogram[i] = (levels[i] <= NoAudiogramLevel) ? Int32.MinValue : (int)Math.Round(levels[i]);
                    }
                }
                if (fitting)
                {
                    ZH.zGetFitting(handle, fitData, fitIndex);
                }
                if (map)
                {
                    ZH.zGetFitMap(handle, fitMap);
                }
                if (afc)
                {
                    ZH.zGetAFC(handle, afcCoefficients[0], afcCoefficients[1], afcCoefficients[2]);
                    for (int path = 0; path < 3; path++)
                    {
                        afcTrainingResults[path] = PathEnergy(afcCoefficients[path]);
                    }
                    isAFCTrgCurrent = afcTrainingResults[0] > 0.0 && !IsDefaultAFC();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the chosen parts to the open aid; false when any write fails. A written fitting
        /// marks the session as holding data to save.
        /// </summary>
        public bool SendDataToHearingAid(bool audiogram, bool fitting, bool afc, bool map, int fitIndex)
        {
            try
            {
                if (audiogram)
                {
                    ZH.zSetAudiogram(handle, AudiogramLevels());
                }
                if (fitting)
                {
                    ZH.zSetFitting(handle, fitData, fitIndex, true);
                    Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;
                }
                if (map)
                {
                    ZH.zSetFitMap(handle, fitMap);
                }
                if (afc)
                {
                    ZH.zSetAFC(handle, afcCoefficients[0], afcCoefficients[1], afcCoefficients[2]);
                    if (IsDefaultAFC())
                    {
                        isAFCTrgCurrent = false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads back what SendDataToHearingAid wrote; false on any difference or failure.
        /// </summary>
        public bool VerifyHearingAidData(bool audiogram, bool fitting, bool afc, int fitIndex)
        {
            try
            {
                if (audiogram)
                {
                    double[] expected = AudiogramLevels();
                    double[] levels = new double[16];
                    ZH.zGetAudiogram(handle, levels);
                    for (int i = 0; i < 16; i++)
                    {
                        if (Math.Round(levels[i]) != Math.Round(expected[i]))
                        {
                            return false;
                        }
                    }
                }
                if (fitting)
                {
                    ZH.zVerifyFitting(handle, fitData, fitIndex);
                }
                if (afc)
                {
                    ZH.zVerifyAFC(handle, afcCoefficients[0], afcCoefficients[1], afcCoefficients[2]);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool GetDataLog()
        {
            try
            {
                ZH.zGetDataLog(handle, 0, dataLogPreset, dataLogAnfCgaWnr, dataLogBtv, dataLogSanity, dataLogFLevel,
                    dataLogRLevel, dataLogUsage, dataLogCharging, dataLogBootVoltage, dataLogRuntime);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool GetSettings()
        {
            try
            {
                ZH.zGetSettings(handle, settings);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one settings command (Mute, Unmute, enableTinnitusMasking ...); true when sent.
        /// </summary>
        public bool SetSettings(string cmd, double[] newSettings)
        {
            try
            {
                ZH.zSetSettings(handle, cmd, newSettings);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion Data transfer

        #region Configuration

        /// <summary>
        /// The user picked another product, link or tip: no device I/O, the tables follow the new
        /// configuration, the AFC paths start from its defaults (they belong to one product and
        /// tip) and the fitting is recalculated for it.
        /// </summary>
        public void ChangeConfig(haProduct p, int newLink, int newTip, bool adaptiveProcessing)
        {
            product = p;
            link = newLink;
            tip = newTip;
            isAFCTrgCurrent = false;
            SetProductTables();
            for (int path = 0; path < 3; path++)
            {
                defaultAFCCoefficients[path].CopyTo(afcCoefficients[path], 0);
            }
            if (p != ZH.NoProduct)
            {
                Program.Doc.CalculateFittingData(side, adaptiveProcessing);
            }
        }

        /// <summary>
        /// Takes the product's maximum gain, tip deltas and default AFC paths for the current tip.
        /// </summary>
        private void SetProductTables()
        {
            int bands = (product.defaultMaxGain == null) ? 0 : product.defaultMaxGain.Length;
            int[] delta = null;
            if (product.tipGainDeltaFromFoam != null && tip >= 0 && tip < product.tipGainDeltaFromFoam.Length)
            {
                delta = product.tipGainDeltaFromFoam[tip];
            }

            maxGain = new int[bands + 1];
            tipGainDeltaFromFoamTable = new int[bands + 1];
            for (int b = 0; b <= bands; b++)
            {
                int band = Math.Min(b, bands - 1);
                if (band < 0)
                {
                    break;
                }
                maxGain[b] = Math.Max(product.defaultMaxGain[band][0], product.defaultMaxGain[band][product.defaultMaxGain[band].Length - 1]);
                tipGainDeltaFromFoamTable[b] = (delta != null && band < delta.Length) ? delta[band] : 0;
            }

            for (int path = 0; path < 3; path++)
            {
                defaultAFCCoefficients[path] = new int[64];
                if (product.defaultAFC != null && product.defaultAFC.Length > 0 && product.defaultAFC[0].Length > 0)
                {
                    int[] source = product.defaultAFC[0][Math.Min(path, product.defaultAFC[0].Length - 1)];
                    Array.Copy(source, defaultAFCCoefficients[path], Math.Min(64, source.Length));
                }
            }
        }

        #endregion Configuration

        #region Helpers

        private double[] AudiogramLevels()
        {
            double[] levels = new double[16];
            for (int i = 0; i < 16; i++)
            {
                levels[i] = (ptaAudiogram[i] == Int32.MinValue) ? NoAudiogramLevel : ptaAudiogram[i];
            }
            return levels;
        }

        /// <summary>
        /// The rule of PRIBELIOView.TestAFCDefaultCoeffts: every front coefficient within 100
        /// counts of its default.
        /// </summary>
        private bool IsDefaultAFC()
        {
            for (int i = 0; i < Math.Min(product.numAFCCoeffts, 64); i++)
            {
                if (Math.Abs((long)afcCoefficients[0][i] - defaultAFCCoefficients[0][i]) > 100)
                {
                    return false;
                }
            }
            return true;
        }

        private static double PathEnergy(int[] path)
        {
            double energy = 0.0;
            foreach (int c in path)
            {
                double v = c / Math.Pow(2.0, 31.0);
                energy += v * v;
            }
            return energy;
        }

        #endregion Helpers
    }
}
