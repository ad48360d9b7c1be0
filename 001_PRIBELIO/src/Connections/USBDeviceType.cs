namespace PRIBELIO.Connections
{
    /// <summary>
    /// The USB devices EPI knows: the two programmer boxes, the Avant audiometer and real-ear units
    /// and the charger.
    /// </summary>
    public enum USBDeviceType
    {
        SDTPro,
        HiPro,
        AvantFull,
        AvantA2D,
        AvantA2D2,
        AvantREM1,
        AvantREM2,
        TrezioCharger
    }
}
