using System.ComponentModel;
using System.Diagnostics;

namespace Parametre
{
    // État de l'application pour les écrans.
    public static class Params
    {
        // Vrai dans le concepteur de Visual Studio : les écrans n'y touchent pas à la base.
        public static readonly bool DesignMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime
            || Process.GetCurrentProcess().ProcessName == "devenv";
    }
}
