/*
 * Event data that carries a ModuleDisconnectedResult together with the form passed in as
 * CallingForm; the constructor sets both public fields.
 */
namespace Renmeza.Torridon.ModuleSelector
{
    using System;
    using System.Windows.Forms;

    public class DisconnectedResultEventArgs : EventArgs
    {
        public ModuleDisconnectedResult Result;
        public Form CallingForm;

        public DisconnectedResultEventArgs(ModuleDisconnectedResult R, Form CF)
        {
            this.Result = R;
            this.CallingForm = CF;
        }
    }
}
