/*
 * Static helpers that drive a USB charger device through the shared ZH.charger state. Most methods
 * send a named command with a boxed parameter through zChargerCommand and cast the boxed result
 * back to the type they expect. OpenCharger has to run first, because it creates the device
 * handle, caches the firmware versions and picks the matching product. The other commands reuse
 * that handle. ChargerDownloadFirmware and ResetCharger both reset the device, and both call
 * OpenCharger again after the reset.
 */
using System;
using System.Threading;


namespace WeldeTec {
    internal class Charger {
        /// <summary>
        /// Returns whether the device is attached, which is separate from ZH.charger.isValid.
        /// isValid becomes true only when a product in ZH.chargerProductList matches both the
        /// application and the bootloader version strings. When neither version pair matches, the
        /// caller gets an exception, unless the calling program is PRODTEST.
        /// </summary>
        internal static bool OpenCharger() {
            // Check for presence
            ZH.charger.isValid = false;
            // Each call replaces the handle held in ZH.charger.chargerDevice, so every other
            // method then uses this newest instance.
            ZH.charger.chargerDevice = new ObneLio.ZUsbChgrDev(0x2BC7, 0x0000);
            if (ZH.charger.chargerDevice.zIsUsbChgrDevAttached()) {
                object parms, result;

                ZH.charger.firmwareVersion = new ObneLio.ZUsbChgrDev.tFwVer();
                parms = null;
                // This call takes no parameters. The result is cast to tFwVer, which replaces the
                // empty struct assigned just above.
                ZH.charger.chargerDevice.zChargerCommand("read_firmware_version", parms, out result);
                ZH.charger.firmwareVersion = (ObneLio.ZUsbChgrDev.tFwVer)result;
                String chargerFwVersion       = ZH.charger.firmwareVersion.sAppVersion;
                String chargerBLFwVersion     = ZH.charger.firmwareVersion.sBlVersion;

                // Determine the specific product & configuration used
                if (ZH.chargerProductList.Count == 0) {
                    // The product list is filled lazily, only while it is still empty, so repeated
                    // opens reuse it.
                    ZH.InitializeChargerProductList();
                }
                try {
                    chgrProduct zh7ChargerProd = ZH.chargerProductList.Find(
                        delegate(chgrProduct prod) {
                            // Both strings must be equal. For example, a matching application
                            // version with a different bootloader version still counts as no
                            // match.
                            return (prod.version == chargerFwVersion) &&
                                   (prod.blVersion == chargerBLFwVersion);
                        }
                    );

                    if (zh7ChargerProd == null) {
                        // Without a match, the first known product is kept as a fallback so that
                        // ZH.charger.product is never left null.
                        ZH.charger.product = Products.ChargerProductList[0];
                        if ((ZH.callingProgram != CallingProgram.PRODTEST))
                            throw new ZHEx.UnsupportedProductException("The calling program is not PRODTEST.");
                        // Only PRODTEST reaches this line. The fallback product then carries the
                        // version read from the device, and isValid stays false.
                        ZH.charger.product.version = chargerFwVersion;
                    } else {
                        ZH.charger.product = zh7ChargerProd;
                        ZH.charger.isValid = true;
                    }
                } catch (Exception x) {
                    // This also catches the PRODTEST exception thrown above. The caller therefore
                    // receives "not supported", with "The calling program is not PRODTEST." as the
                    // inner message.
                    ZH.charger.product = Products.ChargerProductList[0];
                    throw new ZHEx.UnsupportedProductException("The connected charger product is not "
                                                             + "supported.\n\nInner Exception: "
                                                             + x.Message);
                }
            }

            // Attachment is checked again rather than reused. With PRODTEST and unknown firmware,
            // this still returns true.
            return ZH.charger.chargerDevice.zIsUsbChgrDevAttached();
        }

        /// <summary>
        /// Relies on the handle created by OpenCharger. It returns true only for the READY or
        /// CHARGED remote status, and false for any other status or when the device is detached.
        /// </summary>
        internal static bool OpenRemote() {
            if (ZH.charger.chargerDevice.zIsUsbChgrDevAttached()) {
                ObneLio.ZUsbChargerRemoteStatus remStatus;
                object parms = new object();
                object result;

                ZH.charger.chargerDevice.zChargerCommand("read_remote_status", parms, out result);
                remStatus = (ObneLio.ZUsbChargerRemoteStatus)result;
                if ((remStatus == ObneLio.ZUsbChargerRemoteStatus.REMOTE_STATUS_READY) ||
                    (remStatus == ObneLio.ZUsbChargerRemoteStatus.REMOTE_STATUS_CHARGED)){
                    return true;
                }
            }

            return false;
        }

        internal static bool WriteSerialNumbersToRemote(Double[] serNumBin)
        {
            ObneLio.ZUsbChargerTaskStatus taskStatus;
            object parms = serNumBin;
            object result;

            // The double array is passed to the device as it is. Success means only the COMPLETE
            // task status; any other status returns false.
            ZH.charger.chargerDevice.zChargerCommand("write_serial_numbers", parms, out result);
            taskStatus = (ObneLio.ZUsbChargerTaskStatus)result;
            return (taskStatus == ObneLio.ZUsbChargerTaskStatus.CHARGER_TASK_STATUS_COMPLETE);
        }


        /// <summary>
        /// When limitRange is true the image goes through "download_firmware"; when it is false it
        /// goes through "download_utility". Each of the two resets is followed by a 5 second wait
        /// and a reopen, and the method reopens the device once more at the end.
        /// </summary>
        internal static void ChargerDownloadFirmware(Boolean limitRange, String[] firmwareImage) {
            ZH.charger.chargerDevice = new ObneLio.ZUsbChgrDev(0x2BC7, 0x0000);
            // If charger is not connected, exit.
            if (!ZH.charger.chargerDevice.zIsUsbChgrDevAttached()) {
                // OpenCharger builds yet another handle and checks attachment again, so it throws
                // only when the device is still absent.
                if (!OpenCharger()) {
                    throw new Exception("Failed to open the charger.");
                }
            }

            try {
                // The parameter layout is address then value, the same as in setChargerEEPROMByte.
                // Here the value 2 is written before the reset.
                object parms = new UInt32[] { (UInt32)ObneLio.ZUsbEEPROMAddresses.CHARGER_MODE_FLAG, 2 };
                object result;

                try {
                    ZH.charger.chargerDevice.zChargerCommand("write_eeprom_mem", parms, out result);
                }
                catch (Exception) {
                    throw new ValtarenUsbChgrException("Setting the bootloader flag failed.");
                }

                try {
                    ZH.charger.chargerDevice.zChargerCommand("reset", null, out result);
                }
                catch (Exception x) {
                    throw new Exception("Failed to reset charger.\n\nInner Exception: "
                                      + x.Message);
                }


                // Wait 5 seconds for the charger to reset itself.
                Thread.Sleep(5000);

                // Reopen the charger
                if (!OpenCharger()) {
                    throw new Exception("Failed to reopen the charger!");
                }

                // Download either the bootloader or firmware depending on the flag
                String command = "download_utility";
                if (limitRange) {
                    command = "download_firmware";
                }
                ZH.charger.chargerDevice.zChargerCommand(command, firmwareImage, out result);

                // After the download, the same flag address is set to 255, followed by a second
                // reset.
                parms = new UInt32[] { (UInt32)ObneLio.ZUsbEEPROMAddresses.CHARGER_MODE_FLAG, 255 };
                try {
                    ZH.charger.chargerDevice.zChargerCommand("write_eeprom_mem", parms, out result);
                }
                catch (Exception) {
                    throw new ValtarenUsbChgrException("Setting the bootloader flag failed.");
                }

                try {
                    ZH.charger.chargerDevice.zChargerCommand("reset", null, out result);
                }
                catch (Exception x) {
                    throw new Exception("Failed to reset charger.\n\nInner Exception: "
                                      + x.Message);
                }

                // Wait 5 seconds for the charger to reset itself.
                Thread.Sleep(5000);

                // Reopen the charger
                if (!OpenCharger()) {
                    throw new Exception("Failed to reopen the charger!");
                }
            }
            catch (Exception x) {
                // Every failure inside the try, including ValtarenUsbChgrException, is rethrown as
                // a plain Exception carrying only the inner message text.
                throw new Exception("Failed to download charger firmware.\n\nInner Exception: "
                                  + x.Message);
            }

            if (!OpenCharger()) {
                throw new Exception("Failed to reopen the charger!");
            }
        }

        internal static int[] getChargerData() {
            object parms = new object();
            object result;

            ZH.charger.chargerDevice.zChargerCommand("read_charger_voltages", parms, out result);

            // The boxed result is cast directly. A result of another type throws
            // InvalidCastException.
            return (int[])result;
        }

        internal static Byte[] getChargerProgMem(UInt32 addressOfBlock, UInt32 lengthOfBlock) {
            // Two-element request: the start address of the block, then its length.
            object parms = new UInt32[] { addressOfBlock, lengthOfBlock };
            object result;

            ZH.charger.chargerDevice.zChargerCommand("read_prog_mem", parms, out result);

            return (Byte[])result;
        }

        internal static Byte getChargerEEPROMByte(UInt32 addressOfByte) {
            // The cast keeps only the low 8 bits of the address. For example, 0x1FF is sent as
            // 0xFF.
            object parms = (Byte)addressOfByte;
            object result;

            ZH.charger.chargerDevice.zChargerCommand("read_eeprom_mem", parms, out result);

            return (Byte)result;
        }

        /// <summary>
        /// No command is sent here. The values come from the most recent OpenCharger call that
        /// found a device.
        /// </summary>
        internal static String[] getChargerFirmwareVersions() {
            // OpenCharger saved the versions read by read_firmware_version
            // this is a list of the bootloader version followed by the application version
            return new String[] { ZH.charger.firmwareVersion.sBlVersion, ZH.charger.firmwareVersion.sAppVersion };
        }

        internal static int[] getChargerSerialNumbers() {
            object parms = null;
            object result;

            ZH.charger.chargerDevice.zChargerCommand("read_serial_nums", parms, out result);

            // return list of 8 bit serial numbers
            return (int[])result;
        }

        internal static String ChargerTest() {
            object parms = null;
            object result;

            ZH.charger.chargerDevice.zChargerCommand("execute_charger_test", parms, out result);

            // subtest results in string reporting system status
            return result.ToString();
        }

        internal static String[] ChargerTestBitmapped()
        {
            object parms = null;
            object result;

            ZH.charger.chargerDevice.zChargerCommand("execute_bitmapped_charger_test", parms, out result);

            // subtest results in string reporting system status
            return (String[])result;
        }

        internal static void ResetCharger() {
            try {
                object parms = null;
                object result;
                // On success this method neither waits nor reopens the device.
                ZH.charger.chargerDevice.zChargerCommand("reset", parms, out result);
            } catch (Exception x) {
                // Only this message text is tolerated. The method waits 4 seconds and then
                // reopens, so the handle and product are refreshed the same way as after a
                // download.
                if (x.Message.Contains("Generic failure")) {
                    // The charger should still be resetting because this error happens only if the '
                    // fw_app_execute' has stopped running and can no longer read from the endpoint;
                    // reason for the service stopping are not entirely understood
                    Thread.Sleep(4000);
                    if (!OpenCharger()) {                                
                        throw new Exception("Failed to reopen the charger!");
                    }
                }
                else {
                    // Every other failure is wrapped in a plain Exception carrying the original
                    // message.
                    throw new Exception("Failed to reset charger.\n\nInner Exception: "
                                      + x.Message);
                }
            }
        }

        internal static void setChargerEEPROMByte(UInt32 addressOfByte, UInt32 dataOfByte) {
            // Two-element request: the address, then the value. Both are sent as UInt32.
            object parms = new UInt32[] { addressOfByte, dataOfByte };
            object result;

            ZH.charger.chargerDevice.zChargerCommand("write_eeprom_mem", parms, out result);
        }

        internal static void setPulseHeight(UInt32 forPocket, UInt32 heightInMv) {
            // Two-element request: the pocket index, then the height in millivolts.
            object parms = new UInt32[] { forPocket, heightInMv };
            object result;

            ZH.charger.chargerDevice.zChargerCommand("set_charger_pulse_height", parms, out result);
        }

        internal static void setPulsePeriod(UInt32 periodInMs) {
            // The period is boxed as a single UInt32 rather than wrapped in an array.
            object parms = periodInMs;
            object result;

            ZH.charger.chargerDevice.zChargerCommand("set_charger_pulse_period", parms, out result);
        }

        internal static void setPulseWidth(UInt32 forPocket, UInt32 widthInUs) {
            // Two-element request: the pocket index, then the width in microseconds.
            object parms = new UInt32[] { forPocket, widthInUs };
            object result;

            ZH.charger.chargerDevice.zChargerCommand("set_charger_pulse_width", parms, out result);
        }
    }
}
