/*
 * Registers a handler on construction that passes any exception left unhandled in the current
 * application domain to the inherited logger.
 */
using System;

namespace GaldaLor.Framework.BaseLibraries
{
    public class ConsoleBase : BaseClass
    {

        public ConsoleBase()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                logger.Error(ex);
            }
            finally
            { }            
        } 
    }
}
