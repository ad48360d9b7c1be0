/*
 * Command byte codes and response codes for a USB interface. Both enums carry explicit values, and
 * 0xFF marks an unknown command.
 */
namespace WeldeTec
{
    public enum ZUsbIfcCmds
    {
        eUSB_READ_FW_VERSION = 0x04,
        eUSB_CHARGER_TASK_STATUS = 0x06,
        eUSB_LOAD_HALF_BLOCK = 0x08,
        eUSB_WRITE_BLOCK_TO_MEMORY = 0x0A,
        eUSB_READ_FLASH_CRC = 0x0E,
        eUSB_EPM_CFG__RD_WR = 0x25,
        eUSB_RESET_CHARGER = 0x2D,
        eUSB_CHARGER_TASK = 0x35,
        eUSB_CMD_UNKNOWN = 0xFF
    }

    /// <summary>
    /// Only 0x01 means success: 0x00 is a generic failure and 0x02 to 0x0D name specific failures,
    /// so a nonzero value does not by itself mean success.
    /// </summary>
    public enum ZUsbIfcRsps
    {
        eUSB_RSP_FAIL = 0x00,
        eUSB_RSP_SUCCESS = 0x01,
        eUSB_RSP_BAD_CRC_FROM_PC = 0x02,
        eUSB_RSP_MEM_READ_LEN_TOO_LARGE = 0x03,
        eUSB_RSP_FLASH_ADR_NOT_ON_64_BYTE_BOUNDARY = 0x04,
        eUSB_RSP_FLASH_WRT_IN_PROGRESS = 0x05,
        eUSB_RSP_CHARGER_COMM_FAIL = 0x06,
        eUSB_RSP_CHARGER_BUSY = 0x07,
        eUSB_RSP_MEM_READ_LEN_TOO_SMALL = 0x08,
        eUSB_RSP_NO_DEVICE_ATTACHED = 0x09,
        eUSB_RSP_WAIT_TIMEOUT = 0x0A,
        eUSB_RSP_WRITE_ERROR = 0x0B,
        eUSB_RSP_WAIT_FOR_SINGLE_OBJ_FAIL = 0x0C,
        eUSB_RSP_READ_RAW_REPORT_FAIL = 0x0D
    }
}
