/*
 * Shared enums for the terminal readers: the read type selects the ASCII-line or binary reader
 * thread, and the parse mode controls stripping addresses from each line.
 */
using Renmeza.Torridon.WinUsb;
using System.Collections.Concurrent;

namespace Renmeza.Torridon.Terminal
{
    public enum ReaderParseMode { Default, StripTerminalAddress }
    /// <summary>
    /// A new synchronous command may start only after Complete or Closed, but a new asynchronous
    /// one only after Closed.
    /// </summary>
    public enum ReaderStatus { Idle, WaitingResponse, Reading, Complete, Closed }
    public enum ReaderType { TerminalAscii, TerminalBinary, StreamBinary }
    public enum UserAccesControlState {  UserIdCanceled, UserIdSpecified, UserIdInvalid, UserIdNoPermission, UserIdNotFoundInCmd, UserIdNoLongerRequired, NotControllingAccess};
}
