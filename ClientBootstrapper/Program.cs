/*
 * Installs an update package in four steps, with positional arguments: the zip path, the install
 * folder, the main executable's name and a process id. It waits for the process with that id to
 * exit. It then extracts every file entry into the install folder, overwriting existing files and
 * skipping the entry named like this assembly's own file. Finally it starts the main executable
 * with the install folder as its working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace ClientBootstrapper
{
    /// <summary>
    /// Установщик обновления: ClientBootstrapper.exe zip-пакет папка-установки главный.exe pid.
    /// Ждёт завершения процесса pid, распаковывает пакет в папку поверх старых файлов (кроме себя)
    /// и снова запускает главную программу.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Fewer than four arguments throw IndexOutOfRangeException before anything is touched.
        /// </summary>
        public static void Main(string[] args)
        {
            string zipPath = args[0];
            string installDir = args[1];
            string mainExe = args[2];
            // Only a file name, so it can match only an entry at the archive root.
            string ownExe = Path.GetFileName(typeof(Program).Assembly.Location);

            try
            {
                // A non-numeric id throws FormatException, which is not caught below.
                Process running = Process.GetProcessById(int.Parse(args[3]));

                // GetProcessById throws ArgumentException when no process has that id, which the
                // catch treats as already exited.
                while (!running.HasExited)
                    Thread.Sleep(200);
            }
            catch (ArgumentException)
            {
                // Процесс уже завершился.
            }

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // An empty Name marks a directory entry; folders are created from file paths
                    // instead.
                    if (entry.Name.Length == 0 || string.Equals(entry.FullName, ownExe, StringComparison.OrdinalIgnoreCase))
                        continue;

                    string target = Path.Combine(installDir, entry.FullName);
                    // For the entry data/prices.txt this creates install/data before extracting.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, overwrite: true);
                }
            }

            Process.Start(new ProcessStartInfo(Path.Combine(installDir, mainExe)) { WorkingDirectory = installDir });
        }
    }
}
