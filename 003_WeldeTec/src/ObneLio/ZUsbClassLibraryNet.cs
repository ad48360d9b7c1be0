/*
 * Numeric codes for a USB charger: pocket, remote and operation statuses, command bytes, EEPROM
 * addresses and task results. The status enums count from 0 in declaration order. Commands,
 * addresses and task results carry explicit byte values, so their order in the source says nothing
 * about their values.
 */
namespace ObneLio
{
    public enum ZUsbPocketStatus
    {
        NOT_INSERTED,
        VALIDATING_INSERTION,
        BEING_CHARGED,
        FULLY_CHARGED,
        SHORTED_POCKET,
        VALIDATING_REMOVAL_CHARGING,
        VALIDATING_REMOVAL_CHARGED
    }

    public enum ZUsbChargerRemoteStatus
    {
        REMOTE_STATUS_ABSENT,
        REMOTE_STATUS_NOT_READY,
        REMOTE_STATUS_READY,
        REMOTE_STATUS_CHARGED
    }

    public enum ZUsbChargerOperationStatus
    {
        OPERATION_STATUS_TESTING_OFF,
        OPERATION_STATUS_TESTING_ON,
        OPERATION_STATUS_BOOT_LOADER,
        /// <summary>
        /// Jumps to 255, the largest byte value, leaving 3 to 254 unused.
        /// </summary>
        OPERATION_STATUS_MISSION = 255
    }

    public enum ZUsbChargerCmds
    {
        eUSB_GET_REMOTE_STATUS = 0x1A,
        eUSB_READ_FLASH_DATA = 0x1C,
        eUSB_WRITE_REM_SER_NUM = 0x2A,
        eUSB_QUERY_STATUS = 0x2B,
        eUSB_EXECUTE_PRODUCTION_TEST = 0x2C,
        eUSB_EXECUTE_BITMAPPED_TEST = 0x2E,
        eUSB_EXECUTE_PRODUCTION_TEST_LEGACY = 0x4C,
        /// <summary>
        /// Because values are explicit, declaration order does not matter: numerically these two
        /// fall between 0x1C and 0x2A.
        /// </summary>
        eUSB_GET_CHARGER_VOLTAGES = 0x23,
        eUSB_GET_SER_NUMS = 0x24,
        eUSB_SET_PULSE_HEIGHT = 0x31,
        eUSB_SET_PULSE_PERIOD = 0x32,
        eUSB_SET_PULSE_WIDTH = 0x33
    }

    public enum ZUsbEEPROMAddresses
    {
        CHARGER_MODE_FLAG = 0xFF,
        CHARGE_ON_SECONDS = 0x48,
        CHARGE_OFF_SECONDS = 0x4C,
        DEBUG_ROW = 0xD0,
        /// <summary>
        /// Per-side settings mirror each other four addresses apart. Left rates use 0x40 to 0x43
        /// and right rates 0x44 to 0x47, with the left serial number at 0x01 and the right at 0x05.
        /// </summary>
        LEFT_CHARGE_RATE_ADDR = 0x40,
        LEFT_FLOAT_RATE_ADDR = 0x41,
        LEFT_PULSE_RATE_ADDR = 0x42,
        LEFT_TEST_RATE_ADDR = 0x43,
        LEFT_SN_ADDRESS = 0x01,
        RIGHT_CHARGE_RATE_ADDR = 0x44,
        RIGHT_FLOAT_RATE_ADDR = 0x45,
        RIGHT_PULSE_RATE_ADDR = 0x46,
        RIGHT_TEST_RATE_ADDR = 0x47,
        RIGHT_SN_ADDRESS = 0x05,
        VOLT_MULT_AC_ADAP_NO_REM = 0x24,
        VOLT_MULT_AC_ADAP_W_REM = 0x20,
        VOLT_MULT_USB_PORT_NO_REM = 0x2C,
        VOLT_MULT_USB_PORT_W_REM = 0x28
    }

    public enum ZUsbChargerTaskStatus
    {
        /// <summary>
        /// Each code repeats one hex digit in both nibbles.
        /// </summary>
        CHARGER_TASK_STATUS_PENDING = 0x11,
        CHARGER_TASK_STATUS_COMPLETE = 0x22,
        CHARGER_TASK_STATUS_REJECTED = 0x33,
        CHARGER_TASK_STATUS_FAILED = 0x44,
        CHARGER_TASK_REMOTE_UNAVAIL = 0x55,
        CHARGER_TASK_LEFT_SN_FAILED = 0x66,
        CHARGER_TASK_RIGHT_SN_FAILED = 0x77,
        CHARGER_TASK_STATUS_UNKNOWN = 0xFF
    }
}
