/*
 * Drives one hearing aid per ear through a table of named commands held in wolCmdDB, which the
 * static constructor fills before any other member runs. Public helpers fill a 128-entry double
 * array and call WolCommand, which picks the command record whose firmware list contains the
 * connected part's version and passes it to ExecuteCmd. ExecuteCmd turns each value into a 20-bit
 * fixed-point word by its section format, packs the words after a preamble, sends them over SDA,
 * I2C or a combined write-and-read path, then unpacks the reply, checks the preamble status and
 * the complemented ack word, and converts the reply back to doubles. The per-ear entry in
 * ZH.hearingAid (validConfig, product, tip, link, I2CMode) is read and written throughout, and
 * many operations call WolGetConfig first because product flags, channel counts and the firmware
 * version decide which layout is used. Writes that must persist are followed by EEPROM save
 * commands, and resets and reboots are followed by fixed sleeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SoundDesign.COMMIFNet;
using static WeldeTec.ZHEx;

namespace WeldeTec
{
    /// <summary>
    /// Every member is static. The only state kept in the class is the wolCmdDB table; device state
    /// lives in the per-ear ZH.hearingAid entries that these methods read and update.
    /// </summary>
    class Wolverine
    {
        #region I2C Electric Styx operation

        /// <summary>
        /// Convenience overload that supplies two 128-entry scratch arrays (16 * 8) and discards
        /// the pcif_mode reply.
        /// </summary>
        internal static void WolPCIFMode(EarType ear)
        {
            double[] dout = new double[16 * 8];
            double[] din = new double[16 * 8];

            WolPCIFMode(ear, dout, din);
        }

        /// <summary>
        /// Moves the ear's link to I2C framing. The single command byte goes out over I2C first,
        /// and only then is the record's pcif_mode transaction run, which by that point already
        /// uses I2C packing inside ExecuteCmd.
        /// </summary>
        internal static void WolPCIFMode(EarType ear, double[] data_out, double[] data_in)
        {
            try
            {
                byte[] reset = { W.PCIF_I2C_CMD_VAL };
                // The length argument 1 matches the one-byte reset array.
                ZH.ZHComm.WriteI2C(ear, reset, 1);

                // Set before ExecuteCmd because ExecuteCmd reads I2CMode to choose the preamble,
                // packing and transport; with the flag still false the pcif_mode command would be
                // framed for SDA.
                ZH.hearingAid[(int)ear].I2CMode = true;

                //For now, skip reading back the tag; Assume that we were able
                //to switch to I2C mode if no exception was thrown above.
                List<cmdRecord> cmdSpecList = wolCmdDB.FindAll(cR => cR.command == "pcif_mode");
                // wolCmdDB holds one pcif_mode record, so index 0 is that record. The
                // firmware-version matching in WolCommand is not used here because WolCommand
                // routes the name "pcif_mode" straight back to this method.
                cmdRecord command = cmdSpecList[0];

                // The reply is a single I2CMode word decoded as an integer into data_in[0].
                ExecuteCmd(ear, command, data_out, data_in);
            }
            catch
            {
                // Any failure here (the byte write, the lookup or the transaction) returns the ear
                // to SDA framing, and the exception is swallowed, so callers learn of the failure
                // only from the I2CMode flag.
                ZH.hearingAid[(int)ear].I2CMode = false;
            }

        }

        /// <summary>
        /// Sends a soft-reset preamble directly over SDA, outside the command table. ExecuteCmd
        /// calls this after a bad preamble or a bad ack, so in I2C mode the exception below becomes
        /// the inner exception of those errors.
        /// </summary>
        public static void WolHardwareReboot(EarType ear)
        {
            if(ZH.hearingAid[(int)ear].I2CMode)
            {
                throw new Exception("Hardware Reboot unsupported in I2C Mode");
            }

            int preamble,pagesize;
            // 2 * 16 + 70 gives 102 words of room; only the first word is filled.
            int[] message = new int[2 * 16 + 70];
            byte[] outBuf = new byte[512];

            // One payload word means 20 bits, so AssemblePreamble picks the smallest page:
            // pagesize 256.
            AssemblePreamble(W.PA_DIR_WRITE, W.PA_DEST_HW, 1, W.PREAMBLE_CMD_SOFT_RESET, out preamble, out pagesize);

            int indx = 0;
            // The only payload word is the value 2. Unlike ExecuteCmd there is no ack word in
            // front and no reply is read back.
            message[indx++] = 2;

            PackOutputBuffer(preamble, message, indx, outBuf);

            // Write-only transaction; the device is expected to restart, so nothing is read.
            ZH.ZHComm.WriteSDA(ear, outBuf, 24, pagesize + 24);
            // Blocks for six seconds while the part restarts, the same wait WolCommand uses after
            // a "reboot" command.
            Thread.Sleep(6000);
        }

        #endregion I2C Electric Styx operation

        #region Retrieve Configuration

        /// <summary>
        /// Fills four caller arrays of at least 16 entries: microphone sensitivity and receiver HL
        /// max come from the device, while the receiver table row and the coupler table are
        /// constants chosen here.
        /// </summary>
        internal static void WolGetCalibration(EarType ear, double[] micSens, double[] rcvrCal, double[] retspl, double[] couplerTable2CCto711)
        {
            int index;
            double[] data_out = new double[16 * 8], data_in = new double[16 * 8];
            // Two 16-entry rows; the row is picked below by the ear's link value.
            double[][] rcvrPRETable = new double[][]
                {
                    new double[] {14.29, 12.64, 10.49, 5.45, 2.1, 1.05, -0.39, 2.03, 1.41, 4.09, 2.97, -2.09, 0.55, 0.75, -1.76, 0.56}, //Rev1.0
                    new double[] {14.5334, 12.9402, 10.6979, 5.3911, 2.1704, 1.1598, -0.2308, 2.2504, 1.7016, 3.6084, 2.542, -2.0899, 1.5486, -0.4472, -2.6636, 2.8541} //Rev1.3
                };
            double[] coupler2CCto711LinearTable = new double[]
                {
                    5.7171, 5.7384, 5.7642, 5.7837, 5.8446, 6.038, 7.4863, 9.2076,
                    9.9809, 10.7929, 11.7541, 12.8392, 14.4132, 16.2161, 17.9372, 19.3001
                };

            // WolGetConfig sets link, which selects the table row; without a valid configuration
            // link could still hold its initial value.
            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                WolGetConfig(ear);
            }

            WolCommand(ear, "get_cal_mic", data_out, data_in);
            // get_cal_mic answers 16 Q8 words, already converted to doubles by ExecuteCmd.
            Array.Copy(data_in, 0, micSens, 0, 16);

            WolCommand(ear, "get_cal_rcvr_hlmax", data_out, data_in);
            // get_cal_rcvr_hlmax also answers 16 Q8 words; data_in is reused and overwritten by
            // each call.
            Array.Copy(data_in, 0, rcvrCal, 0, 16);

            // A link of -1 falls back to row 0; WolGetConfig sets link to 0 or 1, which indexes
            // row 0 or row 1 directly.
            index = ZH.hearingAid[(int)ear].link == -1 ? 0 : ZH.hearingAid[(int)ear].link;
            rcvrPRETable[index].CopyTo(retspl, 0);

            // The coupler table is copied unchanged; no device data is involved.
            coupler2CCto711LinearTable.CopyTo(couplerTable2CCto711, 0);
        }

        /// <summary>
        /// Reads get_ha_config and turns it into the ear's product, serial number, side,
        /// calibration date, tip, link and chip ID, then marks the configuration valid. Indices 2,
        /// 3 and 5 hold FW_Version, HW_Version and Tip in every registered get_ha_config layout;
        /// indices 7 to 9 are HW_Features_BitMap and ChipID in the layouts registered for 3550 and
        /// later.
        /// </summary>
        internal static void WolGetConfig(EarType ear)
        {
            int sn, hw_version, fw_version, featureBitMap;
            double[] data_out = new double[16 * 8], data_in = new double[16 * 8];

            // When validConfig is false, WolCommand sends this twice: once with a default firmware
            // version and again with the record matching the version the part reported, so data_in
            // ends up in the layout for the connected firmware.
            WolCommand(ear, "get_ha_config", data_out, data_in);
            hw_version = (int)data_in[3];
            fw_version = (int)data_in[2];
            featureBitMap = (int)data_in[7];
            // WolGetProduct throws UnsupportedProductException for an unknown
            // hardware/firmware/bitmap combination; nothing below then runs and validConfig keeps
            // its earlier value.
            WolGetProduct(ear, hw_version, fw_version, featureBitMap);

            // The bad-serial flags returned in sn are not used here; bin2str_sn still stores the
            // decoded string and side.
            bin2str_sn(ear, data_in, out sn);
            bin2str_caldate(ear, data_in[4]);
            // Tip is taken raw first because bit 4 of it may carry the link setting, split off
            // below.
            ZH.hearingAid[(int)ear].tip = (int)data_in[5];

            //These values are always changed to match the actual tip configuration.
            //They are just used to keep track of whether or not stubs are installed.
            if (ZH.hearingAid[(int)ear].tip == 3)
                ZH.hearingAid[(int)ear].tip = 0;


            // Joins two 20-bit words into a 40-bit ID. The masks drop the sign extension
            // ExecuteCmd applied: words 0x00001 and 0x00002 give (1 << 20) | 2 = 0x100002, and a
            // word read as -1 contributes 0xFFFFF.
            ZH.hearingAid[(int)ear].chipID = ((ulong)(uint)((int)data_in[8] & 0xFFFFF) << 20) | (uint)((int)data_in[9] & 0xFFFFF);
            // WolSetConfig adds link << 4 to the tip it writes, so bit value 16 means link 1. A
            // stored tip of 17 becomes tip 1 with link 1.
            if ((ZH.hearingAid[(int)ear].tip & 16) == 16)
            {
                ZH.hearingAid[(int)ear].tip = ZH.hearingAid[(int)ear].tip & 0xF;
                ZH.hearingAid[(int)ear].link = 1;
            }
            else if (ZH.hearingAid[(int)ear].product.isPower)
            {
                // Power products get link 1 even without the tip bit, matching WolSetConfig, which
                // never encodes the link for them.
                ZH.hearingAid[(int)ear].link = 1;
            }
            else
            {
                ZH.hearingAid[(int)ear].link = 0;
            }

            // Set last, so an exception earlier in this method leaves the configuration marked
            // invalid (or at its previous state).
            ZH.hearingAid[(int)ear].validConfig = true;

        }

        #endregion Retrieve configuration

        #region Write Configuration

        /// <summary>
        /// Writes whichever configuration parts are given: hwver above 0, tip 0 to 2, a non-empty
        /// serial with side 0 or 1, and a non-empty calibration date; other values skip that part
        /// silently. When none throws, it finishes with a reset and a sleep of one or six seconds.
        /// </summary>
        internal static void WolSetConfig(EarType ear, int hwver, int link, int tip, int side, string sn, string cal)
        {
            double[] data_out = new double[16 * 8], data_in = new double[16 * 8];

            if (hwver > 0)
            {
                // The hardware version is written before the product lookup, so a rejected version
                // has already reached the device when the exception below is raised.
                data_out[0] = hwver;
                WolCommand(ear, "set_hw_version", data_out, data_in);
                //make sure we are set
                //if we know the product code, set the feature bits
                List<haProduct> productlist = null;

                // The product list depends on the calling program; for any other program
                // productlist stays null, Find throws, and the catch below reports it as an
                // unsupported product.
                if (ZH.callingProgram == ZHPrograms.Styx)
                    productlist = Products.ProductList;
                else if (ZH.callingProgram == ZHPrograms.Shellac)
                    productlist = Products.PRIBELIO_ProductList;
                else if (ZH.callingProgram == ZHPrograms.Wind)
                    productlist = Products.PT_ProductList;
                else if(ZH.callingProgram == ZHPrograms.Renledex)
                    productlist = Products.RENLEDEX_ProductList;
                try
                {
                    // Matches on hardware version only; the firmware version is not part of this
                    // lookup.
                    haProduct myprod = productlist.Find( prod => prod.hwVersion == (uint)hwver);
                    //invalid code, so error
                    if (myprod == null)
                        throw new UnsupportedProductException("The hardware version specified is not supported.");
                    //if 0, then don't change it
                    if (myprod.featuresBitMap != 0)
                    {
                        // A zero bitmap in the product entry means the device's feature bits are
                        // left as they are.
                        data_out[0] = myprod.featuresBitMap;
                        WolCommand(ear, "set_features_bit_map", data_out, data_in);
                    }
                }
                catch
                {
                    // Any exception in the block, including the null list or the not-found case,
                    // surfaces as the same UnsupportedProductException.
                    throw new UnsupportedProductException("The hardware version specified is not supported.");
                }
                // Refreshes product, tip and link from the device so the tip, serial and reset
                // steps below use the flags of the newly written hardware version.
                WolGetConfig(ear);
            }

            // Only tips 0, 1 and 2 are written; anything else leaves the stored tip unchanged.
            if (tip >= 0 && tip <= 2)
            {
                if (link != 0 && !ZH.hearingAid[(int)ear].product.isPower)
                {
                    // The link rides in bit 4 of the tip word: link 1 with tip 2 writes 2 + 16 =
                    // 18, which WolGetConfig later splits back into tip 2 and link 1.
                    tip += (link << 4);
                }
                else if (ZH.hearingAid[(int)ear].product.isOpenFitBugPresent)
                {
                    // For products flagged with the open-fit issue, the coefficient rewrite runs
                    // before the tip is stored, and that helper may itself write tip 1 and reset
                    // the device.
                    ChangeTipTypeForOpenFitBug(ear, tip);

                    //Set tip to dummy value so we make the call to set it correctly
                    //if we assume there are no stubs
                    if (tip == 0)
                        tip = 3;
                }
                // The tip word is sent as an integer; set_tip returns one word, which is ignored.
                data_out[0] = tip;
                WolCommand(ear, "set_tip", data_out, data_in);
            }

            if (!String.IsNullOrEmpty(sn))
            {
                // Side selects bit 0 of both serial words in str2bin_sn; values other than 0 and 1
                // skip the serial write without an error.
                if (side == 0 || side == 1)
                {
                    //make sure we have the most up to date serial number and required properties (like inverted bits)
                    WolGetConfig(ear);
                    // str2bin_sn throws ArgumentException unless the string has exactly six
                    // letters or digits, and it reads the product's serNumBits_9_19_Inverted flag
                    // refreshed just above.
                    str2bin_sn(ear, sn, side, data_out);
                    WolCommand(ear, "set_serial", data_out, data_in);
                }
            }

            if (!String.IsNullOrEmpty(cal))
            {
                // str2bin_caldate expects "day/month/year" separated by '/'; a missing part or
                // non-numeric text throws from the split or Convert.ToInt32.
                str2bin_caldate(cal, data_out);
                WolCommand(ear, "set_caldate", data_out, data_in);
            }

            // A reset is sent even when no part above was written.
            WolCommand(ear, "reset", data_out, data_in);
            // Products that support reset get a one-second wait; all others wait six seconds.
            if (ZH.hearingAid[(int)ear].product.isResetSupported)
            {
                Thread.Sleep(1000);
                return;
            }

            Thread.Sleep(6000);

        }

        /// <summary>
        /// Rewrites a 32-word coefficient block in DSP memory for open-fit tips, choosing one of
        /// two tables by the selected tip, and persists it with the calibration data. Tips other
        /// than 0 and 1 return without touching the device.
        /// </summary>
        private static void ChangeTipTypeForOpenFitBug(EarType ear, int selectedTip)
        {
            //Only change the way we fit to account for bug on SILK, SILK+ and ZION with OF Tips
            if (selectedTip != 0 && selectedTip != 1)
                return;

            // haInfo holds the ear's record as it was before this call, so the reset decision
            // below uses the tip and link already stored.
            HearingAid haInfo = ZH.hearingAid[(int)ear];
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            // Table used when tip 1 is selected; its 32 values are written unchanged as integer
            // words.
            double[] ufilterOFTipCoeffsPCFitting = new double[]
            {
                28494, 28521, 28540, 28542, 28549, 28591, 28935, 29407, 29660,
                30029, 30629, 31542, 32530, 31169, 30871, 30424, 4608, 5632,
                6400, 8192, 8448, 9472, 11520, 11520, 12032,
                13568, 14848, 13824, 11776, 12288, 10496, 4352
            };

            // Table used when tip 0 is selected; it has the same length, so the same write covers
            // both cases.
            double[] ufilterOFTipCoeffsNoFitting = new double[]
            {
                20437, 21226, 22462, 23478, 24580, 25336, 26619, 27809, 28926, 30767,
                31688, 32396, 33036, 31250, 30619, 30125, 1044480, 1045248, 1047296, 512,
                2304, 3840, 6400, 7936, 9728, 12288, 13056, 12544, 10496, 10240, 9472, 4352
            };

            int[] PCIF_LOW = new int[] { 0x00000, 0x00000 };
            int[] PCIFDDT_LOW = new int[] { 0x00000, 0x00000 };
            int[] PCIF_UNLOCK = new int[] { 0x00000, 0x00000 };

            // A reset is needed for tip 1, and for tip 0 unless the part already holds tip 1 with
            // link 0. Example: selected 0 while stored tip is 2 gives true; selected 0 with stored
            // tip 1 and link 0 gives false.
            bool needToResetForOFSet = (selectedTip == 1) || (selectedTip == 0 && (haInfo.tip != 1 || haInfo.link != 0));

            if (needToResetForOFSet)
            {
                //Change to OF tip requires reset
                dout[0] = 1;
                // Writes tip 1 first; the reset that follows makes the part start with that tip
                // before the coefficients are replaced.
                WolCommand(ear, "set_tip", dout, din);

                WolCommand(ear, "reset", dout, din);

                // One-second pause so the part has restarted before the memory write below.
                Thread.Sleep(1000);
            }

            double[] filterOFTipCoeffs = selectedTip == 0 ? ufilterOFTipCoeffsNoFitting : ufilterOFTipCoeffsPCFitting;

            // The unlock command takes two integer words, copied from the first two entries of
            // PCIF_UNLOCK.
            Array.Copy(PCIF_UNLOCK, dout, 2);
            WolCommand(ear, "pcif_unlock", dout, din);
            // Linear write of all 32 coefficients to bank 1, address 0x463: WolMDSPMem sends 0x463
            // + (1 << 16) = 0x10463 followed by the 32 values, 33 words in all.
            WolMDSPMem(ear, "write", new int[] { 1 }, new int[] { 0x463 }, filterOFTipCoeffs.Length, 1, 0, filterOFTipCoeffs);
            // Saves the calibration area so the new coefficients survive the next restart.
            WolCommand(ear, "eeprom_save_all_cal", dout, din);

            // A second unlock with different words is sent only for the Shellac and Styx programs;
            // any other program returns here with the first unlock as the last state sent.
            if(ZH.callingProgram == ZHPrograms.Shellac)
            {
                Array.Copy(PCIFDDT_LOW, dout, 2);
            }
            else if (ZH.callingProgram == ZHPrograms.Styx)
            {
                Array.Copy(PCIF_LOW, dout, 2);                
            }
            else
            {
                return;
            }
            
            WolCommand(ear, "pcif_unlock", dout, din);
        }

        #endregion Write Configuration

        #region Fit 

        /// <summary>
        /// Returns 16 audiogram values. Products with 32 fitting channels use get_fit_Audiogram;
        /// others take the audiogram tail of the 10-channel get_fit_SPL reply for fit 0.
        /// </summary>
        internal static void WolGetAudiogram(EarType ear, double[] audiogram)
        {
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            //Needed to determine the product's magic numbers (num channels for fitting)
            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                WolGetConfig(ear);
            }

            // numChannelsForFitting comes from the product set by WolGetConfig, which is why the
            // configuration is checked first.
            if (ZH.hearingAid[(int)ear].product.numChannelsForFitting == 32)
            {
                dout[0] = 0;
                // get_fit_Audiogram has no data sections to send, so dout[0] is not transmitted;
                // the reply is 16 Q8 values.
                WolCommand(ear, "get_fit_Audiogram", dout, din);
                Array.Copy(din, 0, audiogram, 0, 16);
            }
            else
            {
                dout[0] = 0;
                WolCommand(ear, "get_fit_SPL", dout, din);
                // In the 10-channel get_fit_SPL layout the slots are timestamp 0-1, IRT 2-11, IST
                // 12-21, ORT 22-31, EQ 32-41, ratios 42-61, ICL 62, TDFB 63-72, so the audiogram
                // starts at 73.
                Array.Copy(din, 73, audiogram, 0, 16);
            }


        }

        /// <summary>
        /// Writes a 16-value audiogram and saves the fit area. set_fit_Aud starts with a timestamp
        /// that ExecuteCmd fills itself without consuming data_out, so audiogram[0..15] map
        /// straight to the 16 Q8 words; the array must fit in the 128-entry buffer.
        /// </summary>
        internal static void WolSetAudiogram(EarType ear, double[] audiogram)
        {

            double[] dout = new double[16 * 8], din = new double[16 * 8];

            audiogram.CopyTo(dout, 0);

            WolCommand(ear, "set_fit_Aud", dout, din);
            // Without this save the new audiogram is held only until the next restart.
            WolCommand(ear, "eeprom_save_all_fit", dout, din);

        }

        /// <summary>
        /// Reads fit number fitIndex into fitData, then lets Compute_FW_Fit_Inv derive the
        /// remaining parameters from the raw device values, the product channel count and the tip.
        /// </summary>
        internal static void WolGetFitting(EarType ear, ValtarenFitting.FitData fitData, int fitIndex)
        {
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                WolGetConfig(ear);
            }

            //Depends on the specific products magic numbers
            if (ZH.hearingAid[(int)ear].product.numChannelsForFitting == 32)
            {
                // fitIndex is the one integer the get_fit_SPL records send.
                dout[0] = fitIndex;
                WolCommand(ear, "get_fit_SPL", dout, din);

                // In the 32-channel layout the reply is timestamp 0-1, IRT 2-33, IST 34-65 and ORT
                // 66-97.
                Array.Copy(din, 2, fitData.FW_IRT, 0, 32);
                Array.Copy(din, 34, fitData.FW_IST, 0, 32);
                Array.Copy(din, 66, fitData.FW_ORT, 0, 32);

                dout[0] = fitIndex;
                // The ratio reply has 32 reciprocal compression ratios at 0-31, 32 expansion
                // ratios at 32-63 and the ICL threshold at 64.
                WolCommand(ear, "get_fit_Ratio", dout, din);
                Array.Copy(din, 0, fitData.FW_CompRatioRecip, 0, 32);
                Array.Copy(din, 32, fitData.FW_ExpRatio, 0, 32);

                fitData.ICLThreshold = din[64];
                // Both threshold fields start from the device value; WolSetFitting later chooses
                // between them with useAdjustedICLThreshold.
                fitData.adjustedICLThreshold = din[64];
            }
            else
            {
                //Get the fit at the specified index and copy the fit parameters
                //into their respective slots
                dout[0] = fitIndex;
                WolCommand(ear, "get_fit_SPL", dout, din);

                // The 10-channel layout is read at fixed offsets: IRT at 2, IST at 12, ORT at 22
                // and reciprocal compression ratios at 42.
                Array.Copy(din, 2, fitData.FW_IRT, 0, 10);
                Array.Copy(din, 2 + 10, fitData.FW_IST, 0, 10);
                Array.Copy(din, 2 + 20, fitData.FW_ORT, 0, 10);
                Array.Copy(din, 2 + 40, fitData.FW_CompRatioRecip, 0, 10);
                //Pure Tone Channels need to have their EQ values Log-Transformed
                for (int i = 0, j = 32; i < 10; i++, j++)
                {
                    // The device keeps EQ in log2 units; multiplying by 20 * log10(2) (about
                    // 6.0206) gives dB, so a raw 1.5 becomes about 9.03 dB.
                    fitData.FW_EQ[i] = 20.0 * Math.Log10(2) * din[j];
                }
                fitData.ICLThreshold = din[2 + 60];
                // The ICL threshold sits at slot 62 of the 10-channel reply.
                fitData.adjustedICLThreshold = din[2 + 60];
            }
            //Compute/Adjust the fit parameters.
            ValtarenFitting.Compute_FW_Fit_Inv(fitData, ZH.hearingAid[(int)ear].product.numChannelsForFitting, ZH.hearingAid[(int)ear].tip, ChipType.Wolverine);
        }

        /// <summary>
        /// Computes firmware fit values from fitData and writes them to fit slot fitIndex with one
        /// or more set_fit messages, optionally saving the fit area afterwards. Each message is a
        /// series of tagged blocks; ExecuteCmd sends dout[0..1], inserts a timestamp, then sends
        /// dout[2..96] followed by a terminator word, so a message holds at most 97 entries.
        /// </summary>
        internal static void WolSetFitting(EarType ear, ValtarenFitting.FitData fitData, int fitIndex, bool writeEEPROM)
        {
            int numChannels;
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                WolGetConfig(ear);
            }

            // The returned count bounds the per-channel loops below; Compute_FW_Fit also fills the
            // FW_* arrays that are sent.
            numChannels = ValtarenFitting.Compute_FW_Fit(fitData,
                                        ZH.hearingAid[(int)ear].product.numChannelsForFitting,
                                        ZH.hearingAid[(int)ear].tip,
                                        ChipType.Wolverine);
            // The threshold computation depends on link 1 and the tip, and fills the ICL values
            // sent in the last block.
            ValtarenFitting.ICLThreshCalc(fitData.FW_OSPL90, (ZH.hearingAid[(int)ear].link == 1), fitData, ZH.hearingAid[(int)ear].tip, ChipType.Wolverine);

            // Starts from zeros so unused slots after the closing value go out as 0.
            Array.Clear(dout, 0, 16 * 8);
            int tmp, tmpP1;

            if (ZH.hearingAid[(int)ear].product.numChannelsForFitting == 32)
            {
                // First message: tag 0 (IRT), fitIndex, the IRT values, tag 1 (IST), the IST
                // values and -12; with 32 channels that is 2 + 32 + 1 + 32 + 1 = 68 entries.
                int indx = 0;
                dout[indx++] = 0; //irt
                dout[indx++] = fitIndex;
                for (int i = 0; i < numChannels; i++)
                {
                    // Values are converted to Q8 here and sent as plain integers, because set_fit
                    // declares F_INT: 60.5 becomes 60.5 * 256 = 15488. The second output (used
                    // only for timestamps) is ignored.
                    DoubleToFixed(fitData.FW_IRT[i], c.F_Q8, out tmp, out tmpP1);
                    dout[indx] = tmp;
                    indx++;
                }

                dout[indx++] = 1; //ist
                for (int i = 0; i < numChannels; i++)
                {
                    DoubleToFixed(fitData.FW_IST[i], c.F_Q8, out tmp, out tmpP1);
                    dout[indx] = tmp;
                    indx++;
                }

                // The closing value follows the last block of each message.
                dout[indx++] = -12;

                WolCommand(ear, "set_fit", dout, din);
                // Clears the first message so none of its values trail the shorter blocks of the
                // next message.
                Array.Clear(dout, 0, 16 * 8);

                int indx2 = 0;
                // Second message: tag 2 (ORT) with fitIndex, then tag 4 (reciprocal compression
                // ratio) and -12, again 68 entries for 32 channels.
                dout[indx2++] = 2; //ort
                dout[indx2++] = fitIndex;
                for (int i = 0; i < numChannels; i++)
                {
                    DoubleToFixed(fitData.FW_ORT[i], c.F_Q8, out tmp, out tmpP1);
                    dout[indx2] = tmp;
                    indx2++;
                }

                dout[indx2++] = 4; //comp ratio
                for (int i = 0; i < numChannels; i++)
                {
                    // Ratios use Q16: a reciprocal ratio of 0.5 becomes 32768.
                    DoubleToFixed(fitData.FW_CompRatioRecip[i], c.F_Q16, out tmp, out tmpP1);
                    dout[indx2] = tmp;
                    indx2++;
                }

                dout[indx2++] = -12;

                WolCommand(ear, "set_fit", dout, din);
                Array.Clear(dout, 0, 16 * 8);

                int indx3 = 0;
                // Third message: tag 5 (expansion ratio), fitIndex, the ratios, then tag 6 with
                // one ICL word.
                dout[indx3++] = 5; //expansion ratio
                dout[indx3++] = fitIndex;
                for (int i = 0; i < numChannels; i++)
                {
                    DoubleToFixed(fitData.FW_ExpRatio[i], c.F_Q16, out tmp, out tmpP1);
                    dout[indx3] = tmp;
                    indx3++;
                }

                dout[indx3++] = 6; //icl threshold
                // useAdjustedICLThreshold picks which threshold field goes to the device;
                // WolVerifyFitting compares against the same choice.
                if (fitData.useAdjustedICLThreshold)
                {
                    DoubleToFixed(fitData.adjustedICLThreshold, c.F_Q8, out tmp, out tmpP1);
                }
                else
                {
                    DoubleToFixed(fitData.ICLThreshold, c.F_Q8, out tmp, out tmpP1);
                }
                dout[indx3++] = tmp;
                // The value 16 follows the ICL word before the closing -12, labelled by its own
                // comment as the band count.
                dout[indx3++] = 16; //num bands
                dout[indx3++] = -12;

                WolCommand(ear, "set_fit", dout, din);
            }
            else
            {
                // Single message for 10-channel products with fixed slots: 0-1 tag and fitIndex,
                // 2-11 IRT, 12 tag 1, 13-22 IST, 23 tag 2, 24-33 ORT, 34 tag 3, 35-44 EQ, 45 tag
                // 4, 46-55 ratios, 56 tag 6, 57 ICL, 58 = 16, 59 = -12. With fewer channels the
                // unused slots inside a block stay 0.
                int index = 0;

                //Send IRT, IST, ORT, EQ, CompRatio and ICL
                dout[index++] = 0;
                dout[index++] = fitIndex;
                for (int i = 0; i < numChannels; ++i)
                {
                    DoubleToFixed(fitData.FW_IRT[i], c.F_Q8, out tmp, out tmpP1);
                    dout[index++] = tmp;
                }

                // Index is reset to a fixed slot rather than continued, which keeps each block at
                // its place whatever numChannels is.
                index = 12;
                dout[index++] = 1;
                for (int i = 0; i < numChannels; ++i)
                {
                    DoubleToFixed(fitData.FW_IST[i], c.F_Q8, out tmp, out tmpP1);
                    dout[index++] = tmp;
                }

                index = 12 + 11;
                dout[index++] = 2;
                for(int i = 0; i < numChannels; ++i)
                {
                    DoubleToFixed(fitData.FW_ORT[i], c.F_Q8, out tmp, out tmpP1);
                    dout[index++] = tmp;
                }

                index = 12 + 11 + 11;
                dout[index++] = 3;
                // EQ always fills all 10 slots, independent of numChannels.
                for (int i = 0; i < 10; ++i)
                {
                    // dB are converted back to log2 units and then to Q12: 6.0206 dB becomes 1.0,
                    // sent as 4096.
                    DoubleToFixed((fitData.FW_EQ[i] / 20.0) / Math.Log10(2), c.F_Q12, out tmp, out tmpP1);
                    dout[index++] = tmp;
                }

                index = 12 + 11 + 11 + 11;
                dout[index++] = 4;
                for (int i = 0; i < numChannels; ++i)
                {
                    DoubleToFixed(fitData.FW_CompRatioRecip[i], c.F_Q16, out tmp, out tmpP1);
                    dout[index++] = tmp;
                }

                index = 12 + 11 + 11 + 11 + 11;
                dout[index++] = 6;
                if (fitData.useAdjustedICLThreshold)
                {
                    DoubleToFixed(fitData.adjustedICLThreshold, c.F_Q8, out tmp, out tmpP1);
                }
                else
                {
                    DoubleToFixed(fitData.ICLThreshold, c.F_Q8, out tmp, out tmpP1);
                }
                dout[index++] = tmp;

                // 12 + 11 * 4 + 2 = 58, the slot right after the ICL word.
                index = 12 + 11 + 11 + 11 + 11 + 2;
                dout[index++] = 16;
                dout[index++] = -12;
                WolCommand(ear, "set_fit", dout, din);
            }

            // When writeEEPROM is false the new fit is active only until the next restart.
            if (writeEEPROM)
                WolCommand(ear, "eeprom_save_all_fit", dout, din);

            return;
        }

        /// <summary>
        /// Recomputes the firmware fit from fitData the same way WolSetFitting does, reads fit slot
        /// fitIndex back and throws ERR_VERIFY_FAILED at the first value that does not match.
        /// </summary>
        static internal void WolVerifyFitting(EarType ear, ValtarenFitting.FitData fitData, int fitIndex)
        {
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                WolGetConfig(ear);
            }

            // Recomputing fills fitData's FW_* arrays and ICL values with exactly what
            // WolSetFitting would have sent, so the comparisons below use the same numbers.
            int numChannels = ValtarenFitting.Compute_FW_Fit(fitData,
                                        ZH.hearingAid[(int)ear].product.numChannelsForFitting,
                                        ZH.hearingAid[(int)ear].tip,
                                        ChipType.Wolverine);
            ValtarenFitting.ICLThreshCalc(fitData.FW_OSPL90, (ZH.hearingAid[(int)ear].link == 1), fitData, ZH.hearingAid[(int)ear].tip, ChipType.Wolverine);

            // Set before the branch; both branches set it again before their read.
            dout[0] = fitIndex;

            if (ZH.hearingAid[(int)ear].product.numChannelsForFitting == 32)
            {
                int tmp, tmpP1;
                double rnd;

                dout[0] = fitIndex;
                WolCommand(ear, "get_fit_SPL", dout, din);

                // j runs from 2, so IRT is compared at 2-33, IST at 34-65 and ORT at 66-97 of the
                // 32-channel reply, each compared exactly against the Q8-decoded value.
                for (int i = 0, j = 2; i < 32; i++, j++)
                {

                    if (fitData.FW_IRT[i] != din[j])
                        throw new Exception("ERR_VERIFY_FAILED: The IRT values could not be verified");
                    if (fitData.FW_IST[i] != din[j + 32])
                        throw new Exception("ERR_VERIFY_FAILED: The IST values could not be verified");
                    if (fitData.FW_ORT[i] != din[j + 64])
                        throw new Exception("ERR_VERIFY_FAILED: The ORT values could not be verified");
                }

                dout[0] = fitIndex;
                WolCommand(ear, "get_fit_Ratio", dout, din);

                for (int i = 0, j = 0; i < 32; i++, j++)
                {
                    // Ratios were truncated to Q16 when written, so the expected value goes
                    // through the same round trip: 0.3 becomes 19660 and then 0.299987..., which
                    // is what the device returns.
                    DoubleToFixed(fitData.FW_CompRatioRecip[i], c.F_Q16, out tmp, out tmpP1);
                    FixedToDouble(tmp, c.F_Q16, out rnd);
                    if (rnd != din[j])
                        throw new Exception("ERR_VERIFY_FAILED: The Compression Ratio values could not be verified");

                    DoubleToFixed(fitData.FW_ExpRatio[i], c.F_Q16, out tmp, out tmpP1);
                    FixedToDouble(tmp, c.F_Q16, out rnd);
                    if (rnd != din[j + 32])
                        throw new Exception("ERR_VERIFY_FAILED: The Expansion Ratio values could not be verified");
                }

                // The ICL value compared is the one WolSetFitting sent, chosen by the same flag,
                // read at slot 64 of the ratio reply.
                if (fitData.useAdjustedICLThreshold)
                {
                    if (fitData.adjustedICLThreshold != din[64])
                        throw new Exception("ERR_VERIFY_FAILED: The ICL Threshold value could not be verified");
                }
                else
                {
                    if (fitData.ICLThreshold != din[64])
                        throw new Exception("ERR_VERIFY_FAILED: The ICL Threshold value could not be verified");
                }
            }
            else
            {
                int tmp, tmpP1;
                double rnd;

                dout[0] = fitIndex;
                WolCommand(ear, "get_fit_SPL", dout, din);

                // All 10 slots are visited because EQ is checked for every slot, while IRT, IST,
                // ORT and ratio checks are limited to the active channels.
                for (int i = 0, j = 2; i < 10; i++, j++)
                { 
                    // Channels past numChannels were written as 0 and are not compared.
                    if(i < numChannels)
                    {
                        if (fitData.FW_IRT[i] != din[j])
                            throw new Exception("ERR_VERIFY_FAILED: The IRT values could not be verified");
                        if (fitData.FW_IST[i] != din[j + 10])
                            throw new Exception("ERR_VERIFY_FAILED: The IST values could not be verified");
                        // Offsets +10, +20 and +40 from j land on IST at 12, ORT at 22 and ratios
                        // at 42 in the 10-channel reply.
                        if (fitData.FW_ORT[i] != din[j + 20])
                            throw new Exception("ERR_VERIFY_FAILED: The ORT values could not be verified");

                        DoubleToFixed(fitData.FW_CompRatioRecip[i], c.F_Q16, out tmp, out tmpP1);
                        FixedToDouble(tmp, c.F_Q16, out rnd);
                        if (rnd != din[j + 40])
                            throw new Exception("ERR_VERIFY_FAILED: The Compression Ratio values could not be verified");
                    }
                    
                    // EQ goes through the same dB-to-log2 and Q12 round trip as in WolSetFitting;
                    // j + 30 lands on the EQ slots 32-41.
                    DoubleToFixed((fitData.FW_EQ[i] / 20.0) / Math.Log10(2), c.F_Q12, out tmp, out tmpP1);
                    FixedToDouble(tmp, c.F_Q12, out rnd);
                    if (rnd != din[j + 30])
                        throw new Exception("ERR_VERIFY_FAILED: The EQ values could not be verified");
                }

                // Slot 62 holds the ICL threshold in the 10-channel reply.
                if (fitData.useAdjustedICLThreshold)
                {
                    if (fitData.adjustedICLThreshold != din[62])
                        throw new Exception("ERR_VERIFY_FAILED: The ICL Threshold value could not be verified");
                }
                else
                {
                    if (fitData.ICLThreshold != din[62])
                        throw new Exception("ERR_VERIFY_FAILED: The ICL Threshold value could not be verified");
                }
            }
        }
        #endregion Fit

        #region Fit Map

        /// <summary>
        /// Reads the six fit-map integers; fitMap needs room for at least 6 entries.
        /// </summary>
        static internal void WolGetFitMap(EarType ear, double[] fitMap)
        {
            double[] dout = new double[16 * 8], din = new double[16 * 8];
            WolCommand(ear, "get_fit_map", dout, din);
            Array.Copy(din, 0, fitMap, 0, 6);
        }

        /// <summary>
        /// Writes six fit-map integers and saves the fit area. The leading timestamp of set_fit_map
        /// is filled by ExecuteCmd without using data_out, so fitMap[0..5] are the six words sent.
        /// </summary>
        static internal void WolSetFitMap(EarType ear, double[] fitMap)
        {
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            fitMap.CopyTo(dout, 0);

            WolCommand(ear, "set_fit_map", dout, din);
            WolCommand(ear, "eeprom_save_all_fit", dout, din);
            return;
        }

        #endregion Fit Map

        #region AFC

        /// <summary>
        /// Reads the omni and directional coefficient sets, each 64 values, into caller int arrays;
        /// a null array skips that set. Values are scaled by 2^31, so a raw Q19 word of 3 (3 /
        /// 524288) comes back as 12288, i.e. the raw word shifted left by 12.
        /// </summary>
        internal static void WolGetAFC(EarType ear, int[] front, int[] rear, int[] both)
        {
            int i;
            double[] dout = new double[16 * 8], din = new double[16 * 8];
            double dpow = Math.Pow(2, 31);

            if (front != null)
            {
                //Note: Time Stamp not needed in this context
                WolCommand(ear, "get_gc_omni", dout, din);
                // Only the 64 coefficients are used; the timestamp and sum that follow them in the
                // reply are ignored.
                for (i = 0; i < 64; i++)
                {
                    front[i] = (int)(din[i] * dpow);
                }
            }

            if (rear != null)
            {
                // No command is sent for the rear set; a non-null array is just zeroed.
                Array.Clear(rear, 0, 64);
            }

            if (both != null)
            {
                //Note: Time Stamp not needed in this context
                WolCommand(ear, "get_gc_dir", dout, din);

                for (i = 0; i < 64; i++)
                {
                    both[i] = (int)(din[i] * dpow);
                }
            }

        }

        /// <summary>
        /// Writes the omni and directional sets from caller ints and saves them; rear is not used.
        /// Dividing by 2^31 and then converting to Q19 in ExecuteCmd truncates to value / 4096, so
        /// 12300 is stored as 3 and reads back as 12288.
        /// </summary>
        internal static void WolSetAFC(EarType ear, int[] front, int[] rear, int[] both)
        {
            int i;
            double[] dout = new double[16 * 8], din = new double[16 * 8];
            double dpow = Math.Pow(2, 31);

            if (front != null)
            {
                //Note: Time Stamp not needed in this context
                for (i = 0; i < 64; i++)
                {
                    // The timestamp section of set_gc_omni is filled by ExecuteCmd and does not
                    // take a data_out entry, so only dout[0..63] are needed.
                    dout[i] = front[i] / dpow;
                }
                WolCommand(ear, "set_gc_omni", dout, din);
            }

            if (both != null)
            {
                for (i = 0; i < 64; i++)
                {
                    dout[i] = both[i] / dpow;
                }
                WolCommand(ear, "set_gc_dir", dout, din);
            }

            // The save runs even when both arrays are null.
            WolCommand(ear, "eeprom_save_afir", dout, din);
        }

        /// <summary>
        /// Reads both coefficient sets back and compares them one by one against front and both;
        /// rear is passed to WolGetAFC only, so a non-null rear array is zeroed by this call.
        /// </summary>
        internal static void WolVerifyAFC(EarType ear, int[] front, int[] rear, int[] both)
        {
            int i;
            int[] afirFront = new int[64], afirBoth = new int[64];

            //Get afir back from the hearing aid
            WolGetAFC(ear, afirFront, rear, afirBoth);

            //Individual comparison
            for (i = 0; i < 64; i++)
            {
                // The read-back values are multiples of 4096, so a front value that is not a
                // multiple of 4096 fails here even after a successful write.
                if (afirFront[i] != front[i])
                    throw new Exception("ERR_VERIFY_FAILED: The Front AFC coefficients could not be verified.");
                if (afirBoth[i] != both[i])
                    throw new Exception("ERR_VERIFY_FAILED: The DMNF AFC coefficients could not be verified.");
            }
        }

        /// <summary>
        /// Starts device-side feedback training for both paths, waits for it to finish, saves the
        /// result and reboots; the call blocks for at least 20 seconds.
        /// </summary>
        internal static void WolTrainAFC(EarType ear)
        {
            double[] dout = new double[16 * 8], din = new double[16 * 8];

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                WolGetConfig(ear);
            }

            // The first afir_train_both word is sent as an integer, the second as Q19: 0.01
            // becomes 5242.
            dout[0] = 6; //gain
            dout[1] = 0.01;

            //The AFIR algorithm do not mute counter in the 
            //monaural case. As a result, the HA produces tones 
            //at max gain. This brings in the need to override the
            //max attack levels - at the moment just for the PC 
            //in small rooms.
            if (ZH.hearingAid[(int)ear].product.isPower)
            {
                // Power products use 0.025, which becomes 13107 in Q19.
                dout[1] = 0.025;
            }

            // The command starts training and returns; the part trains on its own during the wait
            // below.
            WolCommand(ear, "afir_train_both", dout, din);            

            //Explicit sleep command is a necessity. 
            Thread.Sleep(14000);

            // Saves the trained coefficients before the reboot so they survive it.
            WolCommand(ear, "eeprom_save_afir", dout, din);

            Array.Clear(dout, 0, 16 * 8);

            // WolCommand sleeps six seconds after "reboot" and, for an ear in I2C mode, sends the
            // I2C switch again.
            WolCommand(ear, "reboot", dout, din);
        }

        #endregion AFC

        #region Data Log
        /// <summary>
        /// Reads data-log entry index and splits its 100 reply words across ten caller arrays, each
        /// of which must hold at least the count copied into it.
        /// </summary>
        internal static void WolGetDataLog(EarType ear, int index,
                                            double[] preset, double[] anf_cga_wnr, double[] btv, double[] sanity,
                                            double[] flevel, double[] rlevel,
                                            double[] usage, double[] charging, double[] bootVoltage, double[] runtime)
        {
            double[] data_out = new double[128];
            double[] data_in = new double[128];
            int idx = 0;

            // The log index is the one integer get_datalog sends.
            data_out[0] = index;
            WolCommand(ear, "get_datalog", data_out, data_in);
            // Reply slots: preset 0-5, ANF/CGA/WNR 6-8, bass/treble/volume 9-35, sanity 36-37,
            // front level 38-44, rear level 45-51, usage 52-68, charging 69-77, boot voltage
            // 78-82, runtime 83-99. idx must follow the reply section order exactly.
            Array.Copy(data_in, idx, preset, 0, 6); idx += 6;
            Array.Copy(data_in, idx, anf_cga_wnr, 0, 3); idx += 3;
            Array.Copy(data_in, idx, btv, 0, 27); idx += 27;
            Array.Copy(data_in, idx, sanity, 0, 2); idx += 2;
            Array.Copy(data_in, idx, flevel, 0, 7); idx += 7;
            Array.Copy(data_in, idx, rlevel, 0, 7); idx += 7;
            Array.Copy(data_in, idx, usage, 0, 17); idx += 17;
            Array.Copy(data_in, idx, charging, 0, 9); idx += 9;
            Array.Copy(data_in, idx, bootVoltage, 0, 5); idx += 5;
            Array.Copy(data_in, idx, runtime, 0, 17);
        }


        /// <summary>
        /// Sends set_datalog, which carries no data; its one-word reply is discarded.
        /// </summary>
        internal static void WolSetDataLog(EarType ear)
        {
            double[] dout = new double[128];
            double[] din = new double[128];
            WolCommand(ear, "set_datalog", dout, din);
        }

        #endregion

        #region Features

        /// <summary>
        /// Fills the settings array from get_ha_config and follow-up reads. Products without
        /// feature bits use the older reply layout; the others use the layout registered for
        /// firmware 3550 and later, and the same settings indices are read back by WolSetSettings.
        /// </summary>
        internal static void WolGetSettings(SoundDesign.COMMIFNet.EarType ear, double[] settings)
        {
            double[] dout = new double[128], din = new double[128];

            // The reply layout depends on the firmware record WolCommand selected, which the
            // branch below mirrors through featureBitsPresent.
            WolCommand(ear, "get_ha_config", dout, din);

            //The settings array follows the Speedway ZaFB alignment, but is
            //divergent from the Shellac feature bit ordering. Leveraging if
            //checks to separate out the getting process.
            if (!ZH.hearingAid[(int)ear].product.featureBitsPresent)
            {
                //acPreferences: 8 Overlay, 16 Audio Conf Option
                settings[0] = din[8];

                //acGain
                settings[1] = din[12];

                //rebootToneGain
                settings[2] = din[13];

                //confToneGain
                settings[3] = din[14];

                //defaultPreset -> Unsupported Check
                if (din[15] >= 2 & din[15] <= 4)
                {
                    // Only 2 to 4 are kept as the default preset; any other stored value is
                    // reported as 4.
                    settings[5] = din[15];
                }
                else
                {
                    // Substitute value when the device reports an unsupported default.
                    settings[5] = 4;
                }

                //magSwitch
                settings[6] = din[7];

                //tcoilGain -> Fails if TCoil is not available
                WolCommand(ear, "get_cal_tcoil", dout, din);
                // get_cal_tcoil overwrites din, which is why all get_ha_config fields are copied
                // first; its one word is a Q18 gain.
                settings[4] = din[0];

                //Current preset
                WolCommand(ear, "preset", dout, din);
                // The preset reply's first word is the current preset.
                settings[7] = din[0];
            }
            else
            {
                //acPreferences: 8 Overlay, 10 Compression, 11 VAD, 16 Audio Conf Option
                settings[0] = din[16];

                //acGain
                settings[1] = din[11];

                //rebootToneGain
                settings[2] = din[12];

                //confToneGain
                settings[3] = din[13];

                //tcoilGain
                settings[4] = din[6];

                //defaultPreset
                settings[5] = din[10];

                //magSwitch
                settings[6] = din[15];

                //bass, treble, mute
                Array.Copy(din, 17, settings, 9, 3);

                //userSwitchPrefrerences
                if (ZH.hearingAid[(int)ear].product.isNRRampThresholdChangeable)
                {
                    // In layouts with NR_Ramp_Threshold that value is at 20, the 20 tinnitus
                    // filter words at 21-40 and the 20 user-switch words at 41-60; they land in
                    // settings[12..51], and the threshold in settings[52].
                    Array.Copy(din, 21, settings, 12, 40);
                    settings[52] = din[20];
                }
                else
                {
                    // Without the ramp threshold the filter and user-switch words start at 20,
                    // giving the same 40 settings slots.
                    Array.Copy(din, 20, settings, 12, 40);
                }

                //IncomingTCoil for the Shellac+
                WolCommand(ear, "preset", dout, din);
                // din is overwritten again here; settings[7] is the current preset.
                settings[7] = din[0];

                //Tinnitus Masker Enable(1) / Disable(0)
                WolCommand(ear, "get_zaps_enables", dout, din);
                // In the newer get_zaps_enables layout slot 14 is TM_Enable.
                settings[8] = din[14];
            }
        }

        /// <summary>
        /// Runs one action named by cmd_str, taking any value from the settings index that
        /// WolGetSettings fills for it. Unknown names do nothing, and none of these calls saves to
        /// EEPROM except "tcoilGain".
        /// </summary>
        internal static void WolSetSettings(SoundDesign.COMMIFNet.EarType ear, string cmd_str, double[] settings)
        {
            double[] dout = new double[128], din = new double[128];

            switch (cmd_str)
            {
                case "Reset":
                    WolCommand(ear, "preset_reset", dout, din);
                    break;

                case "Quiet":
                    // Products with a telecoil skip this preset and no command is sent.
                    if (!ZH.hearingAid[(int)ear].product.TCoil)
                    {
                        WolCommand(ear, "preset_quiet", dout, din);
                    }
                    break;

                case "Party":
                    WolCommand(ear, "preset_party", dout, din);
                    break;

                case "Dining":
                    WolCommand(ear, "preset_dining", dout, din);
                    break;

                case "Music":
                    WolCommand(ear, "preset_music", dout, din);
                    break;

                case "TCoil Override":
                    WolCommand(ear, "preset_tcoil_override", dout, din);
                    break;

                case "TCoil Overlay":
                    WolCommand(ear, "preset_tcoil_overlay", dout, din);
                    break;

                case "Reboot Tone":
                    WolCommand(ear, "tonegen_reboot", dout, din);
                    break;

                case "Conf Tone":
                    WolCommand(ear, "tonegen_conf", dout, din);
                    break;

                case "Error Tone":
                    WolCommand(ear, "tonegen_error", dout, din);
                    break;

                case "Low Battery":
                    WolCommand(ear, "tonegen_brownout", dout, din);
                    break;

                case "acPref":
                    dout[0] = settings[0];
                    WolCommand(ear, "set_config_audio_conf", dout, din);
                    break;

                case "acGain":
                    dout[0] = settings[1];
                    WolCommand(ear, "set_audio_conf_gain", dout, din);
                    break;

                case "rebootToneGain":
                    dout[0] = settings[2];
                    WolCommand(ear, "set_reboot_tone_gain", dout, din);
                    break;

                case "confToneGain":
                    dout[0] = settings[3];
                    WolCommand(ear, "set_conf_tone_gain", dout, din);
                    break;

                case "tcoilGain":
                    dout[0] = settings[4];
                    WolCommand(ear, "set_cal_tcoil", dout, din);
                    // The telecoil gain is calibration data, so the calibration area is saved as
                    // well.
                    WolCommand(ear, "eeprom_save_all_cal", dout, din);
                    break;

                case "defaultPreset":
                    dout[0] = settings[5];
                    WolCommand(ear, "set_default_preset", dout, din);
                    break;

                case "magSwitch":
                    dout[0] = settings[6];
                    WolCommand(ear, "set_config_mag_sw", dout, din);
                    break;

                case "Mute":
                    // Mute and Unmute write 0 and 1 through set_compr, whose header depends on the
                    // firmware record chosen.
                    dout[0] = 0;
                    WolCommand(ear, "set_compr", dout, din);
                    break;

                case "Unmute":
                    dout[0] = 1;
                    WolCommand(ear, "set_compr", dout, din);
                    break;

                case "tinnitusMaskerGain":
                    dout[0] = settings[9];
                    WolCommand(ear, "set_tinnitus_gain", dout, din);
                    break;

                case "tinnitusMaskingThreshold":
                    dout[0] = settings[10];
                    WolCommand(ear, "set_tinnitus_threshold", dout, din);
                    break;

                case "tinnitusMaskerModulation":
                    dout[0] = settings[11];
                    WolCommand(ear, "set_tinnitus_modulation", dout, din);
                    break;

                case "tinnitusMaskingFilter":
                    // The 20 filter values come from settings[12..31], the same slots
                    // WolGetSettings fills.
                    Array.Copy(settings, 12, dout, 0, 20);
                    WolCommand(ear, "set_tinnitus_filter", dout, din);
                    break;

                case "userSwitchPreferences":
                    for (int i = 0; i < 20; ++i) dout[i] = -1;
                    // The 20 user-switch values come from settings[32..51], overwriting
                    // dout[0..19].
                    Array.Copy(settings, 32, dout, 0, 20);
                    WolCommand(ear, "set_user_switch", dout, din);
                    break;

                case "disableTinnitusMasking":
                    dout[0] = 0;
                    WolCommand(ear, "set_tm", dout, din);
                    break;
                 
                case "enableTinnitusMasking":
                    dout[0] = 1;
                    WolCommand(ear, "set_tm", dout, din);
                    break;

                case "nrRampThreshold":
                    // settings[52] is the NR ramp threshold stored by WolGetSettings for products
                    // that support changing it.
                    dout[0] = settings[52];
                    WolCommand(ear, "set_nr_ramp_threshold", dout, din);
                    break;
            }
        }

        #endregion Features

        #region High Level Styx command

        /// <summary>
        /// Looks up command by name, picks the record for the connected firmware, runs it through
        /// ExecuteCmd and handles follow-ups. Names are matched case-insensitively; data_out
        /// supplies the data sections in order and data_in receives the decoded reply.
        /// </summary>
        internal static void WolCommand(EarType ear, string command, double[] data_out, double[] data_in)
        {
            List<cmdRecord> cmdSpecList;
            cmdRecord command_spec = null;

            //Handle Styx-specific commands
            if (command == "hardware_reboot")
            {
                // Handled before the table lookup; the table's hardware_reboot record has no
                // header and is never executed through ExecuteCmd from here.
                WolHardwareReboot(ear);
                return;
            }

            if (command == "pcif_mode")
            {
                // Routed to WolPCIFMode, which also marks the ear as in I2C mode.
                WolPCIFMode(ear, data_out, data_in);
                return;
            }

            //Get all records for this command (one per supported FW version range)
            cmdSpecList = wolCmdDB.FindAll(cR => String.Equals(cR.command, command, StringComparison.OrdinalIgnoreCase));

            // No exact name: a prefix search builds the error text, so "get_fit" lists every
            // get_fit_* record (one line per firmware variant) before throwing.
            if (cmdSpecList.Count == 0)
            {
                cmdSpecList = wolCmdDB.FindAll(cR => cR.command.StartsWith(command, StringComparison.OrdinalIgnoreCase));
                string matchingCmdStrings = "ERR_UNKNOWN_CMD_STR: The requested command was not found";
                if (cmdSpecList.Count > 0)
                {
                    matchingCmdStrings += "\n\nPossible matches\n";
                    foreach (cmdRecord match in cmdSpecList)
                    {
                        matchingCmdStrings = matchingCmdStrings + match.command + "\n";
                    }
                }
                throw new Exception(matchingCmdStrings);
            }

            //Get the correct command from the list that matches the FW version of the connected part
            {
                //make up a default fw version, which are you hoping will work?
                uint fwVersion = W.LOWEST_SUPPORTED_FWVERSION;
                // Before WolGetConfig has succeeded the firmware is unknown, so the lowest
                // supported version picks the record.
                if (ZH.hearingAid[(int)ear].validConfig)
                    fwVersion = ZH.hearingAid[(int)ear].product.fwVersion;
                //map dev builds (16384 and above) to 4200 so they don't trip out on us
                if (fwVersion >= W.LOWEST_TEST_FWVERSION)
                    fwVersion = W.HIGHEST_SUPPORTED_FWVERSION;

                // The first record whose version list contains fwVersion wins, so for names with
                // several records the table order decides.
                foreach (cmdRecord cR in cmdSpecList)
                {
                    List<uint> fwList = cR.supportingFWVersions;

                    if (fwList.Exists(f => f == fwVersion))
                    {
                        command_spec = cR;
                        break;
                    }
                }

                // The device is not contacted when no record lists the version.
                if (command_spec == null)
                {
                    throw new Exception("The version for the requested command was not found");
                }
            }

            //Actually execute the command passed in
            ExecuteCmd(ear, command_spec, data_out, data_in);

            //Time to close the logical gap
            {   //If we didn't know the current HA's FW before this command, then we can now use the saved
                //version from the response to get the right command and resend
                if (!ZH.hearingAid[(int)ear].validConfig && command == "get_ha_config")
                {
                    //Extract the command again using the new FW version
                    {
                        // A first get_ha_config may have used the wrong layout; the version word
                        // at data_in[2] (present in every get_ha_config layout) picks the matching
                        // record, and the command is sent again so data_in holds that layout.
                        command_spec = null;

                        //current FW
                        uint fwVersion = (uint)data_in[2];
                        // Versions at or above LOWEST_TEST_FWVERSION are mapped as in the first
                        // lookup.
                        if (fwVersion >= W.LOWEST_TEST_FWVERSION)
                            fwVersion = W.HIGHEST_SUPPORTED_FWVERSION;

                        foreach (cmdRecord cR in cmdSpecList)
                        {
                            List<uint> fwList = cR.supportingFWVersions;

                            if (fwList.Exists(f => f == fwVersion))
                            {
                                command_spec = cR;
                                break;
                            }
                        }

                        // The first transaction has already run when this is thrown.
                        if (command_spec == null)
                        {
                            throw new Exception("The correct version for the requested command was not found");
                        }
                    }

                    //Actually execute the command passed in
                    ExecuteCmd(ear, command_spec, data_out, data_in);
                }
            }

            //Sleep on reboot commands.
            if (command == "reboot")
            {
                // Six-second wait for the part to restart before any further command.
                Thread.Sleep(6000);
                // A restarted part no longer holds the I2C switch, so the same switch sequence is
                // sent again.
                if (ZH.hearingAid[(int)ear].I2CMode)
                {
                    //Send the I2C command that starts better I2C mode
                    double[] dout = new double[16 * 8], din = new double[16 * 8];
                    WolPCIFMode(ear, dout, din);
                }
            }
        }


        #endregion High Level Styx command

        #region Diagnostics
        /// <summary>
        /// Fills diag with Front_Level, Rear_Level and Batt from the diag reply; the Batt slot
        /// depends on the layout.
        /// </summary>
        internal static void WolGetDiagnostics(SoundDesign.COMMIFNet.EarType ear, double[] diag)
        {
            double[] data_out = new double[128], data_in = new double[128];

            WolCommand(ear, "diag", data_out, data_in);

            // Slots 4 and 5 are Front_Level and Rear_Level in both diag layouts.
            diag[0] = data_in[4];
            diag[1] = data_in[5];

            if (ZH.hearingAid[(int)ear].product.featureBitsPresent)
            {
                // In the 28-entry CGA_State layout, Batt follows at slot 49.
                diag[2] = data_in[49];
            }
            else
            {
                // In the 7-entry CGA_State layout, Batt sits at slot 28.
                diag[2] = data_in[28];
            }
        }

        /// <summary>
        /// Reads or writes count words of DSP memory with a command record built on the fly rather
        /// than taken from wolCmdDB. linear 1 uses bank[0] and address[0] as a start address;
        /// otherwise each word has its own bank and address. Read results are copied back into
        /// data.
        /// </summary>
        public static void WolMDSPMem(EarType ear, string action, int[] bank, int[] address, int count, int linear, int coma, double[] data)
        {
            double[] data_out = new double[16 * 8], data_in = new double[16 * 8];
            int mem_cmd;

            //Partial List of checks for mdsp_mem command parameters
            if (action == "read")
            {
                mem_cmd = W.CMD_READ_MEM;
            }
            else if (action == "write")
            {
                mem_cmd = W.CMD_WRITE_MEM;
            }
            else
            {
                throw new Exception("ERR_RWMEM_PARAMS: Incorrect command specified.");
            }

            // Zero or negative counts are rejected before any word counts are derived from them.
            if (count < 1)
            {
                throw new Exception("ERR_RWMEM_PARAMS: Incorrect number of words specified.");
            }

            int nw_in, nw_out, nw_in_actual;
            // Words sent and received: linear read sends 1 and receives count, sparse read sends
            // count addresses and receives count, linear write sends 1 + count, sparse write sends
            // address/value pairs, 2 * count, and receives nothing but the ack.
            if (mem_cmd == W.CMD_READ_MEM)         //read
            {
                if (linear == 1)      //linear
                {
                    nw_in = 1;
                    nw_out = count;
                    nw_in_actual = count;
                }
                else                //sparse
                {
                    nw_in_actual = count;
                    nw_out = count;
                    nw_in = count;
                }
            }
            else                    //write
            {
                if (linear == 1)     //linear
                {
                    nw_in = 1 + count;
                    nw_out = 0;
                    nw_in_actual = 0;
                }
                else                //sparse
                {
                    nw_in = 2 * count;
                    nw_out = 0;
                    nw_in_actual = 0;
                }
            }

            // The header carries the operation, count, linear flag and coma; all data is one
            // integer section, so values are sent as raw integers with no fixed-point scaling.
            cmdRecord command_spec = new cmdRecord("mdsp_mem", new int[] { mem_cmd, count, linear, coma },
                new cmdSection[] { new cmdSection("", c.F_INT, nw_in) }, null);
            if (nw_out > 0)
            {
                // Reads replace the empty reply with count integer words.
                command_spec.inSections = new cmdSection[] { new cmdSection("", c.F_INT, nw_out) };
            }

            if (linear == 1)    //linear format, for read/write
            {
                // Only banks 0 and 1 are accepted; the bank goes into bit 16 of the address word.
                if (bank[0] < 0 || bank[0] > 1)
                {
                    throw new Exception("ERR_RWMEM_PARAMS: Incorrect memory bank specified.");
                }
                // Example: bank 1, address 0x100 gives 0x10100.
                data_out[0] = address[0] + (bank[0] << 16);
                if (mem_cmd == W.CMD_WRITE_MEM)   //write
                {
                    // For a linear write the values follow the start address in
                    // data_out[1..count].
                    Array.Copy(data, 0, data_out, 1, count);
                }
            }
            else if (mem_cmd == W.CMD_READ_MEM)   //sparse, read
            {
                for (int i = 0; i < count; i++)
                {
                    if (bank[i] < 0 || bank[i] > 1)
                    {
                        throw new Exception("ERR_RWMEM_PARAMS: Incorrect memory bank specified.");
                    }
                    // Sparse read: one address word per value, each with its own bank check.
                    data_out[i] = address[i] + (bank[i] << 16);
                }
            }
            else        //sparse, write
            {
                for (int i = 0; i < count; i++)
                {
                    if (bank[i] < 0 || bank[i] > 1)
                    {
                        throw new Exception("ERR_RWMEM_PARAMS: Incorrect memory bank specified.");
                    }
                    // Sparse write interleaves address and value: count 2 gives [address0, value0,
                    // address1, value1].
                    data_out[2 * i] = address[i] + (bank[i] << 16);
                    data_out[2 * i + 1] = data[i];
                }
            }

            ExecuteCmd(ear, command_spec, data_out, data_in);
            // nw_in_actual is 0 for writes, so data is left unchanged; for reads the first count
            // reply words replace data[0..count-1].
            Array.Copy(data_in, 0, data, 0, nw_in_actual);
        }

        /// <summary>
        /// Reads or writes count words in the memory of one of four named cores, with bank and core
        /// carried in the header and a single start address in data_out[0].
        /// </summary>
        public static void WolUDSPMem(EarType ear, string action, string micro, int bank, int address, int count, double[] data)
        {
            double[] data_out = new double[16 * 8], data_in = new double[16 * 8];
            int mem_cmd, udsp, in_actual;

            //Partial List of checks for udsp_mem command parameters
            if (action == "read")
            {
                mem_cmd = W.CMD_UDSP_MEM_READ;
            }
            else if (action == "write")
            {
                mem_cmd = W.CMD_UDSP_MEM_WRITE;
            }
            else
            {
                throw new Exception("ERR_RWMEM_PARAMS: Incorrect command specified.");
            }

            if (count < 1)
            {
                throw new Exception("ERR_RWMEM_PARAMS: Incorrect number of words specified.");
            }

            // Only "IPC", "FDC", "TDC" and "OPC" are accepted, matched case-sensitively.
            if (micro == "IPC")         //input core
            {
                udsp = W.CMD_UDSP_MEM_IPC;
            }
            else if (micro == "FDC")    //FDC
            {
                udsp = W.CMD_UDSP_MEM_FDC;
            }
            else if (micro == "TDC")    //TDC
            {
                udsp = W.CMD_UDSP_MEM_TDC;
            }
            else if (micro == "OPC")    //output core
            {
                udsp = W.CMD_UDSP_MEM_OPC;
            }
            else
            {
                throw new Exception("ERR_RWMEM_PARAMS: Incorrect uDSP specified.");
            }

            // Unlike WolMDSPMem the bank is not folded into the address; it travels as the last
            // header value.
            if (bank < 0 || bank > 1)
            {
                throw new Exception("ERR_RWMEM_PARAMS: Incorrect memory bank specified.");
            }

            int nw_in, nw_out;
            // A read sends one address word and receives count words; a write sends the address
            // plus count values and receives only the ack.
            if (mem_cmd == W.CMD_UDSP_MEM_READ)         //read
            {
                nw_in = 1;
                nw_out = count;
                in_actual = count;
            }
            else                    //write
            {
                nw_in = 1 + count;
                nw_out = 0;
                in_actual = 0;
            }

            // The header carries the memory command, core selector, operation, count and bank; the
            // data section is plain integers.
            cmdRecord command_spec = new cmdRecord("udsp_mem", new int[] { W.CMD_UDSP_MEM, udsp, mem_cmd, count, bank },
                new cmdSection[] { new cmdSection("", c.F_INT, nw_in) }, null);
            if (nw_out > 0)
            {
                command_spec.inSections = new cmdSection[] { new cmdSection("", c.F_INT, nw_out) };
            }

            data_out[0] = address;
            if (mem_cmd == W.CMD_UDSP_MEM_WRITE)   //write
            {
                Array.Copy(data, 0, data_out, 1, count);
            }

            ExecuteCmd(ear, command_spec, data_out, data_in);
            // in_actual is 0 for writes; a read copies count reply words into data.
            Array.Copy(data_in, 0, data, 0, in_actual);
        }

        /// <summary>
        /// Writes one word to bank 0 at the address noted below through a linear WolMDSPMem write;
        /// the two words sent are the address itself (bank 0 adds nothing) and data[0].
        /// </summary>
        public static void WolDisableOCL(EarType ear)
        {
            int[] bank = new int[2];
            int[] address = new int[2];
            double[] data = new double[20];

            bank[0] = 0;    //memory bank 0
            address[0] = 42594; //mdsp oclCoefs start
            data[0] = 0x170C; //Coefs value

            WolMDSPMem(ear,
                    "write",
                    bank, //Bank
                    address, //Address
                    1, //Count
                    1, //Linear
                    1, //Coma where "1" indicates a floating point format otherwise its ignored
                    data); //The Address and Data Values, not signed for 2s Complement
        }

        /// <summary>
        /// Same single-word write as WolDisableOCL with a different value; -4096 is sent as a
        /// signed integer word.
        /// </summary>
        public static void WolEnableOCL(EarType ear)
        {
            int[] bank = new int[2];
            int[] address = new int[2];
            double[] data = new double[20];

            bank[0] = 0;    //memory bank 0
            address[0] = 42594; //mdsp oclCoefs start
            data[0] = -4096; //Coefs value

            WolMDSPMem(ear,
                    "write",
                    bank, //Bank
                    address, //Address
                    1, //Count
                    1, //Linear
                    1, //Coma where "1" indicates a floating point format otherwise its ignored
                    data); //The Address and Data Values, not signed for 2s Complement
        }


        /// <summary>
        /// Writes a flat fit to fit slot 0: all thresholds fixed and output thresholds raised by
        /// gain. Values are prepared already scaled, because set_fit sends integer words without
        /// conversion.
        /// </summary>
        public static void WolSetLinearGain(EarType ear, double gain)
        {
            double[] dout = new double[128], din = new double[128];

            // 55 in Q8 with rounding: 55 * 256 = 14080.
            double irt = Math.Floor(55.0 * 256.0 + 0.5);
            // 140 * 256 = 35840.
            double ist = Math.Floor(140.0 * 256.0 + 0.5);
            // A gain of 20 gives (20 + 55) * 256 = 19200; adding 0.5 before Math.Floor rounds to
            // the nearest step.
            double rt = Math.Floor((gain + 55.0) * 256.0 + 0.5);
            double eq = 0;
            // 2^16 is 1.0 in Q16, used for both the compression and expansion ratio slots.
            double cr = Math.Pow(2, 16);
            double e = Math.Pow(2, 16);
            int i;
            int index = 0;

            // 32-channel products need two messages because all blocks together exceed the 97
            // entries one set_fit carries.
            if (ZH.hearingAid[(int)ear].product.numChannelsForFitting == 32)
            {
                //Set IRT and IST at the same time
                dout[index++] = 0;
                dout[index++] = 0; //Always use the 0 fitting
                for (i = 0; i < 32; i++)
                {
                    dout[index++] = irt;
                }
                // First message: tag 0 with fit 0 and 32 IRT values, tag 1 with 32 IST values,
                // then the closing value: 68 entries.
                dout[index++] = 1;
                for (i = 0; i < 32; i++)
                {
                    dout[index++] = ist;
                }
                dout[index++] = -1;

                WolCommand(ear, "set_fit", dout, din);
                // Cleared so the second message does not carry IST values past its end.
                Array.Clear(dout, 0, 128);

                index = 0;
                dout[index++] = 2;
                dout[index++] = 0;
                for (i = 0; i < 32; i++)
                {
                    dout[index++] = rt;
                }

                // Second message: tag 2 with 32 ORT values, tag 4 with 32 ratios of 1.0, then 16
                // and the closing value: 69 entries.
                dout[index++] = 4;
                for(i = 0; i < 32; i++)
                {
                    dout[index++] = cr;
                }

                dout[index++] = 16;
                dout[index++] = -1;

                WolCommand(ear, "set_fit", dout, din);
            }
            else
            {
                //Set IRT and IST at the same time
                dout[index++] = 0;
                dout[index++] = 0; //Always use the 0 fitting
                // 10-channel layout: tags 0 to 5 each followed by 10 values, from slot 0 to slot
                // 66, then 16 and the closing value at 67 and 68.
                for (i = 0; i < 10; i++)
                {
                    dout[index++] = irt;
                }
                dout[index++] = 1;
                for (i = 0; i < 10; i++)
                {
                    dout[index++] = ist;
                }
                dout[index++] = 2;
                for (i = 0; i < 10; i++)
                {
                    dout[index++] = rt;
                }
                dout[index++] = 3;
                for (i = 0; i < 10; i++)
                {
                    dout[index++] = eq;
                }
                dout[index++] = 4;
                for (i = 0; i < 10; i++)
                {
                    dout[index++] = cr;
                }
                dout[index++] = 5;
                for (i = 0; i < 10; i++)
                {
                    dout[index++] = e;
                }
                dout[index++] = 16;
                dout[index++] = -1;

                // Slots up to 98 are set to zero explicitly.
                while (index < 99)
                {
                    dout[index++] = 0;
                }

                WolCommand(ear, "set_fit", dout, din);
            }
        }

        /// <summary>
        /// Plays a tone sequence: amplitude from dBFS, frequency and duration are converted to the
        /// integer words tonegen_seq sends, with rates based on 16000 samples per second as the
        /// conversions below use.
        /// </summary>
        public static void WolToneGen(EarType ear, double freq, double ampdBFS, double duration)
        {
            int toneseq_amp = 0;
            int toneseq_freq = 1000;
            int tmpP1;

            // Linear amplitude in Q19: -6 dBFS gives 10^(-0.3) = 0.501 and 0.501 * 524288
            // truncates to 262766. DoubleToFixed throws if the result is outside the 20-bit range.
            DoubleToFixed(Math.Pow(10.0, ampdBFS / 20.0), c.F_Q19, out toneseq_amp, out tmpP1);
            // A sixteenth of the amplitude, at least 1: 262766 / 16 rounds to 16423.
            int ampStepSize = (int)Math.Max(1.0, Math.Round((double)toneseq_amp / 16.0));
            // Frequency as a fraction of 16000 in 20-bit units: 1000 Hz gives 0.0625 * 2^20 =
            // 65536.
            toneseq_freq = (int)Math.Round((freq / 16000.0) * Math.Pow(2, 20));

            // Duration counted in blocks of 64 samples: 0.5 s gives 8000 / 64 = 125.
            int duration_var = (int)Math.Round((duration * 16000.0) / 64.0);

            double[] din = new double[16 * 8], dout = new double[16 * 8];

            dout[0] = toneseq_amp;
            dout[1] = ampStepSize;
            dout[2] = toneseq_freq;
            dout[3] = duration_var;
            // -0x80000 is the most negative 20-bit value; tonegen_seq sends 10 words, so
            // dout[5..9] go out as 0.
            dout[4] = -0x80000;
            WolCommand(ear, "tonegen_seq", dout, din);
        }

        #endregion

        #region Private Interface To Wolverine
        /// <summary>
        /// Finds the product matching the reported hardware and firmware versions and stores it in
        /// the ear's record; on no match it stores the first entry of Products.ProductList and
        /// throws UnsupportedProductException.
        /// </summary>
        internal static void WolGetProduct(EarType ear, int hwVersion, int fwVersion, int HWFeatureBitMap)
        {
            haProduct myprod;

            if (ZH.haProductList.Count == 0)
            {
                // The shared product list is built on first use.
                ZH.InitializeHAProductList();
            }

            try
            {
                // Both versions must match exactly; no range of firmware versions is accepted
                // here.
                myprod = ZH.haProductList.Find(prod => prod.hwVersion == hwVersion && prod.fwVersion == fwVersion);

                //We just really need to check the bitmap
                //to see if its the same, otherwise its unknown
                if (myprod != null)
                {
                    if (myprod.featureBitsPresent)
                    {
                        // For products that define feature bits, the bitmap read from the device
                        // must equal the product's; otherwise the device counts as unknown.
                        if (myprod.featuresBitMap != HWFeatureBitMap)
                        {
                            myprod = null;
                        }
                    }
                }

                if (myprod == null)
                {
                    // A fallback product is stored before throwing, so later code that reads
                    // product does not find it unset.
                    ZH.hearingAid[(int)ear].product = Products.ProductList[0];
                    throw new UnsupportedProductException("The connected product is not supported.");
                }

                ZH.hearingAid[(int)ear].product = myprod;
            }
            catch
            {
                //Unknown Product
                ZH.hearingAid[(int)ear].product = Products.ProductList[0];
                // Any exception in the block ends here with the same fallback product and the same
                // exception type.
                throw new UnsupportedProductException("The connected product is not supported.");
            }

        }

        /// <summary>
        /// Runs one command transaction: builds the message as ack word, header values and
        /// converted data sections, packs and sends it over the transport in use, reads the reply,
        /// checks preamble status (SDA only) and the ack, and decodes the reply sections into
        /// data_in. data_out entries are consumed in section order, skipping terminator and
        /// timestamp sections.
        /// </summary>
        private static void ExecuteCmd(EarType ear, cmdRecord cRec, double[] data_out, double[] data_in)
        {
            int in_from_host, out_to_aid, in_from_aid, out_to_host;
            int i, j, k, m, preamble, pagesize;
            int[] message = new int[W.MAX_PAYLOAD_SIZE];
            byte[] outBuf = new byte[512];
            byte[] inBuf = new byte[512];
            uint ack;

            // Read once, so the whole transaction uses one framing even if another call changes
            // the flag.
            bool i2c_mode = ZH.hearingAid[(int)ear].I2CMode;

            // GetCmdSpecs validates the record and rejects any message or reply longer than the
            // message buffer before anything is packed.
            GetCmdSpecs(cRec, out in_from_host, out out_to_aid, out in_from_aid, out out_to_host);
            AssemblePreamble(W.PA_DIR_WRITE, W.PA_DEST_MDSP, out_to_aid, W.PREAMBLE_CMD_DEFAULT, out preamble, out pagesize, i2c_mode);

            Random rnd = new Random();
            // A random value below 0x0FFFFF; when bit 19 is set it is sign-extended so it matches
            // how UnpackInputBuffer sign-extends the returned word.
            ack = (uint)rnd.Next(0x0FFFFF);
            if ((ack & 0x080000) != 0)
                ack |= 0xFFF00000;
            i = 0;
            j = 0;
            // Slot 0 of every message is the ack value; the device must answer with its bitwise
            // complement.
            message[j++] = (int)ack;
            for (k = 0; k < cRec.header.Length; k++)
            {
                message[j++] = cRec.header[k];
            }
            if (cRec.outSections != null)
            {
                for (k = 0; k < cRec.outSections.Length; k++)
                {
                    if (cRec.outSections[k].format == c.F_TER)
                    {
                        // A terminator section adds one word (MIN_WORD20) and consumes no data_out
                        // entry.
                        DoubleToFixed(0, cRec.outSections[k].format, out message[j++], out m);
                    }
                    else if (cRec.outSections[k].format == c.F_TIMESTAMP)
                    {
                        // A timestamp section adds two words with the current date and time and
                        // also consumes no data_out entry.
                        DoubleToFixed(0, cRec.outSections[k].format, out message[j++], out message[j++]);
                    }
                    else
                    {
                        for (int w = 0; w < cRec.outSections[k].length; w++)
                        {
                            // i counts only data_out entries taken by data sections, so data_out
                            // holds just the data values, in section order.
                            DoubleToFixed(data_out[i++], cRec.outSections[k].format, out message[j++], out m);
                        }
                    }
                }
            }

            // j now equals out_to_aid from GetCmdSpecs: ack, header and section words.
            PackOutputBuffer(preamble, message, j, outBuf, i2c_mode);
            if (ZH.ZHComm.NoahLinkActive)
            {
                // The reply size in bytes is 2.5 per 20-bit word: a 99-word reply needs
                // ceil(247.5) = 248 bytes.
                inBuf = ZH.ZHComm.WriteAndReadNoahLink(ear, outBuf, pagesize, (int)Math.Ceiling(in_from_aid * 2.5));

                preamble = 0;   //dummy it to make sure we dont go into actual checks.
            }
            else
            {
                if (i2c_mode)
                {
                    ZH.ZHComm.WriteI2C(ear, outBuf, pagesize);
                }
                else
                {
                    // The SDA write returns a buffer, but it is replaced by the separate read
                    // below.
                    inBuf = ZH.ZHComm.WriteSDA(ear, outBuf, 24, pagesize + 24);
                }

                ////Construct Read Preamble
                if (!i2c_mode)
                {
                    // The read is a second SDA transaction with its own preamble sized for the
                    // expected reply words.
                    AssemblePreamble(W.PA_DIR_READ, W.PA_DEST_HW, in_from_aid, W.PREAMBLE_CMD_DEFAULT, out preamble, out pagesize);
                    PackOutputBuffer(preamble, null, 0, outBuf);
                    inBuf = ZH.ZHComm.ReadSDA(ear, outBuf, 24, pagesize + 24);
                }
                else
                {
                    // I2C replies carry no preamble; the same 2.5-bytes-per-word count is read.
                    inBuf = ZH.ZHComm.ReadI2C(ear, (int)Math.Ceiling(in_from_aid * 2.5));
                }

            }

            // Unpacks in_from_aid words into message, reusing the send buffer; in SDA framing the
            // first three bytes become the reply preamble.
            UnpackInputBuffer(inBuf, in_from_aid, out preamble, message, i2c_mode);
            if (!i2c_mode)
            {
                // Status bits come from the reply preamble; in I2C mode there is none, so these
                // checks are skipped.
                DevStatus status = ExtractStatus(preamble);
                if (!status.preambleGood)
                {
                    try
                    {
                        //Check Bad Preamble First, because messed up preambles can
                        //cause downstream ETM SDA commands to hang the UI
                        WolHardwareReboot(ear);
                        // A hardware reboot is attempted first; if it throws (always so in I2C
                        // mode), that exception becomes the inner exception of the one raised in
                        // the catch.
                        throw new Exception("ERR_BAD_PREAMBLE: The preamble for the previous sda transaction was invalid. Retry the last operation.");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("ERR_BAD_PREAMBLE: The preamble for the previous sda transaction was invalid. Retry the last operation.", ex);
                    }
                }

                // The CRC result counts only when the device reports CRC as enabled.
                if (status.crcEn && !status.crcGood)
                {
                    throw new Exception("ERR_BAD_CRC: The CRC for the previous sda transaction was invalid");
                }
            }

            // The first reply word must be the complement of the sent ack: an ack of 5 expects ~5
            // = -6, the 20-bit word 0xFFFFA after sign extension.
            if ((int)ack != ~message[0])
            {
                try
                {
                    WolHardwareReboot(ear);
                    throw new Exception("ERR_BAD_ACK: The command transaction had an invalid ack value. Retry the last operation.");
                }
                catch (Exception ex)
                {
                    throw new Exception("ERR_BAD_ACK: The command transaction had an invalid ack value. Retry the last operation.", ex);
                }
            }

            if (cRec.inSections != null)
            {
                i = 0;
                // j starts at 1 to skip the ack word; each reply word is decoded with its
                // section's format into consecutive data_in entries, two entries for a timestamp
                // section.
                j = 1;
                for (k = 0; k < cRec.inSections.Length; k++)
                {
                    for (m = 0; m < cRec.inSections[k].length; m++)
                    {
                        FixedToDouble(message[j++], cRec.inSections[k].format, out data_in[i++]);
                    }
                }
            }
        }

        /// <summary>
        /// Splits a 24-bit reply preamble into fields: type bits 22-23, level 19-21, length 16-18,
        /// icCode 8-15, flags in bits 7 (CRC good), 6 (preamble good), 5 (CRC enabled) and 4
        /// (mdsp), and idWord in bits 0-3.
        /// </summary>
        private static DevStatus ExtractStatus(int preamble)
        {
            DevStatus status = new DevStatus();

            status.type = (preamble & 0xC00000) >> 22;
            status.level = (preamble & 0x380000) >> 19;
            status.length = (preamble & 0x70000) >> 16;
            status.icCode = (preamble & 0xFF00) >> 8;
            status.crcGood = (((preamble & 0x80) == 0) ? false : true);
            status.preambleGood = (((preamble & 0x40) == 0) ? false : true);
            status.crcEn = (((preamble & 0x20) == 0) ? false : true);
            status.mdspBit = (((preamble & 0x10) == 0) ? false : true);
            status.idWord = (preamble & 0xF);

            return status;
        }

        /// <summary>
        /// SDA overload: the buffer starts with a three-byte preamble.
        /// </summary>
        internal static void UnpackInputBuffer(byte[] inbuf, int nword20, out int preamble, int[] payload)
        {
            UnpackInputBuffer(inbuf, nword20, out preamble, payload, false);
        }

        /// <summary>
        /// Reads nword20 20-bit words from bytes packed two words per five bytes, sign-extending
        /// each from bit 19 into payload. In SDA framing a three-byte preamble comes first; in I2C
        /// framing preamble is returned as 0 and the words start at byte 0.
        /// </summary>
        internal static void UnpackInputBuffer(byte[] inbuf, int nword20, out int preamble, int[] payload, bool isI2CSupported)
        {
            uint m, inPointer;
            uint tmpInt = 0; int tmpBool = 0x00;

            if (!isI2CSupported)
            {
                // The preamble is the first three bytes, big-endian.
                preamble = (inbuf[0] << 16) | (inbuf[1] << 8) | (inbuf[2]);
                inPointer = 3;
            }
            else
            {
                preamble = 0;
                inPointer = 0;
            }

            for (m = 0; m < nword20; m++)
            {
                if (tmpBool == 0x01)
                {
                    // Second word of a pair: the held low nibble becomes bits 16-19. With a held 6
                    // and bytes 0x78, 0x9A this gives 0x6789A.
                    payload[m] = (int)((tmpInt << 16) | (uint)(inbuf[inPointer] << 8) | (uint)(inbuf[inPointer + 1] << 0));
                    tmpBool = 0x00;
                    inPointer += 2;
                }
                else if (tmpBool == 0x00)
                {
                    // First word of a pair: bytes 0x12, 0x34, 0x56 give 0x12345, and the low
                    // nibble 6 of the third byte is held for the next word.
                    payload[m] = (inbuf[inPointer] << 12) | (inbuf[inPointer + 1] << 4) | ((inbuf[inPointer + 2] >> 4) & 0x0F);
                    tmpInt = (uint)(inbuf[inPointer + 2] & 0x0F);
                    tmpBool = 0x01;
                    inPointer += 3;
                }

                // Bit 19 set means negative: 0xFFFFF becomes -1.
                if ((payload[m] & 0x080000) != 0)
                {
                    payload[m] = payload[m] | unchecked((int)0xFFF00000);
                }

            }
        }

        /// <summary>
        /// SDA overload: a three-byte preamble is written first.
        /// </summary>
        internal static void PackOutputBuffer(int preamble, int[] payload, int nword20, byte[] outbuf)
        {
            PackOutputBuffer(preamble, payload, nword20, outbuf, false);
        }

        /// <summary>
        /// Writes nword20 20-bit words big-endian, two words per five bytes; a final odd word
        /// leaves a half-filled byte whose low nibble is 0. In I2C framing the preamble itself is
        /// packed as a 20-bit word ahead of the payload.
        /// </summary>
        internal static void PackOutputBuffer(int preamble, int[] payload, int nword20, byte[] outbuf, bool isI2CSupported)
        {
            uint m, outPointer;
            uint tmpInt = 0;
            bool justPadding = false;

            if (!isI2CSupported)
            {
                // SDA preamble: the low 24 bits in three bytes.
                outbuf[0] = (byte)((preamble >> 16) & 0xFF);
                outbuf[1] = (byte)(((preamble & 0xFFFF) >> 8) & 0xFF);
                outbuf[2] = (byte)((preamble & 0xFFFF) & 0xFF);
                outPointer = 3;
            }
            else
            {
                // I2C preamble: bits 12-19 and 4-11 fill two bytes and bits 0-3 are held as the
                // nibble that starts the next byte, so the first payload word follows the padding
                // branch.
                outbuf[0] = (byte)((preamble >> 12) & 0xFF);
                outbuf[1] = (byte)((preamble >> 4) & 0xFFFF);
                outPointer = 2;
                tmpInt = (uint)(preamble & 0xF);
                justPadding = true;
            }

            for (m = 0; m < nword20; m++)
            {
                if (justPadding)
                {
                    // Word after a held nibble: the nibble and bits 16-19 share one byte, then two
                    // full bytes. A held 5 followed by 0x6789A gives 0x56, 0x78, 0x9A.
                    outbuf[outPointer++] = (byte)(((byte)(tmpInt << 4)) | (byte)((payload[m] >> 16) & 0x0F));
                    outbuf[outPointer++] = (byte)((payload[m] & 0xFF00) >> 8);
                    outbuf[outPointer++] = (byte)((payload[m] & 0xFF) >> 0);

                    justPadding = false;
                }
                else
                {
                    // Word with no held nibble: bits 12-19 and 4-11 go out now and bits 0-3 are
                    // held; 0x12345 gives 0x12, 0x34 and holds 5.
                    outbuf[outPointer++] = (byte)((payload[m] & 0xFF000) >> 12);
                    outbuf[outPointer++] = (byte)((payload[m] & 0xFF0) >> 4);
                    tmpInt = (uint)(payload[m] & 0xF);

                    justPadding = true;
                }
            }

            if (justPadding)
            {
                // Flushes a held nibble into the high half of the last byte.
                outbuf[outPointer] = (byte)((tmpInt << 4) & 0xF0);
            }
        }

        /// <summary>
        /// Converts a 20-bit word to a double by its format: Qn formats divide by 2^n, the Log2
        /// formats then raise 2 to that power, and the timestamp format rebuilds a decimal number
        /// from packed fields.
        /// </summary>
        internal static void FixedToDouble(int n, int format, out double f)
        {
            switch (format)
            {
                case c.F_Q19: f = (double)n / (double)(1 << 19); break;
                case c.F_Q18: f = (double)n / (double)(1 << 18); break;
                case c.F_Q17: f = (double)n / (double)(1 << 17); break;
                case c.F_Q16: f = (double)n / (double)(1 << 16); break;
                case c.F_Q12: f = (double)n / (double)(1 << 12); break;
                // Result is 2^(n / 4096): a word of 4096 gives 2.0.
                case c.F_Q12_Log2: f = (double)n / (double)(1 << 12); f = Math.Pow(2, f); break;  //This one's weird
                case c.F_Q13_Log2: f = (double)n / (double)(1 << 13); f = Math.Pow(2, f); break;
                // 6.0206 is about 20 * log10(2), so a log2 value becomes dB: 4096 gives 6.0206.
                case c.F_Q12_Log2_dB: f = (double)n / (double)(1 << 12); f *= 6.0206; break;
                case c.F_Q8: f = (double)n / (double)(1 << 8); break;
                case c.F_INT: f = (double)n; break;
                // Fields at bits 14-18, 8-13 and 0-7 become digit pairs of one number: fields 3,
                // 15 and 24 give 3 * 10000 + 15 * 100 + 24 = 31524.
                case c.F_TIMESTAMP: f = ((n >> 14) & 0x1F) * (100 * 100);
                    f += ((n >> 8) & 0x3F) * (100);
                    f += (n & 0xFF);
                    break;
                default: throw new Exception("ERR_INVALID_DATA_FORMAT: No known way to convert to/from specified format");
            }
        }

        /// <summary>
        /// Converts a double to a 20-bit word by format, truncating toward zero, and throws when
        /// the result falls outside the 20-bit range. nP1 is set only for timestamps, which need a
        /// second word.
        /// </summary>
        internal static void DoubleToFixed(double f, int format, out int n, out int nP1)
        {
            nP1 = 0;
            switch (format)
            {
                // Qn scales by 2^n and the cast truncates: 1.5 in Q8 is 384, and 0.001 in Q8 is 0.
                case c.F_Q19: n = (int)(f * (double)(1 << 19)); break;
                case c.F_Q18: n = (int)(f * (double)(1 << 18)); break;
                case c.F_Q17: n = (int)(f * (double)(1 << 17)); break;
                case c.F_Q16: n = (int)(f * (double)(1 << 16)); break;
                case c.F_Q12: n = (int)(f * (double)(1 << 12)); break;
                // Log2 formats store log2(f) in Q12 or Q13: 2.0 gives 1.0, stored as 4096 in Q12.
                // A zero or negative f has no logarithm, so such input gives no meaningful word.
                case c.F_Q12_Log2: f = Math.Log10(f) / Math.Log10(2.0);
                    n = (int)(f * (double)(1 << 12)); break;
                case c.F_Q13_Log2: f = Math.Log10(f) / Math.Log10(2.0);
                    n = (int)(f * (double)(1 << 13)); break;
                case c.F_Q8: n = (int)(f * (double)(1 << 8)); break;
                case c.F_INT: n = (int)(f); break;
                // Terminator sections always carry MIN_WORD20 whatever f is.
                case c.F_TER: n = c.MIN_WORD20; break;
                // The first word packs month, day and two-digit year, the second hour, minute and
                // second, in the field positions FixedToDouble decodes.
                case c.F_TIMESTAMP:
                    DateTime timenow = System.DateTime.Now;
                    n = (timenow.Month << 14) + (timenow.Day << 8) + (timenow.Year - 2000);
                    nP1 = (timenow.Hour << 14) + (timenow.Minute << 8) + timenow.Second;
                    break;
                default: throw new ArgumentException("ERR_INVALID_DATA_FORMAT: No known way to convert to/from specified format");
            }

            // Only n is range-checked; nP1 is not.
            if (n > c.MAX_UNSIGNED_WORD20 || n < c.MIN_WORD20)
            {
                throw new ArgumentException("ERR_DATA_OUT_OF_BOUNDS: After conversion, data does not fit in 20-bit word");
            }
        }

        /// <summary>
        /// Counts the words of one transaction: out_to_aid is ack, header and all output section
        /// words; in_from_host is the number of data_out entries consumed; in_from_aid is the ack
        /// plus reply words; out_to_host is the number of data_in entries filled. Data sections of
        /// length below 1 make the record invalid.
        /// </summary>
        internal static void GetCmdSpecs(cmdRecord cRec, out int in_from_host, out int out_to_aid, out int in_from_aid, out int out_to_host)
        {
            int i;

            if (cRec.header.Length < 0 ||
                ((cRec.outSections != null) && (cRec.outSections.Length < 0)) ||
                ((cRec.inSections != null) && (cRec.inSections.Length < 0)))
            {
                throw new ArgumentException("Invalid command record: " + cRec.command);
            }

            in_from_host = 0;
            // The extra word is the ack that ExecuteCmd places before the header.
            out_to_aid = cRec.header.Length + 1;
            in_from_aid = 1;    //Ack word
            out_to_host = 0;

            //Get the whole spec for the message to be sent to the device
            if (cRec.outSections != null)
            {
                for (i = 0; i < cRec.outSections.Length; i++)
                {
                    // These sections add words to the message but take no values from data_out.
                    if ((cRec.outSections[i].format == c.F_TER) || (cRec.outSections[i].format == c.F_TIMESTAMP))
                    {
                        // A timestamp takes two words, the terminator one.
                        out_to_aid += (cRec.outSections[i].format == c.F_TIMESTAMP) ? 2 : 1;
                    }
                    else
                    {
                        if (cRec.outSections[i].length < 1)
                        {
                            throw new ArgumentException("Invalid command record: " + cRec.command);
                        }
                        // For set_fit this gives 2 + 95 = 97 data_out entries, and out_to_aid = 1
                        // + 1 + 2 + 2 + 95 + 1 = 102 words.
                        in_from_host += cRec.outSections[i].length;
                        out_to_aid += cRec.outSections[i].length;
                    }
                }
            }

            //Get the whole spec for the message coming back from the device
            if (cRec.inSections != null)
            {
                for (i = 0; i < cRec.inSections.Length; i++)
                {
                    if (cRec.inSections[i].length < 1)
                    {
                        throw new ArgumentException("Invalid command record: " + cRec.command);
                    }
                    // Reply sections always take values from the device, so each adds to both
                    // counts equally.
                    in_from_aid += cRec.inSections[i].length;
                    out_to_host += cRec.inSections[i].length;
                }
            }

            // MAX_PAYLOAD_SIZE (102 words) is the size of the message buffer in ExecuteCmd. Any
            // record that needs more is rejected here before packing.
            if (out_to_aid > W.MAX_PAYLOAD_SIZE || in_from_aid > W.MAX_PAYLOAD_SIZE)
            {
                throw new ArgumentException("Invalid command record: " + cRec.command);
            }
        }

        /// <summary>
        /// Overload choosing the framing: SDA gets the encoded preamble from the overload below,
        /// I2C gets a fixed preamble and a page size in bytes.
        /// </summary>
        internal static void AssemblePreamble(int dir, int dest, int nwords, int cmd, out int preamble, out int pagesize, bool isI2CSupported)
        {
            if (!isI2CSupported)
            {
                AssemblePreamble(dir, dest, nwords, cmd, out preamble, out pagesize);
            }
            else
            {
                preamble = (0x100 << 8);
                // Bytes for the preamble word plus nwords words at 2.5 bytes each: 10 words give
                // ceil(11 * 2.5) = 28.
                pagesize = (int)Math.Ceiling((nwords + 1) * 2.5);
            }
        }

        /// <summary>
        /// Builds an SDA preamble and a page size in bits: 20 bits per word rounded up to 0, 256,
        /// 512 or 2048. Example: 13 words are 260 bits and take the 512 page; the 102-word maximum
        /// is 2040 bits and fits in 2048.
        /// </summary>
        internal static void AssemblePreamble(int dir, int dest, int nwords, int cmd, out int preamble, out int pagesize)
        {
            int pc;
            // Negative nwords give a negative bit count and are rejected below.
            int raw = nwords * 20;   //20 bits per word

            //Determine Page Code, Page Size
            if (raw < 0)
            {
                throw new ArgumentException("ERR_INVALID_PA_LENGTH: Preamble can not encode requested pagesize");
            }
            else if (raw == 0)  //0
            {
                pc = W.PA_LEN_0;
                pagesize = 0;
            }
            else if (raw <= 256)    //32 Bytes or 256
            {
                pc = W.PA_LEN_256;
                pagesize = 256;
            }
            else if (raw <= 512)    //64 Bytes or 512
            {
                pc = W.PA_LEN_512;
                pagesize = 512;
            }
            else if (raw <= 0x800)    //256 Bytes or 2048
            {
                pc = W.PA_LEN_2048;
                pagesize = 2048;
            }
            else     //Won't encode.
            {
                throw new ArgumentException("ERR_INVALID_PA_LENGTH: Preamble can not encode requested pagesize");
            }

            //Determine Direction
            //no need to check cmd because of 6bit parameter

            //Determine Destination
            switch (dir)
            {
                case W.PA_DIR_WRITE: //Host to Device
                case W.PA_DIR_READ: //Device to Host
                    if (dest != W.PA_DEST_HW && dest != W.PA_DEST_MDSP)
                        throw new ArgumentException("ERR_INVALID_PA_DEST: Preamble can not encode requested destination");
                    // Direction, page code and destination are combined above bit 20, cmd starts
                    // at bit 4, and the low bits are 0xB; a cmd wider than the space before bit 20
                    // would spill into those bits.
                    preamble = ((dir | pc | dest) << 20) | (cmd << 4) | 0xB;
                    break;
                default:
                    throw new ArgumentException("ERR_INVALID_PA_DIR: Preamble can not encode requested direction");
            }
        }

        /// <summary>
        /// Decodes the two serial words into a six-character serial, the side bit and a set of
        /// check flags: 1 and 2 for a word whose bit 19 disagrees with bit 9 under the product's
        /// rule, 4 when the two words' bit 0 differ. The serial and side are stored even when flags
        /// are set.
        /// </summary>
        internal static void bin2str_sn(EarType ear, double[] config_data, out int bad_sn)
        {
            bad_sn = 0;
            int hfi = (int)config_data[0];
            int lfi = (int)config_data[1];

            //Adjust indicating bits, 9 and 19 depending on the style of ICS this product uses
            if (!ZH.hearingAid[(int)ear].product.serNumBits_9_19_Inverted)
            {
                // Normal products require bit 19 to equal bit 9; inverted products require them to
                // differ.
                if (((hfi >> 19) & 0x1) != ((hfi >> 9) & 0x1))
                {
                    bad_sn |= 0x1;
                }

                if (((lfi >> 19) & 0x1) != ((lfi >> 9) & 0x01))
                {
                    bad_sn |= 0x2;
                }
            }
            else
            {
                if (((hfi >> 19) & 0x1) == ((hfi >> 9) & 0x1))
                {
                    bad_sn |= 0x1;
                }

                if (((lfi >> 19) & 0x1) == ((lfi >> 9) & 0x01))
                {
                    bad_sn |= 0x2;
                }
            }


            //Phase Check
            if ((hfi & 0x1) != (lfi & 0x01))
            {
                // Bit 0 carries the side in both words, so a mismatch flags an inconsistent pair.
                bad_sn |= 0x4;
            }

            byte[] sn_part = new byte[6];
            // Each word holds three 6-bit characters at bits 13-18, 7-12 and 1-6, offset from '0'
            // (48): field 17 is 'A', field 0 is '0'.
            sn_part[0] = (byte)(((hfi >> 13) & 0x3F) + 48);
            sn_part[1] = (byte)(((hfi >> 7) & 0x3F) + 48);
            sn_part[2] = (byte)(((hfi >> 1) & 0x3F) + 48);
            sn_part[3] = (byte)(((lfi >> 13) & 0x3F) + 48);
            sn_part[4] = (byte)(((lfi >> 7) & 0x3F) + 48);
            sn_part[5] = (byte)(((lfi >> 1) & 0x3F) + 48);


            ZH.hearingAid[(int)ear].serialNumber = System.Text.Encoding.ASCII.GetString(sn_part);
            // Side is bit 0 inverted: a set bit means side 0, matching str2bin_sn, which sets bit
            // 0 for side 0.
            ZH.hearingAid[(int)ear].side = (((hfi >> 0) & 0x1) ^ 0x1);
        }

        /// <summary>
        /// Uses the product currently stored for the ear, so the bit-19 rule follows whatever
        /// WolGetConfig last found.
        /// </summary>
        internal static void str2bin_sn(EarType ear, string serial_str, int side, double[] config_data)
        {
            haProduct product = ZH.hearingAid[(int)ear].product;
            str2bin_sn(ear, serial_str, side, product, config_data);
        }

        /// <summary>
        /// Encodes a six-character alphanumeric serial into two words: three 6-bit characters per
        /// word at bits 13, 7 and 1, bit 0 for side 0, and bit 19 derived from bit 9 by the
        /// product's rule.
        /// </summary>
        internal static void str2bin_sn(EarType ear, string serial_str, int side, haProduct product, double[] config_data)
        {
            int hfi, lfi;
            string check;
            if (serial_str.Length != 6)
            {
                throw new ArgumentException("ERR_INVALID_SERIAL: The serial number does not have exactly 6 characters.");
            }

            for (int i = 0; i < 6; ++i)
            {
                // char.IsLetter accepts any Unicode letter, not only A-Z.
                if (!char.IsLetter(serial_str[i]) && !char.IsDigit(serial_str[i]))
                {
                    throw new ArgumentException("ERR_INVALID_SERIAL: The serial number has invalid characters");
                }
            }

            // Upper-casing first means "a1b2c3" and "A1B2C3" encode the same.
            check = serial_str.ToUpper();
            // Each character minus '0' fills six bits: "A00000" gives hfi = 17 << 13 and lfi = 0.
            hfi = ((check[0] - 48) << 13) | ((check[1] - 48) << 7) | ((check[2] - 48) << 1);
            lfi = ((check[3] - 48) << 13) | ((check[4] - 48) << 7) | ((check[5] - 48) << 1);
            if (side == 0)
            {
                // Side 0 sets bit 0 in both words; any other side leaves it clear.
                hfi |= 0x1;
                lfi |= 0x1;
            }

            //Adjust indicating bits, 9 and 19 depending on the style of ICS this product uses
            if (!product.serNumBits_9_19_Inverted)
            {
                // Normal rule: bit 19 mirrors bit 9.
                if ((hfi & 0x200) == 0)
                {
                    hfi &= ~(0x80000);
                }
                else
                {
                    hfi |= 0x80000;
                }

                if ((lfi & 0x200) == 0)
                {
                    lfi &= ~(0x80000);
                }
                else
                {
                    lfi |= 0x80000;
                }
            }
            else
            {
                // This branch reads the ear's stored product rather than the product argument;
                // with the stored flag set, bit 19 is set only when bit 9 is clear.
                if (ZH.hearingAid[(int)ear].product.serNumBits_9_19_Inverted)
                {
                    if ((hfi & 0x200) == 0)
                    {
                        hfi |= 0x80000;
                    }

                    if ((lfi & 0x200) == 0)
                    {
                        lfi |= 0x80000;
                    }
                }
                else
                {
                    if ((hfi & 0x200) == 0x200)
                    {
                        hfi |= 0x80000;
                    }

                    if ((lfi & 0x200) == 0x200)
                    {
                        lfi |= 0x80000;
                    }
                }
            }


            config_data[0] = hfi;
            config_data[1] = lfi;
        }

        internal static void bin2str_caldate(EarType ear, double config_data)
        {
            // Reads a BCD-style date word: day from the low nibble, month from bits 4-11, year
            // from bits 12-19, each printed with two digits as day/month/year.
            int tmp = (int)config_data;
            if (tmp < 0)
            {
                // Undoes the 20-bit sign extension so the year digits in the top nibble come out
                // whole.
                tmp = tmp + 0x100000;
            }

            int days = tmp & 0xF;
            // Month is the tens nibble times ten plus the units nibble: 0x110 in bits 4-11 gives
            // 11.
            int months = ((((tmp & 0xF00) >> 8) * 10) + ((tmp & 0xF0) >> 4));
            int years = ((((tmp & 0xF0000) >> 16) * 10) + ((tmp & 0xF000) >> 12));
            ZH.hearingAid[(int)ear].calibrationDate = days.ToString("d2") + "/" + months.ToString("d2") + "/" + years.ToString("d2");
        }

        /// <summary>
        /// Encodes "day/month/year" into the word bin2str_caldate reads: year and month as tens and
        /// units digits in separate nibbles, day added as a plain number. Only the last two digits
        /// of the year are kept.
        /// </summary>
        internal static void str2bin_caldate(string caldate_str, double[] config_data)
        {
            string[] datestr;
            int d, m, y;
            int tmp;

            // Exactly the first three parts are used; fewer than three throws
            // IndexOutOfRangeException.
            datestr = caldate_str.Split('/');
            d = Convert.ToInt32(datestr[0]);
            m = Convert.ToInt32(datestr[1]);
            y = Convert.ToInt32(datestr[2]);
            y = y % 100;

            // Month 11 contributes (1 << 8) + (1 << 4) = 0x110; the day is added as its binary
            // value, so days above 15 spill into the month nibble.
            tmp = (((y / 10) << 16) + ((y % 10) << 12) + ((m / 10) << 8) + ((m % 10) << 4) + d);
            config_data[0] = tmp;
        }
        #endregion Private Interface To Wolverine

        #region Command Search
        /// <summary>
        /// Returns the names of all table records whose name contains cmd, ignoring case. A name
        /// with several firmware variants appears once per variant.
        /// </summary>
        internal static List<string> FindWolCommand(string cmd)
        {
            List<string>    matchList = new List<string>();
            List<cmdRecord> cmdList = new List<cmdRecord>();

            try
            {
                // A null cmd makes the lambda throw, which the catch turns into an empty list.
                cmdList = wolCmdDB.FindAll(i => i.command.ToLower().Contains(cmd.ToLower()));
            }
            catch
            {
                //Whatever happens, just return empty list.
                return matchList;
            }

            foreach (cmdRecord command in cmdList)
            {
                matchList.Add(command.command);
            }

            return matchList;
        }
        #endregion

        #region Command Database

        /// <summary>
        /// Filled once by the static constructor; WolCommand, WolPCIFMode and FindWolCommand search
        /// it by name.
        /// </summary>
        internal static List<cmdRecord> wolCmdDB;

        /// <summary>
        /// Registers every named command: constructor arguments are name, header values sent after
        /// the ack, output sections taken from data_out, reply sections written to data_in, and
        /// optionally the firmware versions the record serves. Names with several records differ by
        /// firmware list, and WolCommand takes the first record that lists the connected version.
        /// </summary>
        static Wolverine()
        {
            List<cmdRecord> db = new List<cmdRecord>();

            //Reboot / reset
            db.Add(new cmdRecord("reboot", new int[] { 26, 0 }, null, null));
            // Same header group as reboot with a different second value; neither sends nor returns
            // data.
            db.Add(new cmdRecord("reset", new int[] { 26, 1 }, null, null));
            // Null header: WolCommand intercepts this name before lookup and calls
            // WolHardwareReboot instead.
            db.Add(new cmdRecord("hardware_reboot", null, null, null));

            //Codec
            db.Add(new cmdRecord("codec_hbridge_on", new int[] { 30, 0 }, null, null));
            db.Add(new cmdRecord("codec_hbridge_off", new int[] { 30, 1 }, null, null));

            //Presets
            db.Add(new cmdRecord("preset", new int[] { 11 }, null,
                new cmdSection[] { new cmdSection("Preset", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120, 4200 }));
            // Firmware 3550 and later answer with three words (preset, user switch, prompt)
            // instead of one.
            db.Add(new cmdRecord("preset", new int[] { 11 }, null,
                new cmdSection[] { new cmdSection("Preset", c.F_INT, 1), new cmdSection("User_Switch", c.F_INT, 1), new cmdSection("Prompt", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800 }));
            db.Add(new cmdRecord("preset_reset", new int[] { 12, 0 }, null, null));
            db.Add(new cmdRecord("preset_quiet", new int[] { 12, 1 }, null, null));
            db.Add(new cmdRecord("preset_tcoil_override", new int[] { 12, 1 }, null, null));
            db.Add(new cmdRecord("preset_party", new int[] { 12, 2 }, null, null));
            db.Add(new cmdRecord("preset_music", new int[] { 12, 3 }, null, null));
            db.Add(new cmdRecord("preset_dining", new int[] { 12, 4 }, null, null));
            db.Add(new cmdRecord("preset_tcoil_overlay", new int[] { 12, 5 }, null, null));
            db.Add(new cmdRecord("preset_user_switch", new int[] { 12, 6 }, null, null,
                new uint[] { 3550, 3675, 3710, 3800 }));

            //Bass, treble, volume
            db.Add(new cmdRecord("btv", new int[] { 9 }, null,
                new cmdSection[] { new cmdSection("bass", c.F_INT, 1), new cmdSection("treb", c.F_INT, 1), new cmdSection("vol", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            // Later firmware adds a fourth reply word for the tinnitus volume.
            db.Add(new cmdRecord("btv", new int[] { 9 }, null,
                new cmdSection[] { new cmdSection("bass", c.F_INT, 1), new cmdSection("treb", c.F_INT, 1), new cmdSection("vol", c.F_INT, 1), new cmdSection("tinnitus_vol", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("btv_bassinc", new int[] { 10, 1 }, null, null));
            db.Add(new cmdRecord("btv_bassdec", new int[] { 10, 2 }, null, null));
            db.Add(new cmdRecord("btv_trebinc", new int[] { 10, 3 }, null, null));
            db.Add(new cmdRecord("btv_trebdec", new int[] { 10, 4 }, null, null));
            db.Add(new cmdRecord("btv_volinc", new int[] { 10, 5 }, null, null));
            db.Add(new cmdRecord("btv_voldec", new int[] { 10, 6 }, null, null));
            db.Add(new cmdRecord("btv_tm_volinc", new int[] { 10, 7 }, null, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("btv_tm_voldec", new int[] { 10, 0 }, null, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));

            //Get fit
            db.Add(new cmdRecord("get_fit_Ratio", new int[] { 13, 4 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1) },
                new cmdSection[] { new cmdSection("CompRatio_Recip", c.F_Q16, 32), new cmdSection("Exp_Ratio", c.F_Q16, 32), new cmdSection("ICL_Threshold", c.F_Q8, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("get_fit_MaxGainFS", new int[] { 13, 11 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1) },
                new cmdSection[] { new cmdSection("MaxGainFS", c.F_Q12, 32) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            // The third header value selects the audiogram; there is no data to send.
            db.Add(new cmdRecord("get_fit_Audiogram", new int[] { 13, 12, 1 }, null,
                new cmdSection[] { new cmdSection("Audiogram", c.F_Q8, 16) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            // 10-channel layout: 89 reply words, 90 with the ack.
            db.Add(new cmdRecord("get_fit_SPL", new int[] { 13, 7 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1) },
                new cmdSection[]
                {
                    new cmdSection("Timestamp", c.F_TIMESTAMP, 2),
                    new cmdSection("IRT_SPL", c.F_Q8, 10),
                    new cmdSection("IST_SPL", c.F_Q8, 10),
                    new cmdSection("ORT_SPL", c.F_Q8, 10),
                    new cmdSection("EQ", c.F_Q12, 10),
                    new cmdSection("CompRatio_Recip", c.F_Q16, 10),
                    new cmdSection("Exp_Ratio", c.F_Q16, 10),
                    new cmdSection("ICL_Threshold", c.F_Q8, 1),
                    new cmdSection("TDFB_TimeConstants", c.F_INT, 10),
                    new cmdSection("Audiogram", c.F_Q8, 16)
                },
                new uint[] { 2532, 2800, 3120 }));
            // 32-channel layout with the same header group: timestamp plus 96 threshold words, 99
            // with the ack.
            db.Add(new cmdRecord("get_fit_SPL", new int[] { 13, 0 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1) },
                new cmdSection[]
                {
                    new cmdSection("Timestamp", c.F_TIMESTAMP, 2),
                    new cmdSection("IRT_SPL", c.F_Q8, 32),
                    new cmdSection("IST_SPL", c.F_Q8, 32),
                    new cmdSection("ORT_SPL", c.F_Q8, 32)
                },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("get_fit_FS", new int[] { 13, 8 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1) },
                new cmdSection[]
                {
                    new cmdSection("IRT_FS", c.F_Q12, 10),
                    new cmdSection("IST_FS", c.F_Q12, 10),
                    new cmdSection("ORT_FS", c.F_Q12, 10),
                    new cmdSection("MaxGainFS", c.F_Q12, 10),
                    new cmdSection("EQ_Gain", c.F_Q12, 1)
                },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("get_fit_FS", new int[] { 13, 8 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1) },
                new cmdSection[]
                {
                    new cmdSection("IRT_FS", c.F_Q12, 32),
                    new cmdSection("IST_FS", c.F_Q12, 32),
                    new cmdSection("ORT_FS", c.F_Q12, 32)
                },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("get_fit_MaxREAG", new int[] { 13, 13, 1 }, null,
                new cmdSection[] { new cmdSection("MaxREAG", c.F_Q8, 16) }));
            db.Add(new cmdRecord("get_fit_map", new int[] { 13, 14, 1 }, null,
                new cmdSection[] { new cmdSection("Fit_Map", c.F_INT, 6) }));

            //Set fit
            db.Add(new cmdRecord("set_fit", new int[] { 14 },
                new cmdSection[] { new cmdSection("", c.F_INT, 2), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("", c.F_INT, 95), new cmdSection("", c.F_TER, 0) },
                null));
            // The single-field set_fit_* records share the set_fit header value 14 and carry fit
            // index, timestamp, values and terminator, the same order ExecuteCmd fills for
            // set_fit.
            db.Add(new cmdRecord("set_fit_IRTSPL", new int[] { 14, 0 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("IRT_SPL", c.F_Q8, 10), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("set_fit_ISTSPL", new int[] { 14, 1 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("IST_SPL", c.F_Q8, 10), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("set_fit_ORTSPL", new int[] { 14, 2 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("ORT_SPL", c.F_Q8, 10), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("set_fit_EQ", new int[] { 14, 3 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("EQ", c.F_Q12, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_CompRatio", new int[] { 14, 4 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("CompRatio_Recip", c.F_Q16, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_ICL", new int[] { 14, 6 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("ICL_Threshold", c.F_Q8, 1), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("set_fit_TDFB_TC", new int[] { 14, 7 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("TDFB_TimeConstants", c.F_INT, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_IRTFS", new int[] { 14, 8 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("IRT_FS", c.F_Q12, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_ISTFS", new int[] { 14, 9 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("IST_FS", c.F_Q12, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_ORTFS", new int[] { 14, 10 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("ORT_FS", c.F_Q12, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_MaxGainFS", new int[] { 14, 11 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("MaxGainFS", c.F_Q12, 10), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_fit_MaxGainFS", new int[] { 14, 11 },
                new cmdSection[] { new cmdSection("fit_index", c.F_INT, 1), new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("MaxGainFS", c.F_Q12, 32), new cmdSection("", c.F_TER, 0) },
                null, new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            // No fit index: the audiogram, max REAG and fit map records start directly with the
            // timestamp.
            db.Add(new cmdRecord("set_fit_Aud", new int[] { 14, 12, 1 },
                new cmdSection[] { new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("Audiogram", c.F_Q8, 16), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("set_fit_MaxREAG", new int[] { 14, 13, 1 },
                new cmdSection[] { new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("MaxREAG", c.F_Q8, 16), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("set_fit_map", new int[] { 14, 14, 1 },
                new cmdSection[] { new cmdSection("", c.F_TIMESTAMP, 2), new cmdSection("Fit_Map", c.F_INT, 6), new cmdSection("", c.F_TER, 0) },
                null));
            db.Add(new cmdRecord("fit_transmit", new int[] { 14, 15, 1 }, null, null));
            db.Add(new cmdRecord("fit_Apply", new int[] { 14, 16, 1 }, null, null));

            //Diagnostics
            db.Add(new cmdRecord("diag", new int[] { 19 }, null,
                new cmdSection[]
                {
                    new cmdSection("WNR_Sum", c.F_Q12_Log2, 1),
                    new cmdSection("WNR_Diff", c.F_Q12_Log2, 1),
                    new cmdSection("NR_Ramp_Level", c.F_Q19, 1),
                    new cmdSection("ADMNF_Level", c.F_Q19, 1),
                    new cmdSection("Front_Level", c.F_Q12_Log2, 1),
                    new cmdSection("Rear_Level", c.F_Q12_Log2, 1),
                    new cmdSection("CGA_State", c.F_Q12_Log2_dB, 7),
                    new cmdSection("ANF_Status", c.F_INT, 5),
                    new cmdSection("WNR_Status", c.F_INT, 1),
                    new cmdSection("WNR_Level", c.F_Q19, 1),
                    new cmdSection("Mic_Sanity", c.F_INT, 5),
                    new cmdSection("NR_MinGain", c.F_Q19, 1),
                    new cmdSection("Lambda", c.F_Q17, 1),
                    new cmdSection("DMNF_Fade", c.F_Q19, 1),
                    new cmdSection("Batt", c.F_Q18, 1),
                    new cmdSection("MaintReqd", c.F_INT, 1)
                },
                new uint[] { 2532, 2800, 3120 }));
            // Differs from the older diag layout by 28 CGA_State words and two trailing sections,
            // which moves Batt from slot 28 to slot 49.
            db.Add(new cmdRecord("diag", new int[] { 19 }, null,
                new cmdSection[]
                {
                    new cmdSection("WNR_Sum", c.F_Q12_Log2, 1),
                    new cmdSection("WNR_Diff", c.F_Q12_Log2, 1),
                    new cmdSection("NR_Ramp_Level", c.F_Q19, 1),
                    new cmdSection("ADMNF_Level", c.F_Q19, 1),
                    new cmdSection("Front_Level", c.F_Q12_Log2, 1),
                    new cmdSection("Rear_Level", c.F_Q12_Log2, 1),
                    new cmdSection("CGA_State", c.F_Q12_Log2_dB, 28),
                    new cmdSection("ANF_Status", c.F_INT, 5),
                    new cmdSection("WNR_Status", c.F_INT, 1),
                    new cmdSection("WNR_Level", c.F_Q19, 1),
                    new cmdSection("Mic_Sanity", c.F_INT, 5),
                    new cmdSection("NR_MinGain", c.F_Q19, 1),
                    new cmdSection("Lambda", c.F_Q17, 1),
                    new cmdSection("DMNF_Fade", c.F_Q19, 1),
                    new cmdSection("Batt", c.F_Q18, 1),
                    new cmdSection("MaintReqd", c.F_INT, 1),
                    new cmdSection("Dynamic_Tinnitus_Gain", c.F_Q18, 1),
                    new cmdSection("ADC_PreAmp", c.F_INT, 2)
                },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));

            //Calibration
            db.Add(new cmdRecord("get_cal_rcvr", new int[] { 21, 0 }, null,
                new cmdSection[] { new cmdSection("Receiver_maxSPL", c.F_Q8, 16) }));
            db.Add(new cmdRecord("get_cal_mic", new int[] { 21, 1 }, null,
                new cmdSection[] { new cmdSection("Mic_Sens", c.F_Q8, 16) }));
            db.Add(new cmdRecord("get_cal_tcoil", new int[] { 21, 2 }, null,
                new cmdSection[] { new cmdSection("TCoil_Gain", c.F_Q18, 1) }));
            db.Add(new cmdRecord("get_cal_dmm", new int[] { 21, 3 }, null,
                new cmdSection[] { new cmdSection("DMM_Gain", c.F_Q13_Log2, 65) }));
            // Header value 6 in the calibration group; WolGetCalibration reads its 16 Q8 words.
            db.Add(new cmdRecord("get_cal_rcvr_hlmax", new int[] { 21, 6 }, null,
                new cmdSection[] { new cmdSection("Rcvr_HLMax", c.F_Q8, 16) }));
            db.Add(new cmdRecord("set_cal_rcvr", new int[] { 22, 0 },
                new cmdSection[] { new cmdSection("", c.F_Q8, 16) }, null));
            db.Add(new cmdRecord("set_cal_mic", new int[] { 22, 1 },
                new cmdSection[] { new cmdSection("", c.F_Q8, 16) }, null));
            db.Add(new cmdRecord("set_cal_tcoil", new int[] { 22, 2 },
                new cmdSection[] { new cmdSection("", c.F_Q18, 1) }, null));
            db.Add(new cmdRecord("set_cal_dmm", new int[] { 22, 3 },
                new cmdSection[] { new cmdSection("", c.F_Q13_Log2, 65) }, null));
            db.Add(new cmdRecord("cal_apply", new int[] { 22, 7 }, null, null));

            //EEPROM
            db.Add(new cmdRecord("eeprom_load_all_cal", new int[] { 23, 0 }, null, null));
            db.Add(new cmdRecord("eeprom_load_all_fit", new int[] { 23, 1 }, null, null));
            db.Add(new cmdRecord("eeprom_load_afir", new int[] { 23, 3 }, null, null));
            db.Add(new cmdRecord("eeprom_save_all_cal", new int[] { 24, 0 }, null, null));
            db.Add(new cmdRecord("eeprom_save_all_fit", new int[] { 24, 1 }, null, null));
            db.Add(new cmdRecord("eeprom_save_all_enables", new int[] { 24, 2 }, null, null));
            db.Add(new cmdRecord("eeprom_save_afir", new int[] { 24, 3 }, null, null));

            //Algorithm enables
            db.Add(new cmdRecord("get_zaps_enables", new int[] { 27 }, null,
                new cmdSection[]
                {
                    new cmdSection("TCoil_Enable", c.F_INT, 1),
                    new cmdSection("AFIR_Mode", c.F_INT, 1),
                    new cmdSection("AFIR_Constraint", c.F_INT, 1),
                    new cmdSection("DMM", c.F_INT, 1),
                    new cmdSection("Null_Steering", c.F_INT, 1),
                    new cmdSection("TS_Enable", c.F_INT, 1),
                    new cmdSection("ICL_Enable", c.F_INT, 1),
                    new cmdSection("NR_Enable", c.F_INT, 1),
                    new cmdSection("VAD_Enable", c.F_INT, 1),
                    new cmdSection("MinGain", c.F_Q19, 1),
                    new cmdSection("DMNF_Enable", c.F_INT, 1),
                    new cmdSection("NR_Ramp_Enable", c.F_INT, 1),
                    new cmdSection("WNR_Enable", c.F_INT, 1),
                    new cmdSection("Mic_Sanity_Enable", c.F_INT, 1),
                    new cmdSection("Compr_Enable", c.F_INT, 1),
                    new cmdSection("ANF_Enable", c.F_INT, 1),
                    new cmdSection("CGA_Enable", c.F_INT, 1),
                    new cmdSection("DMNF_Adapt_Enable", c.F_INT, 1),
                    new cmdSection("AFIR_Constraint_Control", c.F_INT, 1)
                },
                new uint[] { 2532, 2800, 3120 }));
            // Inserts TM_Enable at slot 14 and ADC_PreAmp_Enable at 15 compared with the older
            // record, and adds OCL_Enable at the end.
            db.Add(new cmdRecord("get_zaps_enables", new int[] { 27 }, null,
                new cmdSection[]
                {
                    new cmdSection("TCoil_Enable", c.F_INT, 1),
                    new cmdSection("AFIR_Mode", c.F_INT, 1),
                    new cmdSection("AFIR_Constraint", c.F_INT, 1),
                    new cmdSection("DMM", c.F_INT, 1),
                    new cmdSection("Null_Steering", c.F_INT, 1),
                    new cmdSection("TS_Enable", c.F_INT, 1),
                    new cmdSection("ICL_Enable", c.F_INT, 1),
                    new cmdSection("NR_Enable", c.F_INT, 1),
                    new cmdSection("VAD_Enable", c.F_INT, 1),
                    new cmdSection("MinGain", c.F_Q19, 1),
                    new cmdSection("DMNF_Enable", c.F_INT, 1),
                    new cmdSection("NR_Ramp_Enable", c.F_INT, 1),
                    new cmdSection("WNR_Enable", c.F_INT, 1),
                    new cmdSection("Mic_Sanity_Enable", c.F_INT, 1),
                    new cmdSection("TM_Enable", c.F_INT, 1),
                    new cmdSection("ADC_PreAmp_Enable", c.F_INT, 1),
                    new cmdSection("Compr_Enable", c.F_INT, 1),
                    new cmdSection("ANF_Enable", c.F_INT, 1),
                    new cmdSection("CGA_Enable", c.F_INT, 1),
                    new cmdSection("DMNF_Adapt_Enable", c.F_INT, 1),
                    new cmdSection("AFIR_Constraint_Control", c.F_INT, 1),
                    new cmdSection("OCL_Enable", c.F_INT, 1)
                },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            // Sends 36 integers followed by the terminator.
            db.Add(new cmdRecord("set_zaps_enables", new int[] { 28 },
                new cmdSection[] { new cmdSection("", c.F_INT, 36), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_afir_mode", new int[] { 28, 1 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_afir_constraint", new int[] { 28, 2 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_dmm", new int[] { 28, 3 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_null", new int[] { 28, 4 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_ts", new int[] { 28, 5 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_compr", new int[] { 28, 14 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_icl", new int[] { 28, 6 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_nr", new int[] { 28, 7 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_nr_vad", new int[] { 28, 8 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_dmnf", new int[] { 28, 10 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_nr_ramp", new int[] { 28, 11 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_wnr", new int[] { 28, 12 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            db.Add(new cmdRecord("set_mic_sanity", new int[] { 28, 13 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null));
            // set_tm for later firmware uses the header that set_compr uses for older firmware;
            // each name only resolves to its own firmware list.
            db.Add(new cmdRecord("set_tm", new int[] { 28, 14 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_anf", new int[] { 28, 15 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_compr", new int[] { 28, 16 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_anf", new int[] { 28, 17 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_cga", new int[] { 28, 16 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_cga", new int[] { 28, 18 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_nr_mingain", new int[] { 28, 9 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_nr_mingain", new int[] { 28, 11 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_dmnf_adapt", new int[] { 28, 17 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_dmnf_adapt", new int[] { 28, 19 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_constraint_adapt", new int[] { 28, 18 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_constraint_adapt", new int[] { 28, 20 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_ocl", new int[] { 28, 21 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_adc_preamp", new int[] { 28, 15 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) }, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));

            //Feedback cancellation / DMNF / AFIR
            db.Add(new cmdRecord("get_gc_omni", new int[] { 33, 0 }, null,
                new cmdSection[] { new cmdSection("Omni_Coeffts", c.F_Q19, 64), new cmdSection("TimeStamp", c.F_TIMESTAMP, 2), new cmdSection("sum", c.F_Q17, 1) }));
            // Same reply shape as get_gc_omni; WolGetAFC reads only the first 64 words.
            db.Add(new cmdRecord("get_gc_dir", new int[] { 33, 1 }, null,
                new cmdSection[] { new cmdSection("Dir_Coeffts", c.F_Q19, 64), new cmdSection("TimeStamp", c.F_TIMESTAMP, 2), new cmdSection("sum", c.F_Q17, 1) }));
            db.Add(new cmdRecord("set_gc_omni", new int[] { 32, 0 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 64), new cmdSection("", c.F_TIMESTAMP, 2) }, null));
            db.Add(new cmdRecord("set_gc_dir", new int[] { 32, 1 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 64), new cmdSection("", c.F_TIMESTAMP, 2) }, null));
            db.Add(new cmdRecord("set_gc_lambda", new int[] { 32, 3 },
                new cmdSection[] { new cmdSection("", c.F_Q17, 1) }, null));
            db.Add(new cmdRecord("dmnf_train_fetch", new int[] { 34, 2 }, null,
                new cmdSection[] { new cmdSection("", c.F_Q19, 20) }));
            db.Add(new cmdRecord("dmnf_train_start", new int[] { 34, 0 }, null, null));
            db.Add(new cmdRecord("dmnf_train_stop", new int[] { 34, 1 }, null, null));
            db.Add(new cmdRecord("get_dmnf_coeffts", new int[] { 34, 3 }, null,
                new cmdSection[] { new cmdSection("", c.F_Q19, 20) }));
            db.Add(new cmdRecord("set_dmnf_coeffts", new int[] { 34, 4 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 20) }, null));
            db.Add(new cmdRecord("get_afir_coeffts", new int[] { 35, 0 }, null,
                new cmdSection[] { new cmdSection("", c.F_Q19, 64) }));
            db.Add(new cmdRecord("set_afir_coeffts", new int[] { 35, 1 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 64) }, null));
            db.Add(new cmdRecord("afir_train_omni", new int[] { 31, 0 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TIMESTAMP, 2) }, null));
            db.Add(new cmdRecord("afir_train_dir", new int[] { 31, 1 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TIMESTAMP, 2) }, null));
            // Sends an integer, a Q19 value and a timestamp; WolTrainAFC supplies the first two.
            db.Add(new cmdRecord("afir_train_both", new int[] { 31, 2 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TIMESTAMP, 2) }, null));

            //Hearing aid configuration
            db.Add(new cmdRecord("get_ha_config", new int[] { 36 }, null,
                new cmdSection[]
                {
                    new cmdSection("Serial", c.F_INT, 2),
                    new cmdSection("FW_Version", c.F_INT, 1),
                    new cmdSection("HW_Version", c.F_INT, 1),
                    new cmdSection("Cal_Date", c.F_INT, 1),
                    new cmdSection("Tip", c.F_INT, 1),
                    new cmdSection("Global_TCoil", c.F_INT, 1),
                    new cmdSection("Global_Mag_Sw", c.F_INT, 1),
                    new cmdSection("Global_Audio_Conf", c.F_INT, 1),
                    new cmdSection("Global_Data_Log", c.F_INT, 1),
                    new cmdSection("ChipID", c.F_INT, 2),
                    new cmdSection("Audio_Conf_Gain", c.F_Q19, 1),
                    new cmdSection("Reboot_Tone_Gain", c.F_Q19, 1),
                    new cmdSection("Confirmation_Tone_Gain", c.F_Q19, 1),
                    new cmdSection("Default_Preset", c.F_INT, 1)
                },
                new uint[] { 2532, 2800, 3120 }));
            // Layout for firmware 3550 only: tinnitus filter at 20-39 and user switches at 40-59.
            db.Add(new cmdRecord("get_ha_config", new int[] { 36 }, null,
                new cmdSection[]
                {
                    new cmdSection("Serial", c.F_INT, 2),
                    new cmdSection("FW_Version", c.F_INT, 1),
                    new cmdSection("HW_Version", c.F_INT, 1),
                    new cmdSection("Cal_Date", c.F_INT, 1),
                    new cmdSection("Tip", c.F_INT, 1),
                    new cmdSection("TCoil_Gain", c.F_Q18, 1),
                    new cmdSection("HW_Features_BitMap", c.F_INT, 1),
                    new cmdSection("ChipID", c.F_INT, 2),
                    new cmdSection("Default_Preset", c.F_INT, 1),
                    new cmdSection("Audio_Conf_Gain", c.F_Q19, 1),
                    new cmdSection("Reboot_Tone_Gain", c.F_Q19, 1),
                    new cmdSection("Confirmation_Tone_Gain", c.F_Q19, 1),
                    new cmdSection("TCoil_Enable_User_Pref", c.F_INT, 1),
                    new cmdSection("Mag_Sw_Enable_User_Pref", c.F_INT, 1),
                    new cmdSection("Audio_Conf_Option", c.F_INT, 1),
                    new cmdSection("Tinnitus_Gain", c.F_Q18, 1),
                    new cmdSection("Tinnitus_Threshold_FS", c.F_Q19, 1),
                    new cmdSection("Tinnitus_Modulation", c.F_INT, 1),
                    new cmdSection("Tinnitus_Filter", c.F_Q18, 20),
                    new cmdSection("User_Switch_Settings", c.F_INT, 20)
                },
                new uint[] { 3550 }));
            // Adds NR_Ramp_Threshold at slot 20, moving the filter to 21-40 and the user switches
            // to 41-60; 61 reply words plus the ack.
            db.Add(new cmdRecord("get_ha_config", new int[] { 36 }, null,
                new cmdSection[]
                {
                    new cmdSection("Serial", c.F_INT, 2),
                    new cmdSection("FW_Version", c.F_INT, 1),
                    new cmdSection("HW_Version", c.F_INT, 1),
                    new cmdSection("Cal_Date", c.F_INT, 1),
                    new cmdSection("Tip", c.F_INT, 1),
                    new cmdSection("TCoil_Gain", c.F_Q18, 1),
                    new cmdSection("HW_Features_BitMap", c.F_INT, 1),
                    new cmdSection("ChipID", c.F_INT, 2),
                    new cmdSection("Default_Preset", c.F_INT, 1),
                    new cmdSection("Audio_Conf_Gain", c.F_Q19, 1),
                    new cmdSection("Reboot_Tone_Gain", c.F_Q19, 1),
                    new cmdSection("Confirmation_Tone_Gain", c.F_Q19, 1),
                    new cmdSection("TCoil_Enable_User_Pref", c.F_INT, 1),
                    new cmdSection("Mag_Sw_Enable_User_Pref", c.F_INT, 1),
                    new cmdSection("Audio_Conf_Option", c.F_INT, 1),
                    new cmdSection("Tinnitus_Gain", c.F_Q18, 1),
                    new cmdSection("Tinnitus_Threshold_FS", c.F_Q19, 1),
                    new cmdSection("Tinnitus_Modulation", c.F_INT, 1),
                    new cmdSection("NR_Ramp_Threshold", c.F_Q19, 1),
                    new cmdSection("Tinnitus_Filter", c.F_Q18, 20),
                    new cmdSection("User_Switch_Settings", c.F_INT, 20)
                },
                new uint[] { 3675, 3710, 3800, 4200 }));
            // Configuration setters share header 37 with a second value per field, send one value
            // plus terminator, and read back one integer that callers here ignore.
            db.Add(new cmdRecord("set_ha_config", new int[] { 37 },
                new cmdSection[] { new cmdSection("", c.F_INT, 25), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) }));
            db.Add(new cmdRecord("set_serial", new int[] { 37, 10 },
                new cmdSection[] { new cmdSection("", c.F_INT, 2), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) }));
            db.Add(new cmdRecord("set_hw_version", new int[] { 37, 7 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) }));
            db.Add(new cmdRecord("set_caldate", new int[] { 37, 9 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) }));
            db.Add(new cmdRecord("set_tip", new int[] { 37, 8 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) }));
            db.Add(new cmdRecord("set_config_tcoil", new int[] { 37, 0 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_config_tcoil", new int[] { 37, 15 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_config_mag_sw", new int[] { 37, 1 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_config_mag_sw", new int[] { 37, 16 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_config_audio_conf", new int[] { 37, 2 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_config_audio_conf", new int[] { 37, 17 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_config_data_log", new int[] { 37, 3 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_audio_conf_gain", new int[] { 37, 4 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_audio_conf_gain", new int[] { 37, 12 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_reboot_tone_gain", new int[] { 37, 5 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_reboot_tone_gain", new int[] { 37, 13 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_conf_tone_gain", new int[] { 37, 6 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2532, 2800, 3120 }));
            db.Add(new cmdRecord("set_conf_tone_gain", new int[] { 37, 14 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_default_preset", new int[] { 37, 11 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 2800, 3120, 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_tinnitus_gain", new int[] { 37, 18 },
                new cmdSection[] { new cmdSection("", c.F_Q18, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_tinnitus_filter", new int[] { 37, 21 },
                new cmdSection[] { new cmdSection("", c.F_Q18, 20), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_tinnitus_threshold", new int[] { 37, 19 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_tinnitus_modulation", new int[] { 37, 20 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_features_bit_map", new int[] { 37, 23 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("set_features_dmnf_coeffts", new int[] { 37, 24 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1), new cmdSection("", c.F_Q19, 20), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            db.Add(new cmdRecord("get_features_dmnf_coeffts", new int[] { 36, 24 },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new cmdSection[] { new cmdSection("DMNF_Coefficients", c.F_Q19, 20) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));
            // Lists no 4200, so "set_user_switch" finds no record for that firmware and WolCommand
            // throws.
            db.Add(new cmdRecord("set_user_switch", new int[] { 37, 22 },
                new cmdSection[] { new cmdSection("", c.F_INT, 20), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800 }));
            db.Add(new cmdRecord("set_nr_ramp_threshold", new int[] { 37, 25 },
                new cmdSection[] { new cmdSection("", c.F_Q19, 1), new cmdSection("", c.F_TER, 0) },
                new cmdSection[] { new cmdSection("", c.F_INT, 1) },
                new uint[] { 3675, 3710, 3800, 4200 }));

            //Tone generator
            db.Add(new cmdRecord("tonegen_reboot", new int[] { 3, 0 }, null, null));
            db.Add(new cmdRecord("tonegen_conf", new int[] { 3, 1 }, null, null));
            db.Add(new cmdRecord("tonegen_error", new int[] { 3, 2 }, null, null));
            db.Add(new cmdRecord("tonegen_brownout", new int[] { 3, 5 }, null, null));
            // Ten integer words; WolToneGen fills the first five.
            db.Add(new cmdRecord("tonegen_seq", new int[] { 3, 4 },
                new cmdSection[] { new cmdSection("toneseq", c.F_INT, 10) }, null));

            //Data log
            db.Add(new cmdRecord("get_datalog", new int[] { 40 },
                new cmdSection[] { new cmdSection("datalog_index", c.F_INT, 1) },
                new cmdSection[]
                {
                    new cmdSection("Preset", c.F_INT, 6),
                    new cmdSection("ANF", c.F_INT, 1),
                    new cmdSection("CGA", c.F_INT, 1),
                    new cmdSection("WNR", c.F_INT, 1),
                    new cmdSection("Bass", c.F_INT, 9),
                    new cmdSection("Treble", c.F_INT, 9),
                    new cmdSection("Volume", c.F_INT, 9),
                    new cmdSection("Front_Sanity", c.F_INT, 1),
                    new cmdSection("Rear_Sanity", c.F_INT, 1),
                    new cmdSection("Front_Level", c.F_INT, 7),
                    new cmdSection("Rear_Level", c.F_INT, 7),
                    new cmdSection("Usage", c.F_INT, 17),
                    new cmdSection("Charging", c.F_INT, 9),
                    new cmdSection("Bootup_Voltage", c.F_INT, 5),
                    new cmdSection("Battery_Runtime", c.F_INT, 17)
                }));
            // Sends no data and receives one integer.
            db.Add(new cmdRecord("set_datalog", new int[] { 41 }, null,
                new cmdSection[] { new cmdSection("", c.F_INT, 1) }));

            //PC interface
            db.Add(new cmdRecord("pcif_unlock", new int[] { 42, 0 },
                new cmdSection[] { new cmdSection("", c.F_INT, 2) }, null));
            db.Add(new cmdRecord("pcif_lock", new int[] { 42, 1 }, null, null));
            // Used only by WolPCIFMode, which takes this single record without version matching.
            db.Add(new cmdRecord("pcif_mode", new int[] { 43 }, null,
                new cmdSection[] { new cmdSection("I2CMode", c.F_INT, 1) },
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));

            //Disable most algorithms in one go
            db.Add(new cmdRecord("disable_most", new int[] { 28, 5, 0, 6, 0, 7, 0, 15, 0, 16, 0, 1, 0, 10, 0, 13, 0, 12, 0, -12 }, null, null,
                new uint[] { 2532, 2800, 3120 }));
            // The header itself carries the enable/value pairs ending in -12; no data_out values
            // are sent.
            db.Add(new cmdRecord("disable_most", new int[] { 28, 5, 0, 6, 0, 7, 0, 15, 0, 16, 0, 1, 0, 10, 0, 13, 0, 12, 0, 15, 0, 14, 0, 21, 0, -12 }, null, null,
                new uint[] { 3550, 3675, 3710, 3800, 4200 }));

            // Assigned only after all records are added.
            wolCmdDB = db;
        }

        #endregion Command Database
    }

}
