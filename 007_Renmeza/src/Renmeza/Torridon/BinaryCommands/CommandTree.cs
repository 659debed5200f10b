/*
 * Byte-sized codes for the binary command interface: a category byte, sub-codes for some
 * categories, and the error codes a command can return.
 */
using Renmeza.Torridon.Terminal;

namespace Renmeza.Torridon.BinaryCommands
{
    /// <summary>
    /// Basic command set lists all the possible commands for use in the binary interface implementation
    /// </summary>
    public enum CmdCategary : byte {
        DEVICE = 0x00,
        MODES = 0x01,
        REGISTER = 0x02,
        MEASURE = 0x03,
        MEASURE_SELF = 0x04,
        RUN_ACTION = 0x05,
        DATA_MOVE = 0x06,
        DEV_REQUESTS = 0x07
    }

    public enum CmdRunActions : byte {
        HOT_SWAP = 0x00,
        FPGA_UPDATE = 0x01,
        FPGA_ABORT = 0x02
    }

    public enum CmdDataMove : byte {
        JTAG_REQ_DATA = 0x00,
        JTAG_REQ_ALGO = 0x01
    }

    /// <summary>
    /// The first two members repeat the names and values of CmdDataMove; DEV_EXIT_MASTER adds 0x02.
    /// </summary>
    public enum CmdDevRequests : byte {
        JTAG_REQ_DATA = 0x00,
        JTAG_REQ_ALGO = 0x01,
        DEV_EXIT_MASTER = 0x02
    }

    /// <summary>
    /// Error codes group by high nibble: 0x1x command and argument errors, 0x2x hardware, 0x3x
    /// software, 0x4x action, with NONE as zero.
    /// </summary>
    public enum CmdErrorReturn : byte {
        NONE = 0x00,
        BAD_COMMAND = 0x11,
        EXTRA_ARG = 0x12,
        MISSING_ARG = 0x13,
        HEX_ARG = 0x14,
        BAD_ARG = 0x15,
        HARDWARE = 0x20,
        HW_NOT_PRESENT = 0x21,
        MEAS_NOT_AVAILABLE = 0x22,
        WRITE_VERIFY = 0x23,
        NO_RESPONSE = 0x24,
        SOFTWARE = 0x30,
        SW_BOOT_VERSION = 0x31,
        ACTION = 0x40,
        ACTION_CHANGE = 0x41
    }

}
