/*
 * Each test starts the program on a terminal job and plays the remote client over the X clipboard.
 * It polls with xclip until the program's instructions appear, writes answers with xsel, then
 * checks that the program ended and whether the .ave file is still there.
 */
using System.Diagnostics;
using System.Threading;
using Braranex.VisualizzaDoc.WinApp;
using Xunit;

namespace VisualizzaDoc.Tests
{
    /// <summary>
    /// The test plays the remote client: it reads the clipboard with xclip and answers with xsel.
    /// </summary>
    public class TerminalJobTests
    {
        [Fact]
        public void TerminalJobPutsTheInstructionsOnTheClipboardAndEndsWhenTheClientHasThem()
        {
            using (var host = new Host())
            using (var program = host.Start("@AVES=LOCALE\n@PERC=/archivio/   \n@AVES=?"))
            {
                var version = typeof(MainHiddenForm).Assembly.GetName().Version;
                // Lines are compared after CRLF becomes LF. @AVES=VISUAL and the assembly version
                // follow the first line, @PERC loses its trailing spaces, and the last line is
                // @AVES=LOCALENC.
                Assert.Equal($"@AVES=LOCALE\n@AVES=VISUAL\n@VERSIONE={version}\n@PERC=/archivio/\n@AVES=LOCALENC", WaitForClipboard("@VERSIONE="));

                Answer("@AVES=VISUALIZ");

                Assert.True(program.WaitForExit(10000));
                Assert.False(System.IO.File.Exists(host.AvePath));
            }
        }

        [Fact]
        public void TextThatIsNotAnAnswerKeepsItWaitingAndAnnullatEndsItKeepingTheFile()
        {
            using (var host = new Host())
            using (var program = host.Start("@AVES=LOCALENC\n@NOME=DOC001"))
            {
                WaitForClipboard("@VERSIONE=");

                Answer("testo qualsiasi");
                // Two seconds after text that is not an @AVES= answer, the program must still be
                // running.
                Thread.Sleep(2000);
                Assert.False(program.HasExited);

                Answer("@AVES=ANNULLAT");

                Assert.True(program.WaitForExit(10000));
                // ANNULLAT ends the wait but, unlike VISUALIZ, leaves the .ave file in place.
                Assert.True(System.IO.File.Exists(host.AvePath));
            }
        }

        private static string WaitForClipboard(string expectedPart)
        {
            // Reads up to 100 times, 200 ms apart, for about 20 seconds; null means the text never
            // appeared.
            for (var i = 0; i < 100; i++)
            {
                var text = Run("xclip", "-selection clipboard -o", null).Replace("\r\n", "\n");
                if (text.Contains(expectedPart))
                    return text;
                Thread.Sleep(200);
            }
            return null;
        }

        private static void Answer(string text)
        {
            Run("xsel", "--clipboard --input", text);
        }

        private static string Run(string command, string arguments, string input)
        {
            var psi = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                // Writing a null string writes nothing, and closing stdin gives xsel the end of
                // its input.
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                var output = input == null ? p.StandardOutput.ReadToEnd() : string.Empty;
                p.WaitForExit(5000);
                return output;
            }
        }
    }
}
