using System;
using System.Collections.Generic;
using System.Linq;
using Aves.Net.Tools.SDK.Core;
using Ionic.Zip;


namespace Braranex.VisualizzaDoc.WinApp
{
    /// <summary>
    /// Wraps an open DotNetZip archive; the file stays open until Dispose.
    /// </summary>
    public class Unzipper : IDisposable
    {
        private ZipFile _zip = null;
        private List<string> _ContentFilesPaths = null;


        public Unzipper()
        {
            _ContentFilesPaths = new List<string>();
        }
        #region Properties
        private static string[] InvalidFilesChars
        {
            get
            {
                // Built once and cached as one-character strings for the string-matching helpers;
                // the directory separators are left out, as entry names use them for folders.
                if (_InvalidFilesChars == null)
                {
                    List<string> InvalidFilesCharsList = new List<string>();
                    foreach (var item in System.IO.Path.GetInvalidFileNameChars())
                        if (item != System.IO.Path.DirectorySeparatorChar && item != System.IO.Path.AltDirectorySeparatorChar)
                            InvalidFilesCharsList.Add(item.ToString());
                    _InvalidFilesChars = InvalidFilesCharsList.ToArray();
                }
                return _InvalidFilesChars;
            }
        }
        private static string[] _InvalidFilesChars = null;
        public string ZipFileName
        {
            get
            {
                if (_zip != null)
                    return _zip.Name;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// String Item: gets the filename at the index in the collection.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>The filename, or empty string</returns>
        [System.Runtime.CompilerServices.IndexerName("Filename")]
        public string this[int index]
        {
            get
            {
                if (_ContentFilesPaths == null || index > _ContentFilesPaths.Count - 1)
                    return string.Empty;
                else
                    return _ContentFilesPaths[index];
            }
        }

        /// <summary>
        /// Integer. Returns the number of file names in the collection
        /// </summary>
        /// <returns></returns>
        public int FileCount
        {
            get { return _ContentFilesPaths.Count; }
        }
        #endregion
        /// <summary>
        /// Open the given zip file for reading. Note, the user must dispose
        /// this object
        /// to release the zip file.
        /// </summary>
        /// <param name="zipFilePath"></param>
        public void Load(string zipFilePath, string password)
        {
            // Closed and cleared first so a failed open leaves no earlier archive in use.
            if (_zip != null)
                _zip.Dispose();
            _zip = null;
            _zip = new ZipFile(zipFilePath);
            _zip.Password = password;
            foreach (var item in _zip.Entries)
            {
                // Opening a reader on the first entry with the password makes a wrong password
                // fail here at load rather than later at extraction; the loop always stops after
                // one entry.
                using (var reader = item.OpenReader(password)) { break; }
            }
            updateFileEntriesList();
        }

        private void updateFileEntriesList()
        {
            _ContentFilesPaths.Clear();
            foreach (var item in _zip.Entries)
                _ContentFilesPaths.Add(item.FileName);
        }
        /// <summary>
        /// Extracts the zipfile contents into the given directory
        /// </summary>
        /// <param name="destinationDirPath"></param>
        public bool Unzip(string destinationDirPath, string password, ref Exception raisedEx)
        {
            if (_zip == null)
                return false;
            raisedEx = null;
            try
            {
                foreach (var entry in _zip.Entries)
                {
                    // Every entry is checked before anything is written, so an entry whose path
                    // resolves outside the destination aborts the whole extraction with nothing
                    // extracted.
                    if (!IsInsideFolder(destinationDirPath, entry.FileName))
                        throw new InvalidOperationException(string.Format("Percorso dell'entry non valido: {0}", entry.FileName));
                }
                DirectoriesUtils.TryToCreate(destinationDirPath);
                // A null password keeps the one set at Load.
                if (password != null)
                    _zip.Password = password;
                _zip.ExtractAll(destinationDirPath, ExtractExistingFileAction.OverwriteSilently);

                return true;

            }
            catch (Exception ex)
            {
                raisedEx = ex;
                return false;
            }
        }

        /// <summary>
        /// Both paths are normalised and given a trailing separator so "C:\out2\x" does not pass as
        /// being inside "C:\out"; the comparison ignores case as Windows paths do.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string entryName)
        {
            string sep = System.IO.Path.DirectorySeparatorChar.ToString();
            // An empty base directory means the current directory.
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(sep))
                root += sep;
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName));
            if (!full.EndsWith(sep))
                full += sep;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Fileentry contenuti nello zip con nomi invalidi, 
        /// come quelli che contengono caratteri che il FileSystem di Windows non consente. 
        /// In tal caso saranno rinominati.
        /// </summary>
        /// <returns>Se tutto è andato a buon fine contiene le entry 'invalide'. 
        /// Null se è avvenuto un errore</returns>
        public Dictionary<string, string> GetsAndRenameInvalidZipEntries()
        {
            try
            {
                Dictionary<string, string> invalidFilenames = new Dictionary<string, string>();
                List<ZipEntry> entries = new List<ZipEntry>();
                // Entries are copied to a list because renaming changes the archive's entry
                // collection while it is walked.
                entries.AddRange(this._zip.Entries);
                foreach (var entry in entries)
                {
                    if (entry.FileName.ContainsAny(InvalidFilesChars, true))
                    {
                        // Each invalid character becomes "§"; the dictionary maps old name to new
                        // name.
                        var newFilename = entry.FileName.ReplaceAll(InvalidFilesChars, "§", true);
                        // Two names that map to the same old key, or a new name that clashes,
                        // throw and make the method return null.
                        invalidFilenames.Add(entry.FileName, newFilename);
                        entry.FileName = newFilename;
                    }
                }
                if (invalidFilenames.Count > 0)
                {
                    // Renames are written back to the archive file only when something changed,
                    // then the cached name list is refreshed.
                    _zip.Save();
                    updateFileEntriesList();
                }
                return invalidFilenames;


            }
            catch (Exception)
            {
                return null;
            }


        }

        /// <summary>
        /// Reads only the names and closes the archive immediately.
        /// </summary>
        public static string[] GetContainedFiles(string zipFilePath)
        {
            using (ZipFile zip = new ZipFile(zipFilePath))
            {
                List<string> filenames = new List<string>();
                foreach (string entry in zip.EntryFileNames)
                    filenames.Add(entry);
                return filenames.ToArray();
            }
        }

        #region IDisposable Support
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing && _zip != null)
                    _zip.Dispose();
                _zip = null;
            }
            // Marked disposed even when called again, so the archive is disposed at most once.
            this.disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
