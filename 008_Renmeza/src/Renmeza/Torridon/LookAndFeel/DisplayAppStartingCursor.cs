/*
 * Shows the AppStarting cursor on a form for the life of an instance. Construction turns it on and
 * Dispose sets it back to Default, so a using block brackets a long task. The form is held in a
 * static field, so every instance and the static Enabled setter act on the form passed to the most
 * recently constructed instance.
 */
using System;
using System.Windows.Forms;

namespace Renmeza.Torridon.LookAndFeel
{
    public class DisplayAppStartingCursor : IDisposable
    {
        private delegate void EnabledDelegate();
        private static Form mCurrentForm;

        public DisplayAppStartingCursor(Form form)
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
            set
            {
                // Off the form's thread, the change is marshalled through a blocking Invoke and
                // the same already-set check runs there. On the UI thread it runs directly.
                if (mCurrentForm.InvokeRequired)
                {
                    mCurrentForm.Invoke((MethodInvoker)delegate
                    {
                        if ((value && mCurrentForm.Cursor == Cursors.AppStarting) ||
                            (!value && mCurrentForm.Cursor == Cursors.Default))
                        {
                            return;
                        }

                        if (value)
                        {
                            mCurrentForm.Cursor = Cursors.AppStarting;
                        }
                        else
                        {
                            mCurrentForm.Cursor = Cursors.Default;
                        }
                    });
                    return;
                }

                if ((value && mCurrentForm.Cursor == Cursors.AppStarting) ||
                    (!value && mCurrentForm.Cursor == Cursors.Default))
                {
                    return;
                }

                if (value)
                {
                    mCurrentForm.Cursor = Cursors.AppStarting;
                }
                else
                {
                    mCurrentForm.Cursor = Cursors.Default;
                }

            }
        }

    }
}
