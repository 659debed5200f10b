using System;

namespace TorridonTerminal
{
    /// <summary>
    /// The kind of a comms log line. The Script Viewer records INPUT and OUTPUT lines as script, so
    /// a typed command is an INPUT line; comment lines are logged but not recorded.
    /// </summary>
    public enum CommsLogLine_Type
    {
        INPUT,
        OUTPUT,
        LineComment,
        Command = INPUT
    }

    /// <summary>
    /// One entry in the comms log, pairing the displayed text with its line type.
    /// </summary>
    public class CommsLogLine
    {
        public string Text;
        public CommsLogLine_Type Type;

        public CommsLogLine(CommsLogLine_Type Type, string Text)
        {
            this.Text = Text;
            this.Type = Type;
        }
    }
}
