/*
 * Wraps a three-pocket USB charger. RefreshChargerData reads one integer array from
 * Charger.getChargerData and caches each pocket's status, occupancy, voltages and times. The
 * getters read only that cache, so they return default values (false, zero) until a refresh has
 * run. Raw ADC counts are scaled by a volts-per-bit constant, and 50 ms tick counters are divided
 * by 20 to give whole seconds. The flash, EEPROM, serial-number, firmware and pulse calls pass
 * straight to Charger and leave the cache untouched.
 */
using System;
using System.IO.Ports;

namespace WeldeTec
{
    
    public class ValtarenUSBCharger
    {
        public enum Pocket { LEFT, RIGHT, REMOTE }
        /// <summary>
        /// Scales one ADC count to volts; for example, a raw count of 1000 gives 4.1562 V.
        /// </summary>
        private const double ADC_VOLTAGE_REFERENCE = 0.0041562; // Volts/bit
        /// <summary>
        /// Integer division truncates, so a counter of 39 ticks gives 1 second, not 1.95.
        /// </summary>
        private const int FIFTY_MS_PERIODS_PER_SECOND = 20;
        
        public bool isValid;
        public ObneLio.ZUsbChgrDev chargerDevice;
        public chgrProduct product;

        /// <summary>
        /// These per-pocket arrays have length 3 and are indexed by the Pocket values LEFT=0,
        /// RIGHT=1, REMOTE=2.
        /// </summary>
        private bool[] pocketOccupied = new bool[3]; 
        private ObneLio.ZUsbPocketStatus[] stateOfDevice = new ObneLio.ZUsbPocketStatus[3];
        private int[] chargingSeconds = new int[3];
        private int[] insertionSeconds = new int[3];
        /// <summary>
        /// The voltage arrays have length 2 and hold only LEFT and RIGHT, so the voltage getters
        /// throw for REMOTE (index 2).
        /// </summary>
        private double[] batteryVoltage = new double[2];
        private double[] chargingVoltage = new double[2];
        private int testingSeconds;
        public ObneLio.ZUsbChgrDev.tFwVer firmwareVersion;

        /// <summary>
        /// Only the product is recorded here; isValid and chargerDevice stay false and null, and
        /// nothing in this class sets them.
        /// </summary>
        public ValtarenUSBCharger(chgrProduct p)
        {
          isValid = false;
          chargerDevice = null;
          product = p;
        }

        /// <summary>
        /// The data array must have at least 14 elements. Elements 0-4 are left (status, battery
        /// count, charging count, insertion ticks, charging ticks), elements 5-9 are right in the
        /// same order, 10-12 are remote (status, insertion ticks, charging ticks), and 13 is the
        /// testing ticks.
        /// </summary>
        public void RefreshChargerData()
        {
          int[] chgrData = Charger.getChargerData();
          stateOfDevice[(int)Pocket.LEFT] = (ObneLio.ZUsbPocketStatus)chgrData[0];
          // A pocket counts as occupied for every status except NOT_INSERTED.
          pocketOccupied[(int)Pocket.LEFT] = !(stateOfDevice[(int)Pocket.LEFT] == ObneLio.ZUsbPocketStatus.NOT_INSERTED);
          // For example, a count of 900 gives 3.74058 V.
          batteryVoltage[(int)Pocket.LEFT] = ADC_VOLTAGE_REFERENCE * chgrData[1];
          chargingVoltage[(int)Pocket.LEFT] = ADC_VOLTAGE_REFERENCE * chgrData[2];
          insertionSeconds[(int)Pocket.LEFT] = chgrData[3] / FIFTY_MS_PERIODS_PER_SECOND;
          chargingSeconds[(int)Pocket.LEFT] = chgrData[4] / FIFTY_MS_PERIODS_PER_SECOND;
          stateOfDevice[(int)Pocket.RIGHT] = (ObneLio.ZUsbPocketStatus)chgrData[5];
          pocketOccupied[(int)Pocket.RIGHT] = !(stateOfDevice[(int)Pocket.RIGHT] == ObneLio.ZUsbPocketStatus.NOT_INSERTED);
          batteryVoltage[(int)Pocket.RIGHT] = ADC_VOLTAGE_REFERENCE * chgrData[6];
          chargingVoltage[(int)Pocket.RIGHT] = ADC_VOLTAGE_REFERENCE * chgrData[7];
          chargingSeconds[(int)Pocket.RIGHT] = chgrData[9] / FIFTY_MS_PERIODS_PER_SECOND;
          insertionSeconds[(int)Pocket.RIGHT] = chgrData[8] / FIFTY_MS_PERIODS_PER_SECOND;
          stateOfDevice[(int)Pocket.REMOTE] = (ObneLio.ZUsbPocketStatus)chgrData[10];
          pocketOccupied[(int)Pocket.REMOTE] = !(stateOfDevice[(int)Pocket.REMOTE] == ObneLio.ZUsbPocketStatus.NOT_INSERTED);
          // The remote pocket has no voltage readings, only its status and two tick counters.
          chargingSeconds[(int)Pocket.REMOTE] = chgrData[12] / FIFTY_MS_PERIODS_PER_SECOND;
          insertionSeconds[(int)Pocket.REMOTE] = chgrData[11] / FIFTY_MS_PERIODS_PER_SECOND;
          testingSeconds = chgrData[13] / FIFTY_MS_PERIODS_PER_SECOND;
        }

        /// <summary>
        /// Combines two bytes with the upper byte first; for example, 0x01 and 0x2C give 300
        /// counts, or 1.24686 V.
        /// </summary>
        private double convertToVoltage(byte upperByte, byte lowerByte)
        {
          return ADC_VOLTAGE_REFERENCE * ((upperByte << 8) + lowerByte);
        }

        public bool pocketIsOccupied(int whichPocket)
        {            
          // Valid indices are 0 to 2, matching the Pocket enum values.
          if(whichPocket < 0 || whichPocket >= pocketOccupied.Length)
            throw new System.ArgumentOutOfRangeException("Pocket requested is out of range.");
          return pocketOccupied[whichPocket];
        }

        public ObneLio.ZUsbChargerRemoteStatus remoteState()
        {
          // Casts the remote pocket's cached status, by its underlying value, to the remote status
          // enum.
          return (ObneLio.ZUsbChargerRemoteStatus)stateOfDevice[(int)Pocket.REMOTE];
        }

        public ObneLio.ZUsbPocketStatus deviceState(int whichPocket)
        {
            if (whichPocket < 0 || whichPocket >= stateOfDevice.Length)
                throw new System.ArgumentOutOfRangeException("Pocket requested is out of range.");
            return stateOfDevice[whichPocket];
        }

        /// <summary>
        /// Queries the charger directly on each call rather than reading the cache.
        /// </summary>
        public string[] getFirmwareVersions()
        {
           return Charger.getChargerFirmwareVersions();
        }

        public double getChargingVoltage(int whichPocket)
        {
            if (whichPocket < 0 || whichPocket >= chargingVoltage.Length)
                throw new System.ArgumentOutOfRangeException("Pocket requested is out of range.");
            return chargingVoltage[whichPocket];
        }

        public double getBatteryVoltage(int whichPocket)
        {
            if (whichPocket < 0 || whichPocket >= batteryVoltage.Length)
                throw new System.ArgumentOutOfRangeException("Pocket requested is out of range.");
            return batteryVoltage[whichPocket];
        }

        public int getChargingTime(int whichPocket)
        {
            if (whichPocket < 0 || whichPocket >= chargingSeconds.Length)
                throw new System.ArgumentOutOfRangeException("Pocket requested is out of range.");
            return chargingSeconds[whichPocket];
        }

        public int getInsertionTime(int whichPocket)
        {
            if (whichPocket < 0 || whichPocket >= insertionSeconds.Length)
                throw new System.ArgumentOutOfRangeException("Pocket requested is out of range.");
            return insertionSeconds[whichPocket];
        }

        public int getTestingTime()
        {
           return testingSeconds;
        }

        public byte[] getChargerFlashData(uint addressOfBlock, uint lengthOfBlock)
        {
            return Charger.getChargerProgMem(addressOfBlock, lengthOfBlock);
        }

        public byte getChargerEEPROMData(uint addressOfByte)
        {
            return Charger.getChargerEEPROMByte(addressOfByte);
        }

        public int[] getChargerSerialNumbers()
        {
            return Charger.getChargerSerialNumbers();
        }

        public void setChargerEEPROMData(uint addressOfByte, uint dataOfByte)
        {
            Charger.setChargerEEPROMByte(addressOfByte, dataOfByte);
        }

        /// <summary>
        /// Like the other setters, this passes its arguments to Charger without any range check
        /// here.
        /// </summary>
        public void setPulseHeight(uint whichPocket, uint pulseHeightMv)
        {
            Charger.setPulseHeight(whichPocket, pulseHeightMv);
        }

        public void setPulsePeriod(uint pulsePeriodMS)
        {
            Charger.setPulsePeriod(pulsePeriodMS);
        }

        public void setPulseWidth(uint whichPocket, uint pulseWidthUS)
        {
            Charger.setPulseWidth(whichPocket, pulseWidthUS);
        }
    }
}

/// <summary>
/// This exception sits in the global namespace, outside WeldeTec, and takes only a message.
/// </summary>
public class ValtarenUsbChgrException : ApplicationException
{
    public ValtarenUsbChgrException(string message)
      : base(message)
    {
    }
}
