using System.Diagnostics;
using System.Security.Principal;

namespace Netkiton.Interop;

public static class AdminHelper
{
    public static bool IsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Starts this program's own executable again through the elevation prompt. Returns false when
    /// the user cancels the prompt or the start fails.
    /// </summary>
    public static bool TryRunAsAdministrator()
    {
        var executablePath = Environment.ProcessPath;
        if (string.IsNullOrEmpty(executablePath))
        {
            return false;
        }

        try
        {
            using var process = Process.Start(new ProcessStartInfo(executablePath)
            {
                UseShellExecute = true,
                Verb = "runas"
            });
            return process != null;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
