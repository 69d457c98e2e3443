/*
 * Fetches a ZIP archive into a folder under the user's roaming application data, puts its files
 * there, then writes a desktop shortcut to the extracted .accde file. The archive comes from the
 * first command-line argument, or from a built-in URL when none is given. Main runs the steps in
 * order and exits with code 1 when download or extraction fails, so neither the shortcut nor the
 * driver install follows a failed fetch. Shortcut errors are only printed. Last, when the
 * machine-wide ODBC driver list lacks the SQL Server driver 17 entry, Main launches msodbcsql.msi
 * from the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using IWshRuntimeLibrary; // Make sure to add a reference to this library
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace ConsoleApp1
{
    internal class Program
    {
        static void Main(string[] args)
        {
            // Define the URLs and paths

            Console.WriteLine("Downloading the Latest version of EZ Auto Admin");

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string downloadDirectory = Path.Combine(appDataPath, "EZAutoAdminSetup");

            // Directory.CreateDirectory does nothing when the folder already exists, so this check
            // only decides whether the message is printed.
            if (!Directory.Exists(downloadDirectory))
            {
                Directory.CreateDirectory(downloadDirectory);
                Console.WriteLine("Directory created successfully.");
            }

            // Only the first argument is used; any further arguments are ignored.
            string zipUrl = args.Length > 0 ? args[0] : "https://downloads.example/VDMS.zip";

            // Download and extract the ZIP file
            if (!DownloadAndExtractZip(zipUrl, downloadDirectory))
            {
                // Exit code 1 tells the calling process that download or extraction failed; the
                // shortcut and prerequisite steps are skipped.
                Environment.ExitCode = 1;
                return;
            }
            CreateShortcut(Path.Combine(downloadDirectory, "VDMS.accde"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "VDMS.lnk"));

            // Process.Start returns without waiting, so Main can end while the driver installer is
            // still running.
            if (!IsOdbcDriver17Installed())
            {
                // Download and install the Prerequisites
                InstallPrerequisites(downloadDirectory);
            }

        }

        /// <summary>
        /// Writes the response body of url to filePath; exceptions are not caught here.
        /// </summary>
        private static void DownloadFile(string url, string filePath)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, filePath);
            }
        }

        /// <summary>
        /// UseShellExecute lets the shell open the path by its file association, so an .msi is
        /// handed to Windows Installer rather than run as a program.
        /// </summary>
        private static void ExecuteInstaller(string installerPath)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = installerPath,
                UseShellExecute = true
            });
        }

        private static void InstallPrerequisites(string targetDirectory)
        {
            string installer = Path.Combine(targetDirectory, "msodbcsql.msi");
            ExecuteInstaller(installer);
        }

        /// <summary>
        /// Uses the Windows Script Host COM shell to build the .lnk; any failure is printed and
        /// swallowed, so Main still goes on to the driver check.
        /// </summary>
        private static void CreateShortcut(string targetFile, string shortcutPath)
        {
            try
            {
                // Create a new shell object
                WshShell shell = new WshShell();

                // Create the shortcut
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                shortcut.TargetPath = targetFile; // The file that the shortcut will point to
                // The icon is taken from beside the running executable, not from the download
                // folder.
                shortcut.IconLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ICon.ico"); // Set the icon next to the shortcut name
                shortcut.Save(); // Save the shortcut
                Console.WriteLine("Accde File Donwload Completed");
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while creating the shortcut: " + ex.Message);
            }
        }

        private static bool DownloadAndExtractZip(string zipFileUrl, string targetDirectory)
        {
            try
            {
                // Download the ZIP file
                using (WebClient client = new WebClient())
                {
                    // The whole archive is held in memory, then written to a fixed temp.zip in the
                    // system temp folder, replacing any earlier file of that name.
                    byte[] zipData = client.DownloadData(zipFileUrl);
                    string tempZipPath = Path.Combine(Path.GetTempPath(), "temp.zip");
                    File.WriteAllBytes(tempZipPath, zipData);

                    // Check if target file exists and delete it if it does
                    string targetFilePath = Path.Combine(targetDirectory, "VDMS.accde");
                    // Deleting the previous .accde first means that, if extraction fails before
                    // reaching that entry, no old copy is left behind.
                    if (File.Exists(targetFilePath))
                    {
                        File.Delete(targetFilePath);
                    }

                    // Unzip the downloaded file
                    return ExtractZipFile(tempZipPath, targetDirectory);
                }
            }
            catch (Exception ex)
            {
                // Network, file and write errors become false here; ExtractZipFile catches its own
                // errors, so its false is passed through unchanged.
                Console.WriteLine("An error occurred while downloading and extracting the ZIP file: " + ex.Message);
                return false;
            }
        }

        private static bool ExtractZipFile(string zipFilePath, string targetDirectory)
        {
            try
            {
                Directory.CreateDirectory(targetDirectory);

                // Extract the ZIP file
                using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFilePath)))
                {
                    ZipEntry entry;
                    while ((entry = zipStream.GetNextEntry()) != null)
                    {
                        // GetFileName drops the folder part, e.g. "data/VDMS.accde" becomes
                        // "VDMS.accde", so nested files land flat in targetDirectory and
                        // same-named files overwrite each other; directory entries give an empty
                        // name and are skipped.
                        string entryName = Path.GetFileName(entry.Name);
                        if (!string.IsNullOrEmpty(entryName))
                        {
                            string filePath = Path.Combine(targetDirectory, entryName);
                            using (FileStream streamWriter = File.Create(filePath))
                            {
                                byte[] buffer = new byte[2048];
                                while (true)
                                {
                                    // Read returns bytes of the current entry only and 0 at its
                                    // end, so the 2048-byte copy loop stops at the entry boundary
                                    // before GetNextEntry moves on.
                                    int read = zipStream.Read(buffer, 0, buffer.Length);
                                    if (read > 0)
                                    {
                                        streamWriter.Write(buffer, 0, read);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Also true for an archive with no file entries.
                return true;
            }
            catch (Exception ex) 
            {
                Console.WriteLine("An error occurred while extracting the ZIP file: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Counts the driver as installed when a value with its exact name exists under the HKLM
        /// ODBC Drivers key, whatever that value's data is.
        /// </summary>
        static bool IsOdbcDriver17Installed()
        {
            const string registryKey = @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                if (key != null)
                {
                    object driverValue = key.GetValue("ODBC Driver 17 for SQL Server");
                    return driverValue != null; // Driver is installed if this value exists
                }
            }

            // A missing key is treated as not installed, which makes Main launch the installer.
            return false; // Driver is not installed if the registry key doesn't exist
        }
    }
}
