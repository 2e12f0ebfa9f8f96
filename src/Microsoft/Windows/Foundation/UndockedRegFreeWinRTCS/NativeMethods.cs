/*
 * Declares one platform-invoke entry point into the Windows App Runtime native library so that
 * managed code can call it.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
    /// <summary>
    /// ExactSpelling makes the runtime bind to this exact export name, with no A or W suffix; the
    /// int result is passed back unchecked.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("Microsoft.WindowsAppRuntime.dll", ExactSpelling = true, CharSet = global::System.Runtime.InteropServices.CharSet.Unicode)]
    internal static extern int WindowsAppRuntime_EnsureIsLoaded();
}
