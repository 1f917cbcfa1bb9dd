using System;
using System.Reflection;
using log4net;
using System.Windows.Forms;

namespace NorsaLia
{
    public class cErrorHandling
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// FUNCTION: show the user an error message
        /// </summary>
        /// <param name="ErrorMessage">The message to show</param>
        public static void fErrorMessage(string ErrorMessage)
        {
            MessageBox.Show(ErrorMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            //Logger
            if (log.IsInfoEnabled)
            {
                log.Info("Error message shown");
            }
        }
    }
}
