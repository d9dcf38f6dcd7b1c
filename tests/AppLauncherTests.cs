using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test runs the built launcher as a user does, under mono, with a home of its own.
public class AppLauncherTests : IDisposable
{
    static readonly string Launcher = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/AppLauncher.exe"));
    readonly string home = Directory.CreateTempSubdirectory().FullName;
    string InstallRoot => Path.Combine(home, ".local/share/IPTV2026/bribezo");
    string AppDir => Path.Combine(InstallRoot, "runtime-6592999e9df72428");

    Process Start(bool display = false)
    {
        var info = new ProcessStartInfo("mono", Launcher) { RedirectStandardOutput = true };
        info.Environment["HOME"] = home;
        info.Environment.Remove("XDG_DATA_HOME");
        // Without a display an error box can't wait for a click that never comes.
        if (!display) info.Environment.Remove("DISPLAY");
        return Process.Start(info)!;
    }

    // The started app inherits the output, so reading to the end waits for it too.
    string Run()
    {
        using var launcher = Start();
        return launcher.StandardOutput.ReadToEnd();
    }

    public void Dispose() => Directory.Delete(home, true);

    [Fact]
    public void FirstStartUnpacksTheBundleAndStartsTheAppInIt()
    {
        Assert.Contains("valnetra started in " + AppDir, Run());
        Assert.Equal("6592999e9df72428", File.ReadAllText(Path.Combine(AppDir, ".bundle-ready")));
    }

    [Fact]
    public void LaterStartSkipsTheUnpack()
    {
        Run();
        Assert.Contains("valnetra started in " + AppDir, Run());
        Assert.Empty(Directory.GetDirectories(InstallRoot, "*.tmp-*"));
    }

    [Fact]
    public void KeepsItsCopyAndAShortcutThatCantBeRetargetedDoesNotStopTheApp()
    {
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        File.WriteAllText(Path.Combine(home, "Desktop/VALNETRA-IPTV.lnk"), "");
        Assert.Contains("valnetra started in " + AppDir, Run());
        Assert.Equal(File.ReadAllBytes(Launcher), File.ReadAllBytes(Path.Combine(InstallRoot, "VALNETRA-IPTV.exe")));
    }

    [Fact]
    public void IncompleteInstallShowsTheErrorBoxInsteadOfStartingTheApp()
    {
        Directory.CreateDirectory(AppDir);
        using var launcher = Start(display: true);
        using var close = Process.Start("timeout", "30 xdotool search --sync --onlyvisible --name ^VALNETRA-IPTV$ windowfocus --sync key Return");
        close.WaitForExit();
        Assert.Equal(0, close.ExitCode);
        Assert.DoesNotContain("valnetra", launcher.StandardOutput.ReadToEnd());
        launcher.WaitForExit();
        Assert.Equal(0, launcher.ExitCode);
        Assert.Empty(Directory.GetDirectories(InstallRoot, "*.tmp-*"));
    }
}
