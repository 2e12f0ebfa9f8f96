/*
 * Runs when the module loads, before other code in the assembly, and triggers the Windows App
 * Runtime setup.
 */
using Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;
using System.Runtime.CompilerServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    internal class AutoInitialize
    {
        [ModuleInitializer]
        static internal void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
