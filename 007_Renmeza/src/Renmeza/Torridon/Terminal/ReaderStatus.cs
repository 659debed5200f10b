/*
 * Reader states, reader input kinds and parse modes; each enum takes implicit values from zero.
 */
namespace Renmeza.Torridon.Terminal{
    public enum ReaderStatus {
        Idle,
        WaitingResponse,
        Reading,
        Complete,
        Closed
    }

     public enum ReaderType {
        TerminalAscii,
        TerminalBinary,
        StreamBinary,
    }

     public enum ReaderParseMode{
        Default,
        StripTerminalAddress
    }
}
