/*
 * Each test plays the host through Host: it writes archives into the dated archive folder, runs
 * the program to its end on a .ave job, and checks the output and temp folders and what the
 * program and the stub viewer printed. Disposing Host deletes its whole folder.
 */
using System;
using System.IO;
using Xunit;

namespace VisualizzaDoc.Tests
{
    public class DocumentJobsTests
    {
        [Fact]
        public void ViewExtractsTheDocumentAndHandsItToTheViewer()
        {
            using (var host = new Host())
            {
                host.Zip("DOC001", "doc001.txt", "Contenuto del documento");

                var output = host.Run(host.Ave("@NOME=DOC001"));

                // Extraction happens in a subfolder of the program's temp folder, so the search
                // covers all subfolders, and Single requires exactly one copy.
                var extracted = Assert.Single(Directory.GetFiles(host.AppTempDir, "doc001.txt", SearchOption.AllDirectories));
                // The viewer that runs is the stub from Host's stubs folder; the test expects it
                // to print its name with the path it received, then the file's text.
                Assert.Contains("NOTEPAD.EXE: " + extracted, output);
                Assert.Contains("Contenuto del documento", output);
            }
        }

        [Fact]
        public void ExtractOnlyCopiesEveryFileToPerdAndRemovesTheExtractionFolder()
        {
            using (var host = new Host())
            {
                host.Zip("DOC002", "doc002.txt", "uno", "allegato.txt", "due");

                var output = host.Run(host.Ave("@NOMD=DOC002", "@SHOW=NO", $"@PERD={host.OutputDir}/"));

                Assert.Equal("uno", File.ReadAllText(Path.Combine(host.OutputDir, "doc002.txt")));
                Assert.Equal("due", File.ReadAllText(Path.Combine(host.OutputDir, "allegato.txt")));
                // GetDirectories ignores files, so this checks only that the extraction folder is
                // gone once its files are copied to @PERD.
                Assert.Empty(Directory.GetDirectories(host.AppTempDir));
                Assert.DoesNotContain("NOTEPAD.EXE", output);
            }
        }

        [Fact]
        public void ExportCopiesTheDocumentAndWritesTheWebBookingAnswer()
        {
            using (var host = new Host())
            {
                host.Zip("DOC003", "doc003.txt", "prenotazione");

                host.Run(host.Ave("@NOME=DOC003", "@EXPO=", $"@PERD={host.OutputDir}/", "@NQRY=7"));

                Assert.Equal("prenotazione", File.ReadAllText(Path.Combine(host.OutputDir, "doc003.txt")));
                // The answer file is named V, then the @NQRY value, then .QRY, so 7 gives V7.QRY.
                var answer = File.ReadAllText(Path.Combine(host.OutputDir, "V7.QRY"));
                Assert.Contains("@OK", answer);
                Assert.Contains("NOMFIL=doc003.txt", answer);
                Assert.Empty(Directory.GetFiles(host.AppTempDir, "doc003.txt", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ExportOfAMissingArchiveWritesTheReasonWithoutADialog()
        {
            using (var host = new Host())
            {
                // A dialog would keep the program open past Run's time limit.
                host.Run(host.Ave("@NOME=NOPE01", "@EXPO=", $"@PERD={host.OutputDir}/", "@NQRY=8"));

                var error = File.ReadAllText(Path.Combine(host.OutputDir, "R8.ERR"));
                Assert.Contains("Impossibile visualizzare il file perchè non più esistente o raggiungibile", error);
                // For a missing archive, the reason goes to R plus the @NQRY value plus .ERR, and
                // no answer file is written.
                Assert.False(File.Exists(Path.Combine(host.OutputDir, "V8.QRY")));
            }
        }

        [Fact]
        public void DeleteRemovesTheDocumentsWhoseNameStartsWithThePrefix()
        {
            using (var host = new Host())
            {
                // Two names begin with DOC00 and have different extensions, so the match is on the
                // start of the name whatever the extension.
                foreach (var name in new[] { "DOC001.zip", "DOC002.pdf", "ALTRO.zip" })
                    File.WriteAllText(Path.Combine(host.ArchiveDir, name), name);

                host.Run(host.Ave("@CANC=DOC00"));

                Assert.Equal(new[] { "ALTRO.zip" }, Array.ConvertAll(Directory.GetFiles(host.ArchiveDir), Path.GetFileName));
            }
        }

        [Fact]
        public void ARunRemovesExtractionFoldersOlderThanTwoHours()
        {
            using (var host = new Host())
            {
                // The folders are named like extraction folders, a yyyyMMddHHmm- time then a
                // seven-digit index; three hours back is past the two-hour limit, and one hour
                // back is not.
                var old = Directory.CreateDirectory(Path.Combine(host.AppTempDir, DateTime.Now.AddHours(-3).ToString("yyyyMMddHHmm-") + "0000001"));
                var recent = Directory.CreateDirectory(Path.Combine(host.AppTempDir, DateTime.Now.AddHours(-1).ToString("yyyyMMddHHmm-") + "0000001"));

                // Any run does the cleanup; a missing archive ends this one without a dialog or an
                // extraction.
                host.Run(host.Ave("@NOME=NOPE01", "@EXPO=", $"@PERD={host.OutputDir}/", "@NQRY=9"));

                Assert.False(Directory.Exists(old.FullName));
                Assert.True(Directory.Exists(recent.FullName));
            }
        }
    }
}
