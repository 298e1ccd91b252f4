/*
 * Hooks the application domain's unhandled-exception event before normal startup. A crash then
 * writes the exception text, plus any inner exception, to error.txt in the current working
 * directory.
 */
using System;
using System.IO;
using System.Windows;

namespace HullWhiteModel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            base.OnStartup(e);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // FileMode.Create overwrites an existing file, so only the most recent crash is kept.
            using (FileStream s = new FileStream("error.txt", FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(s))
                {
                    sw.Write(e.ExceptionObject.ToString());
                    sw.WriteLine();
                    // ExceptionObject is typed as object, so the inner exception is read only when
                    // it is an Exception.
                    Exception ex = e.ExceptionObject as Exception;
                    if (ex != null)
                    {
                        if (ex.InnerException != null)
                        {
                            sw.Write(ex.InnerException);
                        }
                    }
                }
            }
        }
    }
}
