/*
 * Holds a NOAHlink device's version, serial, name and error strings plus its connection status.
 * The constructor sets every string to empty and the status to not connected, so no field is null
 * before it is filled in.
 */
using Himsa.NOAHlink;

namespace WeldeTec
{
  public class ZHNOAHlinkProperties
  {
    public string kernelVersion;
    public string kernelBuildData;
    public string serialNum;
    public string friendlyName;
    internal Himsa.NOAHlink.Interop.NOAHlinkdrv.ConnectStatusEnum nlStatus;
    public string NOAHlinkErr;

    public ZHNOAHlinkProperties()
    {
      kernelVersion = kernelBuildData = serialNum = friendlyName = NOAHlinkErr = "";
      nlStatus = Himsa.NOAHlink.Interop.NOAHlinkdrv.ConnectStatusEnum.cCS_NOT_CONNECTED;
    }
  }
}
