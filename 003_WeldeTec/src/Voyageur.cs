/*
 * Drives a hearing-aid device one ear at a time: the public methods read and write calibration,
 * configuration, audiogram, fitting, AFC coefficients and settings, and the private helpers turn
 * each operation into register-page reads and command writes. Every device exchange goes through
 * three primitives, VoyShortUserCommand (a bare preamble), VoyLongUserCommand (preamble plus
 * payload) and VoyShortRead (an address command followed by a 32-byte page read), each framed by
 * AssemblePreamble and carried by ZH.ZHComm. Per-ear state lives in ZH.hearingAid[(int)ear].
 * VoyGetConfig fills in the product, feature flags, afcScale, tip, serial number and calibration
 * date and then sets validConfig, and many public methods call it first when validConfig is false.
 * Device values are mostly 20-bit fields packed across byte boundaries and converted with the
 * fixed-point helpers in Wolverine, and writes are usually followed by a reinit or reboot command.
 */
using System;
using SoundDesign.COMMIFNet;
using System.Text;

namespace WeldeTec
{
    internal class Voyageur
    {
        /// <summary>
        /// Protocol constants: AssemblePreamble shifts the PA_ action and destination codes into a
        /// request preamble, and the _BIT masks are tested against the 20-bit options word that
        /// VoyGetProduct reads from the product page.
        /// </summary>
        private static class V
        {
            internal const int MAX_PAYLOAD_SIZE = 12;

            /// <summary>
            /// Action codes occupy bits 21–23 of the preamble: VoyLongUserCommand uses
            /// PA_WRITE_PAGE, VoyShortUserCommand uses PA_WRITE_PREAMBLE and VoyShortRead uses
            /// PA_READ_PAGE.
            /// </summary>
            internal const int PA_WRITE_PAGE = 1;
            internal const int PA_WRITE_PREAMBLE = 3;
            internal const int PA_READ_PAGE = 4;
            internal const int PA_READ_PREAMBLE = 5;
            /// <summary>
            /// Destination codes occupy bits 19–20: the read request goes to PA_DEST_HW and every
            /// write goes to PA_DEST_MDSP.
            /// </summary>
            internal const int PA_DEST_HW = 2;
            internal const int PA_DEST_MDSP = 3;
            internal const int PA_CMD_DEFAULT = 0;

            internal const int XFERSN = 0;
            internal const int XFERCALDATE = 1;
            internal const int XFERVER = 2;
            internal const int XFERBATTEMP = 3;
            internal const int XFERRCVRCAL = 4;
            internal const int XFERRETSPL = 6;
            internal const int XFERMICSENS = 9;
            internal const int XFER2CCTO711 = 14;
            /// <summary>
            /// VoyGetProduct tests AFC_BIT, NL1_BIT, TIP_BIT and E2P_BIT; for example, options
            /// 0x52800 sets NL1 (0x40000), AFC (0x10000), TIP (0x2000) and E2P (0x0800).
            /// </summary>
            internal const int ANSI_BIT = 0x80000;
            internal const int NL1_BIT = 0x40000;
            internal const int ANF_BIT = 0x20000;
            internal const int AFC_BIT = 0x10000;
            internal const int TIP_BIT = 0x2000;
            internal const int E2P_BIT = 0x0800;
        }

        /// <summary>
        /// Fills micSens (8 values), rcvrCal (16 values), retspl and couplerTable2CCto711 (16
        /// values each). micSens and rcvrCal come from the device, while the other two are copied
        /// from the table row chosen by the product's hwVersion. The caller allocates all four
        /// arrays with at least those lengths. The method throws if hwVersion matches none of the
        /// three rows.
        /// </summary>
        internal static void VoyGetCalibration(EarType ear, double[] micSens, double[] rcvrCal, double[] retspl, double[] couplerTable2CCto711)
        {
            //based on hwVersion
            double[][] retsplRef = new double[3][] {
                new double[16] {14.29, 12.64, 10.49, 5.45, 2.1, 1.05, -0.39, 2.03, 1.41, 4.09, 2.97, -2.09, 0.55, 0.75, -1.76, 0.56},  //Intra 3/4
                new double[16] {9.31, 8.1, 8.04, 4.93, 3.03, 2.31, 0.94, 3.5, 3.78, 5.33, 3.28, 0.51, -0.20, -0.40, -3.64, 7.45},     //Invisible C
                new double[16] {14.5334, 12.9402, 10.6979, 5.3911, 2.1704, 1.1598, -0.2308, 2.2504, 1.7016, 3.6084, 2.542, -2.0899, 1.5486, -0.4472, -2.6636, 2.8541}  //Flex
            };
            double[][] couplerTable2CCto711Ref = new double[3][] {
                new double[16] {5.7171, 5.7384, 5.7642, 5.7837, 5.8446, 6.038, 7.4863, 9.2076, 9.9809, 10.7929, 11.7541, 12.8392, 14.4132, 16.2161, 17.9372, 19.3001}, //Intra 3/4
                new double[16] {5.3389, 5.3656, 5.4057, 5.4414, 5.5209, 5.7775, 7.2735, 8.8343, 9.5274, 10.2764, 11.1235, 11.9962, 12.9604, 14.4073, 15.443, 15.7114}, //Invisible C
                new double[16] {6.363, 6.3701, 6.2855, 6.2128, 6.3087, 6.5619, 7.9659, 9.311, 9.7654, 11.4579, 12.6268, 13.1464, 13.4632, 16.1128, 15.6958, 20.7053} //Flex
            };
            // VoyShortRead copies 32 bytes into this buffer, and each unpacking loop below
            // consumes 20 of them as four groups of five bytes.
            byte[] b = new byte[128];
            int index;

            int i, k, l, m, n;
            int[] offset = new int[2];

            // Configuration must be loaded first because VoyGetConfig sets the product whose
            // hwVersion selects the table row at the end.
            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            //get aid mic sens; two signed 20-bit values packed in every five bytes
            Voyageur.VoyShortRead(ear, 0x48C0, b);
            // Each pass unpacks one five-byte group into two values, so four passes yield
            // micSens[0] through micSens[7].
            k = 0;
            index = 0;
            while (k < 8)
            {
                // First value: all of byte 0, all of byte 1 and the high nibble of byte 2 make 20
                // bits. For example, bytes 00 20 0F FF FF give 0x00200 here.
                l = (int)((uint)b[index++] << 12);
                l |= (int)((uint)b[index++] << 4);
                l |= (int)((uint)(b[index]) >> 4);
                // Bit 19 is the sign of a 20-bit field; OR-ing in the upper 12 bits turns 0xFFFFF
                // into -1.
                if ((l & 0x80000) != 0)	/* sign extend */
                    l |= unchecked((int)0xfff00000);
                // Converts fixed point to double with exponent -9, the exponent used for every
                // calibration and ICL field in this class.
                Wolverine.FixedToDouble(l, -9, out micSens[k++]);

                // Second value: the low nibble of byte 2 plus bytes 3 and 4. With the example
                // bytes this gives 0xFFFFF, which sign extension turns into -1.
                l = (int)((uint)(b[index++] & 0xf) << 16);
                l |= (int)((uint)b[index++] << 8);
                l |= (int)((uint)b[index++]);
                if ((l & 0x80000) != 0)	/* sign extend */
                    l |= unchecked((int)0xfff00000);
                Wolverine.FixedToDouble(l, -9, out micSens[k++]);
            }

            //regular aid receiver cal; same packing as mic sens
            offset[0] = 0x20C0;
            offset[1] = 0x28C0;
            for (n = 0; n < 2; n++) {
                Voyageur.VoyShortRead(ear, offset[n], b);
                k = 0;
                index = 0;
                while (k < 8)
                {
                    l = (int)((uint)b[index++] << 12);
                    l |= (int)((uint)b[index++] << 4);
                    l |= (int)((uint)(b[index]) >> 4);
                    if ((l & 0x80000) != 0)	/* sign extend */
                        l |= unchecked((int)0xfff00000);
                    Wolverine.FixedToDouble(l, -9, out rcvrCal[n * 8 + k++]);

                    l = (int)((uint)(b[index++] & 0xf) << 16);
                    l |= (int)((uint)b[index++] << 8);
                    l |= (int)((uint)b[index++]);
                    if ((l & 0x80000) != 0)	/* sign extend */
                        l |= unchecked((int)0xfff00000);
                    Wolverine.FixedToDouble(l, -9, out rcvrCal[n * 8 + k++]);
                }
            }

            // hwVersion is either a family code in bits 16–19 (VoyGetProduct reduces it to this
            // form for firmware below 1496) or a small index. 0x00010000 or 1–5 selects row 0,
            // 0x00020000 selects row 1, and 0x00030000 or 6–8 selects row 2.
            k = (int)ZH.hearingAid[(int)ear].product.hwVersion;
            if (k == 0x00010000 || (k >= 1 && k <= 5)) //Intra 3/4
            {
                l = 0;
            }
            else if (k == 0x00020000)     //Invisible C
            {
                l = 1;
            }
            else if (k == 0x00030000 || (k >= 6 && k <= 8))  //Flex
            {
                l = 2;
            }
            else
            {
                throw new Exception("ERR_INVALID_PRODUCT: Invalid product found");
            }
            // Exactly 16 values are copied, so both destination arrays need at least 16 slots.
            Array.Copy(retsplRef[l], retspl, 16);
            Array.Copy(couplerTable2CCto711Ref[l], couplerTable2CCto711, 16);
    
        }

        /// <summary>
        /// Loads per-ear configuration in a fixed order. VoyGetProduct must run first because it
        /// sets featureTIP, which decides whether the tip type is read from the device or defaulted
        /// to 1. validConfig is set only after every read succeeds, so an exception (an unsupported
        /// product, for instance) leaves it false and the next caller repeats the whole sequence.
        /// </summary>
        internal static void VoyGetConfig(EarType ear)
        {
            VoyGetProduct(ear);

            if (ZH.hearingAid[(int)ear].featureTIP)
                Voyageur.VoyReadTipType(ear);
            else
                ZH.hearingAid[(int)ear].tip = 1;

            Voyageur.VoyReadSerialNumber(ear);
            Voyageur.VoyReadCalDate(ear);

            ZH.hearingAid[(int)ear].validConfig = true;
        }

        /// <summary>
        /// Writes the tip type and restarts the device. A tip of -1 skips the device write but is
        /// still stored. On devices without featureTIP nothing is written and only the stored value
        /// changes.
        /// </summary>
        internal static void VoySetConfig(EarType ear, int tip)
        {
            int k = (int)ear;

            if (!ZH.hearingAid[k].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            if (ZH.hearingAid[k].featureTIP && tip != -1)
                Voyageur.VoyWriteTipType(ear, tip);

            ZH.hearingAid[k].tip = tip;
                        
            // The reboot is sent every time, even when no tip was written.
            VoyReboot(ear);
        }

        /// <summary>
        /// Reads the 16 audiogram bytes from a page that depends on featureAFC. Array.Copy widens
        /// each byte to a double, so the values are whole numbers from 0 to 255, and audiogram
        /// needs at least 16 slots.
        /// </summary>
        internal static void VoyGetAudiogram(EarType ear, double[] audiogram)
        {
            byte[] b = new byte[128];
            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            if( ZH.hearingAid[(int)ear].featureAFC )
                Voyageur.VoyShortRead(ear, 0x0890, b);
            else
                Voyageur.VoyShortRead(ear, 0x0080, b);

            Array.Copy(b, 0, audiogram, 0, 16);
        }

        /// <summary>
        /// Writes 16 audiogram values as bytes, so the cast truncates any fractional part. The
        /// write addresses are the read addresses of VoyGetAudiogram plus 2, the same read/write
        /// pairing used for the OSPL, IRT, IST, AFC and tip pages.
        /// </summary>
        internal static void VoySetAudiogram(EarType ear, double[] audiogram)
        {
            byte[] outData = new byte[128];
            int index;

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            // ConvertAll replaces the 128-byte buffer with an array as long as audiogram.
            // VoyLongUserCommand copies its first 16 bytes, so audiogram needs at least 16
            // entries.
            outData = Array.ConvertAll(audiogram, d => (byte)d);
            if (ZH.hearingAid[(int)ear].featureAFC)
                index = 0x0892;
            else
                index = 0x0082;

            VoyLongUserCommand(ear, index, 16, outData);

            VoyShortUserCommand(ear, 0x01E2);	// reinit
        }

        /// <summary>
        /// Reads the device's current OSPL50/90, IRT/IST and ICL threshold into fitData. It then
        /// resets adjustedICLThreshold to the value just read and all 16 expansion ratios to the
        /// product default, so that values left by the caller do not reach Compute_FW_Fit_Inv. That
        /// call uses the product's channel count and the stored tip.
        /// </summary>
        internal static void VoyGetFitting(EarType ear, ValtarenFitting.FitData fitData)
        {
            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            Voyageur.VoyReadOSPL(ear, fitData);
            Voyageur.VoyReadIrtIst(ear, fitData);
            Voyageur.VoyReadICL(ear, fitData);
            fitData.adjustedICLThreshold = fitData.ICLThreshold;
            for (int c = 0; c < 16; c++)
                fitData.FW_ExpRatio[c] = ZH.hearingAid[(int)ear].product.defaultExpRatio;
            ValtarenFitting.Compute_FW_Fit_Inv(fitData, ZH.hearingAid[(int)ear].product.numChannelsForFitting,
                ZH.hearingAid[(int)ear].tip, ChipType.cipv2);
        }

        /// <summary>
        /// Computes the forward fit for 16 channels and the ICL threshold from the computed OSPL90,
        /// then writes the fit. OSPL is always written; IRT/IST and the ICL threshold are written
        /// only when featureNL1 is set. Without NL1, both thresholds in fitData are forced to 80.
        /// </summary>
        internal static void VoySetFitting(EarType ear, ValtarenFitting.FitData fitData, bool writeEEPROM)
        {
            int k = (int)ear;

            if (!ZH.hearingAid[k].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            ValtarenFitting.Compute_FW_Fit(fitData, 16, ZH.hearingAid[k].tip, ChipType.cipv2);
            ValtarenFitting.ICLThreshCalc(fitData.FW_OSPL90, ZH.hearingAid[k].product.isPower, fitData
                , ZH.hearingAid[k].tip, ChipType.cipv2);

            Voyageur.VoyWriteOSPL(ear, fitData);

            if (ZH.hearingAid[k].featureNL1)
                Voyageur.VoyWriteIrtIst(ear, fitData);

            Voyageur.VoyShortUserCommand(ear, 0x04F2);  // t20 shape

            if (ZH.hearingAid[k].featureNL1)
            {
                // useAdjustedICLThreshold selects which threshold is written; VoyVerifyFitting
                // makes the same choice when it compares.
                if (fitData.useAdjustedICLThreshold)
                    Voyageur.VoyWriteICL(ear, fitData.adjustedICLThreshold);
                else
                    Voyageur.VoyWriteICL(ear, fitData.ICLThreshold);
            }
            else
            {
                fitData.adjustedICLThreshold = 80.0f;
                fitData.ICLThreshold = 80.0f;
            }

            // 0x07E2 is sent here only on request, but VoyWriteIrtIst already sends it whenever
            // NL1 is set.
            if (writeEEPROM)
                Voyageur.VoyShortUserCommand(ear, 0x07E2);	// reinit
        }

        /// <summary>
        /// Recomputes the fit exactly as VoySetFitting does, reads the device back and throws on
        /// the first mismatch. The comparisons use exact double equality while the device holds
        /// bytes, so a check passes only when the computed values are whole numbers from 0 to 255.
        /// The reads overwrite fitData's OSPL, IRT, IST and ICL fields with the device values.
        /// </summary>
        internal static void VoyVerifyFitting(EarType ear, ValtarenFitting.FitData fitData)
        {
            int k = (int)ear;

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            ValtarenFitting.Compute_FW_Fit(fitData, 16, ZH.hearingAid[k].tip, ChipType.cipv2);
            ValtarenFitting.ICLThreshCalc(fitData.FW_OSPL90, ZH.hearingAid[k].product.isPower, fitData,
                ZH.hearingAid[k].tip, ChipType.cipv2);

            double iclThreshRef;
            double[] iTemp = new double[16];
            double[] iTemp2 = new double[16];

            // The snapshots are needed because VoyReadOSPL writes the device values directly into
            // fitData.FW_OSPL50 and FW_OSPL90.
            Array.Copy(fitData.FW_OSPL50, iTemp, 16);
            Array.Copy(fitData.FW_OSPL90, iTemp2, 16);

            Voyageur.VoyReadOSPL(ear, fitData);
            for (int i = 0; i < 16; i++)
            {
                if (iTemp[i] != fitData.FW_OSPL50[i])
                {
                    throw new Exception("ERR_VERIFY_FAILED: Failed to verify OSPL50");
                }
                if (iTemp2[i] != fitData.FW_OSPL90[i])
                {
                    throw new Exception("ERR_VERIFY_FAILED: Failed to verify OSPL90");
                }
            }

            // Once the OSPL check has passed, the same two buffers are reused for IRT and IST.
            Array.Copy(fitData.FW_IRT, iTemp, 16);
            Array.Copy(fitData.FW_IST, iTemp2, 16);

            Voyageur.VoyReadIrtIst(ear, fitData);

            // IRT/IST and the ICL threshold are checked only with NL1, matching the writes in
            // VoySetFitting. Without NL1, VoyReadIrtIst has filled in fixed defaults that are
            // never compared.
            if (ZH.hearingAid[k].featureNL1)
            {
                if (fitData.useAdjustedICLThreshold)
                    iclThreshRef = fitData.adjustedICLThreshold;
                else
                    iclThreshRef = fitData.ICLThreshold;

                Voyageur.VoyReadICL(ear, fitData);

                // After VoyReadICL, fitData.ICLThreshold holds the device value, and it is
                // compared with the threshold chosen before the read.
                if (iclThreshRef != fitData.ICLThreshold)
                    throw new Exception("ERR_VERIFY_FAILED: Failed to verify ICL Threshold");

                for (int i = 0; i < 16; i++)
                {
                    if (iTemp[i] != fitData.FW_IRT[i])
                    {
                        throw new Exception("ERR_VERIFY_FAILED: Failed to verify IRT");
                    }
                    if (iTemp2[i] != fitData.FW_IST[i])
                    {
                        throw new Exception("ERR_VERIFY_FAILED: Failed to verify IST");
                    }
                }
            }
            else
            {
                fitData.ICLThreshold = 80;
                fitData.adjustedICLThreshold = 80;
            }
        }

        /// <summary>
        /// Reads the coefficient sets for mic 0 (front), 1 (rear) and 2 (both) into whichever
        /// arrays are non-null; each array needs 40 slots. Configuration is not loaded here, so
        /// afcScale must already have been set by VoyGetConfig.
        /// </summary>
        internal static void VoyGetAFC(EarType ear, int[] front, int[] rear, int[] both)
        {
            if (front != null)
                Voyageur.VoyReadAFC(ear, 0, front);
            if (rear != null)
                Voyageur.VoyReadAFC(ear, 1, rear);
            if (both != null)
                Voyageur.VoyReadAFC(ear, 2, both);
        }

        /// <summary>
        /// Writes the non-null coefficient sets, then sends a single reinit after all of the
        /// writes.
        /// </summary>
        internal static void VoySetAFC(EarType ear, int[] front, int[] rear, int[] both)
        {
            if (front != null)
                Voyageur.VoyWriteAFC(ear, 0, front);
            if (rear != null)
                Voyageur.VoyWriteAFC(ear, 1, rear);
            if (both != null)
                Voyageur.VoyWriteAFC(ear, 2, both);

            Voyageur.VoyShortUserCommand(ear, 0x06E2);    //Reinit
        }

        /// <summary>
        /// Reads all three sets back and compares them with the expected arrays. All three
        /// arguments must be non-null with at least 40 entries.
        /// </summary>
        internal static void VoyVerifyAFC(EarType ear, int[] front, int[] rear, int[] both)
        {
            int k = (int)ear;

            int[] afc_in = new int[40];
            int[] afc_out = new int[40];
            int[] afc_out2 = new int[40];
            // The device keeps only a 20-bit field that sits in bits 12–31 before the right shift
            // by afcScale, so only the bits that survive are compared. With afcScale 4 the mask is
            // 0xFFFFFF00, and the low 8 bits of each expected value are ignored.
            int mask = (unchecked((int)0xfffff000) >> (ZH.hearingAid[k].afcScale));

            VoyGetAFC(ear, afc_in, afc_out, afc_out2);

            // k held the ear index and is reused as the loop counter once the mask has been
            // computed.
            for (k = 0; k < 40; k++)
            {
                if (afc_in[k] != (front[k] & mask))
                    throw new Exception("ERR_VERIFY_FAILED: Failed to verify front AFC coefficients");
                if (afc_out[k] != (rear[k] & mask))
                    throw new Exception("ERR_VERIFY_FAILED: Failed to verify rear AFC coefficients");
                if (afc_out2[k] != (both[k] & mask))
                    throw new Exception("ERR_VERIFY_FAILED: Failed to verify DMNF AFC coefficients");
            }
        }

        /// <summary>
        /// Runs a timed training sequence: enter PTA mode, run LMS commands that depend on
        /// featureAFC, reinit, then reboot. The calling thread sleeps for at least 18 seconds with
        /// AFC or 26 seconds without it, plus one more second if the first PTA attempt fails.
        /// </summary>
        internal static void VoyTrainAFC(EarType ear)
        {
            int k = (int)ear;

            int i = 0;
            int shortdata;
            byte[] b = new byte[128];

            if (!ZH.hearingAid[(int)ear].validConfig)
            {
                Voyageur.VoyGetConfig(ear);
            }

            // enter PTA - active high
            while (i++ < 2)
            {
                // The loop makes at most two attempts: i is 1 and then 2 inside the body, and a
                // failure on the second attempt throws.
                Voyageur.VoyShortUserCommand(ear, 0x04B2);
                Voyageur.VoyShortRead(ear, 0x00B0, b);
                // 20-bit value from byte 0, byte 1 and the high nibble of byte 2. 0x2000 means
                // byte 0 is 0x02, byte 1 is 0 and the high nibble of byte 2 is 0.
                shortdata = (int)((uint)(b[0]) << 12) | (int)((uint)b[1] << 4) | (int)((uint)(b[2]) >> 4);
                if (shortdata == 0x2000)
                    break;
                if (i == 2)
                    throw new Exception("ERR_PTA_MODE: Failed to enter PTA mode");
                System.Threading.Thread.Sleep(1000);
            }
            System.Threading.Thread.Sleep(1000);

            // The same five-byte payload goes to 0x0282 and then to 0x0382, each followed by six
            // seconds of waiting; for power products only byte 2 differs.
            if (ZH.hearingAid[k].featureAFC)
            {
                // start LMS
                b[0] = 0x00;
                b[1] = 0x05;        // mono
                b[2] = 0x00;
                b[3] = 0x00;
                b[4] = 0x3c;        // max output g80 @t50 65dB
                if (ZH.hearingAid[k].product.isPower)
                    b[2] = 0x80;        // max g80 @ t50 moutn65dB
                Voyageur.VoyLongUserCommand(ear, 0x0282, 5, b);
                System.Threading.Thread.Sleep(6000);
                Voyageur.VoyLongUserCommand(ear, 0x0382, 5, b);
                System.Threading.Thread.Sleep(6000);
            }
            else
            {
                Voyageur.VoyShortUserCommand(ear, 0x20B2);  // REAR MIC LMS 90 dB
                System.Threading.Thread.Sleep(20000);
            }

            Voyageur.VoyShortUserCommand(ear, 0x06E2);  // reinit
            Voyageur.VoyReboot(ear);
            System.Threading.Thread.Sleep(5000);
        }



        /// <summary>
        /// Maps a setting name to a device command. Names are compared exactly and
        /// case-sensitively, and an unknown name sends nothing. Program names send bare commands,
        /// the two tone names send six bytes with 3F FF F8 in bytes 3–5, and Mute/Unmute send one
        /// byte to 0x01F2.
        /// </summary>
        internal static void VoySetSettings(EarType ear, String cmd_str)
        {
            byte[] data_out = new byte[128];
            Array.Clear(data_out, 0, 128);

            if (cmd_str == "Quiet")
            {
                Voyageur.VoyShortUserCommand(ear, 0x20A2);
            }
            else if (cmd_str == "Party")
            {
                Voyageur.VoyShortUserCommand(ear, 0x40A2);
            }
            else if (cmd_str == "Dining")
            {
                Voyageur.VoyShortUserCommand(ear, 0x00A2);
            }
            else if (cmd_str == "Music")
            {
                Voyageur.VoyShortUserCommand(ear, 0x60A2);
            }
            else if (cmd_str == "Reboot Tone")
            {
                data_out[3] = 0x3F; data_out[4] = 0xff; data_out[5] = 0xf8;
                Voyageur.VoyLongUserCommand(ear, 0x0662, 6, data_out);
            }
            else if (cmd_str == "Low Battery")
            {
                data_out[3] = 0x3F; data_out[4] = 0xff; data_out[5] = 0xf8;
                Voyageur.VoyLongUserCommand(ear, 0x0A62, 6, data_out);
            }
            else if (cmd_str == "Mute")
            {
                data_out[0] = 0x40;
                Voyageur.VoyLongUserCommand(ear, 0x01F2, 1, data_out);
            }
            else if (cmd_str == "Unmute")
            {
                data_out[0] = 0x00;
                Voyageur.VoyLongUserCommand(ear, 0x01F2, 1, data_out);
            }
        }

        /// <summary>
        /// Reads page 0x00D0 and scales an 8-bit reading to a value between 0 and 1.5.
        /// </summary>
        internal static Double VoyGetBtyVoltage(EarType ear)
        {
            byte[] data_from_aid = new byte[128];
            int command = 0x00D0;

            Voyageur.VoyShortRead(ear, command, data_from_aid);
            // The reading is the low nibble of byte 1 followed by the high nibble of byte 2. For
            // example, byte 1 = 0x0A and byte 2 = 0x80 give 0xA8 = 168, and 168 × 1.5 / 255 ≈
            // 0.988.
            int batteryValue = (((ushort)data_from_aid[1] & 0xf) << 4) | ((int)data_from_aid[2] >> 4);
            return (Double)batteryValue * 1.5 / 255.0;
        }

        /// <summary>
        /// Sends 0x08B2, but first sends the PTA-entry command unless byte 2 of status page 0x00B0
        /// already equals 0x02.
        /// </summary>
        internal static void VoyReboot(EarType ear)
        {
            byte[] data = new byte[128];
            VoyShortRead(ear, 0x00B0, data);
            if( data[2] != 0x02 )
                Voyageur.VoyShortUserCommand(ear, 0x04B2);	// enter pta mode
            Voyageur.VoyShortUserCommand(ear, 0x08B2);
        }

        #region private methods

        /// <summary>
        /// Reads OSPL50 and OSPL90 from two pages and widens the first 16 bytes of each into
        /// fitData's arrays, which need 16 slots.
        /// </summary>
        private unsafe static void VoyReadOSPL(EarType ear, ValtarenFitting.FitData fitData)
        {
            byte[] b = new byte[128];

            Voyageur.VoyShortRead(ear, 0x0090, b);
            Array.Copy(b, 0, fitData.FW_OSPL50, 0, 16);

            Voyageur.VoyShortRead(ear, 0x0290, b);
            Array.Copy(b, 0, fitData.FW_OSPL90, 0, 16);
        }

        /// <summary>
        /// Each value is truncated to a byte. 0x0092 and 0x0292 are the read addresses plus 2, and
        /// 0x02E2 follows both writes.
        /// </summary>
        private unsafe static void VoyWriteOSPL(EarType ear, ValtarenFitting.FitData fitData)
        {
            byte[] b = new byte[128];
            byte[] b2 = new byte[128];

            b = Array.ConvertAll(fitData.FW_OSPL50, d => (byte)d);
            b2 = Array.ConvertAll(fitData.FW_OSPL90, d => (byte)d);

            Voyageur.VoyLongUserCommand(ear, 0x0092, 16, b);
            Voyageur.VoyLongUserCommand(ear, 0x0292, 16, b2);
            Voyageur.VoyShortUserCommand(ear, 0x02E2);
        }

        /// <summary>
        /// Without NL1 nothing is read from the device: IRT gets fixed values repeated in pairs
        /// across the 16 channels and IST gets 100 everywhere. With NL1, the first 16 bytes of
        /// pages 0x0490 and 0x0690 are widened into FW_IRT and FW_IST.
        /// </summary>
        private unsafe static void VoyReadIrtIst(EarType ear, ValtarenFitting.FitData fitData)
        {
            int i;
            byte[] b = new byte[128];
            if (!ZH.hearingAid[(int)ear].featureNL1)
            {
                i = 0;
                fitData.FW_IRT[i++] = 46.28;
                fitData.FW_IRT[i++] = 46.28;
                fitData.FW_IRT[i++] = 44.38;
                fitData.FW_IRT[i++] = 44.38;
                fitData.FW_IRT[i++] = 42.30;
                fitData.FW_IRT[i++] = 42.30;
                fitData.FW_IRT[i++] = 38.66;
                fitData.FW_IRT[i++] = 38.66;
                fitData.FW_IRT[i++] = 35.09;
                fitData.FW_IRT[i++] = 35.09;
                fitData.FW_IRT[i++] = 30.77;
                fitData.FW_IRT[i++] = 30.77;
                fitData.FW_IRT[i++] = 28.61;
                fitData.FW_IRT[i++] = 28.61;
                fitData.FW_IRT[i++] = 27.42;
                fitData.FW_IRT[i++] = 27.42;

                for (i = 0; i < 16; i++)
                    fitData.FW_IST[i] = 100;

                return;
            }

            Voyageur.VoyShortRead(ear, 0x0490, b);
            Array.Copy(b, fitData.FW_IRT, 16);
            Voyageur.VoyShortRead(ear, 0x0690, b);
            Array.Copy(b, fitData.FW_IST, 16);
        }

        /// <summary>
        /// Assembles 100 bytes from four 25-byte pages into b0 and unpacks 40 coefficients, two per
        /// five bytes. mic &lt;&lt; 12 is OR-ed into each page address, so mic 2 turns 0x0120 into
        /// 0x2120.
        /// </summary>
        private unsafe static void VoyReadAFC(EarType ear, int mic, int[] afc)
        {
            int k, l, lLSB, lMSB;
            byte[] b = new byte[128], b0 = new byte[128];
            int afcScale = ZH.hearingAid[(int)ear].afcScale;

            // The first page is read straight into b0. Its bytes 25–31 are then overwritten by the
            // next page, because each page contributes only 25 bytes.
            Voyageur.VoyShortRead(ear, 0x0120 | mic << 12, b0);

            Voyageur.VoyShortRead(ear, 0x0220 | mic << 12, b);
            Array.Copy(b, 0, b0, 25, 25);

            Voyageur.VoyShortRead(ear, 0x0320 | mic << 12, b);
            Array.Copy(b, 0, b0, 50, 25);

            Voyageur.VoyShortRead(ear, 0x0420 | mic << 12, b);
            Array.Copy(b, 0, b0, 75, 25);

            k = 0;
            l = 0;
            while (k < 40)
            {
                // Each 20-bit field is placed in bits 12–31 so that its sign lands in bit 31, and
                // the arithmetic right shift by afcScale then sign-extends and scales it. With
                // afcScale 4, bytes FF FF F0 00 01 give lMSB = 0xFFFFF000 >> 4 = -256 and lLSB =
                // 0x00001000 >> 4 = 256.
                lMSB = b0[l++] << 24;
                lMSB |= (b0[l++] << 16);
                lMSB |= ((b0[l]) & 0xf0) << 8;
                lLSB = (b0[l++] & 0xf) << 28;
                lLSB |= b0[l++] << 20;
                lLSB |= b0[l++] << 12;
                afc[k++] = lMSB >> afcScale;
                afc[k++] = lLSB >> afcScale;
            }
        }

        /// <summary>
        /// Reverses VoyReadAFC: each coefficient is shifted left by afcScale, and bits 12–31 of two
        /// coefficients are packed into every five bytes, giving 100 bytes sent as four 25-byte
        /// writes. afc needs at least 40 entries, and bits below 12 after the shift are dropped,
        /// which is why VoyVerifyAFC masks them.
        /// </summary>
        private unsafe static void VoyWriteAFC(EarType ear, int mic, int[] afc)
        {
            int k, l, MSB, LSB;
            byte[] b = new byte[128];
            byte[] b0 = new byte[25];
            int afcScale = ZH.hearingAid[(int)ear].afcScale;

            k = 0;
            l = 0;
            while (k < 40)
            {
                MSB = afc[k] << afcScale;
                LSB = afc[k + 1] << afcScale;
                k += 2;
                b[l++] = (byte)((MSB & 0xff000000) >> 24);
                b[l++] = (byte)((MSB & 0x00ff0000) >> 16);
                // Byte 2 holds two nibbles: the high nibble is bits 12–15 of MSB and the low
                // nibble is bits 28–31 of LSB.
                b[l++] = (byte)((uint)(MSB & 0x0000f000) >> 8 | (LSB & 0xf0000000) >> 28);
                b[l++] = (byte)((LSB & 0x0ff00000) >> 20);
                b[l++] = (byte)((LSB & 0x000ff000) >> 12);
            }

            // The first write sends b directly. The other three go through b0 because
            // VoyLongUserCommand always copies from index 0 of its array.
            Voyageur.VoyLongUserCommand(ear, 0x0122 | mic << 12, 25, b);
            Array.Copy(b, 25, b0, 0, 25);
            Voyageur.VoyLongUserCommand(ear, 0x0222 | mic << 12, 25, b0);
            Array.Copy(b, 50, b0, 0, 25);
            Voyageur.VoyLongUserCommand(ear, 0x0322 | mic << 12, 25, b0);
            Array.Copy(b, 75, b0, 0, 25);
            Voyageur.VoyLongUserCommand(ear, 0x0422 | mic << 12, 25, b0);
        }

        /// <summary>
        /// Truncates IRT and IST to bytes, writes them to the read addresses plus 2, then sends
        /// 0x07E2.
        /// </summary>
        private unsafe static void VoyWriteIrtIst(EarType ear, ValtarenFitting.FitData fitData)
        {
            byte[] b = new byte[128];
            b = Array.ConvertAll(fitData.FW_IRT, d => (byte)d);
            Voyageur.VoyLongUserCommand(ear, 0x0492, 16, b);
            b = Array.ConvertAll(fitData.FW_IST, d => (byte)d);
            Voyageur.VoyLongUserCommand(ear, 0x0692, 16, b);
            Voyageur.VoyShortUserCommand(ear, 0x07E2);
        }

        /// <summary>
        /// Without featureAFC nothing is read and the threshold is set to 80. Otherwise the 20-bit
        /// field in bytes 0–2 of page 0x1070 is converted with exponent -9, and unlike the
        /// calibration fields it is not sign-extended.
        /// </summary>
        private unsafe static void VoyReadICL(EarType ear, ValtarenFitting.FitData fitData)
        {
            byte[] b = new byte[128];
            if (!ZH.hearingAid[(int)ear].featureAFC)
            {
                fitData.ICLThreshold = 80;
                return;
            }

            Voyageur.VoyShortRead(ear, 0x1070, b);
            int l = (int)((((uint)b[0]) << 12) | (((uint)b[1]) << 4) | (((uint)b[2]) >> 4));
            Wolverine.FixedToDouble(l, -9, out fitData.ICLThreshold);
        }

        /// <summary>
        /// Converts the threshold to a 20-bit mantissa with exponent -9; lScale is not sent. The
        /// mantissa goes into bytes 2–4 of a five-byte payload: its top four bits share byte 2 with
        /// a fixed high nibble of 0xA, and bytes 0–1 stay zero.
        /// </summary>
        private unsafe static void VoyWriteICL(EarType ear, double iclThresh)
        {
            int lMantissa, lScale;
            byte[] b = new byte[128];

            Wolverine.DoubleToFixed(iclThresh, -9, out lMantissa, out lScale);

            b[2] = (byte)((0xa0) | ((lMantissa & 0xf0000) >> 16));
            b[3] = (byte)((lMantissa & 0x0ff00) >> 8);
            b[4] = (byte)((lMantissa & 0x000ff));
            Voyageur.VoyLongUserCommand(ear, 0x0072, 5, b);
        }

        /// <summary>
        /// Uses the int[] overload, which passes the tip value to Wolverine.PackOutputBuffer as a
        /// one-word payload instead of copying bytes.
        /// </summary>
        private unsafe static void VoyWriteTipType(EarType ear, int fwTip)
        {
            int[] data = new int[8];
            data[0] = fwTip;

            Voyageur.VoyLongUserCommand(ear, 0x1A92, 1, data);
            Voyageur.VoyShortUserCommand(ear, 0x07E2);	// reinit
        }

        /// <summary>
        /// Identifies the product from page 0x10C0 and derives the per-ear feature flags and
        /// afcScale. If no exact hwVersion/fwVersion match is found, or the lookup throws,
        /// ProductList[0] is assigned and UnsupportedProductException is thrown. The throw inside
        /// try is caught by the catch-all and rethrown as the same exception type.
        /// </summary>
        private unsafe static void VoyGetProduct(EarType ear)
        {
            byte[] b;
            int index;
            haProduct prod;

            b = new byte[128];

            index = 0x10C0;

            Voyageur.VoyShortRead(ear, index, b);

            // Bytes 0–4 hold two 20-bit fields: hwVersion comes from byte 0, byte 1 and the high
            // nibble of byte 2, and fwVersion comes from the low nibble of byte 2, byte 3 and byte
            // 4.
            uint hwVersion = (uint)b[0] << 12 | (uint)b[1] << 4 | (uint)b[2] >> 4;
            uint fwVersion = ((uint)b[2] & 0xfu) << 16 | (uint)b[3] << 8 | b[4];

            // For firmware below 1496 only bits 16–19 of hwVersion are kept. For example, 0x10005
            // becomes 0x10000, the family-code form that VoyGetCalibration recognises.
            if (fwVersion < 1496u)
            {
                hwVersion &= 0x000F0000u;
            }

            try
            {
                prod = Products.ProductList.Find(delegate(haProduct prod2)
                {
                    return prod2.hwVersion == hwVersion && prod2.fwVersion == fwVersion;
                });

                if (prod == null)
                {
                    ZH.hearingAid[(int)ear].product = Products.ProductList[0];

                    throw new ZHEx.UnsupportedProductException("The connected product is not supported.");
                }

                ZH.hearingAid[(int)ear].product = prod;
            }
            catch
            {
                ZH.hearingAid[(int)ear].product = Products.ProductList[0];
                throw new ZHEx.UnsupportedProductException("The connected product is not supported.");
            }

            index=(int)ear;
            // chipID is 40 bits, running from the low nibble of byte 12 through the high nibble of
            // byte 17.
            ZH.hearingAid[index].chipID =
                ((ulong)(b[12] & 0xf) << 36 | (ulong)b[13] << 28 | (ulong)b[14] << 20 | (ulong)b[15] << 12 | (ulong)b[16] << 4 | (ulong)b[17] >> 4);
            // options is the next 20 bits: the low nibble of byte 17 followed by bytes 18 and 19.
            int options = (b[17] & 0xf) << 16 | b[18] << 8 | b[19];

            // For these two firmware versions all four features are off whatever options contains.
            if (ZH.hearingAid[index].product.fwVersion == 0x00000290u   // 656
                    || ZH.hearingAid[index].product.fwVersion == 0x0000032du)  // 813
            {
                ZH.hearingAid[index].featureAFC = false;
                ZH.hearingAid[index].featureNL1 = false;
                ZH.hearingAid[index].featureTIP = false;
                ZH.hearingAid[index].featureE2P = false;
            }
            else
            {
                ZH.hearingAid[index].featureAFC = ((options & V.AFC_BIT) != 0);
                ZH.hearingAid[index].featureNL1 = ((options & V.NL1_BIT) != 0);
                ZH.hearingAid[index].featureTIP = ((options & V.TIP_BIT) != 0);
                ZH.hearingAid[index].featureE2P = ((options & V.E2P_BIT) != 0);
            }
                
            // Without AFC, afcScale defaults to 4 and page 0x0080 is not read. With AFC, afcScale
            // is the 20-bit field made of the low nibble of byte 7 and bytes 8 and 9 of that page.
            if (!ZH.hearingAid[index].featureAFC)
            {
                ZH.hearingAid[index].afcScale = 4;
                return;
            }

            VoyShortRead(ear, 0x0080, b);
            int lTemp = (b[7] & 0xf) << 16;
            lTemp |= b[8] << 8;
            lTemp |= b[9];

            ZH.hearingAid[index].afcScale = lTemp;
        }

        /// <summary>
        /// Tip codes 0, 1 and 2 are taken from the high nibble of byte 2 of page 0x1A90. Any other
        /// nibble leaves tip at -1, the same value for which VoySetConfig skips its write.
        /// </summary>
        private unsafe static void VoyReadTipType(EarType ear)
        {
            byte[] b = new byte[128];
            int data_from_aid;
            int reg = 0x1A90;

            ZH.hearingAid[(int)ear].tip = -1;

            Voyageur.VoyShortRead(ear, reg, b);

            data_from_aid = ((b[2] >> 4) & 0xF);

            if (data_from_aid == 0x00)
                ZH.hearingAid[(int)ear].tip = 0;
            if (data_from_aid == 0x01)
                ZH.hearingAid[(int)ear].tip = 1;
            if (data_from_aid == 0x02)
                ZH.hearingAid[(int)ear].tip = 2;
        }

        /// <summary>
        /// The defaults are stored before the read so that they remain if it throws. Two 20-bit
        /// words each carry three 6-bit fields (bits 13–18, 7–12 and 1–6), and each field plus '0'
        /// becomes one character; bit 0 of the first word gives the side.
        /// </summary>
        private unsafe static void VoyReadSerialNumber(EarType ear)
        {
            byte[] b = new byte[128];
            int reg = 0x00C0;

            int index = (int)ear;

            ZH.hearingAid[index].serialNumber = "000000";
            ZH.hearingAid[index].side = 0;

            Voyageur.VoyShortRead(ear, reg, b);

            int d0 = (int)(((uint)b[0 + 0] << 12) | ((uint)b[0 + 1] << 4) | ((uint)b[0 + 2] >> 4));
            int d1 = (int)((((uint)b[0 + 2] & 0x0fu) << 16) | ((uint)b[0 + 3] << 8) | (uint)b[0 + 4]);
            // For example, d0 = 0x2107 holds the fields 1, 2 and 3, giving "123", and its bit 0 of
            // 1 gives side 0. Fields above 9 produce characters beyond '9'.
            byte[] snBytes = {
                (byte)(((d0 & 0x00007E000) >> 13) + '0'),
                (byte)(((d0 & 0x000001F80) >> 7) + '0'),
                (byte)(((d0 & 0x00000007E) >> 1) + '0'),
                (byte)(((d1 & 0x00007E000) >> 13) + '0'),
                (byte)(((d1 & 0x000001F80) >> 7) + '0'),
                (byte)(((d1 & 0x00000007E) >> 1) + '0')
            };

            ZH.hearingAid[index].serialNumber = Encoding.ASCII.GetString(snBytes);
            ZH.hearingAid[index].side = ((d0 & 0x1) ^ 0x1);   // least sig bit of sn1 is L/R (xor 0x1, but more explicit)
        }

        /// <summary>
        /// Decodes nibbles of page 0x08C0: the day is the high nibble of byte 0 plus one, the month
        /// is the next two nibbles read as decimal digits, and the year is 2000 plus the following
        /// two nibbles read as digits. The default string is stored first so it remains if the read
        /// throws.
        /// </summary>
        private unsafe static void VoyReadCalDate(EarType ear)
        {
            byte[] b = new byte[128];
            int reg = 0x08C0;
            int index = (int)ear;

            ZH.hearingAid[index].calibrationDate = "00/00/0000";

            Voyageur.VoyShortRead(ear, reg, b);
            int dd = ((b[0] >> 4) + 0x1);
            int mm = (((b[0] & 0xF) * 10) + (b[1] >> 4));
            int yy = (2000 + ((b[1] & 0xF) * 10) + (b[2] >> 4));

            // "d2" pads the day and month to two digits; the year always has four digits because
            // it is at least 2000.
            ZH.hearingAid[index].calibrationDate = dd.ToString("d2") + "/" + mm.ToString("d2") + "/" + yy.ToString("d2");
        }

        /// <summary>
        /// Splits a 24-bit reply preamble into fields: type in bits 22–23, level in bits 19–21,
        /// length in bits 16–18, icCode in bits 8–15, four flags in bits 7–4 and idWord in bits
        /// 0–3.
        /// </summary>
        private static DevStatus VoyExtractStatus(int preamble)
        {
            DevStatus dStatus = new DevStatus();

            dStatus.type = ((preamble & 0xC00000) >> 22);
            dStatus.level = (preamble & 0x380000) >> 19;
            dStatus.length = (preamble & 0x70000) >> 16;
            dStatus.icCode = (preamble & 0xFF00) >> 8;
            dStatus.GC5055_Error = ((preamble & 0x80) != 0);
            dStatus.preambleGood = ((preamble & 0x40) != 0);
            dStatus.crcEn = ((preamble & 0x20) != 0);
            dStatus.mdspBit = ((preamble & 0x10) != 0);
            dStatus.idWord = (preamble & 0xF);

            return dStatus;
        }


        /// <summary>
        /// A read is two exchanges: a bare command carrying the page address, then a read-page
        /// request whose reply holds a 3-byte preamble and 32 payload bytes. data_from_aid must
        /// hold at least 32 bytes; the callers here pass 128-byte buffers.
        /// </summary>
        private static void VoyShortRead(EarType ear, int command, byte[] data_from_aid)
        {
            int preamble;
            byte[] sda_out = new byte[35];
            byte[] sda_in = new byte[35];

            Voyageur.VoyShortUserCommand(ear, command);

            AssemblePreamble(V.PA_READ_PAGE, V.PA_DEST_HW, V.PA_CMD_DEFAULT, out preamble);

            Wolverine.PackOutputBuffer(preamble, null, 0, sda_out);

            // The two length arguments, 24 and 24 + 8*32, match the reply layout counted in bits:
            // 24 for the preamble and 256 more for the payload.
            sda_in = ZH.ZHComm.ReadSDA(ear, sda_out, 24, 24 + (8*32));

            preamble = ((int)sda_in[0] << 16) | (sda_in[1] << 8) | sda_in[2]; // Preamble is always three bytes

            DevStatus ds = Voyageur.VoyExtractStatus(preamble); // Not currently using this, may in the future.

            Array.Copy(sda_in, 3, data_from_aid, 0, 32); // Payload is always 32 bytes
        }

        /// <summary>
        /// Writes a page: the preamble goes in bytes 0–2, and the first nwords bytes of data_out
        /// follow from byte 3. nwords is the number of bytes copied and must not exceed 32 or the
        /// length of data_out. The full frame length is passed to WriteSDA whatever nwords is.
        /// </summary>
        private unsafe static void VoyLongUserCommand(EarType ear, int command, int nwords, byte[] data_out)
        {
            int preamble;
            byte[] sda_out = new byte[35];

            AssemblePreamble(V.PA_WRITE_PAGE, V.PA_DEST_MDSP, command, out preamble);
            Wolverine.PackOutputBuffer(preamble, null, 0, sda_out);
            Array.Copy(data_out, 0, sda_out, 3, nwords);
            ZH.ZHComm.WriteSDA(ear, sda_out, 24, 24 + (8 * 32));
        }

        private unsafe static void VoyLongUserCommand(EarType ear, int command, int nwords, int[] data_out)
        {
            int preamble;
            byte[] sda_out = new byte[35];

            AssemblePreamble(V.PA_WRITE_PAGE, V.PA_DEST_MDSP, command, out preamble);
            Wolverine.PackOutputBuffer(preamble, data_out, nwords, sda_out);
            ZH.ZHComm.WriteSDA(ear, sda_out, 24, 24 + (8 * 32));
        }

        /// <summary>
        /// Sends only the 24-bit preamble: both lengths are 24, so no payload follows. This is how
        /// bare commands and page addresses reach the device, including the address step of
        /// VoyShortRead.
        /// </summary>
        private unsafe static void VoyShortUserCommand(EarType ear, int command)
        {
            int preamble;
            byte[] sda_out = new byte[35];
            Array.Clear(sda_out, 0, 35); // Clear is essential here as improperly sized messages will be rejected by device
            AssemblePreamble(V.PA_WRITE_PREAMBLE, V.PA_DEST_MDSP, command, out preamble);
            Wolverine.PackOutputBuffer(preamble, null, 0, sda_out);
            ZH.ZHComm.WriteSDA(ear, sda_out, 24, 24);
        }

        /// <summary>
        /// Builds a 24-bit request preamble: the action in bits 21–23, the destination in bits
        /// 19–20, the low 15 bits of cmd bit-reversed in bits 4–18, and 0xB in bits 0–3. An unknown
        /// action or destination throws ArgumentException. For example, action 3, destination 3 and
        /// cmd 0x0001 give 0x600000 | 0x180000 | (0x4000 &lt;&lt; 4) | 0xB = 0x7C000B.
        /// </summary>
        private static void AssemblePreamble(int action, int dest, int cmd, out int preamble)
        {
            switch (action)
            {
                case V.PA_WRITE_PAGE:
                    break;
                case V.PA_WRITE_PREAMBLE:
                    break;
                case V.PA_READ_PAGE:
                    break;
                case V.PA_READ_PREAMBLE:
                    break;
                default:
                    throw new ArgumentException("ERR_INVALID_PA_ACTION: Preamble can not encode requested action");
            }

            if (dest != V.PA_DEST_HW && dest != V.PA_DEST_MDSP)
                throw new ArgumentException("ERR_INVALID_PA_DEST: Preamble can not encode requested destination");

            // The reversal moves bit b to bit 14 - b, so cmd 0x0003 becomes 0x6000; bit 15 and
            // higher bits of cmd are dropped.
            int bitReverseCmd = 0;
            for (int bit = 14; bit >= 0; bit--)
            {
                bitReverseCmd |= (((cmd & (1 << bit)) >> bit) << (14 - bit));
            }

            // Clear expects to see idword "CRC" of 1011b, remaining bits zero
            preamble = ((action << 21) | (dest << 19) | (bitReverseCmd << 4) | (0x0000000B));
        }

        #endregion
    }
}
