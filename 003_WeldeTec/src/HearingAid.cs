/*
 * Holds the settings of one hearing instrument for one side. The constructor starts it
 * unconfigured: chip type UNKNOWN, link and tip -1, chip ID and AFC scale 0, every feature flag
 * off, fixed serial and calibration strings. Only the product and side come from the caller. All
 * fields are public and mutable so that other code can fill them in.
 */
using Himsa.NOAHlink;

using SoundDesign.COMMIFNet;

namespace WeldeTec
{
    public class HearingAid 
    {
        public bool validConfig;
        public SoundDesign.COMMIFNet.ChipType chipType;
        public int link;
        public int tip;
        public int side;
        public ulong chipID;
        public bool I2CMode;
        public double batteryVoltage;
        public bool batteryVoltageSafe;
        public int afcScale;
        public bool featureAFC;
        public bool featureNL1;
        public bool featureTIP;
        public bool featureE2P;

        public string serialNumber = "VALTAREN";
        public string calibrationDate = "01/01/00";
        /// <summary>
        /// Field initializers run before the constructor body, so this default product is always
        /// replaced by the constructor's p argument.
        /// </summary>
        public haProduct product = Products.ProductList[0];
        public HearingAid( haProduct p, int s )
        {
            validConfig = false;
            chipType = ChipType.UNKNOWN;
            link =  -1;
            tip = -1;
            side = s;
            serialNumber = "VALTAREN";
            calibrationDate = "01/01/00";
            chipID = 0;
            product = p;
            afcScale = 0;
            featureAFC = false;
            featureNL1 = false;
            featureTIP = false;
            featureE2P = false;
        }
    }
}
