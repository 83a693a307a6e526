using System.ComponentModel;
using System.Diagnostics;

namespace Netkiton.Services;

public sealed record ProcessRunResult(bool Success, string Output);

/// <summary>
/// Runs a command-line program without a window and collects what it printed; a program that
/// cannot be started or exits non-zero is a failure.
/// </summary>
public static class ProcessRunner
{
    public static async Task<ProcessRunResult> RunAsync(string fileName, string arguments)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        try
        {
            using var process = Process.Start(startInfo)!;
            // Both streams are drained together so a full error pipe cannot block the program.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            var output = (await outputTask + await errorTask).Trim();
            return new ProcessRunResult(process.ExitCode == 0, output);
        }
        catch (Win32Exception ex)
        {
            return new ProcessRunResult(false, $"无法运行 {fileName}: {ex.Message}");
        }
    }
}
