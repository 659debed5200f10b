/*
 * Holds one comms log entry: its text and its CommsLogLine_Type, set together when it is
 * constructed.
 */
using Renmeza.Torridon.StandardModules;

namespace TestMonkey
{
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
