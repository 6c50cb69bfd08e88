/*
 * Tests the program entry point, both as a separate process and through reflection, along with the
 * splash screen's visibility and the case-insensitive port lookup.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Configurator;
using splashscreen;
using Xunit;

// The tests share DataFeeder.MessageBox, the splash and the one serial line.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
    private static void RunMain(params string[] args)
    {
        // Main is non-public and static. Its string[] is wrapped as the single element of the
        // argument array.
        typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
    }

    [Fact]
    public void StartCommandExitsZeroAfterThePause()
    {
        var watch = Stopwatch.StartNew();
        // Runs the built program in its own mono process with no arguments. The 30 s wait turns a
        // hang into a failure.
        using (var process = Process.Start(new ProcessStartInfo("mono", "Configurator.exe") { UseShellExecute = false }))
        {
            Assert.True(process.WaitForExit(30000));
            Assert.Equal(0, process.ExitCode);
        }
        // At least 1.5 s must pass, the pause named in the test.
        Assert.True(watch.ElapsedMilliseconds >= 1500);
    }

    [Fact]
    public void SplashShowsDuringThePauseUnlessSkipped()
    {
        var watch = Stopwatch.StartNew();
        // This run must come first: a disposed form cannot be shown again, and the splash is one
        // shared instance.
        RunMain("skipsplash");
        Assert.True(watch.ElapsedMilliseconds >= 1500);
        Assert.False(SplashScreen.Instance.IsHandleCreated);

        bool shown = false;
        // With "SkipSplash", the splash is expected to appear, unlike with "skipsplash".
        var main = new Thread(() => RunMain("SkipSplash"));
        main.Start();
        // Visible is polled every 20 ms while Main runs, since the splash may open and close
        // between any two checks.
        while (main.IsAlive)
        {
            shown |= SplashScreen.Instance.Visible;
            Thread.Sleep(20);
        }
        Assert.True(shown);
        Assert.NotNull(SplashScreen.Instance.BackgroundImage);
        // After Main returns, the splash is expected to be closed and disposed.
        Assert.True(SplashScreen.Instance.IsDisposed);
    }

    [Fact]
    public void GetPortFindsTheFirstMatchWhateverTheCase()
    {
        var first = new Port { portname = "COM3" };
        // The two names differ only in case. Both lookups are expected to return the first match
        // for any casing and null for an absent name.
        Program.ports.AddRange(new[] { first, new Port { portname = "com3" } });
        try
        {
            Assert.Same(first, Port.getPort("Com3"));
            Assert.Same(first, Program.getPort("cOM3"));
            Assert.Null(Port.getPort("COM4"));
            Assert.Null(Program.getPort("COM4"));
        }
        finally
        {
            // Program.ports is static, so it is cleared even when an assertion fails.
            Program.ports.Clear();
        }
    }
}
