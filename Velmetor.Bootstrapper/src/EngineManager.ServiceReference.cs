/*
 * Collects the name, file version, MD5 checksum and UTC creation time of every file directly in
 * the application's base directory. It sends them to the management service through
 * ServerCommunicator, right after reporting the running assembly's own version. Both reports carry
 * the same architecture value, which is x64 on a 64-bit operating system and x86 otherwise.
 */
using System;

namespace Velmetor.Bootstrapper
{
    internal static class EngineManager
    {
        private static System.Collections.Generic.List<ServiceReference.FileDefinition> GetClientFiles()
        {
            System.Collections.Generic.List<ServiceReference.FileDefinition> files = new System.Collections.Generic.List<ServiceReference.FileDefinition>();
            // Only the top level of the base directory is scanned, so subfolders are ignored, and
            // every file gets an entry whatever its extension.
            var Dateien = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (var Datei in Dateien)
            {
                var file = new ServiceReference.FileDefinition
                {
                    Name = new System.IO.FileInfo(Datei).Name,
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Datei).FileVersion,
                    MD5 = Datei2MD5(Datei),
                    CreationDate = new System.IO.FileInfo(Datei).CreationTimeUtc.ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
                files.Add(file);
            }
            return files;
        }

        internal static void ReportInstalledEngineFiles()
        {
            var op = Environment.Is64BitOperatingSystem ? ServiceReference.OperatingSystemArchitecture.x64 : ServiceReference.OperatingSystemArchitecture.x86;
            ServerCommunicator.ReportBootstrapperVersion(op, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

            var clientFiles = GetClientFiles();
            ServerCommunicator.ReportNewEngineFilesVersion(clientFiles, op);
        }

        private static string Datei2MD5(string filePath)
        {
            byte[] hashByteArray;
            using (System.IO.FileStream dateiStream = System.IO.File.OpenRead(filePath))
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                hashByteArray = md5.ComputeHash(dateiStream);
            }

            // BitConverter yields uppercase byte pairs joined by dashes, so bytes AB 01 become
            // "AB-01" and then "ab01"; an MD5 hash always ends up as 32 lowercase hex characters.
            return BitConverter.ToString(hashByteArray).Replace("-", "").ToLower();
        }
    }
}
