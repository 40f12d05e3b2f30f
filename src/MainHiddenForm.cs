/*
 * Runs as a hidden form that, on load, reads the command line naming an instruction file of
 * six-character keyed records and acts on it. For an ordinary instruction file, Start parses the
 * records into the form's fields, takes a document out of a password-protected zip, then mails,
 * exports, extracts or opens it. It reports the outcome by writing an @AVES=... flag to the
 * clipboard. For a file marked @AVES=LOCALE or @AVES=LOCALENC, TerminalWorker rewrites it on a
 * background thread and puts it on the clipboard, then TerminalWaiterTimer polls the clipboard for
 * one of those same flags as the answer. The application exits when Start returns false, when an
 * answer arrives, when the wait times out or when an error occurs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Aves.Net.Tools.SDK.Core;

using System.Diagnostics;

using System.Text;

using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace Braranex.VisualizzaDoc.WinApp
{
	public partial class MainHiddenForm : System.Windows.Forms.Form
	{
		#region Costruttore

		public MainHiddenForm()
		{
			FormClosing += MainHiddenForm_FormClosing;
			Load += Form_Load;

			// The number of minutes TerminalWaiterTimer_Tick waits for a clipboard answer before
			// it cancels the operation.
			TERMINAL_DATA_GRABBING_CHECK_MINS_TIMEOUT = 5;
			FlagExtractOnly = false;

			InitializeComponent();
		}

		#endregion

		#region Variabili locali

		/// <summary>
		/// Counted from terminalDataGrabbingCheckStartTime; once more minutes than this have
		/// passed, the tick handler reports failure and closes the form.
		/// </summary>
		private int TERMINAL_DATA_GRABBING_CHECK_MINS_TIMEOUT;

		/// <summary>
		/// Reentrancy guard for TerminalWaiterTimer_Tick. Its DoEvents call can deliver another
		/// Tick before the first one finishes, so the flag is reset in its finally block.
		/// </summary>
		private bool terminalDataGrabbingCheckInProgress;

		/// <summary>
		/// The instruction file handed to the worker. TerminalWorker_CheckDataGrabbing deletes it
		/// once the answer is ELIMINAT or VISUALIZ.
		/// </summary>
		private string terminalDataInputFilePath;
		/// <summary>
		/// Set when the payload is placed on the clipboard, so the timeout counts from the transfer
		/// and not from program start.
		/// </summary>
		private DateTime terminalDataGrabbingCheckStartTime;

        private cMRU m_cExtractToMRU;
        private cMRU m_cZipMRU;

        private string m_sBaseKey;

        string STR2;
		/// <summary>
		/// First holds the command-line text after the .ave path, then each candidate
		/// ExtractFileFromArchive tries, and finally the one that opened the archive.
		/// </summary>
		string Password;
		string PercOUTPUT;
		bool FlagEXPO;
		bool FlagExtractOnly;
		string Nqry;
		string Mail;
		string PERCDEST;
		string NOMEFILE;
		string FILEOUT;
		bool LOCALE;

        #endregion

        #region Codici deprecati


        /// <summary>
        /// Returns true only for a terminal instruction file, which keeps the form alive for the
        /// worker and timer. Every other path returns false, so Form_Load exits the application.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private bool Start()
		{
			string DOWNLOAD = string.Empty;
			string oggettoMail = string.Empty;
			Utils.ExecuteShellCommandResultInfo sCmdRes = null;

			try
			{
				bool inviaMail = false;
				bool forzaLocale = false;

				Password = string.Empty;
				{
					NOMEFILE = Aves.Net.Tools.SDK.Core.ApplicationsUtils.GetFullCommandLine();

                    // IndexOf is 0-based, so adding 1 gives the 1-based position Strings.Mid
                    // expects. For "C:\x\a.ave pw", avePos is 7, Mid(1, 10) keeps "C:\x\a.ave",
                    // and Mid from 12 yields the password "pw".
                    var avePos = NOMEFILE.IndexOf(".ave", StringComparison.CurrentCultureIgnoreCase) + 1;

                    if (Strings.InStr(NOMEFILE, "@LOCALE", CompareMethod.Binary) > 0)
					{
						forzaLocale = true;
						// For "C:\a.ave @LOCALE", InStr gives 10 and Mid(1, 8) keeps "C:\a.ave",
						// dropping the marker and the character before it. No password is read in
						// this case.
						NOMEFILE = Strings.Mid(NOMEFILE, 1, Strings.InStr(NOMEFILE, "@LOCALE", CompareMethod.Binary) - 2);
					}
					else
					{
						Password = Strings.Mid(NOMEFILE, avePos + 5);
						NOMEFILE = Strings.Mid(NOMEFILE, 1, avePos + 3);
					}
				}

				if (aveFileIsTerminalFile(NOMEFILE))
				{
					StartTerminalTransferAsync(NOMEFILE);
					return true;
				}
				else
				{
					int nFile = FileSystem.FreeFile();

					// Each record is a six-character key followed by its value from character 7.
					// Unknown keys are ignored, and most keys keep the value of their last
					// occurrence.
					FileSystem.FileOpen(nFile, NOMEFILE, OpenMode.Input, OpenAccess.Default, OpenShare.Default, -1);
					{
						while (!FileSystem.EOF(nFile))
						{
							string LineInput = FileSystem.LineInput(nFile);
							string Record = Strings.Mid(LineInput, 1, 6);

							if (Record == "@PERC=")
							{
								PERCDEST = Strings.Mid(LineInput, 7);
							}
							else if (Record == "@NOMD=" || Record == "@NOME=")
							{
								NOMEFILE = Strings.Mid(LineInput, 7);
							}
							else if (Record == "@CANC=")
							{
								DOWNLOAD = Strings.Mid(LineInput, 7);
							}
							else if (Record == "@DATA=")
							{
								string Cartella = Strings.Mid(LineInput, 7);
								// Appends to PERCDEST, so the subfolder only nests under the
								// @PERC= folder when that record comes earlier in the file.
								PERCDEST = PERCDEST + Cartella + @"\";
							}
							else if (Record == "@MAIL=")
							{
								Mail = cambiaDominioEmail(Strings.Mid(LineInput, 7));

								inviaMail = true;
							}
							else if (Record == "@OGGE=")
							{
								oggettoMail = Strings.Mid(LineInput, 7);
							}
							else if (Record == "@PERD=")
							{
								PercOUTPUT = Strings.Mid(LineInput, 7);
							}
							else if (Record == "@EXPO=")
							{
								FlagEXPO = true;
							}
							else if (Record == "@SHOW=")
							{
								var vals = LineInput.Split('=');

								// Only a line with a single '=' whose value is NO after trimming
								// enables extract-only mode. Any other @SHOW line clears it.
								if ((vals.Length == 2) && !System.String.IsNullOrEmpty(vals[1]) && vals[1].Trim().IsEqual("NO", true))
								{
									FlagExtractOnly = true;
								}
								else
								{
									FlagExtractOnly = false;
								}
							}
							else if (Record == "@NQRY=")
							{
								Nqry = Strings.Mid(LineInput, 7);
							}
						}
					}

					FileSystem.FileClose(nFile);

					// Removes a leftover error file for the same query number, so any R{Nqry}.ERR
					// present afterwards belongs to this run.
					var errFilePath = $"{PercOUTPUT}R{Nqry}.ERR";
					if (System.IO.File.Exists(errFilePath))
					{
						System.IO.File.Delete(errFilePath);
					}

					if (!String.IsNullOrEmpty(DOWNLOAD))
					{
						{
							// Deletes every normal file in PERCDEST whose name starts with the
							// @CANC= value; for "DOC1" both DOC1.zip and DOC1A.txt go. It then
							// answers ELIMINAT and stops without extracting anything.
							var fileToDelete = FileSystem.Dir(PERCDEST + DOWNLOAD + "*", FileAttribute.Normal);

							while (Strings.Len(fileToDelete) > 0)
							{
								FileSystem.Kill(PERCDEST + fileToDelete);

								fileToDelete = FileSystem.Dir();
							}
						}

						Application.DoEvents();
						System.Threading.Thread.Sleep(200);
						Application.DoEvents();

						My.MyProject.Computer.Clipboard.SetText("@AVES=ELIMINAT");
						return false;
					}

					// EndApp ends the process at once, so nothing below runs without a zip folder
					// or a base name.
					if (Strings.Len(PERCDEST) == 0 | Strings.Len(NOMEFILE) == 0)
					{
						ProjectData.EndApp();
					}

                    m_cExtractToMRU = new cMRU();
                    m_cZipMRU = new cMRU();

					// Purges stale extraction folders before this run creates its own.
					clearOldTempFiles();

					// The extraction folder is named with a 12-digit timestamp, a dash and an
					// index. clearOldTempFiles depends on exactly this shape to find and age the
					// folders.
					var zipTempDir = Aves.Net.Tools.SDK.Core.DirectoriesUtils.GetNotExistentDirectoryName(MyApp.AppTempDirPath, DateTime.Now.ToString("yyyyMMddHHmm-"), Aves.Net.Tools.SDK.Core.DirectoriesUtils.NotExistentDirectoryNameIdentifiers.BySevenDigitIndex);
					var percorsoUnzip = Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(MyApp.AppTempDirPath, zipTempDir);

					// ExtractFileFromArchive raises AppManagedException when this zip is missing
					// or cannot be opened, and that exception lands in the first catch below.
					var zipFilePath = Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(PERCDEST, NOMEFILE) + ".zip";

					//Apertura zip e verifica se contiene il file da visualizzare

					FileInfo fiUnzip = ExtractFileFromArchive(zipFilePath, percorsoUnzip);

					// Only the first entry's name is kept, and every branch below resolves it
					// again against percorsoUnzip.
					NOMEFILE = fiUnzip.Name;

					// Mailing takes precedence over @EXPO, which takes precedence over
					// extract-only mode. Opening the document is the fallback.
					if (inviaMail)
					{
						var corpoMail = "Invio mail da Aves";
						creaFileSendMail(Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE), oggettoMail, corpoMail);
						var sendmailExePath = System.IO.Path.Combine(MyApp.AppWorkingDirectory, "sendmail.exe");

						var mailFilePath = Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(MyApp.AppWorkingDirectory, "mail.txt");

						MyApp.Logs.AppendDebug("Avvio SendMail");

						Utils.ExecuteShellCommand(sendmailExePath, mailFilePath, false);
						Application.DoEvents();

						// With @LOCALE the caller still gets a VISUALIZ answer after mailing.
						// Without it, this path writes no clipboard flag.
						if (forzaLocale)
						{
							My.MyProject.Computer.Clipboard.SetText("@AVES=VISUALIZ");
							Application.DoEvents();
						}

						return false;
					}
					else if (FlagEXPO)
					{
						// When the extracted file or the output folder is absent, this branch does
						// not return. Control falls to the common tail below, which writes
						// VISUALIZ with no process to activate.
						if (System.IO.File.Exists(Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE)) && !string.IsNullOrEmpty(PercOUTPUT) && System.IO.Directory.Exists(PercOUTPUT))
						{
							MyApp.Logs.AppendDebug($"Inizio esportazione del file per il web booking...");

							System.IO.FileInfo fiAttachmentSource;
							System.IO.FileInfo fiAttachmentDest;

							fiAttachmentSource = new System.IO.FileInfo(Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE));
							fiAttachmentDest = new System.IO.FileInfo(Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(PercOUTPUT, NOMEFILE));

							if (fiAttachmentSource.Exists)
							{
								fiAttachmentSource.CopyTo(fiAttachmentDest.FullName, true);
								MyApp.Logs.AppendDebug($"Copiato il file '{fiAttachmentSource.FullName}' nel percorso '{PercOUTPUT}'");

								// Written after the copy, so the response file finds the copied
								// document and reports @OK.
								creaFileperWb(NOMEFILE, Nqry);
								MyApp.Logs.AppendDebug($"Creato il file di risposta per il WebBooking");

								if (Aves.Net.Tools.SDK.Core.FilesUtils.TryToDelete(fiAttachmentSource.FullName, true))
								{
									MyApp.Logs.AppendDebug($"Eliminato il file di input ({fiAttachmentSource.FullName})");
								}
							}
							else
							{
								MyApp.Logs.AppendError($"Impossibile copiare il file '{fiAttachmentSource.FullName}' nel percorso '{PercOUTPUT}' perchè non esiste");
							}

							return false;
						}
					}
					else if (FlagExtractOnly)
					{
						// Copies every extracted file, not only the document, into PercOUTPUT,
						// creating the folder if needed. The temp folder is then removed.
						if (System.IO.File.Exists(Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE)) && !string.IsNullOrEmpty(PercOUTPUT))
						{
							System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(percorsoUnzip);
							System.IO.DirectoryInfo diOutput = new System.IO.DirectoryInfo(PercOUTPUT);

							MyApp.Logs.AppendInfo("Estrazione dei file senza visualizzazione in: " + diOutput.FullName);

							if (diOutput.Exists == false)
								diOutput.Create();

							var fis = di.GetFiles();
							foreach (var fi in fis)
							{
								fi.CopyTo(Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(PercOUTPUT, fi.Name), true);
							}

							di.Delete(true);

							return false;
						}
					}
					else
					{
						MyApp.Logs.AppendInfo("Visualizzazione del file");

						var visualizzaFilePath = Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE);

						if (System.IO.File.Exists(visualizzaFilePath))
						{
							MyApp.Logs.AppendDebug($"Visualizzazione del documento '{visualizzaFilePath}'");
							sCmdRes = Utils.ExecuteShellCommand(visualizzaFilePath, string.Empty, false);
						}
					}

					// ApplicationNotFound means the shell found no program for the file, so the
					// document is retried with Notepad.
					if ((sCmdRes != null) && (sCmdRes.ShellError == Utils.ExecuteShellCommandResultInfo.ShellErrors.ApplicationNotFound))
					{
						MyApp.Logs.AppendDebug($"Visualizzazione del documento '{Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE)}' tramite notepad");

						sCmdRes = Utils.ExecuteShellCommand("NOTEPAD.EXE", Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, NOMEFILE), false);
					}

					Application.DoEvents();
					System.Threading.Thread.Sleep(200);

					// VISUALIZ is one of the two answers TerminalWorker_CheckDataGrabbing treats
					// as success.
					My.MyProject.Computer.Clipboard.SetText("@AVES=VISUALIZ");

					Application.DoEvents();

					if (sCmdRes != null)
					{
						Utils.ActivateOpenedFileForm(sCmdRes.Process, NOMEFILE);
					}

					return false;
				}
			}
			catch (AppManagedException er)
			{
				// Managed failures carry two messages. The customer message is shown, except under
				// @EXPO, and the internal message goes to the error file, only under @EXPO.
				// ANNULLAT then signals cancellation to the clipboard poller.
				ShowWarningMessage(er.CustomerErrorMessage);

                AppendErrorOnResponseFile(PercOUTPUT, Nqry, er.InternalErrorMessage);

				My.MyProject.Computer.Clipboard.SetText("@AVES=ANNULLAT");

				return false;
			}
			catch (Exception er)
			{
				ProjectData.SetProjectError(er);

				MyApp.Logs.AppendError(er);

				// SetProjectError fills Err from the exception, and 53 is the Visual Basic runtime
				// code for file not found.
				if (Information.Err().Number == 53)
				{
					MyApp.Logs.AppendError("File non trovato");
					ShowWarningMessage("Impossibile trovare o aprire il file.");

                    AppendErrorOnResponseFile(PercOUTPUT, Nqry, er.Message);
				}
				else
				{
					ShowWarningMessage("Si è verificato un errore imprevisto, consultare i log per maggiori informazioni");

                    AppendErrorOnResponseFile(PercOUTPUT, Nqry, er.Message);
				}

				My.MyProject.Computer.Clipboard.SetText("@AVES=ANNULLAT");

				ProjectData.ClearProjectError();
				return false;
			}
		}

		/// <summary>
		/// Opens the zip by trying up to three derived passwords, then extracts all entries into
		/// percorsoUnzip and returns the first entry's name. Every failure surfaces as
		/// AppManagedException.
		/// </summary>
		private FileInfo ExtractFileFromArchive(string zipFilePath, string percorsoUnzip)
		{
			Unzipper uz = null;

			var found = false;

            if (String.IsNullOrEmpty(zipFilePath) || !System.IO.File.Exists(zipFilePath))
			{
				MyApp.Logs.AppendAlert($"File da visualizzare non disponibile. Il file '{zipFilePath}' non esiste o non è raggiungibile.");
				throw new AppManagedException("Impossibile visualizzare il file perchè non più esistente o raggiungibile");
			}

			try
			{
				var tryPswCount = 0;

				// tryPswCount selects the candidate: 0 uses encryptValue of the base name, 1 uses
				// the uppercased encryptValue of the first entry name, and 2 uses the uppercased
				// encryptValue of the base name.
				while (!found && tryPswCount <= 2)
				{
					try
					{
						switch (tryPswCount)
						{
							case 0:
							{
								Password = encryptValue(NOMEFILE);
							}

							break;
							case 1:
							{
								Password = string.Empty;
								// The entry list is read without a password. An empty archive
								// leaves the candidate as an empty string.
								var zipFileEntries = Unzipper.GetContainedFiles(zipFilePath);
								if (zipFileEntries is object && zipFileEntries.Length > 0)
								{
									Password = encryptValue(zipFileEntries[0]).ToUpper();
								}
							}

							break;
							case 2:
							{
								// Uppercasing changes the result because shifted characters can
								// become lowercase letters. "AB" encodes to "cQ" and this
								// candidate is "CQ".
								Password = encryptValue(NOMEFILE).ToUpper();
							}

							break;
						}

						uz = new Unzipper();
						{
							// A throw from Load is how a wrong candidate is detected. The catch
							// disposes the instance and moves on to the next candidate.
							uz.Load(zipFilePath, Password);

							found = true;
						}
					}
					catch (Exception)
					{
						if (uz is object)
						{
							uz.Dispose();
						}
						tryPswCount++;
					}
				}

				if (!found)
				{
					throw new AppManagedException("Impossibile estrarre il documento dall'archivio protetto a causa di un errore imprevisto", "Impossibile estrarre il documento dall'archivio protetto a causa del seguente errore: Impossibile individuare una password per decomprimere l'archivio");
				}

				// Entries with invalid file names are renamed before extraction, and the archive
				// is logged when any were found.
				Dictionary<string, string> renamedInvalidEntries = uz.GetsAndRenameInvalidZipEntries();
				if (renamedInvalidEntries is object && renamedInvalidEntries.Count > 0)
				{
					MyApp.Logs.AppendFormatAlert("All'interno del file compresso '{0}' è stato individuato almeno un file con un nome non valido ed è stato conseguentemente rinominato", zipFilePath);
				}

				if (uz is object)
				{
					// Any existing file with an entry's name is removed from the target folder
					// before extracting.
					for (var idx = 0; idx <= uz.FileCount - 1; idx++)
					{
                        if (String.IsNullOrEmpty(uz[idx]))
						{
							continue;
						}

						var oldFilePath = Aves.Net.Tools.SDK.Core.PathsUtils.CombineWinPath(percorsoUnzip, uz[idx]);
						if (System.IO.File.Exists(oldFilePath))
						{
							Aves.Net.Tools.SDK.Core.FilesUtils.TryToDelete(oldFilePath);
						}
					}
				}

				Exception UnzipEx = null;
				// Unzip reports failure through its return value and UnzipEx instead of throwing.
				// On failure the temp folder is removed before raising.
				var unzipResult = uz.Unzip(percorsoUnzip, Password, ref UnzipEx);

				if (unzipResult)
				{
					MyApp.Logs.AppendInfo($"Il file '{uz.ZipFileName}' è stato correttamente decompresso nella directory {percorsoUnzip}");
				}
				else
				{
					MyApp.Logs.AppendAlert($"Il file '{uz.ZipFileName}' non è stato decompresso nella directory {percorsoUnzip} a cusa del seguente errore: {UnzipEx.Message}");
					Aves.Net.Tools.SDK.Core.DirectoriesUtils.TryToDelete(percorsoUnzip);
					throw new AppManagedException("Impossibile estrarre il documento dall'archivio protetto a causa di un errore imprevisto", $"Impossibile estrarre il documento dall'archivio protetto a causa del seguente errore: {UnzipEx.Message}");
				}

				// The FileInfo is relative, and Start uses only its Name.
				return new FileInfo(uz[0]);
			}
			catch (AppManagedException)
			{
				// Managed exceptions pass through unchanged, while any other exception is wrapped
				// so Start's managed-exception catch handles it.
				throw;
			}
			catch (Exception ex)
			{
				throw new AppManagedException("Impossibile estrarre il documento dall'archivio a causa di un errore imprevisto", ex.Message);
			}
			finally
			{
				// Runs on every exit, so the unzipper is disposed whether extraction succeeded or
				// failed.
				if (uz is object)
				{
					uz.Dispose();
					uz = null;
				}
			}
		}

		/// <summary>
		/// Scans every line of the file, trimmed, for the terminal markers. A file without them is
		/// read to the end and reported as false.
		/// </summary>
		private bool aveFileIsTerminalFile(string filePath)
		{
			using (var sr = new StreamReader(filePath))
			{
				while (sr.Peek() >= 0)
				{
					var line = sr.ReadLine().Trim();
					if (line.IsEqual("@AVES=LOCALE", true) || line.IsEqual("@AVES=LOCALENC", true))
					{
						return true;
					}
				}
			}

			return false;
		}

		private bool clearOldTempFiles()
		{
			try
			{
				var di = new System.IO.DirectoryInfo(MyApp.AppTempDirPath);
				if (!di.Exists)
				{
					return true;
				}

				// The pattern is twelve characters, a dash and seven characters. The length check
				// keeps only names of exactly 20 characters.
				var dis = di.GetDirectories("????????????-???????", System.IO.SearchOption.TopDirectoryOnly);
				foreach (var cDI in dis)
				{
					if (cDI.Name.Length == "????????????-???????".Length)
					{
						// The part before the dash is parsed as yyyyMMddHHmm with the invariant
						// culture. Names that do not parse are skipped, not deleted.
						if (!DateTime.TryParseExact(cDI.Name.Substring(0, cDI.Name.IndexOf("-")), "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime directoryNameDateObj))
							continue;

						var now = DateTime.Now;
						TimeSpan span = now.Subtract(directoryNameDateObj);

						// A folder stamped 10:00 and checked at 12:30 is 2.5 hours old and is
						// deleted. At 11:59 it would be kept.
						if (span.TotalHours > 2)
						{
							Aves.Net.Tools.SDK.Core.DirectoriesUtils.TryToDelete(cDI.FullName);
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				// Returns false only on an exception, and Start ignores the return value.
				MyApp.Logs.AppendError(ex);
				return false;
			}
		}

		string encryptValue(string valueToEncrypt)
		{
			try
			{
				string retVal = "";

				// Only the first 15 characters count. Each position has a fixed shift, and each
				// character is uppercased before the shift is added to its code.
				for (var i = 1; i <= 15; i++)
				{
					int KeyVal = 5;

					switch (i)
					{
						case 3:
						case 4:
						case 8:
						case 11:
						{
							KeyVal = -4;
						}

						break;
						case 2:
						case 5:
						case 10:
						case 12:
						case 13:
						{
							KeyVal = 15;
						}

						break;
						case 1:
						case 6:
						case 7:
						case 9:
						case 14:
						case 15:
						{
							KeyVal = 34;
						}

						break;
					}

					if (i <= valueToEncrypt.Length)
					{
						var caValoreDaCryptare = valueToEncrypt.Substring(checked(i - 1), 1);
						// Whitespace is skipped, but its position still uses up a shift. "A B"
						// gives 'A'+34 = 'c', a skip, then 'B'-4 = '>', so the result is "c>".
						if (!string.IsNullOrWhiteSpace(caValoreDaCryptare.Trim()))
						{
							retVal = retVal + Conversions.ToString(Strings.Chr(Conversions.ToInteger(checked(Strings.Asc(caValoreDaCryptare.ToUpper()) + KeyVal))));
						}
					}
				}

				return retVal;
			}
			catch (Exception)
			{
				// Any exception yields an empty string, which then becomes the candidate password.
				return string.Empty;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void creaFileSendMail(string allegato, string oggetto, string corpo)
		{
			// A blank subject falls back to the default text. The attachment is the full path of
			// the extracted document.
			if (oggetto.Trim().Length == 0)
			{
				oggetto = "Invio mail da Aves";
			}

			// The file is written in the application folder with a fixed record layout. @MAIL=
			// supplies the recipient, after cambiaDominioEmail.
			var WorkingDir = My.MyProject.Application.Info.DirectoryPath + @"\";
			{
				var Path = WorkingDir + "mail.txt";

				var nFile = FileSystem.FreeFile();

				FileSystem.FileOpen(nFile, Path, OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);
				{
					FileSystem.PrintLine(nFile, "@BOM_=");
					FileSystem.PrintLine(nFile, "@A___=" + Mail);
					FileSystem.PrintLine(nFile, "@CC__=");
					FileSystem.PrintLine(nFile, "@OGGE=" + oggetto);
					FileSystem.PrintLine(nFile, "@TIPO=ARCHIVIADOC");
					FileSystem.PrintLine(nFile, "@CORP=" + corpo);
					FileSystem.PrintLine(nFile, "@FILE=" + allegato);
					FileSystem.PrintLine(nFile, "@SHOW=SI");
					FileSystem.PrintLine(nFile, "@EOM_=");
				}

				FileSystem.FileClose(nFile);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void creaFileperWb(string nomefile, string nrDomanda)
		{
			// Nothing is written unless PercOUTPUT exists. The first line of the response is @OK
			// or @ER, and the second line is NOMFIL= or ERRORE=.
			if (!string.IsNullOrEmpty(PercOUTPUT) && System.IO.Directory.Exists(PercOUTPUT))
			{
				var nFile = FileSystem.FreeFile();


				string retStatus;

				var responseFilePath = $"{PercOUTPUT}\\V{nrDomanda}.QRY";
				if (System.IO.File.Exists(responseFilePath))
				{
					System.IO.File.Delete(responseFilePath);
				}

				if (System.IO.File.Exists(PercOUTPUT + "\\" + nomefile))
				{
					retStatus = $"@OK\r\nNOMFIL={nomefile}";
				}
				else
				{
					retStatus = $"@ER\r\nERRORE=File non trovato. {PercOUTPUT + @"\" + nomefile}";
				}

				FileSystem.FileOpen(nFile, PercOUTPUT + @"\V" + nrDomanda + ".QRY", OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);

				FileSystem.PrintLine(nFile, retStatus);

				FileSystem.FileClose(nFile);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private string cambiaDominioEmail(string EmailOriginale)
		{
			if (String.IsNullOrEmpty(EmailOriginale))
				return EmailOriginale;

			var retVal = EmailOriginale;
			var mySplit = EmailOriginale.Split('@');
			if (mySplit.Length >= 2)
			{
				var emailLeft = mySplit[0];
				var emailDomain = mySplit[1];

				// Dir returns an empty string when email.ini is absent from the application
				// folder.
				if (Operators.CompareString(FileSystem.Dir(My.MyProject.Application.Info.DirectoryPath + @"\" + "email.ini", FileAttribute.Normal), "", false) != 0)
				{
                    var newDomain = leggi("Email", emailDomain, My.MyProject.Application.Info.DirectoryPath + @"\" + "email.ini");

					if (Operators.CompareString(newDomain, "", false) != 0)
					{
						retVal = emailLeft + "@" + newDomain;
					}
				}
			}

			return retVal;
		}

		private string leggi(string Sez, string Key, string File)
		{
			// GetPrivateProfileString returns the number of characters it copied, so Left trims
			// the NUL padding. A missing key copies the "" default and yields an empty string.
			string valore = new string('\0', 255);
			int retVal = Utils.GetPrivateProfileString(Sez, Key, "", ref valore, 255, File);

			valore = Strings.Left(valore, retVal);
			return valore;
		}

		private void ShowInfoMessage(string msg)
		{
			// Under @EXPO the message is neither logged nor shown, so no dialog can block the run.
			// The other two Show methods follow the same rule.
			if (FlagEXPO)
			{
				return;
			}

			MyApp.Logs.AppendInfo(msg);
			MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void ShowErrorMessage(string msg)
		{
			if (FlagEXPO)
			{
				return;
			}

			MyApp.Logs.AppendError(msg);
			MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void ShowWarningMessage(string msg)
		{
			if (FlagEXPO)
			{
				return;
			}

			MyApp.Logs.AppendAlert(msg);
			MessageBox.Show(msg, MyApp.FullAppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public void AppendErrorOnResponseFile(string PercOUTPUT, string Nqry, string errorMessage)
		{
			// Writes only in @EXPO mode. The parameters shadow the fields of the same names, and
			// callers pass those fields.
			if (!FlagEXPO)
			{
				return;
			}

			try
			{
				// No separator is added, so PercOUTPUT must end with one. The message is prefixed
				// with "VisualizzaDoc" directly.
				var path = PercOUTPUT + "R" + Nqry + ".ERR";

				var nFile = FileSystem.FreeFile();

				FileSystem.FileOpen(nFile, path, OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);

				FileSystem.PrintLine(nFile, "VisualizzaDoc" + errorMessage);

				FileSystem.FileClose(nFile);
			}
			catch (Exception ex)
			{
                // Write failures are only logged, so reporting an error never replaces the
                // original failure.
                MyApp.Logs.AppendError(ex);
			}
		}

		private void MainHiddenForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Hides the progress dialog, which is otherwise still showing on the terminal path,
			// before exiting the thread and the application.
			MyApp.ProgressDialog.Hide();

			Application.ExitThread();
			Application.Exit();
		}

		private void Form_Load(object eventSender, EventArgs eventArgs)
		{
			// Hides first so the form never appears while Start runs synchronously during load.
			Hide();

			if (!Start())
			{
				Application.Exit();
			}
		}

		#endregion

		#region Trasferimento dati Client-Server

		#region Definizioni

		/// <summary>
		/// Passed as the RunWorkerAsync argument and cast back in TerminalWorker_DoWork.
		/// </summary>
		public class TerminalWorker_StartInfo
		{
			public string InputFilePath;
		}

		public class TerminalWorker_ProgressInfo
		{
		}

		/// <summary>
		/// Carries the worker's output from DoWork to RunWorkerCompleted through e.Result.
		/// </summary>
		public class TerminalWorker_CompletedInfo
		{
			public enum Results
			{
				SuccesfullyCompleted,
				Failed
			}

			private string _InputFilePath;
			private Exception _RaisedException;
			private string _TerminalData;

			public string InputFilePath
			{
				get
				{
					return _InputFilePath;
				}

				set
				{
					_InputFilePath = value;
				}
			}

			public Exception RaisedException
			{
				get
				{
					return _RaisedException;
				}

				set
				{
					_RaisedException = value;
				}
			}

			public string TerminalData
			{
				get
				{
					return _TerminalData;
				}

				set
				{
					_TerminalData = value;
				}
			}

			/// <summary>
			/// Failed exactly when an exception is set, so the path-and-data constructor always
			/// yields SuccesfullyCompleted.
			/// </summary>
			public Results Result
			{
				get
				{
					if (_RaisedException is object)
					{
						return Results.Failed;
					}

					return Results.SuccesfullyCompleted;
				}
			}

			public TerminalWorker_CompletedInfo(Exception RaisedException)
			{
				_RaisedException = RaisedException;
			}

			public TerminalWorker_CompletedInfo(string InputFilePath, string TerminalData)
			{
				_InputFilePath = InputFilePath;
				_TerminalData = TerminalData;
			}
		}

		#endregion

		/// <summary>
		/// Called from Start on the UI thread. DoEvents lets the progress dialog paint before the
		/// worker starts.
		/// </summary>
		public void StartTerminalTransferAsync(string inputFilePath)
		{
			MyApp.ProgressDialog.Show(this, true, false);
			MyApp.ProgressDialog.ReportProgress("Visualizzazione in terminal server", "Inizializzazione...", string.Empty);
			Application.DoEvents();

			var si = new TerminalWorker_StartInfo();
			si.InputFilePath = inputFilePath;

			TerminalWorker.RunWorkerAsync(si);
		}

		/// <summary>
		/// Returns 1 for ELIMINAT or VISUALIZ, 0 for ANNULLAT, and -1 when no answer is recognised
		/// yet or an error occurs.
		/// </summary>
		private int TerminalWorker_CheckDataGrabbing(string inputFile)
		{
			try
			{
				var cbData = System.Windows.Forms.Clipboard.GetText();

				if (cbData.StartsWith("@AVES", System.StringComparison.CurrentCultureIgnoreCase) == false)
					return -1;

				// Only the first line matters. "@AVES=VISUALIZ\r\n..." yields "VISUALIZ" and
				// returns 1. Our own payload, starting with another @AVES value, reads as -1.
				var nlIdx = cbData.IndexOf("\r");
				string firstLine;
				if (nlIdx == -1)
					firstLine = cbData;
				else
					firstLine = cbData.Substring(0, nlIdx);

				var flagResult = -1;
				var firstLineSplit = firstLine.Split('=');
				if (firstLineSplit.Length == 2)
				{
					var flagVal = firstLineSplit[1].Trim().ToUpper();
					if (Operators.CompareString(flagVal, "ELIMINAT", false) == 0 || Operators.CompareString(flagVal, "VISUALIZ", false) == 0)
					{
						// On success the input file is deleted, so it is consumed only once an
						// answer arrives.
						Aves.Net.Tools.SDK.Core.FilesUtils.TryToDelete(inputFile);
						flagResult = 1;
					}
					else if (Operators.CompareString(flagVal, "ANNULLAT", false) == 0)
					{
						flagResult = 0;
					}
				}

				return flagResult;
			}
			catch (Exception ex)
			{
				MyApp.Logs.AppendError(ex);
				return -1;
			}
		}


		private void TerminalWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
		}
		
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void TerminalWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			TerminalWorker_StartInfo si = (TerminalWorker_StartInfo)e.Argument;

			try
			{
				e.Result = new TerminalWorker_CompletedInfo(si.InputFilePath, null);

				var terminalVersion = $"@VERSIONE={AvesUtils.App.GetAvesTerminalFormatVersion(My.MyProject.Application.Info.Version, true)}";

				var sbResult = new System.Text.StringBuilder();

				int idx = 0;
				var nFile = FileSystem.FreeFile();

				FileSystem.FileOpen(nFile, si.InputFilePath, OpenMode.Input, OpenAccess.Default, OpenShare.Default, -1);

				while (!FileSystem.EOF(nFile))
				{
					var cData = FileSystem.LineInput(nFile);
					// Start treats @NOMD= and @NOME= alike, so this rewrite does not change the
					// meaning of the record.
					cData = cData.Replace("@NOME", "@NOMD", true);
					idx++;

					if (idx == 2)
					{
						sbResult.AppendLine("@AVES=VISUAL");
						sbResult.AppendLine(terminalVersion);
						sbResult.AppendLine(cData.TrimEnd());
					}
					else
					{
						if (cData.TrimEnd().IsEqual("@AVES=?", true))
						{
							cData = "@AVES=LOCALENC";
						}

						sbResult.AppendLine(cData.TrimEnd());
					}
				}

				FileSystem.FileClose(nFile);

				// Trailing CR/LF is removed so the clipboard text does not end with an empty line.
				e.Result = new TerminalWorker_CompletedInfo(si.InputFilePath, sbResult.ToString().TrimEnd(new[] { '\r', '\n' }));
			}
			catch (Exception ex)
			{
				// A failure becomes a Failed result handled on the UI thread, instead of an
				// exception.
				e.Result = new TerminalWorker_CompletedInfo(ex);
			}
		}

		private void TerminalWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Runs on the UI thread, where clipboard access is available. The old content is
			// cleared and a pause follows before the payload is set.
			TerminalWorker_CompletedInfo w_result = (TerminalWorker_CompletedInfo)e.Result;

			try
			{
				switch (w_result.Result)
				{
					case TerminalWorker_CompletedInfo.Results.SuccesfullyCompleted:
						{
							MyApp.ProgressDialog.ReportProgress(null, $"Trasferimento in corso...", string.Empty);

							System.Windows.Forms.Clipboard.Clear();
							System.Threading.Thread.Sleep(200);

							System.Windows.Forms.Clipboard.SetText(w_result.TerminalData);

							terminalDataInputFilePath = w_result.InputFilePath;
							terminalDataGrabbingCheckStartTime = System.DateTime.Now;

							// From here the timer, at its 500 ms designer interval, polls for the
							// answer.
							TerminalWaiterTimer.Start();

							break;
						}

					case TerminalWorker_CompletedInfo.Results.Failed:
						{
							// The failure is reported and logged, but the form stays open and no
							// timer is started.
							MyApp.ProgressDialog.ReportError(null, $"Trasferimento dati fallito");

							var sbErr = new System.Text.StringBuilder();

							sbErr.AppendLine("Trasferimento dati fallito");
							sbErr.AppendFormat("-InputFilePath: {0}", w_result.InputFilePath.GetNotNull()).AppendLine();
							sbErr.AppendFormat("-TerminalData: {0}", w_result.TerminalData.GetNotNull()).AppendLine();
							sbErr.AppendFormat("-Result: {0}", w_result.Result.ToString()).AppendLine();

							if (w_result.RaisedException is object)
							{
								sbErr.AppendFormat("-Exception: {0}", w_result.RaisedException.ToString()).AppendLine();
							}

							MyApp.Logs.AppendError(sbErr.ToString());

							break;
						}
				}
			}
			catch (Exception er)
			{
				MyApp.Logs.AppendError(er);

				ShowErrorMessage("Si è verificato un errore imprevisto e l'applicazione verrà terminata");
				Close();
			}
		}

		private void TerminalWaiterTimer_Tick(object sender, System.EventArgs e)
		{
			if (terminalDataGrabbingCheckInProgress)
				return;

			try
			{
				terminalDataGrabbingCheckInProgress = true;

				var now = System.DateTime.Now;
				var executionTimeSpan = now.Subtract(terminalDataGrabbingCheckStartTime);

				// A transfer started at 10:00:00 and checked at 10:05:01 is 5.02 minutes old,
				// above 5, so it is cancelled.
				if (executionTimeSpan.TotalMinutes > TERMINAL_DATA_GRABBING_CHECK_MINS_TIMEOUT)
				{
					MyApp.ProgressDialog.ReportError(null, "Il client non risponde, operazione annullata");
					MyApp.ProgressDialog.Hide();

					TerminalWaiterTimer.Stop();
					Close();
					return;
				}

				var dataTransferResult = TerminalWorker_CheckDataGrabbing(terminalDataInputFilePath);
				// -1 keeps the timer polling, while 0 or 1 stops it and closes the form.
				if (dataTransferResult >= 0)
				{
					TerminalWaiterTimer.Stop();

					if (dataTransferResult == 1)
					{
						MyApp.ProgressDialog.ReportProgress(null, $"Dati trasferiti", string.Empty, ProgressDialogHide.IconResult.Information);
					}
					else if (dataTransferResult == 0)
					{
						MyApp.ProgressDialog.ReportProgress(null, $"Trasmissione completata", string.Empty, ProgressDialogHide.IconResult.Information);
					}
					else
					{
						MyApp.ProgressDialog.ReportProgress(null, $"Trasmissione terminata in maniera imprevista", string.Empty, ProgressDialogHide.IconResult.Information);
					}

					// DoEvents lets the dialog show the final message before it is hidden.
					System.Windows.Forms.Application.DoEvents();

					MyApp.ProgressDialog.Hide();

					Close();
				}
			}
			finally
			{
				terminalDataGrabbingCheckInProgress = false;
			}
		}

		#endregion
	}
}
