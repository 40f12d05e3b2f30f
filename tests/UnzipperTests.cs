/*
 * The tests drive Unzipper directly. Load opens an archive with a password, and Unzip extracts it
 * into a folder. GetsAndRenameInvalidZipEntries renames entries whose names can't be file names,
 * and GetContainedFiles reads the names stored in an archive.
 */
using System;
using System.IO;
using Braranex.VisualizzaDoc.WinApp;
using Ionic.Zip;
using Xunit;

namespace VisualizzaDoc.Tests
{
    public class UnzipperTests
    {
        [Fact]
        public void AWrongPasswordFailsAtLoad()
        {
            using (var host = new Host())
            {
                var zipPath = host.Zip("DOC006", "doc006.txt", "testo");

                // A wrong password must throw in Load itself, before any extraction; the second
                // Load, with the derived password, passes by not throwing.
                using (var uz = new Unzipper())
                    Assert.ThrowsAny<Exception>(() => uz.Load(zipPath, "SBAGLIATA"));
                using (var uz = new Unzipper())
                    uz.Load(zipPath, Host.Password("DOC006"));
            }
        }

        [Fact]
        public void AnEntryLeavingTheDestinationStopsTheWholeExtraction()
        {
            using (var host = new Host())
            {
                var zipPath = Path.Combine(host.Dir, "EVIL.zip");
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("buono.txt", "ok");
                    // The ../ entry would land in host.Dir, outside dest; the archive has no
                    // password, hence the empty one passed to Load.
                    zip.AddEntry("../fuori.txt", "no");
                    zip.Save(zipPath);
                }
                var destination = Path.Combine(host.Dir, "dest");
                Exception raised = null;

                using (var uz = new Unzipper())
                {
                    uz.Load(zipPath, string.Empty);
                    Assert.False(uz.Unzip(destination, null, ref raised));
                }

                Assert.NotNull(raised);
                Assert.False(File.Exists(Path.Combine(host.Dir, "fuori.txt")));
                // After the failed extraction, neither the escaped file nor the destination,
                // together with buono.txt, may remain.
                Assert.False(Directory.Exists(destination));
            }
        }

        [Fact]
        public void OnlyEntriesWithAnInvalidFileNameCharacterAreRenamedInTheArchive()
        {
            using (var host = new Host())
            {
                var zipPath = host.Zip("DOC007", "cartella/doc007.txt", "testo", "doc\0.txt", "altro");

                using (var uz = new Unzipper())
                {
                    uz.Load(zipPath, Host.Password("DOC007"));
                    var renamed = uz.GetsAndRenameInvalidZipEntries();
                    // The result maps old name to new name: the null character becomes §, and the
                    // valid folder entry is neither listed nor renamed.
                    Assert.Equal("doc§.txt", renamed["doc\0.txt"]);
                    Assert.Single(renamed);
                    Assert.Equal("cartella/doc007.txt", uz[0]);
                }

                // Written back to the archive, the folder kept: its code page keeps § as another character.
                var names = Unzipper.GetContainedFiles(zipPath);
                Assert.Contains("cartella/doc007.txt", names);
                Assert.DoesNotContain("doc\0.txt", names);
            }
        }
    }
}
