/*
 * Starts the Windows Forms application: builds an InternalController and lets its access check
 * decide whether startup continues. If access is allowed, the controller's selection screen
 * becomes the main window, UI-thread exceptions go to the controller, and the message loop runs
 * until that window closes. After the loop ends, normally or by exception, the controller's
 * closing handler and Close run. Failures during startup, including a refused access check, end in
 * one error dialog.
 */
using Renmeza.Torridon.ModuleSelector;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace TestMonkey {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main () {
            Application.EnableVisualStyles();
            // Must come before any window is created, including any the controller constructor
            // creates, or Windows Forms throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault (false);
            // Each trace line is flushed at once, so the log stays complete if the process ends
            // abruptly.
            Trace.AutoFlush = true;
            Trace.TraceInformation ("Entering Main");
            try {
                //Create the form
                InternalController Controller = new InternalController();
                if (Controller.AccessControlRequiresExit) {
                    Trace.TraceInformation("Access controller forced application to exit");
                    MessageBox.Show("Access controller forced application to exit, contact support@vendor.example for help", "Access Control Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Throwing here sends control to the outer catch, so the user sees a second
                    // "Critical startup failure" dialog after the access-control message.
                    throw new Exception("Access controller forced application to exit");
                }
                else {
                    Trace.TraceInformation ("Creating selection screen");
                    ModuleSelectorScreen window = Controller.SelectionScreen;
                    window.ScreenIcon = TestMonkey.Properties.Resources.TestMonkey;

                    //Add a handler for any exception within the application
                    Application.ThreadException += new ThreadExceptionEventHandler ((sender, t) => {
                        Trace.TraceInformation ("THREAD EXCEPTION: " + t.Exception.Message);
                        Controller.ExceptionThrown (null, t.Exception);
                    });

                    try {
                        Trace.TraceInformation ("App.run beginning");
                        //Start the application
                        Application.Run (window);
                    } catch (Exception ex) {

                        Trace.TraceInformation ("APP EXCEPTION: " + ex.Message);
                        //Display any untrapped exceptions in a dialog
                        if (Controller != null) {
                            Controller.ExceptionThrown (null, ex);
                        } else {
                            MessageBox.Show ("Exception at app.run.\n" + ex.Message, "Untrapped error" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    } finally {
                        Trace.TraceInformation ("App shutting down");
                        if (Controller != null) {
                            Trace.TraceInformation ("Shutting down internal controller");
                            // Calls the closing handler directly with null sender and arguments,
                            // so its cleanup runs even when the loop ended by exception.
                            Controller.InternalController_FormClosing (null, null);
                            Controller.Close ();
                        }
                    }
                }
            } catch (Exception ex) {
                // Catches failures from building the controller and the access refusal thrown
                // above.
                Trace.TraceInformation ("Critical startup exception: " + ex.Message);
                MessageBox.Show ("Critical startup failure\n\n" + ex.Message, "Failed to start application", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
