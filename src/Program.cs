/*
 * Installs or updates a launcher by downloading a platform-specific ZIP, extracting it into a
 * local folder, and starting the executable inside it. Main prompts on the console, then calls the
 * helpers in a fixed order: optional folder removal, DetermineFileUrl, DownloadFileAsync,
 * ExtractZip, deleting the ZIP, and StartProcess. Every relative path resolves against the current
 * working directory. The process always ends through CloseCmdAfterDelay, whether the steps succeed
 * or fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

class Program
{
    static async Task Main(string[] args)
    {
        string fileUrl = DetermineFileUrl();
        string zipFileName = "LauncherPackage.zip";
        string extractFolder = "HTSKRlauncher";

        Console.ForegroundColor = ConsoleColor.Cyan;
        DisplayBanner();

        Console.WriteLine("Ban co muon cai dat (1) hay cap nhat (2)? (Nhap so 1 hoac 2):");
        string choice = Console.ReadLine();
        try
        {
            // Any answer other than "2", including empty input or null at end of input, follows
            // the install path, which keeps the existing folder.
            if (choice == "2")
            {
                if (Directory.Exists(extractFolder))
                {
                    Console.ForegroundColor = ConsoleColor.Blue;
                    Console.WriteLine("Dang xoa thu muc cu: " + extractFolder + "...");
                    Directory.Delete(extractFolder, true);
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("Thu muc cu da duoc xoa thanh cong.");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Thu muc cu khong ton tai.");
                }
            }

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Dang tai xuong file tu may chu...");
            await DownloadFileAsync(fileUrl, zipFileName);
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Da tai xuong thanh cong.");

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Dang giai nen file ZIP...");
            // Existing files with matching names are overwritten, but files absent from the
            // archive remain unless the update path deleted the folder first.
            ExtractZip(zipFileName, extractFolder);
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Da giai nen thanh cong.");

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Dang xoa file zip...");
            // Reached only after a successful extraction, so if an earlier step throws, the
            // downloaded ZIP stays on disk.
            File.Delete(zipFileName);
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Da xoa file zip thanh cong.");

            string launcherPath = Path.Combine(extractFolder, "HTSKRlauncher.exe");
            if (File.Exists(launcherPath))
            {
                Console.ForegroundColor = ConsoleColor.Blue;
                Console.WriteLine("Dang khoi dong HTSKRlauncher...");
                StartProcess(launcherPath);
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("HTSKRlauncher khong tim thay.");
            }
        }
        catch (Exception ex)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("Da xay ra loi: " + ex.Message);
        }
        finally
        {
            // Runs after both success and a caught error, so the message stays visible for four
            // seconds and the exit code is 0 either way.
            CloseCmdAfterDelay(4000);
        }
    }

    /// <summary>
    /// The environment variable overrides the default base, and the file name is appended with no
    /// separator, so the base must end in "/". On X64 this gives ".../latest/HTSKRlauncherX64.zip",
    /// and every other architecture, Arm64 included, gets the X86 archive.
    /// </summary>
    static string DetermineFileUrl()
    {
        string baseUrl = Environment.GetEnvironmentVariable("LAUNCHER_DOWNLOAD_URL") ?? "https://downloads.example/releases/latest/";
        if (RuntimeInformation.OSArchitecture == Architecture.X64)
        {
            return baseUrl + "HTSKRlauncherX64.zip";
        }
        else
        {
            return baseUrl + "HTSKRlauncherX86.zip";
        }
    }

    static async Task DownloadFileAsync(string url, string localFilePath)
    {
        using (HttpClient client = new HttpClient())
        {
            HttpResponseMessage response = await client.GetAsync(url);
            // A non-success status throws here, before the local file is created, so an older ZIP
            // is not truncated.
            response.EnsureSuccessStatusCode();
            // FileMode.Create truncates any existing file of the same name.
            using (FileStream fs = new FileStream(localFilePath, FileMode.Create))
            {
                await response.Content.CopyToAsync(fs);
            }
        }
    }

    static void ExtractZip(string zipFilePath, string extractTo)
    {
        ZipFile.ExtractToDirectory(zipFilePath, extractTo, true);
    }

    static void DisplayBanner()
    {
        Console.WriteLine(@"
    ==================================
             Launcher Bootstrapper
    ==================================
        ");
    }

    static void StartProcess(string filePath)
    {
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        };
        // Returns without waiting, and the started launcher is a separate process, so it keeps
        // running after Environment.Exit.
        Process.Start(psi);
    }

    static void CloseCmdAfterDelay(int delay)
    {
        Thread.Sleep(delay);
        Environment.Exit(0);
    }
}
