/*
 * Runs the built program under mono against a temporary or missing WMI repository, then checks its
 * windows, standard output, standard error and exit code. Start keeps the launched process in a
 * field so that Dispose can kill it. WaitForWindow polls by window name until a label appears.
 * Each test waits for the labels it expects and then checks what the process wrote or how it
 * ended.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace QuadeNia.Tests;

// Starts the built program as the README does (mono, WMI_REPOSITORY, the preloaded shell stand-in and
// BROWSER=echo, so the results address is printed) and drives its window with xdotool. The tests of
// one class run one after another, and each ends its program, so only one window is open at a time.
public class ScannerFormTests : IDisposable
{
    Process? program;

    public void Dispose() { if (program is { HasExited: false }) program.Kill(); }

    /// <summary>
    /// Goes four directories up from the test output folder to reach the program's Debug build.
    /// </summary>
    static readonly string Bin = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48"));

    Process Start(string repository)
    {
        var start = new ProcessStartInfo("mono", Path.Combine(Bin, "QuadeNia.exe")) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["WMI_REPOSITORY"] = repository;
        start.Environment["LD_PRELOAD"] = Path.Combine(Bin, "libshellexec.so");
        start.Environment["BROWSER"] = "echo";
        // The process is kept in the field so Dispose can kill it if an assertion fails before it
        // exits.
        return program = Process.Start(start)!;
    }

    static string Xdotool(string arguments)
    {
        using var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true })!;
        string output = xdotool.StandardOutput.ReadToEnd();
        xdotool.WaitForExit();
        return output;
    }

    // Mono names each control's X window after its text, so labels are found by what they show.
    static string WaitForWindow(string name)
    {
        // Polls every 100 ms for up to 30 seconds. The name is a regular expression for xdotool,
        // which is why callers escape parentheses or anchor with ^.
        for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 30; Thread.Sleep(100))
        {
            string found = Xdotool($"search --name \"{name}\"");
            // When several windows match, only the first listed id is used.
            if (found != "") return found.Split('\n')[0];
        }
        throw new TimeoutException("no window named " + name);
    }

    /// <summary>
    /// The expected query strings are form-url-encoded, with spaces as + and parentheses as
    /// %28/%29. The third case has no processor or memory lines and expects the fallback texts and
    /// ram=0.
    /// </summary>
    [Theory]
    [InlineData("Win32_Processor.Name=  Intel(R) Core(TM)   i7-9700K CPU @ 3.60GHz  \nWin32_VideoController.Name=Microsoft Basic Display Adapter\nWin32_VideoController.Name=Intel(R) UHD Graphics 630\nWin32_VideoController.Name=NVIDIA GeForce RTX 3060\nWin32_ComputerSystem.TotalPhysicalMemory=17095000000",
        "cpu=Intel%28R%29+Core%28TM%29+i7-9700K+CPU+%40+3.60GHz&gpu=NVIDIA+GeForce+RTX+3060&ram=16")]
    [InlineData("Win32_Processor.Name=AMD Ryzen 5 3600 6-Core Processor\nWin32_VideoController.Name=AMD Radeon RX 580\nWin32_VideoController.Name=Intel(R) HD Graphics 4600\nWin32_ComputerSystem.TotalPhysicalMemory=8589934592",
        "cpu=AMD+Ryzen+5+3600+6-Core+Processor&gpu=AMD+Radeon+RX+580&ram=8")]
    [InlineData("Win32_VideoController.Name=Standart VGA Grafik Bağdaştırıcısı", "cpu=Bilinmeyen+CPU&gpu=Bilinmeyen+GPU&ram=0")]
    public void ScanShowsItsStagesThenHandsTheResultsToTheBrowserAndExits(string repository, string results)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, repository);
        var program = Start(file);
        WaitForWindow("Kontrol Ediliyor");
        WaitForWindow("Bellek \\(RAM\\)");
        // With BROWSER=echo the results address arrives on standard output, and ReadToEnd returns
        // once that stream closes.
        Assert.Equal("https://melritro.example/kaldirir-mi?scan=success&" + results, program.StandardOutput.ReadToEnd().Trim());
        Assert.True(program.WaitForExit(10000));
        Assert.Equal(0, program.ExitCode);
        File.Delete(file);
    }

    [Fact]
    public void UnreachableWmiShowsTheErrorAndKeepsTheWindowUntilXClosesIt()
    {
        var program = Start("/nonexistent/wmi-repository.txt");
        string window = WaitForWindow("MELRITRO Sistem");
        WaitForWindow("^Hata: ");
        // The pause shows that the program stays open after the error instead of exiting by
        // itself.
        Thread.Sleep(2000);
        Assert.False(program.HasExited);
        // Clicks at the point where the test expects the form's close X.
        Xdotool($"mousemove --window {window} 390 10 click 1");
        Assert.True(program.WaitForExit(10000));
        Assert.Equal(0, program.ExitCode);
        // Empty output means no results address was handed to the browser.
        Assert.Equal("", program.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void MouseDownOnTheFormSendsTheCaptionDragToUser32()
    {
        var program = Start("/nonexistent/wmi-repository.txt");
        string window = WaitForWindow("MELRITRO Sistem");
        // getmouselocation --shell prints WINDOW=id for the window under the pointer, so the
        // form's own handle is captured before the press.
        string form = Regex.Match(Xdotool($"mousemove --window {window} 200 220 getmouselocation --shell mousedown 1 mouseup 1"), @"WINDOW=(\d+)").Groups[1].Value;
        Thread.Sleep(1000);
        Assert.False(program.HasExited);
        // The program is killed first so that reading standard error can reach its end.
        program.Kill();
        program.WaitForExit();
        Assert.Matches($@"user32: ReleaseCapture\(\)\nuser32: SendMessage\(0x{long.Parse(form):x}, 0xa1, 2, 0\)", program.StandardError.ReadToEnd());
    }
}
