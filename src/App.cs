using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace MidaVia
{
    /// <summary>
    /// Facts about this assembly, and the common way its classes report exceptions.
    /// </summary>
    public static class App
    {
        #region Properties

        /// <summary>
        /// The short name: the assembly name after its first dot, "NPx" for MidaVia.NPx.
        /// </summary>
        public static string Name
        {
            get
            {
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

                return assemblyName.Substring(assemblyName.IndexOf('.') + 1);
            }
        }

        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// True while the handle is open.
        /// </summary>
        public static bool HasValidHandle(WaitHandle waitHandle)
        {
            return waitHandle != null && !waitHandle.SafeWaitHandle.IsClosed && !waitHandle.SafeWaitHandle.IsInvalid;
        }

        public static void Exception(string source, Exception e)
        {
            Trace.TraceError("{0}: {1}", source, e);
        }

        #endregion
    }
}
