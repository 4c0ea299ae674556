/*
 * Builds a description of every file in the application's base folder, with its name, file
 * version, lowercase MD5 and UTC creation time, and reports that list to the server together with
 * the bootstrapper version and the operating system's bitness.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Velmetor.Bootstrapper.WebReference;

namespace Velmetor.Bootstrapper
{
    static class EngineManager
    {
        #region Methods
        private static System.Collections.Generic.List<FileDefinition> GetClientFiles()
        {
            System.Collections.Generic.List<FileDefinition> clientFiles = new System.Collections.Generic.List<FileDefinition>();

            // Top level only, so subfolders are not listed. FileVersion can be null for a file
            // without a version resource.
            string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                FileDefinition fileDefinition = new FileDefinition
                {
                    Name = new FileInfo(file).Name,
                    Version = FileVersionInfo.GetVersionInfo(file).FileVersion,
                    MD5 = Datei2MD5(file),
                    CreationDate = new FileInfo(file).CreationTimeUtc.ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
                clientFiles.Add(fileDefinition);
            }

            return clientFiles;
        }
        internal static void ReportInstalledEngineFiles()
        {
            // Chosen by the operating system's bitness, not by that of this process.
            OperatingSystemArchitecture architecture = Environment.Is64BitOperatingSystem ? OperatingSystemArchitecture.X64 : OperatingSystemArchitecture.X86;

            // Sent before the file list; each report method catches its own errors, so a failed
            // first report does not stop the second.
            ServerCommunicator.ReportBootstrapperVersion(architecture, Assembly.GetExecutingAssembly().GetName().Version.ToString());

            System.Collections.Generic.List<FileDefinition> clientFiles = GetClientFiles();
            ServerCommunicator.ReportNewEngineFilesVersion(clientFiles, architecture);
        }
        private static string Datei2MD5(string filePath)
        {
            // The stream and the provider are closed even if hashing throws.
            using (FileStream fs = File.OpenRead(filePath))
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] hashValue = md5.ComputeHash(fs);
                // BitConverter gives uppercase hex separated by dashes, e.g. bytes 0x0A and 0xFF
                // become "0A-FF", which turns into "0aff".
                return BitConverter.ToString(hashValue).Replace("-", "").ToLower();
            }
        }
        #endregion
    }
}
