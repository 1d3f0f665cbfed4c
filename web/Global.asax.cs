using System;
using System.Web;
using System.Web.Optimization;
using System.Web.Security;
using System.Web.SessionState;


namespace ASP
{
    public class global_asax : System.Web.HttpApplication
    {
private static bool __initialized;

        private void Application_Start(object sender, EventArgs e)
        {
            // Runs once per application domain start, so bundles are registered before any request
            // renders them.
            BundleConfig.RegisterBundles(BundleTable.Bundles);
        }

        private void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown

        }

        private void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs
            FunciotnClass MyforLog = new FunciotnClass();
            // Server.GetLastError() is read twice and the text is joined with a "','" separator,
            // so the log entry holds the message, then the separator, then the stack trace. If no
            // error is pending, GetLastError() returns null and this line throws inside the error
            // handler.
            MyforLog.GenerateTextLog(Server.GetLastError().Message + "','" + Server.GetLastError().StackTrace, "Application");

        }

        private void Session_Start(object sender, EventArgs e)
        {
            // Code that runs when a new session is started

        }

        private void Session_End(object sender, EventArgs e)
        {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised.

        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public global_asax() {

            // The flag is static, so only the first instance in the application domain sets it.
            if ((global_asax.__initialized == false)) {

                global_asax.__initialized = true;
            }
        }

        protected System.Web.Profile.DefaultProfile Profile {
            get {
                // This cast assumes the configured profile is a DefaultProfile, otherwise it
                // throws InvalidCastException.
                return ((System.Web.Profile.DefaultProfile)(Context.Profile));
            }
        }
    }
}
namespace __ASP {
    internal class FastObjectFactory_app_global_asax {

        private FastObjectFactory_app_global_asax() {
        }

        private static object Create_ASP_global_asax() {
            return new ASP.global_asax();
        }
    }
}
