/*
 * Records the app's base directory and process id in environment variables, then makes sure the
 * Windows App Runtime is loaded natively, raising an exception on a failure HRESULT.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory); // Needed for Self-Contained
            // The invariant culture keeps the id as plain digits in any locale.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY_PID", Environment.ProcessId.ToString(global::System.Globalization.CultureInfo.InvariantCulture)); // Needed for Self-Contained
            global::System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(NativeMethods.WindowsAppRuntime_EnsureIsLoaded());
        }
    }
}
