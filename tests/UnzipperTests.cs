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
                Assert.False(Directory.Exists(destination));
            }
        }

        [Fact]
        public void EntriesWithAnInvalidFileNameCharacterAreRenamedInTheArchive()
        {
            using (var host = new Host())
            {
                var zipPath = host.Zip("DOC007", "cartella/doc007.txt", "testo");

                using (var uz = new Unzipper())
                {
                    uz.Load(zipPath, Host.Password("DOC007"));
                    var renamed = uz.GetsAndRenameInvalidZipEntries();
                    Assert.Equal("cartella§doc007.txt", renamed["cartella/doc007.txt"]);
                    Assert.Equal("cartella§doc007.txt", uz[0]);
                }

                // Written back to the archive: its code page keeps § as another character.
                Assert.DoesNotContain('/', Assert.Single(Unzipper.GetContainedFiles(zipPath)));
            }
        }
    }
}
