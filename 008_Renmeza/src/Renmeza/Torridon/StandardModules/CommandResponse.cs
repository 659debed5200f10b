namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// Outcome of a module command. RESPONSE_OK and control_response_status_ok are other names of
    /// OK, so every caller's success test agrees.
    /// </summary>
    public enum CommandResponse_Status
    {
        OK,
        INFO,
        DRIVE_MODE_CHANGE,
        ERROR,
        RESPONSE_OK = OK,
        control_response_status_ok = OK
    }

    /// <summary>
    /// Kind of a line in the comms and script logs.
    /// </summary>
    public enum CommsLogLine_Type
    {
        Control,
        ERROR,
        INFO,
        Request_Failed,
        Response_Error,
        SUCCESS,
        Send,
        Response,
        response
    }

    /// <summary>
    /// Status of a module command and the device's text (the FAIL or WARNING line, or the error).
    /// </summary>
    public class CommandResponse
    {
        public CommandResponse_Status Status;
        public string Message;

        public CommandResponse() { }

        public CommandResponse(CommandResponse_Status Status, string Message)
        {
            this.Status = Status;
            this.Message = Message;
        }
    }
}
