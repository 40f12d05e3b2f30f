/*
 * Runs the mail job with the extra @LOCALE argument and checks two things: mail.txt, which the
 * program writes beside itself, and what the sendmail stub printed. email.ini also lives beside
 * the program, so the test that writes it deletes it in a finally block.
 */
using System.IO;
using Xunit;

namespace VisualizzaDoc.Tests
{
    public class MailJobTests
    {
        private static readonly string MailFile = Path.Combine(Host.ProgramDir, "mail.txt");
        private static readonly string EmailIni = Path.Combine(Host.ProgramDir, "email.ini");

        [Fact]
        public void MailRewritesTheDomainFromEmailIniAndRunsSendmail()
        {
            using (var host = new Host())
            {
                host.Zip("DOC004", "doc004.txt", "fattura");
                // The [Email] section maps the domain old.it to new.it.
                File.WriteAllText(EmailIni, "[Email]\r\nold.it=new.it\r\n");
                try
                {
                    var output = host.Run(host.Ave("@NOME=DOC004", "@MAIL=anna@old.it", "@OGGE=Fattura"), "@LOCALE");

                    var mail = File.ReadAllLines(MailFile);
                    Assert.Contains("@A___=anna@new.it", mail);
                    Assert.Contains("@OGGE=Fattura", mail);
                    var attachment = Assert.Single(Directory.GetFiles(host.AppTempDir, "doc004.txt", SearchOption.AllDirectories));
                    Assert.Contains("@FILE=" + attachment, mail);
                    Assert.Contains("A: anna@new.it", output);
                    // The size is the length of the extracted file, so the seven ASCII characters
                    // of fattura give 7 byte.
                    Assert.Contains($"Allegato: doc004.txt ({new FileInfo(attachment).Length} byte)", output);
                }
                finally
                {
                    File.Delete(EmailIni);
                }
            }
        }

        [Fact]
        public void WithoutEmailIniTheAddressStaysAndAnEmptySubjectTakesTheDefault()
        {
            using (var host = new Host())
            {
                host.Zip("DOC005", "doc005.txt", "fattura");

                host.Run(host.Ave("@NOME=DOC005", "@MAIL=anna@old.it", "@OGGE="), "@LOCALE");

                var mail = File.ReadAllLines(MailFile);
                Assert.Contains("@A___=anna@old.it", mail);
                // An empty @OGGE falls back to this default subject, and without email.ini the
                // address keeps its domain.
                Assert.Contains("@OGGE=Invio mail da Aves", mail);
            }
        }
    }
}
