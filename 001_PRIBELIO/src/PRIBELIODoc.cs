using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SoundDesign.COMMIFNet;
using WeldeTec;

namespace PRIBELIO
{
    /// <summary>
    /// The document: customer and consultant, both hearing aids (0 left, 1 right) with their
    /// audiogram, fitting, AFC, data log and settings, the MedRx audiogram per ear, and the visit
    /// file (.pribelio) they are kept in.
    ///
    /// The visit file is text, one record per line, fields separated by commas; each line starts
    /// with a label. Format 6 (the only one written, see PackFile6):
    ///    0  LORMEVEX File Version:,6,EPI Version:,major.minor.build
    ///    1  ZCRM2 Data:,ID,First,Middle,Last,BirthDate,HCFirst,HCMiddle,HCLast,HCLicense,Gender
    ///    then pairs of lines "Label:,Left|Right,values": HA Config (product,link,tip,serial,
    ///    calibration date,chip,firmware), PTA Audiogram (16), MedRx AC/BC/UCL/MCL (11 levels, 11 types),
    ///    MedRx Speech, Fitting, Fitting Bands, Fitting Firmware;
    ///   22  Test Info:,HCFirst,HCMiddle,HCLast,HCLicense,AudiogramDate
    ///    then pairs of AFC, Data Log and Settings lines.
    /// Format 5 is format 6 without the gender. Format 4 has no version line (its ZCRM2 line is
    /// line 0), no MedRx Speech lines, and its Test Info on line 19. Format 3 starts with a
    /// "ZCRM Data:" line without middle names and keeps the side in the label ("Left HA:",
    /// "Left PTA:", "Left MedRx:" with the test date after the 11 levels and types, "Left
    /// Fitting:", "Left AFC:"). Levels without a value are empty fields.
    /// </summary>
    public class PRIBELIODoc
    {
        /// <summary>
        /// Customer ("sCustomer...") and hearing consultant ("sHC...") of the visit, and the file
        /// format version.
        /// </summary>
        public class FileData
        {
            public int version = 0;
            public string sCustomerID = "";
            public string sCustomerFirstName = "";
            public string sCustomerMiddleName = "";
            public string sCustomerLastName = "";
            public string sCustomerBirthDate = "";
            public string sCustomerGender = "NONE";
            public string sHCFirstName = "";
            public string sHCMiddleName = "";
            public string sHCLastName = "";
            public string sHCLicenseNumber = "";
            public string sAudiogramDate = "";
        }

        /// <summary>
        /// Audiometric record of one ear at the 11 MedRx frequencies (125 Hz to 8 kHz). A level
        /// without a value is Int32.MinValue; the types are "U" and "M" (unmasked, masked) with
        /// "N" added for no response.
        /// </summary>
        public class MedRxData
        {
            public int[] naAirConductionData_11s125 = NewLevels();
            public string[] saAirConductionDataType_11s125 = NewTypes();
            public int[] nBoneCondData_11inc125 = NewLevels();
            public string[] sBoneCondDataType_11inc125 = NewTypes();
            public int[] naUCL_ToneData_11inc125 = NewLevels();
            public string[] saUCL_ToneDataType_11inc125 = NewTypes();
            public int[] naMCL_ToneData_11inc125 = NewLevels();
            public string[] saMCL_ToneDataType_11inc125 = NewTypes();

            public string sDS_UnaidedLevel = "";
            public string sDS_UnaidedScorePercentCorrect = "";
            public string sDS_UnaidedNumberOfTotalWords = "";
            public string sDS_AidedLevel = "";
            public string sDS_AidedScorePercentCorrect = "";
            public string sDS_AidedNumberOfTotalWords = "";
            public string sBothDS_UnaidedLevel = "";
            public string sBothDS_UnaidedScorePercentCorrect = "";
            public string sBothDS_UnaidedNumberOfTotalWords = "";
            public string sBothDS_AidedLevel = "";
            public string sBothDS_AidedScorePercentCorrect = "";
            public string sBothDS_AidedNumberOfTotalWords = "";
            public string sMCL = "";
            public string sUCL = "";
            public string sSRT_Level = "";
            public string sSRT_ScorePercentCorrect = "";
            public string sSRT_NumberOfTotalWords = "";

            private static int[] NewLevels()
            {
                return Enumerable.Repeat(Int32.MinValue, 11).ToArray();
            }

            private static string[] NewTypes()
            {
                return Enumerable.Repeat("", 11).ToArray();
            }
        }

        /// <summary>
        /// The 16 audiogram and calibration frequencies of the aids (Hz).
        /// </summary>
        public static readonly double[] ptaFreqs = { 250, 300, 400, 500, 630, 750, 1000, 1250, 1500, 2000, 2500, 3000, 4000, 5000, 6000, 8000 };

        /// <summary>
        /// The 11 MedRx audiogram frequencies (Hz).
        /// </summary>
        public static readonly double[] medRxFreqs = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        private const int MaxPoints = 256;
        private const int MaxChannels = 32;
        private static readonly string[] sideNames = { "Left", "Right" };
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public FileData fileData = new FileData();
        public List<string> fileLines = new List<string>();
        public HearingAid[] hearingAid = new HearingAid[2];
        public HearingAidModel[] hearingAidModel = new HearingAidModel[2];
        public MedRxData[] medRx = new MedRxData[2];
        public License appLicense;
        public DataTable NoahSessionData;

        public string m_szPribelioErrorCaption = Program.AppName + " - File Error";
        public string m_sValtarenAudiogramDataPath = AppConst.VALTAREN_AUDIOGRAM_DATA_PATH;
        // Plot symbol size in percent of the chart width
        public double m_plotSymbolSize = 1.0;

        // AFC analysis per side (see PRIBELIOView.CalculateGainMarginAndFigureOfMerit)
        public double[] m_trainingFigOfMerit = new double[2];
        public double[,] m_GainMarginFreq = new double[2, MaxPoints];
        public double[,] m_GainMarginMag = new double[2, MaxPoints];
        public double[,] m_MaxGainInterpolatedFreq = new double[2, MaxPoints];
        public double[,] m_MaxGainInterpolatedMag = new double[2, MaxPoints];
        public double m_Merits_Out_Ave;
        public double m_Merits_Out_Max;
        public int[,] m_nOutputDynamicRange = new int[2, MaxChannels];
        // Largest stable gain (dB) per fitting band from the AFC gain margin; +infinity when unknown
        public double[,] m_SafeGainAtThreshold = new double[2, MaxChannels];

        private bool[] m_bAFCDone = new bool[2];
        // Sides whose fitting the parsed file holds
        private bool[] fittingRead = new bool[2];

        public PRIBELIODoc()
        {
            appLicense = new License();
            NoahSessionData = new DataTable();
            foreach (string column in new string[] { "Date", "Time", "Module", "Description", "User", "SessionID" })
            {
                NoahSessionData.Columns.Add(column, typeof(string));
            }
            NoahSessionData.Columns.Add("ActionID", typeof(int));
            NoahSessionData.Columns.Add("ActionGroup", typeof(string));
            NoahSessionData.Columns.Add("JournalText", typeof(string));
            LoadDefaults();
        }

        #region Defaults

        /// <summary>
        /// An empty visit: no customer, no product on either side, no audiogram.
        /// </summary>
        public void LoadDefaults()
        {
            fileData = new FileData();
            fileLines.Clear();
            for (int side = 0; side < 2; side++)
            {
                hearingAid[side] = new HearingAid(ZH.NoProduct, side);
                hearingAidModel[side] = new HearingAidModel(hearingAid[side]);
                SetHearingAidDefaults(side, false, true);
                SetMedrxDataDefaults(side);
            }
        }

        /// <summary>
        /// Resets one side after its aid or product changed: unmuted, default AFC paths with no
        /// training, empty analysis, data log and settings. keepData keeps AFC, data log and
        /// settings; adaptiveProcessing starts the fitting afresh (it is recalculated for the new
        /// configuration).
        /// </summary>
        public void SetHearingAidDefaults(int side, bool keepData, bool adaptiveProcessing)
        {
            HearingAid ha = hearingAid[side];
            ha.isMuted = false;
            if (adaptiveProcessing)
            {
                ha.fitData = new ValtarenFitting.FitData();
            }
            for (int i = 0; i < MaxChannels; i++)
            {
                m_SafeGainAtThreshold[side, i] = double.PositiveInfinity;
            }
            if (keepData)
            {
                return;
            }

            for (int path = 0; path < 3; path++)
            {
                Array.Copy(ha.defaultAFCCoefficients[path], ha.afcCoefficients[path], Math.Min(ha.defaultAFCCoefficients[path].Length, ha.afcCoefficients[path].Length));
            }
            Array.Clear(ha.afcTrainingResults, 0, ha.afcTrainingResults.Length);
            ha.isAFCTrgCurrent = false;
            ClearAFCDone(side);
            m_trainingFigOfMerit[side] = 0.0;
            for (int i = 0; i < MaxPoints; i++)
            {
                m_GainMarginFreq[side, i] = m_GainMarginMag[side, i] = m_MaxGainInterpolatedFreq[side, i] = m_MaxGainInterpolatedMag[side, i] = 0.0;
            }
            ClearDataLog(side);
            ClearSettings(side);
        }

        public void SetMedrxDataDefaults(int side)
        {
            medRx[side] = new MedRxData();
        }

        public void ClearAFCDone(int side)
        {
            m_bAFCDone[side] = false;
        }

        public void SetAFCDone(int side)
        {
            m_bAFCDone[side] = true;
        }

        public bool bIsAFCDone(int side)
        {
            return m_bAFCDone[side];
        }

        public void ClearDataLog(int side)
        {
            foreach (double[] values in DataLogArrays(hearingAid[side]))
            {
                Array.Clear(values, 0, values.Length);
            }
        }

        public void ClearSettings(int side)
        {
            Array.Clear(hearingAid[side].settings, 0, hearingAid[side].settings.Length);
        }

        #endregion Defaults

        #region Fitting

        /// <summary>
        /// True when the fitting has to be prescribed anew for the new product: another chip, or
        /// another number of fitting bands or channels. Otherwise the fitting carries over.
        /// </summary>
        public bool EvalFitRecalculation(haProduct oldProduct, haProduct newProduct)
        {
            BandToChannelMap oldMap = oldProduct.bandToChannelMapping, newMap = newProduct.bandToChannelMapping;
            return oldProduct.hwChip != newProduct.hwChip ||
                oldProduct.numChannelsForFitting != newProduct.numChannelsForFitting ||
                (oldMap == null) != (newMap == null) ||
                (oldMap != null && (oldMap.numBands != newMap.numBands || oldMap.numChannels != newMap.numChannels));
        }

        /// <summary>
        /// Fits one side for its product and tip. With adaptiveProcessing (or a fitting that does
        /// not match the product's bands) the fitting is prescribed from the audiogram; otherwise
        /// the present fitting is kept and only brought within the product's limits. The firmware
        /// values follow either way.
        /// </summary>
        public void CalculateFittingData(int side, bool adaptiveProcessing)
        {
            HearingAid ha = hearingAid[side];
            haProduct product = ha.Product;
            if (product == ZH.NoProduct || product.bandToChannelMapping == null)
            {
                return;
            }

            ValtarenFitting.FitData fit = ha.fitData;
            // Without the Default ICL Threshold preference the threshold the fitting holds is kept.
            fit.useAdjustedICLThreshold = !Preferences.Current.DefaultICLThreshold;
            if (adaptiveProcessing || product.bandToChannelMapping.numBands != fit.numBands)
            {
                ZH.zCalculateProductSpecificFitting(ha, HearingLoss(side), fit);
            }
            else
            {
                ValtarenFitting.AdjustFittingFromBandsToChannels(ha, fit);
                ValtarenFitting.Compute_OSPL50_90(fit, ha.chipType);
                ValtarenFitting.ICLThreshCalc(fit.FW_OSPL90, ha.link == 1, fit, ha.tip, ha.chipType);
            }
            ComputeFirmware(ha);
            hearingAidModel[side].Update(ha);
        }

        /// <summary>
        /// The hearing loss of one ear for the prescription: the MedRx air conduction thresholds
        /// with a response, else the aid's audiogram, else no loss; with the Use BC for Rx
        /// preference, the MedRx bone conduction thresholds with a response too.
        /// </summary>
        private ValtarenFitting.HLData HearingLoss(int side)
        {
            List<double> freqs = new List<double>(), levels = new List<double>();
            MedRxData m = medRx[side];
            for (int i = 0; i < medRxFreqs.Length; i++)
            {
                if (m.naAirConductionData_11s125[i] != Int32.MinValue && !(m.saAirConductionDataType_11s125[i] ?? "").Contains("N"))
                {
                    freqs.Add(medRxFreqs[i]);
                    levels.Add(m.naAirConductionData_11s125[i]);
                }
            }
            if (freqs.Count == 0)
            {
                int[] pta = hearingAid[side].ptaAudiogram;
                for (int i = 0; i < ptaFreqs.Length && i < pta.Length; i++)
                {
                    if (pta[i] != Int32.MinValue)
                    {
                        freqs.Add(ptaFreqs[i]);
                        levels.Add(pta[i]);
                    }
                }
            }
            ValtarenFitting.HLData loss = (freqs.Count == 0) ? new ValtarenFitting.HLData() : new ValtarenFitting.HLData(freqs.ToArray(), levels.ToArray());
            if (Preferences.Current.UseBCforRx)
            {
                int[] bc = m.nBoneCondData_11inc125;
                int[] heard = Enumerable.Range(0, medRxFreqs.Length).Where(i => bc[i] != Int32.MinValue && !(m.sBoneCondDataType_11inc125[i] ?? "").Contains("N")).ToArray();
                loss.BCFreqs = heard.Select(i => medRxFreqs[i]).ToArray();
                loss.BC = heard.Select(i => (double)bc[i]).ToArray();
            }
            return loss;
        }

        private static void ComputeFirmware(HearingAid ha)
        {
            ValtarenFitting.Compute_FW_Fit(ha.fitData, ha.Product.numChannelsForFitting, ha.tip, ha.chipType);
        }

        /// <summary>
        /// Takes the MedRx air conduction thresholds of one ear from the audiogram read from the
        /// aid, at the frequencies both have (the aid has no 125 Hz point). Points without a value
        /// are cleared.
        /// </summary>
        public void CalcMedRxAudiogram(int side)
        {
            MedRxData m = medRx[side];
            int[] pta = hearingAid[side].ptaAudiogram;
            for (int i = 0; i < medRxFreqs.Length; i++)
            {
                int index = Array.IndexOf(ptaFreqs, medRxFreqs[i]);
                int level = (index < 0 || index >= pta.Length) ? Int32.MinValue : pta[index];
                m.naAirConductionData_11s125[i] = level;
                m.saAirConductionDataType_11s125[i] = (level == Int32.MinValue) ? "" : "U";
            }
            fileData.sAudiogramDate = DateTime.Now.ToString("d");
        }

        /// <summary>
        /// Sets the output at the knee (ORT, dB SPL) of one fitting channel (channel n is fitting
        /// band n) through its gain. With limit the gain stays within 0 and the product's maximum
        /// gain for the tip, and below the feedback-safe gain once the AFC analysis gave one. Only
        /// one fitting (row 0) is held.
        /// </summary>
        public void SetORT(int side, int channel, int value, int row, bool limit)
        {
            HearingAid ha = hearingAid[side];
            ValtarenFitting.FitData fit = ha.fitData;
            if (row != 0 || channel < 0 || channel >= fit.numBands || ha.Product == ZH.NoProduct)
            {
                return;
            }

            double gain = fit.Gain[channel] + (value - (int)ha.ort[row][channel]);
            if (limit)
            {
                if (channel < ha.maxGain.Length && channel < ha.tipGainDeltaFromFoamTable.Length && ha.maxGain.Length > 1)
                {
                    gain = Math.Min(gain, ha.maxGain[channel] - ha.tipGainDeltaFromFoamTable[channel]);
                }
                gain = Math.Max(0.0, Math.Min(gain, m_SafeGainAtThreshold[side, channel]));
            }
            fit.Gain[channel] = gain;
            ComputeFirmware(ha);
        }

        /// <summary>
        /// Moves the compression kneepoint (IRT, dB SPL) of one fitting band by delta along its
        /// compression slope, up to its IST: the outputs above the knee stay, and the gain at the
        /// knee changes by the move times 1/CR - 1.
        /// </summary>
        public void SetIRT(int side, int channel, int delta)
        {
            HearingAid ha = hearingAid[side];
            ValtarenFitting.FitData fit = ha.fitData;
            if (channel < 0 || channel >= fit.numBands || ha.Product == ZH.NoProduct)
            {
                return;
            }
            double move = Math.Min(delta, fit.IST[channel] - fit.IRT[channel]);
            fit.IRT[channel] += move;
            fit.Gain[channel] += move * (1 / fit.CompRatio[channel] - 1);
            ComputeFirmware(ha);
        }

        /// <summary>
        /// The largest stable gain of each fitting band: the AFC gain margin at the band's
        /// frequency (PRIBELIOView.CalculateGainMarginAndFigureOfMerit fills it).
        /// </summary>
        public void CalculateSafeGainAtThreshold(int side)
        {
            ValtarenFitting.FitData fit = hearingAid[side].fitData;
            for (int band = 0; band < MaxChannels; band++)
            {
                m_SafeGainAtThreshold[side, band] = double.PositiveInfinity;
                if (band >= fit.numBands || m_GainMarginFreq[side, MaxPoints - 1] <= 0.0)
                {
                    continue;
                }
                double f = fit.Freqs[band];
                int i = 1;
                while (i < MaxPoints - 1 && m_GainMarginFreq[side, i] < f)
                {
                    i++;
                }
                m_SafeGainAtThreshold[side, band] = InterpolateLinear(m_GainMarginFreq[side, i - 1], m_GainMarginMag[side, i - 1],
                    m_GainMarginFreq[side, i], m_GainMarginMag[side, i], f);
            }
        }

        /// <summary>
        /// The value at x on the line through (x1, y1) and (x2, y2); y1 when x1 equals x2.
        /// </summary>
        public double InterpolateLinear(double x1, double y1, double x2, double y2, double x)
        {
            if (x2 == x1)
            {
                return y1;
            }
            return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }

        #endregion Fitting

        #region Helpers

        /// <summary>
        /// Copies the public fields named (all when fieldNames is null) from source to dest.
        /// </summary>
        public void ClassCopy(object dest, object source, string[] fieldNames)
        {
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (fieldNames == null || fieldNames.Contains(field.Name))
                {
                    field.SetValue(dest, field.GetValue(source));
                }
            }
        }

        /// <summary>
        /// True when the central store folder can be reached.
        /// </summary>
        public bool TestCentralStoreDataDirectory()
        {
            try
            {
                return Directory.Exists(m_sValtarenAudiogramDataPath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static double[][] DataLogArrays(HearingAid ha)
        {
            return new double[][] { ha.dataLogPreset, ha.dataLogAnfCgaWnr, ha.dataLogBtv, ha.dataLogSanity, ha.dataLogFLevel,
                ha.dataLogRLevel, ha.dataLogUsage, ha.dataLogCharging, ha.dataLogBootVoltage, ha.dataLogRuntime };
        }

        private static double[][] FitBandArrays(ValtarenFitting.FitData fit)
        {
            return new double[][] { fit.IRT, fit.IST, fit.Gain, fit.CompRatio, fit.ExpRatio };
        }

        private static double[][] FitFirmwareArrays(ValtarenFitting.FitData fit)
        {
            return new double[][] { fit.FW_IRT, fit.FW_IST, fit.FW_ORT, fit.FW_CompRatioRecip, fit.FW_ExpRatio, fit.FW_EQ, fit.FW_OSPL50, fit.FW_OSPL90 };
        }

        #endregion Helpers

        #region File Pack

        /// <summary>
        /// Rebuilds fileLines in format 6 from the document.
        /// </summary>
        public void PackFile6()
        {
            fileLines.Clear();
            fileLines.Add(Line("LORMEVEX File Version:", "6", "EPI Version:", typeof(PRIBELIODoc).Assembly.GetName().Version.ToString(3)));
            fileLines.Add(Line("ZCRM2 Data:", fileData.sCustomerID, fileData.sCustomerFirstName, fileData.sCustomerMiddleName,
                fileData.sCustomerLastName, fileData.sCustomerBirthDate, fileData.sHCFirstName, fileData.sHCMiddleName,
                fileData.sHCLastName, fileData.sHCLicenseNumber, fileData.sCustomerGender));
            PackSides("HA Config:", side =>
            {
                HearingAid ha = hearingAid[side];
                return new string[] { ha.Product.description, Text(ha.link), Text(ha.tip), ha.serialNumber, ha.calibrationDate, ha.chipType.ToString(), ha.Product.fwVersion.ToString() };
            });
            PackSides("PTA Audiogram:", side => Levels(hearingAid[side].ptaAudiogram));
            PackSides("MedRx AC:", side => Levels(medRx[side].naAirConductionData_11s125).Concat(medRx[side].saAirConductionDataType_11s125));
            PackSides("MedRx BC:", side => Levels(medRx[side].nBoneCondData_11inc125).Concat(medRx[side].sBoneCondDataType_11inc125));
            PackSides("MedRx UCL:", side => Levels(medRx[side].naUCL_ToneData_11inc125).Concat(medRx[side].saUCL_ToneDataType_11inc125));
            PackSides("MedRx MCL:", side => Levels(medRx[side].naMCL_ToneData_11inc125).Concat(medRx[side].saMCL_ToneDataType_11inc125));
            PackSides("MedRx Speech:", side => SpeechFields().Select(f => (string)f.GetValue(medRx[side])));
            PackSides("Fitting:", side =>
            {
                ValtarenFitting.FitData fit = hearingAid[side].fitData;
                return new string[] { Text(fit.numBands), Text(fit.hlLevel), Text(fit.ICLThreshold), Text(fit.adjustedICLThreshold), fit.useAdjustedICLThreshold.ToString() };
            });
            PackSides("Fitting Bands:", side =>
            {
                ValtarenFitting.FitData fit = hearingAid[side].fitData;
                return fit.Freqs.Take(fit.numBands + 1).Concat(FitBandArrays(fit).SelectMany(a => a.Take(fit.numBands))).Select(Text);
            });
            PackSides("Fitting Firmware:", side => FitFirmwareArrays(hearingAid[side].fitData).SelectMany(a => a).Select(Text));
            fileLines.Add(Line("Test Info:", fileData.sHCFirstName, fileData.sHCMiddleName, fileData.sHCLastName, fileData.sHCLicenseNumber, fileData.sAudiogramDate));
            PackSides("AFC:", side =>
            {
                HearingAid ha = hearingAid[side];
                return new string[] { bIsAFCDone(side).ToString(), ha.isAFCTrgCurrent.ToString(), Text(m_trainingFigOfMerit[side]) }
                    .Concat(ha.afcTrainingResults.Select(Text)).Concat(ha.afcCoefficients.SelectMany(a => a).Select(Text));
            });
            PackSides("Data Log:", side => DataLogArrays(hearingAid[side]).SelectMany(a => a).Select(Text));
            PackSides("Settings:", side => hearingAid[side].settings.Select(Text));
        }

        private void PackSides(string label, Func<int, IEnumerable<string>> values)
        {
            for (int side = 0; side < 2; side++)
            {
                fileLines.Add(Line(new string[] { label, sideNames[side] }.Concat(values(side)).ToArray()));
            }
        }

        private static string Line(params string[] fields)
        {
            return string.Join(",", fields.Select(f => (f ?? "").Replace(",", "")));
        }

        private static IEnumerable<string> Levels(int[] levels)
        {
            return levels.Select(l => (l == Int32.MinValue) ? "" : Text(l));
        }

        private static string Text(int value)
        {
            return value.ToString(inv);
        }

        private static string Text(double value)
        {
            return value.ToString("R", inv);
        }

        private static readonly string[] speechFieldNames = { "sDS_UnaidedLevel", "sDS_UnaidedScorePercentCorrect", "sDS_UnaidedNumberOfTotalWords",
            "sDS_AidedLevel", "sDS_AidedScorePercentCorrect", "sDS_AidedNumberOfTotalWords", "sBothDS_UnaidedLevel",
            "sBothDS_UnaidedScorePercentCorrect", "sBothDS_UnaidedNumberOfTotalWords", "sBothDS_AidedLevel", "sBothDS_AidedScorePercentCorrect",
            "sBothDS_AidedNumberOfTotalWords", "sMCL", "sUCL", "sSRT_Level", "sSRT_ScorePercentCorrect", "sSRT_NumberOfTotalWords" };

        private static FieldInfo[] SpeechFields()
        {
            return speechFieldNames.Select(name => typeof(MedRxData).GetField(name)).ToArray();
        }

        #endregion File Pack

        #region File Parse

        /// <summary>
        /// Fills the customer and consultant from a ZCRM line: format 3 has no middle names, the
        /// later ones have them, and format 6 adds the gender. Missing fields are empty.
        /// </summary>
        public void ParseZCRMData(string[] tokens, int version)
        {
            Func<int, string> t = i => (i < tokens.Length) ? tokens[i].Trim() : "";
            fileData.sCustomerID = t(1);
            fileData.sCustomerFirstName = t(2);
            if (version <= 3)
            {
                fileData.sCustomerMiddleName = "";
                fileData.sCustomerLastName = t(3);
                fileData.sCustomerBirthDate = t(4);
                fileData.sHCFirstName = t(5);
                fileData.sHCMiddleName = "";
                fileData.sHCLastName = t(6);
                fileData.sHCLicenseNumber = t(7);
                return;
            }
            fileData.sCustomerMiddleName = t(3);
            fileData.sCustomerLastName = t(4);
            fileData.sCustomerBirthDate = t(5);
            fileData.sHCFirstName = t(6);
            fileData.sHCMiddleName = t(7);
            fileData.sHCLastName = t(8);
            fileData.sHCLicenseNumber = t(9);
            if (version >= 6 && t(10) != "")
            {
                fileData.sCustomerGender = t(10);
            }
        }

        public bool ParseFile3()
        {
            return Parse(3, () =>
            {
                ParseZCRMData(fileLines[0].Split(','), 3);
                foreach (string line in fileLines.Skip(1))
                {
                    string[] tokens = line.Split(',');
                    int side = Array.IndexOf(sideNames, tokens[0].Split(' ')[0]);
                    if (side < 0)
                    {
                        continue;
                    }
                    string[] values = tokens.Skip(1).ToArray();
                    switch (tokens[0].Substring(sideNames[side].Length).Trim())
                    {
                        case "HA:":
                            ParseConfig(side, values);
                            break;
                        case "PTA:":
                            ParseLevels(values, 0, hearingAid[side].ptaAudiogram);
                            break;
                        case "MedRx:":
                            ParseLevels(values, 0, medRx[side].naAirConductionData_11s125);
                            ParseTypes(values, 11, medRx[side].saAirConductionDataType_11s125);
                            // Each ear has its test date; the later one is the visit's.
                            DateTime date, kept;
                            if (values.Length > 22 && DateTime.TryParse(values[22], out date) &&
                                !(DateTime.TryParse(fileData.sAudiogramDate, out kept) && kept > date))
                            {
                                fileData.sAudiogramDate = values[22];
                            }
                            break;
                        case "Fitting:":
                            fittingRead[side] = true;
                            ValtarenFitting.FitData fit = hearingAid[side].fitData;
                            fit.numBands = Int(values[0]);
                            ParseBands(fit, values.Skip(1).ToArray());
                            if (hearingAid[side].Product != ZH.NoProduct)
                            {
                                ComputeFirmware(hearingAid[side]);
                            }
                            break;
                        case "AFC:":
                            ParseDoubles(values, 0, hearingAid[side].afcCoefficients, true);
                            break;
                    }
                }
            });
        }

        public bool ParseFile4()
        {
            return Parse(4, () => ParseLabelledLines(0, 4));
        }

        public bool ParseFile5()
        {
            return Parse(5, () => ParseLabelledLines(1, 5));
        }

        public bool ParseFile6()
        {
            return Parse(6, () => ParseLabelledLines(1, 6));
        }

        /// <summary>
        /// Clears the document, keeping the lines and the licence, and runs one parser. A side
        /// with a product but no fitting in the file is fitted from its audiogram. A parser error
        /// is kept in Program.parseException and thrown on.
        /// </summary>
        private bool Parse(int version, Action parser)
        {
            try
            {
                List<string> lines = new List<string>(fileLines);
                LoadDefaults();
                fileLines.AddRange(lines);
                fileData.version = version;
                fittingRead = new bool[2];
                parser();
                for (int side = 0; side < 2; side++)
                {
                    if (!fittingRead[side])
                    {
                        CalculateFittingData(side, true);
                    }
                    hearingAidModel[side] = new HearingAidModel(hearingAid[side]);
                }
                return true;
            }
            catch (Exception ex)
            {
                Program.parseException = ex;
                throw;
            }
        }

        /// <summary>
        /// Formats 4 to 6: the ZCRM2 line, then "Label:,Left|Right,values" lines in any order,
        /// and the Test Info line.
        /// </summary>
        private void ParseLabelledLines(int zcrmLine, int version)
        {
            ParseZCRMData(fileLines[zcrmLine].Split(','), version);
            foreach (string line in fileLines.Skip(zcrmLine + 1))
            {
                string[] tokens = line.Split(',');
                if (tokens[0] == "Test Info:")
                {
                    fileData.sAudiogramDate = (tokens.Length > 5) ? tokens[5] : "";
                    continue;
                }
                int side = (tokens.Length > 1) ? Array.IndexOf(sideNames, tokens[1]) : -1;
                if (side < 0)
                {
                    continue;
                }
                string[] values = tokens.Skip(2).ToArray();
                HearingAid ha = hearingAid[side];
                MedRxData m = medRx[side];
                switch (tokens[0])
                {
                    case "HA Config:":
                        ParseConfig(side, values);
                        break;
                    case "PTA Audiogram:":
                        ParseLevels(values, 0, ha.ptaAudiogram);
                        break;
                    case "MedRx AC:":
                        ParseLevels(values, 0, m.naAirConductionData_11s125);
                        ParseTypes(values, 11, m.saAirConductionDataType_11s125);
                        break;
                    case "MedRx BC:":
                        ParseLevels(values, 0, m.nBoneCondData_11inc125);
                        ParseTypes(values, 11, m.sBoneCondDataType_11inc125);
                        break;
                    case "MedRx UCL:":
                        ParseLevels(values, 0, m.naUCL_ToneData_11inc125);
                        ParseTypes(values, 11, m.saUCL_ToneDataType_11inc125);
                        break;
                    case "MedRx MCL:":
                        ParseLevels(values, 0, m.naMCL_ToneData_11inc125);
                        ParseTypes(values, 11, m.saMCL_ToneDataType_11inc125);
                        break;
                    case "MedRx Speech:":
                        FieldInfo[] fields = SpeechFields();
                        for (int i = 0; i < fields.Length && i < values.Length; i++)
                        {
                            fields[i].SetValue(m, values[i]);
                        }
                        break;
                    case "Fitting:":
                        fittingRead[side] = true;
                        ha.fitData.numBands = Int(values[0]);
                        ha.fitData.hlLevel = Int(values[1]);
                        ha.fitData.ICLThreshold = Double(values[2]);
                        ha.fitData.adjustedICLThreshold = Double(values[3]);
                        ha.fitData.useAdjustedICLThreshold = bool.Parse(values[4]);
                        break;
                    case "Fitting Bands:":
                        ParseBands(ha.fitData, values);
                        break;
                    case "Fitting Firmware:":
                        ParseDoubles(values, 0, FitFirmwareArrays(ha.fitData), false);
                        break;
                    case "AFC:":
                        if (bool.Parse(values[0]))
                        {
                            SetAFCDone(side);
                        }
                        ha.isAFCTrgCurrent = bool.Parse(values[1]);
                        m_trainingFigOfMerit[side] = Double(values[2]);
                        int next = ParseDoubles(values, 3, new double[][] { ha.afcTrainingResults }, false);
                        ParseDoubles(values, next, ha.afcCoefficients, true);
                        break;
                    case "Data Log:":
                        ParseDoubles(values, 0, DataLogArrays(ha), false);
                        break;
                    case "Settings:":
                        ParseDoubles(values, 0, new double[][] { ha.settings }, false);
                        break;
                }
            }
        }

        /// <summary>
        /// product, link, tip, serial number[, calibration date[, chip[, firmware]]]. The aid takes
        /// the product's tables for the link and tip; the firmware picks among a product's
        /// versions; a product not in the list is no product.
        /// </summary>
        private void ParseConfig(int side, string[] values)
        {
            haProduct product = Program.ProductList.Find(p => p.description == values[0] && values.Length > 6 && p.fwVersion.ToString() == values[6]) ??
                Program.ProductList.Find(p => p.description == values[0]) ?? ZH.NoProduct;
            HearingAid ha = new HearingAid(ZH.NoProduct, side);
            hearingAid[side] = ha;
            ha.ChangeConfig(product, Int(values[1]), Int(values[2]), true);
            ha.serialNumber = values[3];
            if (values.Length > 4)
            {
                ha.calibrationDate = values[4];
            }
            if (values.Length > 5)
            {
                ha.chipType = (ChipType)Enum.Parse(typeof(ChipType), values[5]);
            }
            SetHearingAidDefaults(side, false, false);
        }

        /// <summary>
        /// numBands + 1 band frequencies (the last closes the top band), then numBands values each
        /// of IRT, IST, Gain, CompRatio and ExpRatio.
        /// </summary>
        private static void ParseBands(ValtarenFitting.FitData fit, string[] values)
        {
            int n = fit.numBands;
            Array.Clear(fit.Freqs, 0, fit.Freqs.Length);
            for (int b = 0; b <= n; b++)
            {
                fit.Freqs[b] = Double(values[b]);
            }
            double[][] arrays = FitBandArrays(fit);
            for (int a = 0; a < arrays.Length; a++)
            {
                for (int b = 0; b < n; b++)
                {
                    arrays[a][b] = Double(values[n + 1 + a * n + b]);
                }
            }
        }

        private static void ParseLevels(string[] values, int start, int[] levels)
        {
            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = (values[start + i] == "") ? Int32.MinValue : Int(values[start + i]);
            }
        }

        private static void ParseTypes(string[] values, int start, string[] types)
        {
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = values[start + i];
            }
        }

        /// <summary>
        /// Fills the arrays one after the other from values[start]; returns the next index.
        /// </summary>
        private static int ParseDoubles(string[] values, int start, Array[] arrays, bool integers)
        {
            int next = start;
            foreach (Array array in arrays)
            {
                for (int i = 0; i < array.Length; i++, next++)
                {
                    if (integers)
                    {
                        array.SetValue(Int(values[next]), i);
                    }
                    else
                    {
                        array.SetValue(Double(values[next]), i);
                    }
                }
            }
            return next;
        }

        private static int Int(string s)
        {
            return int.Parse(s, NumberStyles.Integer, inv);
        }

        private static double Double(string s)
        {
            return double.Parse(s, NumberStyles.Float, inv);
        }

        #endregion File Parse
    }
}
