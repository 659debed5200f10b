using System;
using System.Threading;
using System.Windows.Forms;

namespace TorridonTerminal
{
    /// <summary>
    /// Primary class for executing the Terminal application
    /// </summary>
	static class Program
    {
        /// <summary>
        /// The main entry point of the application
        /// </summary>
        
        [STAThread]
        static void Main()
        {
            //Standard startup for a windows forms application
            Application.EnableVisualStyles();
            // This must run before any window is created, or it throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);

            //Creates the controller which owns the launching selection screen
            InternalController Controller = new InternalController();

            //Links the program to the icon of the controller
            Renmeza.Torridon.ModuleSelector.ModuleSelectorScreen Screen = Controller.SelectionScreen;
            Screen.ScreenIcon = Properties.Resources.Terminal;

            //Connects the application error handler to the internal application level exception handler
            Application.ThreadException += new ThreadExceptionEventHandler(
                delegate (object sender, ThreadExceptionEventArgs e)
                {
                    Controller.ExceptionThrown(null, e.Exception);
                });

            // Exceptions that escape Run take the same shutdown path.
            try
            {
                //Startup the application
                Application.Run((Form)Screen);
            }
            catch (Exception ex)
            {
                //Should an error occur upon execution this handler is called - standard try catch statements should
                //handle most errors that occur and route back to View control
                Controller.ExceptionThrown(null, ex);
            }
            finally
            {
                //Close the controller to stop the execution of the application
                Controller.InternalController_FormClosing(null, null);
                // The finally block runs on a normal exit too, so the controller is always closed
                // here.
                Controller.Close();
            }
        }
    }
}
