using System;
using System.IO;
namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {

        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";
        public const string tempExtension = ".tmp";
        public static Action<string> onConsole;

        /// <summary>
        /// Age in seconds after which a temp file abandoned by an aborted
        /// WriteAtomic is deleted.
        /// </summary>
        public const int staleTempSeconds = 60;

        /// <summary>
        /// Ensures the data directory exists.
        /// </summary>
        public static void checkDirectory()
        {
            onConsole?.Invoke("checkDirectory");
            DirectoryInfo info = new DirectoryInfo(getSOLNOTECDirectory);
            if (info.Exists) { return; }
            DirectoryInfo dataDirectory = new DirectoryInfo("/user/Data/");
            if (!dataDirectory.Exists) { dataDirectory.Create(); }
            if (!info.Exists) { info.Create(); }
        }

        public static void EnsureDirectory(string directory)
        {
            onConsole?.Invoke("EnsureDirectory " + directory);
            checkDirectory();
            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
        }

        /// <summary>
        /// Writes fileName into directory cooperatively with any other process
        /// doing the same. The temp file is uniquely owned by this call (so no
        /// two processes can interleave writes into one path), then renamed
        /// onto the destination: readers only ever see a complete file.
        /// </summary>
        public static void WriteAtomic(string directory, string fileName, string contents)
        {
            onConsole?.Invoke("WriteAtomic " + directory + fileName);
            EnsureDirectory(directory);
            // A GUID in the temp name makes each call own its temp file, so concurrent writers
            // never share one path.
            string temporary = Path.Combine(directory, string.Format("{0}.{1:N}{2}", fileName, Guid.NewGuid(), tempExtension));
            string destination = Path.Combine(directory, fileName);
            SweepStaleTemporaries(directory, fileName);
            try
            {
                // If writing, replacing or moving fails, the temp is removed and the original
                // exception is rethrown.
                File.WriteAllText(temporary, contents);
                if (File.Exists(destination))
                {
                    try
                    {
                        // File.Replace swaps the file in one step when the destination already
                        // exists, as File.Move would fail then.
                        File.Replace(temporary, destination, null);
                        return;
                    }
                    catch (FileNotFoundException)
                    {
                        // The destination vanished meanwhile; the move below
                        // then places the temp as a fresh file.
                    }
                }
                File.Move(temporary, destination);
            }
            catch (Exception)
            {
                try { File.Delete(temporary); }
                catch (Exception) { }
                throw;
            }
        }

        /// <summary>
        /// Deletes unique temps for fileName that outlived any rename
        /// plausibly pending, i.e. abandoned by an aborted write. The age
        /// cutoff is what keeps this from ever touching another process's
        /// in-flight write.
        /// </summary>
        static void SweepStaleTemporaries(string directory, string fileName)
        {
            onConsole?.Invoke("SweepStaleTemporaries " + directory + fileName);
            try
            {
                var cutoff = DateTime.UtcNow.AddSeconds(-staleTempSeconds);
                foreach (var candidate in Directory.GetFiles(directory, fileName + ".*"))
                {
                    string name = Path.GetFileName(candidate);
                    // "nameOfFile.Guid.tmp" exactly; anything else sharing the
                    // prefix is a real file, not a temp.
                    if (name.Length != fileName.Length + 1 + 32 + tempExtension.Length) { continue; }
                    if (!name.StartsWith(fileName + ".", StringComparison.Ordinal)) { continue; }
                    Guid unused;
                    if (!Guid.TryParseExact(name.Substring(fileName.Length + 1, 32), "N", out unused)) { continue; }
                    try
                    {
                        // Only temps older than 60 seconds are deleted, leaving writes still in
                        // flight alone; an error on one file skips just that file.
                        if (File.GetLastWriteTimeUtc(candidate) < cutoff) { File.Delete(candidate); }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        public static void Delete(string directory, string fileName)
        {
            onConsole?.Invoke("Delete " + directory + fileName);
            string filePath = Path.Combine(directory, fileName);
            if (File.Exists(filePath)) { File.Delete(filePath); }
        }

        public static bool Exists(string directory, string fileName)
        {
            onConsole?.Invoke("Exists " + directory + fileName);
            return (File.Exists(Path.Combine(directory, fileName)));
        }

        public static void SetFlag(string directory, string fileName, bool on)
        {
            onConsole?.Invoke(string.Format("Flag ({0}//{1}) = {2}", directory, fileName, on));
            if (on)
            {
                // Raising an already raised flag leaves the file and its original timestamp
                // untouched.
                if (Exists(directory, fileName)) { return; }
                WriteAtomic(directory, fileName, string.Format("Flag raised: {0}", DateTime.Now));
                return;
            }
            Delete(directory, fileName);
        }

        /// <summary>
        /// Names of the files in a directory matching filter, excluding temps
        /// still being written, sorted ordinally.
        /// </summary>
        public static string[] List(string directory, string filter = "*")
        {
            onConsole?.Invoke("ListDirectories " + directory + filter);
            if (!Directory.Exists(directory)) { return new string[] { }; }
            string[] found = Directory.GetFiles(directory, filter);
            int count = 0;
            string[] fileNames = new string[found.Length];
            foreach (string path in found)
            {
                // Files ending in the temp extension, in any case, are left out so callers never
                // see a half-written file.
                if (path.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase)) { continue; }
                fileNames[count++] = Path.GetFileName(path);
            }
            // The array is trimmed to the names actually kept before sorting.
            Array.Resize(ref fileNames, count);
            Array.Sort(fileNames, StringComparer.Ordinal);
            return fileNames;
        }
    }
}
