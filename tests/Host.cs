using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Braranex.VisualizzaDoc.WinApp;
using Ionic.Zip;
using Xunit;

// The jobs share the X clipboard and the files beside the program: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisualizzaDoc.Tests
{
    /// <summary>
    /// Plays the host program: writes a .ave file in a folder of its own (with a space in its path)
    /// and starts VisualizzaDoc.exe on it under Mono, as the host does.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public static readonly string ProgramDir = AppDomain.CurrentDomain.BaseDirectory;

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "visualizza doc " + Guid.NewGuid().ToString("N"));

        public Host()
        {
            Directory.CreateDirectory(TempDir);
            Directory.CreateDirectory(ArchiveDir);
            Directory.CreateDirectory(OutputDir);
        }

        public string TempDir => Path.Combine(Dir, "tmp");
        public string AppTempDir => Path.Combine(TempDir, "VisualizzaDoc");
        public string ArchiveDir => Path.Combine(Dir, "arch", "20261201");
        public string OutputDir => Path.Combine(Dir, "out");
        public string AvePath => Path.Combine(Dir, "job.ave");

        /// <summary>
        /// The .ave lines that point at ArchiveDir, followed by the given ones.
        /// </summary>
        public string Ave(params string[] lines)
        {
            return $"@PERC={Dir}/arch/\n@DATA=20261201\n" + string.Join("\n", lines);
        }

        public Process Start(string aveText, string extraArgs = "")
        {
            File.WriteAllText(AvePath, aveText.Replace("\n", "\r\n") + "\r\n");
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramDir, "VisualizzaDoc.exe")}\" \"{AvePath}\" {extraArgs}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["TMPDIR"] = TempDir;
            psi.EnvironmentVariables["PATH"] = StubsDir() + ":" + Environment.GetEnvironmentVariable("PATH");
            return Process.Start(psi);
        }

        /// <summary>
        /// Runs the program to its end and returns what it, and what it started, wrote on stdout.
        /// </summary>
        public string Run(string aveText, string extraArgs = "")
        {
            using (var p = Start(aveText, extraArgs))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                Assert.True(p.WaitForExit(60000), "the program did not end");
                Assert.True(output.Wait(10000), "what the program started did not end");
                return output.Result;
            }
        }

        /// <summary>
        /// Writes ArchiveDir\name.zip with the given entries and texts, protected with the password
        /// that the program derives from the name.
        /// </summary>
        public string Zip(string name, params string[] entriesAndTexts)
        {
            var path = Path.Combine(ArchiveDir, name + ".zip");
            using (var zip = new ZipFile())
            {
                zip.Password = Password(name);
                for (var i = 0; i < entriesAndTexts.Length; i += 2)
                    zip.AddEntry(entriesAndTexts[i], entriesAndTexts[i + 1]);
                zip.Save(path);
            }
            return path;
        }

        public static string Password(string name)
        {
            var encryptValue = typeof(MainHiddenForm).GetMethod("encryptValue", BindingFlags.Instance | BindingFlags.NonPublic);
            return (string)encryptValue.Invoke(FormatterServices.GetUninitializedObject(typeof(MainHiddenForm)), new object[] { name });
        }

        private static string StubsDir()
        {
            var dir = new DirectoryInfo(ProgramDir);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs");
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
