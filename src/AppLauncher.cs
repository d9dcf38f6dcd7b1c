using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;

internal class AppLauncher
{
    [STAThread]
    private static void Main()
    {
        // Any failure while unpacking or starting ends in the error box below instead of an
        // unhandled crash.
        try
        {
            string installRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IPTV2026", "bribezo");
            string appDir = Path.Combine(installRoot, "runtime-6592999e9df72428");
            string readyMarker = Path.Combine(appDir, ".bundle-ready");
            if (!File.Exists(readyMarker))
            {
                Directory.CreateDirectory(installRoot);
                // Unpacking into a uniquely named sibling keeps a half-written bundle from ever
                // sitting at the final path.
                string temporaryDir = appDir + ".tmp-" + Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(temporaryDir);
                try
                {
                    using (Stream payload = Assembly.GetExecutingAssembly().GetManifestResourceStream("AppBundle.zip"))
                    using (ZipArchive archive = new ZipArchive(payload, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string target = Path.GetFullPath(Path.Combine(temporaryDir, entry.FullName));
                            // The trailing separator stops a sibling folder that shares the prefix,
                            // such as "x.tmp-abc2", from passing the check; any entry resolving
                            // outside the temporary folder aborts the whole unpack.
                            string expectedRoot = Path.GetFullPath(temporaryDir) + Path.DirectorySeparatorChar;
                            if (!target.StartsWith(expectedRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("Invalid package path");
                            }
                            // Zip directory entries end in "/" and have no content to copy.
                            if (entry.FullName.EndsWith("/"))
                            {
                                Directory.CreateDirectory(target);
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            using (Stream input = entry.Open())
                            using (FileStream output = File.Create(target))
                            {
                                input.CopyTo(output);
                            }
                        }
                    }
                    // The marker is written inside the temporary folder before the move, so the app
                    // folder only ever appears together with its marker, and a folder without one
                    // means an unfinished install.
                    File.WriteAllText(Path.Combine(temporaryDir, ".bundle-ready"), "6592999e9df72428");
                    // If another start already finished the install, its marker is present and this
                    // run uses that folder; a folder without a marker is treated as an error.
                    if (Directory.Exists(appDir))
                    {
                        if (!File.Exists(readyMarker))
                        {
                            throw new IOException("An incomplete app installation exists");
                        }
                    }
                    else
                    {
                        try
                        {
                            Directory.Move(temporaryDir, appDir);
                        }
                        // Another start may have moved its folder in since the check above; once its
                        // marker is there, this run uses that folder as well.
                        catch (IOException) when (File.Exists(readyMarker))
                        {
                        }
                    }
                }
                finally
                {
                    // A temporary folder that was not moved into place is left over from a failed or lost
                    // unpack and would otherwise keep a full copy of the bundle on disk.
                    if (Directory.Exists(temporaryDir))
                    {
                        Directory.Delete(temporaryDir, true);
                    }
                }
            }

            string executablePath = Path.Combine(appDir, "valnetra.exe");
            // Copying the launcher and updating the shortcut are best effort; a failure here must
            // not stop the app from starting.
            try
            {
                string persistentLauncher = Path.Combine(installRoot, "VALNETRA-IPTV.exe");
                string running = Assembly.GetExecutingAssembly().Location;
                if (!string.Equals(Path.GetFullPath(running), Path.GetFullPath(persistentLauncher), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(running, persistentLauncher, true);
                }
                string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "VALNETRA-IPTV.lnk");
                // Only a shortcut that already exists is retargeted; none is created.
                if (File.Exists(shortcutPath))
                {
                    Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                    object shell = Activator.CreateInstance(shellType);
                    object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { shortcutPath });
                    Type linkType = link.GetType();
                    linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { persistentLauncher });
                    linkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { installRoot });
                    // ",0" selects the first icon embedded in the app executable.
                    linkType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, link, new object[] { executablePath + ",0" });
                    linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
                }
            }
            catch (Exception)
            {
            }
            ProcessStartInfo info = new ProcessStartInfo(executablePath);
            info.WorkingDirectory = appDir;
            info.UseShellExecute = false;
            Process.Start(info);
        }
        catch (Exception)
        {
            MessageBox.Show("Die App konnte nicht gestartet werden. Bitte die Datei erneut herunterladen und nochmals öffnen.", "VALNETRA-IPTV", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
