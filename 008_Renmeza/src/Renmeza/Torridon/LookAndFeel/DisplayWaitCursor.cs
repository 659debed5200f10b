/*
 * Turns the application-wide wait cursor on for the life of an instance and off on Dispose. It
 * also notifies the last form passed to a constructor through a direct user32 SendMessage call.
 * Enabled reads and writes Application.UseWaitCursor, so it reflects all forms, not one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Renmeza.Torridon.LookAndFeel
{
    public class DisplayWaitCursor : IDisposable
    {
        private delegate void EnabledDelegate();
        private static Form mCurrentForm;

        [DllImport("User32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);

        public DisplayWaitCursor(Form form)
        {
            mCurrentForm = form;
            Enabled = true;

        }

        public void Dispose()
        {
            Enabled = false;
        }

        public static bool Enabled
        {
            get {
                return Application.UseWaitCursor;
            }

            set
            {
                // Does nothing when the flag already matches. Otherwise, any exception from
                // setting the flag or sending the message is swallowed, so failures are not
                // reported to the caller.
                if (value == Application.UseWaitCursor)
                {
                    return;
                }
                try
                {
                    Application.UseWaitCursor = value;
                    if (mCurrentForm != null)
                    {
                        if (mCurrentForm.Handle != IntPtr.Zero)
                        {
                            SendMessage(mCurrentForm.Handle, 0x20, mCurrentForm.Handle, (IntPtr)1);
                        }
                    }
                }
                catch
                {
                    //What can we do if this happens...
                }

            }
        }


    }
}
