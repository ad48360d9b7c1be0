/*
 * Drives a pair of hearing aids and a charger through one programming box, using static state that
 * every caller shares. zOpen opens a box through zOpenProgrammer, calls SetSide to select the ear
 * and detect its chip, and returns a random handle kept in the handle array. Later calls pass that
 * handle to EarFromHandle, which maps it back to an ear and reselects the side when it differs
 * from currentEar. Each call then goes to the Wolverine or Voyageur routine, chosen by the chip
 * type stored in hearingAid. zClose closes the box once neither ear holds a handle; the firmware
 * update path reads a serialized patch file, patches the aid and writes back saved calibration and
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Himsa.NOAHlink.Interop;
using SoundDesign.COMMIFNet;

namespace WeldeTec
{
    public static class ZH
    {
        /// <summary>
        /// Holds the ProgrammerType, cast to int, of the box that zOpenProgrammer last opened; -1
        /// means none is open, and zClose sets it back to -1 once both ear handles are released.
        /// zUpdateHAFirmware and the HI-PRO error check in SetSide read it.
        /// </summary>
        public static int programmer = -1; // The GSPM programmer used.
        
        /// <summary>
        /// Per-ear state in two slots, each starting with the first Products.ProductList entry.
        /// SetSide fills chipType and I2CMode, zOpen clears validConfig, and the chip type stored
        /// here decides whether each handle-based call goes to Wolverine or Voyageur.
        /// </summary>
        public static HearingAid[] hearingAid = new HearingAid[] { new HearingAid(Products.ProductList[0], 0), new HearingAid(Products.ProductList[0], 1) };
        
        /// <summary>
        /// The same first ProductList entry the hearingAid slots start with;
        /// WriteSerialNumbersToRemote compares product references against it to treat an ear as
        /// having no product.
        /// </summary>
        public static haProduct NoProduct = Products.ProductList[0];

        /// <summary>
        /// Decides which Products lists InitializeHAProductList and InitializeChargerProductList
        /// pick, so it must be set before those run; the lists are assigned only when those methods
        /// are called.
        /// </summary>
        public static int callingProgram = CallingProgram.PRIBELIO; // Defines which program is using the HNCom dll enabling only appropriate products

        public static List<haProduct> haProductList = new List<haProduct>();

        public static List<chgrProduct> chargerProductList = new List<chgrProduct>();

        /// <summary>
        /// Refreshed from ZHComm.IsI2CSupported every time zOpenProgrammer opens a box.
        /// </summary>
        public static bool ProgrammerSupportsI2C = false;

        public static ValtarenUSBCharger charger = new ValtarenUSBCharger(Products.ChargerProductList[0]);
            
        public static ZHNOAHlinkProperties NLP = new ZHNOAHlinkProperties();
        /// <summary>
        /// Only zIsNoahLinkAlive uses it here; any exception from calling it, including one from a
        /// null reference, reads as not alive.
        /// </summary>
        internal static Himsa.NOAHlink.Interop.NOAHlinkdrv.NOAHlinkClass NLC;
        /// <summary>
        /// When false, zOpenProgrammer leaves COMM_USB out of the automatic search and throws if
        /// USB is asked for, and both NOAHlink search methods return at once.
        /// </summary>
        public static bool NOAHLinkInstalled = false; //Says if the noah link is installed.

        internal static void InitializeChargerProductList()
        {
            // At most one check matches; a callingProgram value matching none of the four leaves
            // chargerProductList as it was, which is the empty list it starts with.
            if (callingProgram == CallingProgram.ENGG) chargerProductList = Products.ChargerProductList;
            if (callingProgram == CallingProgram.PRIBELIO) chargerProductList = Products.PRIBELIO_ChargerProductList;
            if (callingProgram == CallingProgram.PRODTEST) chargerProductList = Products.PT_ChargerProductList;
            if (callingProgram == CallingProgram.RENLEDEX) chargerProductList = Products.RENLEDEX_ChargerProductList;
            
        }

        internal static void InitializeHAProductList()
        {
            // Same pattern as the charger list: an unknown callingProgram leaves haProductList
            // unchanged.
            if (callingProgram == CallingProgram.ENGG) haProductList = Products.ProductList;
            if (callingProgram == CallingProgram.PRIBELIO) haProductList = Products.PRIBELIO_ProductList;
            if (callingProgram == CallingProgram.RENLEDEX) haProductList = Products.RENLEDEX_ProductList;
            if (callingProgram == CallingProgram.PRODTEST) haProductList = Products.PT_ProductList;

        }

        /// <summary>
        /// -1 means no side is selected. SetSide sets it only after detection succeeds, zOpen
        /// clears it first, and EarFromHandle reruns SetSide only when the requested ear differs
        /// from this value.
        /// </summary>
        internal static int currentEar = -1; //The ear that is currently being programmed.
        internal static byte nlHandle = 255; //Noah link handle

        /// <summary>
        /// Passes -1 as the box type, so zOpenProgrammer tries DSP, then IR, then USB when NOAHlink
        /// is installed.
        /// </summary>
        public static int zOpen(int ear, int[] key)
        {
            return zOpen(ear, key, -1);
        }

        //Open the communications with hearing aid, Prepare datamembers
        public static int zOpen(int ear, int[] key, int programmerType)
        {
            // Cleared so that, after SetSide returns, currentEar holds the side SetSide found
            // rather than the previous one.
            currentEar = -1;
            // Ear 2 means either side: both handles and both validConfig flags are cleared, and
            // SetSide probes left first, then right.
            if (ear < 0 || ear > 2)
            {
                throw new ArgumentException("Ear value must be 0, 1, or 2");
            }

            else if (ear <= 1) { handle[ear] = -1; hearingAid[ear].validConfig = false; }
            else
            {
                handle[0] = -1; hearingAid[0].validConfig = false;
                handle[1] = -1; hearingAid[1].validConfig = false;
            

            }

            try
            {
                // The box must be open before SetSide, because side selection and chip detection
                // run over ZHComm.
                zOpenProgrammer(programmerType);
            }
            catch (Exception e)
            {
                throw e;
            }

            // After SetSide, currentEar holds the side that answered, so for ear 2 the rest of the
            // method works on the left aid if it responded and on the right aid otherwise.
            SetSide(ear);
            ear = currentEar;

            EarType earsType = (ear == 0 ? EarType.EAR_LEFT : EarType.EAR_RIGHT);

            // Only Wolverine chips get the unlock command; the two key values go in the first two
            // slots of the 102-element output buffer and the rest stay zero.
            if (hearingAid[ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                double[] myData_out, myData_in;
                
                myData_out = new double[102];
                myData_in = new double[102];
                myData_out[0] = key[0];
                myData_out[1] = key[1];

                Wolverine.WolCommand(earsType, "pcif_unlock", myData_out, myData_in);
            }

            // The handle is drawn from Random.Next and drawn again while it equals the other ear's
            // handle, so EarFromHandle can tell the ears apart. For example, if handle[1] is 12345
            // and the draw for ear 0 gives 12345, the loop draws again.
            Random randObj = new Random();
            int otherEar;
            otherEar = (ear == 0 ? 1 : 0);
                           
            do
            {
                handle[ear] = randObj.Next();
            }
            while (handle[ear] == handle[otherEar]);

            return handle[ear];
        }

        //Opens the DSP port to communicate with the programming box
        public static void zOpenProgrammer(int programmerType)
        {
            // Builds the ordered list of box types to try; with -1 the order is DSP, IR, then USB
            // only when NOAHlink is installed. A programmerType matching none of the branches
            // leaves the list empty, so the loop never runs and programmer keeps its earlier
            // value.
            List<ProgrammerType> progArray = new List<ProgrammerType>();

            if (programmerType == -1)
            {
                progArray.Add(ProgrammerType.COMM_DSP);
                progArray.Add(ProgrammerType.COMM_IR);
                if (NOAHLinkInstalled)
                {
                    progArray.Add(ProgrammerType.COMM_USB);
                }
            }
            else if (programmerType == (int)ProgrammerType.COMM_DSP)
            {
                progArray.Add(ProgrammerType.COMM_DSP);
            }
            else if (programmerType == (int)ProgrammerType.COMM_IR)
            {
                progArray.Add(ProgrammerType.COMM_IR);
            }
            else if (programmerType == (int)ProgrammerType.COMM_USB)
            {
                // An explicit USB request fails at once when NOAHlink is not installed instead of
                // being tried.
                if (!NOAHLinkInstalled)
                    throw new ZHEx.ProgrammerBoxException("NOAHLink was not found to be installed");
                else
                    progArray.Add(ProgrammerType.COMM_USB);
            }

            // Tries each candidate in order and stops at the first that opens. A failure moves on
            // to the next one, and only the failure of the last candidate is raised to the caller.
            for (int i = 0; i < progArray.Count; i++)
            {
                ProgrammerType tryProgrammer = progArray[i];

                try
                {
                    // The box is selected before Open, and programmer is recorded only after Open
                    // succeeds, so a failed attempt leaves programmer as it was.
                    ZHComm.SelectProgrammer(tryProgrammer);
                    ZHComm.Open();

                    //copy pt to programer
                    programmer = (int)tryProgrammer;

                    ProgrammerSupportsI2C = ZHComm.IsI2CSupported;

                    // On I2C-capable boxes the device address is set to 42 on every successful
                    // open, before any side is selected.
                    if (ZHComm.IsI2CSupported)
                        ZHComm.SetI2CDevAddr(42);


                }
                catch (ZHEx.NoahLinkChannelException e)
                {
                    // NOAHlink channel errors end the search at once instead of falling through to
                    // the next box type.
                    throw e;
                }
                catch (Exception e)
                {
                    // Errors from earlier candidates are dropped. The message for the last one
                    // depends on the requested type, so a -1 request gets the generic text
                    // whichever box was tried last.
                    if (i == progArray.Count - 1)
                    {
                        string errorString = "\nInner Exception: " + e.Message;

                        if (programmerType == (int)ProgrammerType.COMM_DSP)
                            throw new ZHEx.ProgrammerBoxException("The Valtaren DSP programming box could not be initialized." + errorString, e);
                        else if (programmerType == (int)ProgrammerType.COMM_IR)
                            throw new ZHEx.ProgrammerBoxException("The HiPro programming box could not be initialized" + errorString, e);
                        else
                            throw new ZHEx.ProgrammerBoxException("The programming box could not be initialized" + errorString, e);
                    }
                    continue;
                }

                //If we got to this point, then we successfully initialized a programmer and don't need to try the others
                break;

            }


        }

        /// <summary>
        /// Forwards the type unchanged; it leaves programmer and the handles alone.
        /// </summary>
        public static void zLogoutProgrammer(int programmerType)
        {
            ZHComm.LogoutProgrammer(programmerType);
        }

        /// <summary>
        /// A handle that matches an ear clears that ear, and any handle of zero or less clears
        /// both. The box is closed only when neither ear holds a handle, so closing one ear of a
        /// pair keeps the other usable. A positive handle matching neither ear changes nothing.
        /// </summary>
        public static void zClose(int h)
        {
            if (h == handle[0])
                handle[0] = -1;

            if (h == handle[1])
                handle[1] = -1;

            if (h <= 0)
            {
                handle[0] = -1;
                handle[1] = -1;
            }

            if (handle[0] == -1 && handle[1] == -1)
            {
                ZHComm.Close();
                programmer = -1;
            }
        }

        /// <summary>
        /// Returns the EarType as an int, which callers use directly as a hearingAid index.
        /// </summary>
        public static int EarIndexFromHandle(int h)
        {
            EarType e = EarFromHandle(h);

            return (int)e;
        }

        /// <summary>
        /// Maps a handle to its ear and makes that ear the active side, so any handle-based call
        /// may talk to the box before doing its own work. A side switch also reruns chip detection
        /// in SetSide.
        /// </summary>
        internal static EarType EarFromHandle(int h)
        {
            int ear = 0;

            // Handles of zero or less are rejected before matching, since -1 marks a closed ear.
            if (h <= 0)
                throw new Exception("ERR_INVALID_HANDLE: The supplied handle does not match the most recently opened handle");

            if (h == handle[0])
                ear = 0;
            else if (h == handle[1])
                ear = 1;
            else
                throw new Exception("ERR_INVALID_HANDLE: The supplied handle does not match the most recently opened handle");

            // The side is reselected only when the other ear was last active, so repeated calls on
            // one ear skip the side switch and the chip probe.
            if (ear != currentEar)
                SetSide(ear);

            return (ear == 0 ? EarType.EAR_LEFT : EarType.EAR_RIGHT);
        }

        //Sets the Hearing aid to a specific side
        internal static void SetSide(int ear)
        {
            // For ear 2 this first value is replaced inside the switch by the side that responded.
            EarType earsType = (ear == 0 ? EarType.EAR_LEFT : EarType.EAR_RIGHT);

            try
            {
                switch (ear)
                {
                    case 0:
                    case 1:
                        // Ears 0 and 1 select that side directly; a missing aid surfaces here as
                        // DeviceException.
                        ZHComm.SetSideAndCheckConnection(earsType);
                        break;
                    case 2:
                        // Either-ear probing tries the left side first and the right side only
                        // when the left error message says no aid was detected. For any other
                        // message the catch ends without rethrowing, earsType stays EAR_LEFT, and
                        // the chip probe below runs on the left side.
                        try
                        {
                            earsType = EarType.EAR_LEFT;
                            ZHComm.SetSideAndCheckConnection(earsType);
                        }
                        catch (Exception e)
                        {
                            if (e.Message.Contains("No hearing aid was detected"))
                            {
                                earsType = EarType.EAR_RIGHT;
                                ZHComm.SetSideAndCheckConnection(earsType);
                            }
                        }
                        break;
                    default:
                        // Thrown inside the try, so the general catch below wraps it as
                        // ProgrammerBoxException.
                        throw new ArgumentException("Ear value must be 0, 1, or 2");
                }
            }
            catch (DeviceException e)
            {
                throw new ZHEx.HearingAidNotDetectedException("No hearing aid was detected", e);
            }
            catch (Exception e)
            {
                // Any non-device failure during side selection, including a bad ear number,
                // becomes ProgrammerBoxException with the original as inner exception.
                throw new ZHEx.ProgrammerBoxException("The programmer box had an unexpected error", e);
            }

            try
            {
                // I2CMode is cleared first; if it is still false after the Wolverine.WolPCIFMode
                // probe, the SDA timing path below runs instead.
                hearingAid[(int)earsType].I2CMode = false;

                if (ZHComm.IsI2CSupported)
                {
                    // The probe runs with the short timeout of 50; only after a Wolverine answers
                    // is it raised to 1000 for normal traffic.
                    ZHComm.SetI2CTimeout(50);

                    Wolverine.WolPCIFMode(earsType);

                    if (hearingAid[(int)earsType].I2CMode)
                    {
                        hearingAid[(int)earsType].chipType = ChipType.CHIP_WOLVERINE;
                        ZHComm.SetI2CTimeout(1000);
                    }
                }

                // Non-I2C path: SDA timing runs before WhichChip, and the chip type it reports
                // replaces whatever the slot held.
                if (!hearingAid[(int)earsType].I2CMode)
                {
                    ZHComm.TimingSDA(earsType);

                    hearingAid[(int)earsType].chipType = ZHComm.WhichChip(earsType);
                    
                }

                // Set only once detection has succeeded, so a failure leaves currentEar unchanged;
                // right after zOpen that means -1.
                currentEar = (int)earsType;
            }
            catch (DeviceException e)
            {
                throw new ZHEx.HearingAidNotDetectedException("The hearing aid was not detected. Make sure it is switched on", e);
            }
            catch (Exception e)
            {
                // A HI-PRO "data not available" message on the IR box counts as a missing aid, and
                // any other error becomes TimingException. The single & evaluates both operands.
                if (e.Message.Contains("Requested data is not available reported from HI-PRO") & (programmer == (int)ProgrammerType.COMM_IR))
                    throw new ZHEx.HearingAidNotDetectedException("The hearing aid was not detected. Make sure it is switched on", e);
                else
                {
                   
                    throw new ZHEx.TimingException("Could not initialize communication with the hearing aid", e);
                }
            }


        }

        
        /// <summary>
        /// Reads the aid's configuration through the chip-specific routine; PT_GetConfig reads the
        /// hearingAid slot right after calling this.
        /// </summary>
        public static void zGetConfig(int handle)
        {
            EarType ear = EarFromHandle(handle);
            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolGetConfig(ear);
            }
            else
            {
                Voyageur.VoyGetConfig(ear);
            }

        }


        //Sets the config data on the Hearing Aid
        public static void zSetConfig(int handle, int hwver, int link, int tip, int side, string sn, string calDate)
        {

            // Voyageur aids get only the tip; hardware version, link, side, serial number and
            // calibration date are passed only to Wolverine aids.
            EarType ear = EarFromHandle(handle);
            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolSetConfig(ear, hwver, link, tip, side, sn, calDate);
            }
            else
            {
                Voyageur.VoySetConfig(ear, tip);
            }

        }


        /// <summary>
        /// The caller's four arrays are passed as they are to the chip-specific routine, which
        /// fills them.
        /// </summary>
        public static void zGetCalibration(int handle, double[] micSens, double[] rcvrCal, double[] retspl, double[] couplerTable2CCto711)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {

                Wolverine.WolGetCalibration(ear, micSens, rcvrCal, retspl, couplerTable2CCto711);
            }
            else
            {

                Voyageur.VoyGetCalibration(ear, micSens, rcvrCal, retspl, couplerTable2CCto711);
            }
        }


        //Get the Audiogram Data
        public static void zGetAudiogram(int handle, double[] audiogram)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolGetAudiogram(ear, audiogram);
            }
            else
            {
                Voyageur.VoyGetAudiogram(ear, audiogram);
            }
        }


        //Set the audiogram data
        public static void zSetAudiogram(int handle, double[] audiogram)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolSetAudiogram(ear, audiogram);
            }
            else
            {
                Voyageur.VoySetAudiogram(ear, audiogram);
            }
        }

        /// <summary>
        /// fitIndex is passed only to Wolverine; the Voyageur call takes just the ear and the fit
        /// data.
        /// </summary>
        public static void zGetFitting(int handle, ValtarenFitting.FitData fitDataObj, int fitIndex)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolGetFitting(ear, fitDataObj, fitIndex);
            else
                Voyageur.VoyGetFitting(ear, fitDataObj);
        }

        public static void zSetFitting(int handle, ValtarenFitting.FitData fitDataObj, int fitIndex, bool writeEEPROM)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolSetFitting(ear, fitDataObj, fitIndex, writeEEPROM);
            else
                Voyageur.VoySetFitting(ear, fitDataObj, writeEEPROM);
        }

        public static void zVerifyFitting(int handle, ValtarenFitting.FitData fitDataObj, int fitIndex)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolVerifyFitting(ear, fitDataObj, fitIndex);
            else
                Voyageur.VoyVerifyFitting(ear, fitDataObj);
        }

        /// <summary>
        /// Voyageur aids have no fit map here: the first six entries are zeroed, so fitMap needs at
        /// least six elements.
        /// </summary>
        public static void zGetFitMap(int handle, double[] fitMap)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolGetFitMap(ear, fitMap);
            else
                for (int i = 0; i < 6; i++)
                    fitMap[i] = 0;

        }

        /// <summary>
        /// On a non-Wolverine aid the call only selects the side and writes nothing.
        /// </summary>
        public static void zSetFitMap(int handle, double[] fitMap)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolSetFitMap(ear, fitMap);

        }

        /// <summary>
        /// Computes a fitting without talking to any aid. ZNL1P2Fit fills dataOut, Compute_FW_Fit
        /// works from that and supplies the return code, and ICLThreshCalc then reads the FW_OSPL90
        /// left in dataOut, so the three must run in this order. The chip type is fixed to
        /// Wolverine whatever aid is connected.
        /// </summary>
        public static int zComputeFitting(ValtarenFitting.HLData dataIn, int numChan, int tipType, bool isPower, ValtarenFitting.FitData dataOut)
        {
            int res;

            ValtarenFitting.ZNL1P2Fit(dataIn, numChan, dataOut);
            res = ValtarenFitting.Compute_FW_Fit(dataOut, numChan, tipType, ChipType.CHIP_WOLVERINE);
            ValtarenFitting.ICLThreshCalc(dataOut.FW_OSPL90, isPower, dataOut, tipType, ChipType.CHIP_WOLVERINE);

            return res;
        }

        /// <summary>
        /// Product-aware form: the channel count comes from the product, band results are folded
        /// into channels before OSPL50/90 are computed, and the power flag is true when the aid's
        /// link is HALink.PWR. It works on the HearingAid passed in, so no side is selected.
        /// </summary>
        public static void zCalculateProductSpecificFitting(HearingAid ha, ValtarenFitting.HLData dataIn, ValtarenFitting.FitData dataOut)
        {
            ValtarenFitting.ZNL1P2Fit(dataIn, ha.product.numChannelsForFitting, dataOut);

            ValtarenFitting.AdjustFittingFromBandsToChannels(ha, dataOut);
              
            ValtarenFitting.Compute_OSPL50_90(dataOut, ha.chipType);
            ValtarenFitting.ICLThreshCalc(dataOut.FW_OSPL90, ha.link == HALink.PWR, dataOut, ha.tip, ha.chipType);

        }

        /// <summary>
        /// zGetAFC, zSetAFC, zVerifyAFC and zTrainAFC share one dispatch: resolve the handle, then
        /// call the Wolverine or Voyageur routine with the same buffers.
        /// </summary>
        public static void zGetAFC(int handle, int[] front, int[] rear, int[] both)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolGetAFC(ear, front, rear, both);
            else
                Voyageur.VoyGetAFC(ear, front, rear, both);
        }

        public static void zSetAFC(int handle, int[] front, int[] rear, int[] both)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolSetAFC(ear, front, rear, both);
            else
                Voyageur.VoySetAFC(ear, front, rear, both);
        }

        public static void zVerifyAFC(int handle, int[] front, int[] rear, int[] both)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolVerifyAFC(ear, front, rear, both);
            else
                Voyageur.VoyVerifyAFC(ear, front, rear, both);
        }

        public static void zTrainAFC(int handle)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolTrainAFC(ear);
            else
                Voyageur.VoyTrainAFC(ear);


        }

        /// <summary>
        /// Only Wolverine aids are read; for others the arrays are left as they were after the side
        /// is selected.
        /// </summary>
        public static void zGetDataLog(int handle, int index, double[] preset, double[] anf_cga_wnr, double[] btv, double[] sanity, double[] flevel, double[] rlevel, double[] usage, double[] charging, double[] bootVoltage, double[] runtime)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolGetDataLog(ear, index, preset, anf_cga_wnr, btv, sanity, flevel, rlevel, usage, charging, bootVoltage, runtime);
            }

        }

        /// <summary>
        /// Sends set_datalog with zeroed 102-element buffers through zCommand, which resolves the
        /// handle again; since this ear is already current, SetSide does not run a second time.
        /// </summary>
        public static void zSetDataLog(int handle)
        {
            double[] myData_out, myData_in;
            EarType ear = EarFromHandle(handle);
            myData_out = new double[102];
            myData_in = new double[102];
            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                zCommand(handle, "set_datalog", myData_out, myData_in);               
            }

        }
        /// <summary>
        /// Non-Wolverine aids return nothing, and settings keeps whatever it held.
        /// </summary>
        public static void zGetSettings(int handle, double[] settings)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolGetSettings(ear, settings);
        }

        /// <summary>
        /// Voyageur gets only the command string; the settings array is passed only to Wolverine.
        /// </summary>
        public static void zSetSettings(int handle, string cmd_str, double[] settings)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolSetSettings(ear, cmd_str, settings);
            else
                Voyageur.VoySetSettings(ear, cmd_str);
        }

        public static void zGetDiagnostics(int handle, double[] diag)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
                Wolverine.WolGetDiagnostics(ear, diag);
        }

        /// <summary>
        /// A Wolverine aid is rebooted by command and the method returns at once; a Voyageur aid is
        /// rebooted and then the calling thread sleeps for six seconds.
        /// </summary>
        public static void zReboot(int handle)
        {
            double[] myData_out, myData_in;
            EarType ear = EarFromHandle(handle);
            myData_out = new double[128];
            myData_in = new double[128];

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolCommand(ear, "reboot", myData_out, myData_in);
                return;
            }

            Voyageur.VoyReboot(ear);
            System.Threading.Thread.Sleep(6000);
        }

       /// <summary>
       /// Acts only on Wolverine aids: products that support reset get the reset command, the rest
       /// fall back to zReboot. Voyageur aids are left alone.
       /// </summary>
       public static void zReset(int handle)
        {
            double[] myData_out, myData_in;

            EarType ear = EarFromHandle(handle);
            myData_out = new double[128];
            myData_in = new double[128];

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                if (hearingAid[(int)ear].product.isResetSupported)
                {
                    Wolverine.WolCommand(ear, "reset", myData_out, myData_in);
                }
                else
                {
                    zReboot(handle);
                }
            }
        }

        /// <summary>
        /// Clears the stored voltage and flag first, so a failed read leaves 0 and false. Wolverine
        /// reads a three-slot diagnostics array and takes slot 2 as the voltage, while Voyageur
        /// reads it directly; each is compared with its own threshold constant, and the stored flag
        /// is also returned.
        /// </summary>
        public static bool zTestBatteryVoltage(int handle)
        {
            EarType ear = EarFromHandle(handle);
            HearingAid ha = hearingAid[(int)ear];

            ha.batteryVoltage = 0;
            ha.batteryVoltageSafe = false;

            if (ha.chipType == ChipType.CHIP_WOLVERINE)
            {
                double[] diag = new double[3];

                Wolverine.WolGetDiagnostics(ear, diag);

                ha.batteryVoltage = diag[2];
                ha.batteryVoltageSafe = diag[2] >= c.WolverineSafeProgVoltage;
            }
            else
            {
                ha.batteryVoltage = Voyageur.VoyGetBtyVoltage(ear);
                ha.batteryVoltageSafe = hearingAid[(int)ear].batteryVoltage >= c.VoyageurSafeProgVoltage;
            }

            return ha.batteryVoltageSafe;

        }


        public static void zDownloadFirmware(string[] args, int port)
        {
            WolDownloadFirmware.DownloadFirmware(args, port);
        }

        public static void zDownloadFirmware(string[] args)
        {
            // Port 2 is used when no port is given.
            zDownloadFirmware(args, 2);
        }

        /// <summary>
        /// Memory access is implemented only for Wolverine; other chips throw
        /// NotImplementedException after the side has already been selected.
        /// </summary>
        public static void zMDSPMem(int handle, string action, int[] bank, int[] address, int count,
                                    int linear, int coma, double[] data)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolMDSPMem(ear, action, bank, address, count, linear, coma, data);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }
        }

        public static void zUDSPMem(int handle, string action, string micro, int bank,
                                    int address, int count, double[] data)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolUDSPMem(ear, action, micro, bank, address, count, data);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }
        }

        /// <summary>
        /// Sends any named Wolverine command without checking the chip type, passing both buffers
        /// to WolCommand as given.
        /// </summary>
        public static void zCommand(int handle, string command, double[] data_out, double[] data_in)
        {
            EarType ear = EarFromHandle(handle);
            Wolverine.WolCommand(ear, command, data_out, data_in);
        }

        public static void zParseWolCmd(int handle, string command, string[] fields_out, int[] num_out)
        {
            // The command name is matched ignoring case; the handle is used only when several
            // records share the name, and only then does this method select a side.
            List<cmdRecord> crl = Wolverine.wolCmdDB.FindAll(x => string.Equals(x.command, command, StringComparison.OrdinalIgnoreCase));
            cmdRecord cr = null;

            if (crl.Count == 0)
            {
                throw new Exception("ERR_UNKNOWN_CMD_STR: The requested command was not found");
            }
            else if (crl.Count == 1)
            {
                cr = crl[0];
            }
            else
            {
                // The first record is the fallback when no record lists the chosen firmware
                // version.
                cr = crl[0];
                uint fw = 0x9d4; // Hardcoded Dec 2015 10.x  Used in case the hearing aid not set up properly.  This is the lowest firmware to return correct commands version
                // zOpen clears validConfig, so the aid's own firmware version is used only after
                // the config has been marked valid again.
                if (hearingAid[EarIndexFromHandle(handle)].validConfig)
                    fw = hearingAid[EarIndexFromHandle(handle)].product.fwVersion;

                // Really a hack: The lower nibble of the firmware version number is really part of the compile id  
                if (fw >= 0x4000)
                    fw = 0x1068; // Minimum 16.8

                // Go through all command strings and find one with the matching FW version
                foreach (cmdRecord cr1 in crl)
                {
                    // Matches the exact version. For example, fw 0x4123 is replaced by 0x1068 in
                    // the check above, and the first record listing 0x1068 is chosen.
                    List<uint> l = cr1.supportingFWVersions;
                    if(l.Exists(f => f == fw))
                    {
                        cr = cr1;
                        break;
                    }
                }
            }

            // output the input section names and their lengths
            int i = 0;
            // Writes one name and length per input section, in order, so fields_out and num_out
            // must be long enough for every section of the chosen record; a record with no input
            // sections writes nothing.
            if (cr.inSections != null)
            {
                foreach (cmdSection cs in cr.inSections)
                {
                    fields_out[i] = cs.name;
                    num_out[i++] = cs.length;
                }
            }

        }

        public static List<string> FindCmd(string cmd)
        {
            return Wolverine.FindWolCommand(cmd);
        }

        /// <summary>
        /// Packs a preset into two doubles: mask[0] is the preset code plus the prompt, mask[1]
        /// holds four 4-bit fields. Worked case: Party with prompt 2 and btvtm {1,-1,0,2} gives
        /// mask[0] = 32 + 2 = 34; -1 &amp; 15 is 15, so mask[1] = 1 + (15&lt;&lt;4) + 0 +
        /// (2&lt;&lt;12) = 1 + 240 + 8192 = 8433.
        /// </summary>
        public static double[] zCreateUserSwitchSetting(string preset, int[] btvtm, int prompt)
        {
            double[] mask;
            int i;

            mask = new double[2];
            // An unknown preset returns at once with 65 and mask[1] at 0, without touching prompt
            // or btvtm.
            mask[0] = 65;

            switch (preset)
            {
                case "Quiet":
                    // Quiet forces prompt to 1 whatever was passed; TCoil_Override uses the same
                    // code 16 but keeps the caller's prompt.
                    prompt = 1;
                    mask[0] = 16;
                    break;
                case "TCoil_Override":
                    mask[0] = 16;
                    break;
                case "Party":
                    mask[0] = 32;
                    break;
                case "Music":
                    mask[0] = 48;
                    break;
                case "Dining":
                    mask[0] = 64;
                    break;
                default:
                    return mask;


            }

            // Prompts outside 0 to 2 become 1, so the prompt always fits under the preset code.
            if (prompt < 0 || prompt > 2) prompt = 1;
            mask[0] = mask[0] + prompt;

            for (i = 0; i < 4; i++)
            {
                // Entries outside -4 to 4 are zeroed in the caller's own array. Negative values go
                // into the nibble as two's complement, for example -4 & 15 is 12.
                if (btvtm[i] < -4 || btvtm[i] > 4) btvtm[i] = 0;
                mask[1] = mask[1] + ((btvtm[i] & 15) << (i * 4));
            }

            return mask;
        }

        /*
         * /Below is the same thing, but it's in reverse.  So therefore it takes in the dataObject with presets and uses the 
        prompt to figure out what the old mask setting was set to.*/
        public static void zUmapUserSwitchSetting(double[] setting, ref string preset, int[] btvtm, ref int prompt)
        {
            // The preset nibble minus one picks the name: 16 gives Quiet, 32 Party, 48 Music and
            // 64 Dining. A TCoil_Override setting therefore decodes as Quiet, and the 65 default
            // decodes as Dining with prompt 1.
            string[] presetList = { "Quiet", "Party", "Music", "Dining" };
            int i, s;

            // Outputs are reset first, so a -1 input leaves no preset, all-zero btvtm and prompt
            // -1.
            preset = null;
            Array.Clear(btvtm, 0, 4);
            prompt = -1;

            if (setting[0] == -1) return;

            prompt = (int)setting[0] & 0x0f;
            s = ((int)setting[0] >> 4) & 0x0f;
            // A preset nibble of 0 or above 4 puts s - 1 outside the list, which throws
            // IndexOutOfRangeException.
            preset = presetList[s - 1];

            if (setting[1] == -1) return;

            //Now the setting is not -1
            s = (int)setting[1];

            for (i = 0; i < 4; i++)
            {
                int v = s & 0x0f;

                // Nibbles above 4 become negative, reversing the packing: 8433 unpacks to 1, 15 ->
                // -1, 0 and 2, giving {1,-1,0,2}.
                if (v > 4)
                    v -= 16;

                btvtm[i] = v;
                s >>= 4;
            }
        }

        /// <summary>
        /// Starts the NOAHlink search only when the worker is not busy. With synchronous set, the
        /// DoWork handler runs on the caller's thread with null arguments; otherwise the
        /// BackgroundWorker runs it in the background.
        /// </summary>
        public static void zSearchForNoahLinkDevice(bool synchronous)
        {
            if (!NOAHLinkInstalled) return; //If its not installed don't bother searching
            if (!ZHComm.findNoahLinkAndLogin_bgw.IsBusy)
            {
                if (synchronous)
                    ZHComm.findNoahLinkAndLogin_bgw_DoWork(null, null);
                else
                    ZHComm.findNoahLinkAndLogin_bgw.RunWorkerAsync();
            }

        }

        /// <summary>
        /// This action is used to determine if a NOAHLink device is connected and operational.
        /// It is a slow process (open USB channel, get number of tasks, close USB channel), hence
        /// if it is a repeated call it should be performed in a thread by the client.
        /// </summary>
        /// <returns></returns>
        public static bool zIsNoahLinkAlive()
        {
            // Any exception from GetNumberOfTasks is caught and reported as false.
            bool isAlive = false;

            try
            {
                NLC.GetNumberOfTasks();
                isAlive = true;
            }
            catch 
            {
            }

            return isAlive;
        }

        /// <summary>
        /// Reports only whether the background search is still running, not whether a device was
        /// found.
        /// </summary>
        public static bool zSearchingForNoahLinkDevice()
        {
            if (!NOAHLinkInstalled) return false; //If its not installed don't bother searching
            return ZHComm.findNoahLinkAndLogin_bgw.IsBusy;
        }




        // Read EEPROM code - for use while fitting in-situ samples etc

        //Only for use with Woverine and later
        public static void zReadEEPROMMain(string action, string nameStr, int tgtFWVersion, 
                                           int[] fromFWVersions, int port)
        {
            WolDownloadFirmware.ReadEEPROMMain(action, nameStr, tgtFWVersion, fromFWVersions, port);
        }

        //Valtaren extender specific commands
        public static void PT_SetGPIO(int handle, int value)
        {
            // Makes two single-word MDSP writes to bank 0: first the mode word at 0x8560, then the
            // value word at 0x8562, where value 0 writes 256 and any other value writes 257. The
            // chip is checked before the first write, so a non-Wolverine aid throws before
            // anything is written.
            int[] bank = new int[2];
            int[] address = new int[2];
            double[] data = new double[0x14];
            EarType ear = EarFromHandle(handle);

            // First set both pins to mode (0=input, 1=output) (using 256 truncates upper byte. this is intentional)
            bank[0] = 0;
            address[0] = 0x8560;
            data[0] = 256;
            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolMDSPMem(ear, "write", bank, address, 1, 1, 0, data);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }

            bank[0] = 0;
            address[0] = 0x8562;
            data[0] = (value == 0)? 256 : 257;

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolMDSPMem(ear, "write", bank, address, 1, 1, 0, data);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }
        }
        /// <summary>
        /// Sends disable_most first; then, for products without feature bits, OCL is disabled;
        /// finally the linear gain is set to 0.0. A non-Wolverine aid throws before any of these
        /// run.
        /// </summary>
        public static void PT_MinEffect(int handle)
        {
            double[] myDataOut, myDataIn;
            EarType ear = EarFromHandle(handle);
            myDataOut = new double[20];
            myDataIn = new double[20];
            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolCommand(ear, "disable_most", myDataOut, myDataIn);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }

            // Force Off OCL if needed
            if (!hearingAid[(int)ear].product.featureBitsPresent)
            {
                Wolverine.WolDisableOCL(ear);
            }

            // Force the Linear 2 gain back to unity
            Wolverine.WolSetLinearGain(ear, 0.0);

        }
        public static void PT_SetLinearGain(int handle, double gain)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolSetLinearGain(ear, gain);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }
        }
        public static void PT_ToneGen(int handle, double freq, double ampdBFS, double duration)
        {
            EarType ear = EarFromHandle(handle);

            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                Wolverine.WolToneGen(ear, freq, ampdBFS, duration);
            }
            else
            {
                throw new NotImplementedException("Voyageur function not yet implemented");
            }
        }
        /// <summary>
        /// zGetConfig refreshes the hearingAid slot first, and the out values are then copied from
        /// that slot, with the versions and chipID cast to int or long.
        /// </summary>
        public static void PT_GetConfig(int handle, out int fwver, out int hwver,
                                        out int link, out int tip, out int side, out string serNum, out string calDate, out long chipID)
        {
            zGetConfig(handle);
            int earIndex = (int) EarFromHandle(handle);

            fwver = (int)hearingAid[earIndex].product.fwVersion;
            hwver = (int)hearingAid[earIndex].product.hwVersion;
            link = hearingAid[earIndex].link;
            tip = hearingAid[earIndex].tip;
            side = hearingAid[earIndex].side;
            serNum = hearingAid[earIndex].serialNumber;
            calDate = hearingAid[earIndex].calibrationDate;
            chipID = (long)hearingAid[earIndex].chipID;
        }


        // Use to determine if we have to show fitfinder options or not
        public static bool zIsWolverine(int handle)
        {
            // Resolving the handle reruns chip detection if the other ear was active, so the
            // answer comes from a fresh probe in that case.
            EarType ear = EarFromHandle(handle);
            return (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE);
        }

        //Charger Wizard Specific Calls

        public static bool OpenCharger()
        {
            return Charger.OpenCharger();
        }

        public static bool OpenRemote()
        {
            return Charger.OpenRemote();
        }

        public static bool WriteSerialNumbersToRemote(double[] serNumBin)
        {
            return Charger.WriteSerialNumbersToRemote(serNumBin);
        }

        public static bool WriteSerialNumbersToRemote(string[] serialNumbers, haProduct[] products)
        {

            // Initialized to WRITE_EMPTY_SNUM (1048575)
            double[] serNumBin = new double[] { 0x0fffff, 0x0fffff }; //Something to do with the serial numbers
            bool validSerial = false;
            string serNum;

            if (serialNumbers != null && products != null)
            {
                // Both arrays must have at least two entries. An ear without a product (null or
                // NoProduct) keeps the empty marker.
                for (int i = 0; i < 2; i++)
                {
                    if (products[i] != null && products[i] != NoProduct)
                    {
                        double[] serNumBinIndiv = new double[2];
                        serNum = serialNumbers[i] == null ? null : String.Copy(serialNumbers[i]);
                        // A null or empty serial number is replaced with "VALTAREN" before
                        // conversion.
                        if (String.IsNullOrEmpty(serNum))
                            serNum = "VALTAREN";
                        EarType e = (i == 0 ? EarType.EAR_LEFT : EarType.EAR_RIGHT);

                        Wolverine.str2bin_sn(e, serNum, i, products[i], serNumBinIndiv);

                        serNumBin[i] = serNumBinIndiv[1];
                    }
                }
                // validSerial becomes true whenever both arrays are non-null, even when neither
                // ear had a product, and the remote then receives two empty markers. For each ear
                // that is converted, only element 1 of the two-element str2bin_sn result is kept.
                validSerial = true;
            }

            if (!validSerial)
                throw new ValtarenUsbChgrException("No valid serial numbers to write.");

            return Charger.WriteSerialNumbersToRemote(serNumBin);
        }

        /// <summary>
        /// Reads the live hearingAid slots instead of arguments: an ear counts only when its
        /// product is valid and it has a serial number. The ear passed for conversion comes from
        /// the aid's side field, while the result is stored by slot index. If neither slot
        /// qualifies, it throws.
        /// </summary>
        public static bool WriteSerialNumbersToRemote()
        {
            double[] serNumBin = new double[] { 0x0fffff, 0x0fffff }; //Something to do with the serial numbers

            bool validSerial = false;

            for (int i = 0; i < 2; i++)
            {
                HearingAid ha = hearingAid[i];

                if (ha.product.isValid && !String.IsNullOrEmpty(ha.serialNumber))
                {
                    double[] serNumBinIndiv = new double[2];
                    EarType e = (ha.side == 0 ? EarType.EAR_LEFT : EarType.EAR_RIGHT);
                    Wolverine.str2bin_sn(e, ha.serialNumber, ha.side, serNumBinIndiv);

                    serNumBin[i] = serNumBinIndiv[1];
                    validSerial = true;
                }
            }

            if (validSerial)
                return Charger.WriteSerialNumbersToRemote(serNumBin);
            else
                throw new ValtarenUsbChgrException("No valid serial numbers to write.");




        }

        public static void ChargerDownloadFirmware(string[] firmwareImage)
        {
            // limitTheRange defaults to true.
            Charger.ChargerDownloadFirmware(true, firmwareImage);
        }

        public static void ChargerDownloadFirmware(bool limitTheRange, string[] firmwareImage)
        {
            Charger.ChargerDownloadFirmware(limitTheRange, firmwareImage);
        }

        public static string ChargerTest()
        {
            return Charger.ChargerTest();
        }

        public static string[] ChargerTestBitmapped()
        {
            return Charger.ChargerTestBitmapped();
        }

        public static void ChargerReset()
        {
            Charger.ResetCharger();
        }

        // Firmware update code - for use while servicing
        public static void zUpdateHAFirmware(int handle, bool preserveData)
        {
            // Checks run in this order: DSP box, then patch availability (which also selects the
            // side and rereads the config), then battery voltage against
            // WolverineSafeFWUpdateVoltage. Nothing is written to the aid until all three pass.
            if (programmer != (int)ProgrammerType.COMM_DSP)
                throw new Exception("Firmware update is only possible with a Valtaren DSP Programmer box!");

            WolDownloadFirmware.FWPatch patch = new WolDownloadFirmware.FWPatch();
            if (!zCheckFirmwareUpdateAvailability(handle, out patch))
                throw new Exception("No firmware update is available");

            EarType ear = EarFromHandle(handle);
            zTestBatteryVoltage(handle);
            HearingAid ha = hearingAid[(int)ear];
            
            if (ha.batteryVoltage < c.WolverineSafeFWUpdateVoltage)
                throw new Exception("The battery voltage is insufficient ( " + 
                                    ha.batteryVoltage.ToString("0.00") + 
                                    "V ). It must be 1.25V or higher");

            double[] myData_out, myData_in;
            double[] cal_mic = new double[0x10];
            double[] cal_dmm = new double[0x41];
            double[] cal_rcvr = new double[0x10];

            // The config is captured before patching so it can be written back afterwards; an
            // OPEN_BUGFIX tip is saved as OPEN.
            int hwver = (int)ha.product.hwVersion;
            int link = ha.link;
            int tip = (ha.tip == HATip.OPEN_BUGFIX ? HATip.OPEN : ha.tip);
            int side = ha.side;

            string sn = ha.serialNumber;
            string caldate = ha.calibrationDate;

            bool updateCapData = ha.product.isNRRampThresholdChangeable;

            double[] settings = new double[0x35];

            myData_out = new double[0x66];
            myData_in = new double[0x66];

            if (preserveData)
            {
                // Before calibration is read, an OPEN_BUGFIX aid has its tip set to FOAM, with -1
                // and null passed for the other fields.
                if (ha.tip == HATip.OPEN_BUGFIX)
                {
                    Wolverine.WolSetConfig(ear, -1, ha.link, HATip.FOAM, -1, null, null);
                }
                // In these calls the third argument is the buffer sent and the fourth is the one
                // read back, despite the local names. Each result is copied out at once because
                // the same buffer is reused for the next command, and receiver calibration is
                // skipped on dual-mic products.
                Wolverine.WolCommand(ear, "get_cal_mic", myData_in, myData_out);
                Array.Copy(myData_out, cal_mic, 0x10);
                Wolverine.WolCommand(ear, "get_cal_dmm", myData_in, myData_out);
                Array.Copy(myData_out, cal_dmm, 0x41);
                if (!ha.product.isDualMic)
                {
                    Wolverine.WolCommand(ear, "get_cal_rcvr", myData_in, myData_out);
                    Array.Copy(myData_out, cal_rcvr, 0x10);
                }
                Wolverine.WolGetSettings(ear, settings);
            }

            // The patch is applied whether or not data is kept; without preserveData the method
            // ends here and the aid is not reopened.
            WolDownloadFirmware.PatchFirmware(patch, (int)ear);

            if (preserveData)
            {
                int[] key = new int[] { 0, 0 };
                // After patching, the aid is reopened on the same box type, which gives a new
                // handle for the rest of the method; the caller's handle is not updated.
                handle = zOpen((int)ear, key, programmer);

                zGetConfig(handle);
                // zGetConfig refreshes the slot before the saved hardware version, link, tip,
                // side, serial number and date are written back.
                zSetConfig(handle, hwver, link, tip, side, sn, caldate);

                Array.Copy(cal_mic, myData_in, 0x10);
                Wolverine.WolCommand(ear, "set_cal_mic", myData_in, myData_out);
                Array.Copy(cal_dmm, myData_in, 0x41);
                Wolverine.WolCommand(ear, "set_cal_dmm", myData_in, myData_out);
                if (!ha.product.isDualMic)
                {
                    Array.Copy(cal_rcvr, myData_in, 0x10);
                    Wolverine.WolCommand(ear, "set_cal_rcvr", myData_in, myData_out);
                }
                // Restored calibration is committed with eeprom_save_all_cal before any settings
                // are written.
                Wolverine.WolCommand(ear, "eeprom_save_all_cal", myData_in, myData_out);

                // Each named setting is written from the array read before the patch; user-switch
                // preferences and the NR ramp threshold are written only when the product supports
                // them, and zReset then resets or reboots the aid.
                Wolverine.WolSetSettings(ear, "acPref", settings);
                Wolverine.WolSetSettings(ear, "acGain", settings);
                Wolverine.WolSetSettings(ear, "rebootToneGain", settings);
                Wolverine.WolSetSettings(ear, "confToneGain", settings);
                Wolverine.WolSetSettings(ear, "defaultPreset", settings);
                Wolverine.WolSetSettings(ear, "tinnitusMaskerGain", settings);
                Wolverine.WolSetSettings(ear, "tinnitusMaskingThreshold", settings);
                Wolverine.WolSetSettings(ear, "tinnitusMaskerModulation", settings);
                Wolverine.WolSetSettings(ear, "tinnitusMaskingFilter", settings);
                Wolverine.WolSetSettings(ear, "tinnitusMaskerGain", settings);
                if (ha.product.isUserSwitchPresent)
                {
                    Wolverine.WolSetSettings(ear, "userSwitchPreferences", settings);
                }
                if (updateCapData)
                {
                    Wolverine.WolSetSettings(ear, "nrRampThreshold", settings);
                }

                zReset(handle);
            }
        }

        public static bool zCheckFirmwareUpdateAvailability(int handle)
        {
            // Public form that discards the matching patch and returns only whether one exists.
            WolDownloadFirmware.FWPatch patch = new WolDownloadFirmware.FWPatch();
            return zCheckFirmwareUpdateAvailability(handle, out patch);
        }

        /// <summary>
        /// Only Wolverine aids can be patched. The file is the configured update name followed by
        /// 4200, in the assembly's directory. It holds a serialized byte list that is turned into
        /// patches, and the first patch whose fromFWVersion equals the aid's fwVersion, read after
        /// WolGetConfig, is returned. A missing file, no match or another chip gives false; read or
        /// parse errors become an Exception carrying the inner message.
        /// </summary>
        private static bool zCheckFirmwareUpdateAvailability(int handle, out WolDownloadFirmware.FWPatch patch)
        {
            patch = new WolDownloadFirmware.FWPatch();

            EarType ear = EarFromHandle(handle);
            if (hearingAid[(int)ear].chipType == ChipType.CHIP_WOLVERINE)
            {
                string applicationPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string fileName = applicationPath + "\\" + c.fwUpdateFile + 4200u.ToString();
                if (System.IO.File.Exists(fileName))
                {
                    using (System.IO.Stream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        try
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            // The binder allows only List<byte> and byte[] to be deserialized; any
                            // other type raises SerializationException, which the catch turns into
                            // the firmware-file error.
                            binaryFormatter.Binder = new PatchFileBinder();
                            List<byte> patchesAsBytes = (List<byte>)binaryFormatter.Deserialize(stream);
                            List<WolDownloadFirmware.FWPatch> listOfAllPatches = patch.ConvertFromByteArray(patchesAsBytes);
                            Wolverine.WolGetConfig(ear);

                            foreach (WolDownloadFirmware.FWPatch fwPatch in listOfAllPatches)
                            {
                                // Find the fw that works with the device
                                if (hearingAid[(int)ear].product.fwVersion == fwPatch.fromFWVersion)
                                {
                                    patch = fwPatch;
                                    return true;
                                }
                            }
                        }
                        catch (Exception excpt)
                        {
                            throw new Exception("There was an error in the firmware update file\nInner exception: " + excpt.Message);
                        }
                    }
                }
                else
                    return false;
            }
            else
                return false;

            return false;
        }

        // Only a list of bytes may be read from a firmware update file
        private sealed class PatchFileBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// List&lt;byte&gt; is matched by prefix because its serialized name carries the
            /// assembly details of System.Byte after the type name; byte[] must match exactly.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[System.Byte,", StringComparison.Ordinal))
                    return typeof(List<byte>);
                if (typeName == "System.Byte[]")
                    return typeof(byte[]);
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in firmware update file: " + typeName);
            }
        }

        /// <summary>
        /// The one communication object every method here uses for box selection, side selection
        /// and I2C settings.
        /// </summary>
        internal static ZHCOMMIF ZHComm = new ZHCOMMIF();
        internal static System.ComponentModel.BackgroundWorker bgw = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Holds the current handle of each ear; EarFromHandle matches against these, and zClose
        /// closes the box once both are back to -1.
        /// </summary>
        internal static int[] handle = new int[] { -1, -1 }; // Set to bad handles until a valid handle is created by zOpen()
    }

}
