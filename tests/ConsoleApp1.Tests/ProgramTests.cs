/*
 * The tests run the built ConsoleApp1.exe under mono against a local HTTP server, then check the
 * exit code, the console output, the files on disk and the mono registry. xUnit makes a new class
 * instance for each test, so each test gets fresh temp directories for HOME, TMPDIR and
 * MONO_REGISTRY_PATH. Run passes these to every child process, so repeated runs inside one test
 * share state. Package builds the zip to serve, and RunApp serves it, or a 404, on a free loopback
 * port before launching the app with the zip's URL.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ConsoleApp1.Tests
{
    // Runs the built ConsoleApp1.exe under mono, as a user would, each test with its own HOME, TMPDIR and registry.
    public class ProgramTests
    {
        const string DriverName = "ODBC Driver 17 for SQL Server";
        static readonly string Bin = AppContext.BaseDirectory;
        /// <summary>
        /// This is the name of the directory above the test binaries, for example Debug, so the app
        /// and the installer are taken from the same build configuration.
        /// </summary>
        static readonly string Config = new DirectoryInfo(Bin).Parent!.Name;
        /// <summary>
        /// Five levels up from the test output folder (framework, configuration, bin, test project,
        /// tests) is the repository root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
        static readonly string App = Path.Combine(Root, "src/ConsoleApp1/bin", Config, "net48/ConsoleApp1.exe");
        static readonly string Installer = Path.Combine(Root, "stubs/msodbcsql/bin", Config, "net48/msodbcsql.exe");

        readonly string home = Directory.CreateTempSubdirectory().FullName;
        readonly string tmp = Directory.CreateTempSubdirectory().FullName;
        readonly string registry = Directory.CreateTempSubdirectory().FullName;
        string DownloadDir => Path.Combine(home, ".config/EZAutoAdminSetup");

        [Fact]
        public void DownloadJob_ExtractsZipFlat_ReplacingOldAccde()
        {
            // An old VDMS.accde is planted first so the test can show that the download overwrites
            // it.
            Directory.CreateDirectory(DownloadDir);
            File.WriteAllText(Path.Combine(DownloadDir, "VDMS.accde"), "old");

            var (code, _) = RunApp(Package(("VDMS/VDMS.accde", "new"), ("notes.txt", "notes")));

            Assert.Equal(0, code);
            Assert.Equal("new", File.ReadAllText(Path.Combine(DownloadDir, "VDMS.accde")));
            // The VDMS/ folder from the zip is flattened away while the other entries stay.
            // Ordinal order puts the uppercase name first.
            Assert.Equal(new[] { "VDMS.accde", "msodbcsql.msi", "notes.txt" },
                Directory.GetFileSystemEntries(DownloadDir).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        }

        [Fact]
        public void PrerequisiteJob_StartsInstallerOnlyWhileDriverIsMissing()
        {
            byte[] zip = Package(("VDMS.accde", "new"));

            // The registry directory starts empty, so on this first run the driver is missing and
            // the installer stub registers it.
            var (_, output) = RunApp(zip);
            Assert.Contains(DriverName + " installed", output);
            Assert.Contains(DriverName, File.ReadAllText(Path.Combine(registry, "LocalMachine/software/odbc/odbcinst.ini/odbc drivers/values.xml")));

            (_, output) = RunApp(zip);
            // The key now exists in the same registry directory, so the second run must not start
            // the installer.
            Assert.DoesNotContain(DriverName + " installed", output);
        }

        [Fact]
        public void DownloadFailure_IsReported_AsFailedExit()
        {
            // Registers the driver beforehand, so that this run reaches the download with the
            // prerequisite already present.
            Run("mono", Installer);

            var (code, output) = RunApp(null);

            Assert.Equal(1, code);
            Assert.Contains("An error occurred while downloading and extracting the ZIP file", output);
        }

        [Fact]
        public void ShortcutJob_PutsShortcutOnDesktop_OrReportsMissingDesktop()
        {
            byte[] zip = Package(("VDMS.accde", "new"));

            // There is no Desktop folder under the test HOME yet, so the shortcut step fails while
            // the run still exits 0.
            var (code, output) = RunApp(zip);
            Assert.Equal(0, code);
            Assert.Contains("An error occurred while creating the shortcut", output);

            Directory.CreateDirectory(Path.Combine(home, "Desktop"));
            (_, output) = RunApp(zip);
            string icon = Path.Combine(Path.GetDirectoryName(App)!, "ICon.ico");
            string shortcut = File.ReadAllText(Path.Combine(home, "Desktop/VDMS.lnk"));
            Assert.Contains(Path.Combine(DownloadDir, "VDMS.accde"), shortcut);
            Assert.Contains(icon, shortcut);
            Assert.True(File.Exists(icon));
            Assert.Contains("Accde File Donwload Completed", output);
        }

        static byte[] Package(params (string Name, string Text)[] files)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in files)
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write(text);
                // Every package carries the installer stub as msodbcsql.msi.
                zip.CreateEntryFromFile(Installer, "msodbcsql.msi");
            }
            // leaveOpen keeps the MemoryStream usable after disposing the archive, which writes
            // the zip's central directory.
            return stream.ToArray();
        }

        // Serves the zip (or 404 when it is null) on 127.0.0.1 and runs the program against it.
        (int, string) RunApp(byte[]? zip)
        {
            // Port 0 lets the OS pick a free port, which is released again so HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // Every request path gets the same reply.
                    if (zip == null) context.Response.StatusCode = 404;
                    else context.Response.OutputStream.Write(zip);
                    context.Response.Close();
                }
            });
            return Run("mono", App, url + "VDMS.zip");
        }

        (int, string) Run(params string[] command)
        {
            var start = new ProcessStartInfo(command[0], command.Skip(1)) { RedirectStandardOutput = true };
            start.Environment["HOME"] = home;
            start.Environment["TMPDIR"] = tmp;
            start.Environment["MONO_REGISTRY_PATH"] = registry;
            using var process = Process.Start(start)!;
            // Reading all output before WaitForExit keeps the child from blocking on a full stdout
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }
}
