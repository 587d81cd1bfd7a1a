/*
 * Writes bytes to a new file and refuses any target that already exists or names an NTFS alternate
 * data stream. The data first goes to a temporary name built from the target plus the process id,
 * and is moved onto the target only after it has been written completely. If writing or moving
 * fails, the temporary file is deleted and the exception is passed on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace FileTorravo
{
    /// <summary>Schreibt eine Ausgabedatei neu an: keine vorhandene wird überschrieben, kein alternativer Datenstrom; die Datei entsteht unter einem Zwischennamen und wird erst fertig umbenannt.</summary>
    internal static class Ausgabe
    {
        public static void Schreibe(string pfad, byte[] daten)
        {
            string ziel = Path.GetFullPath(pfad);
            // The \\?\ prefix is stripped so the colon search can start at index 2, past the drive
            // colon. "C:\a.txt:s" finds a colon at index 8 and is rejected.
            string ziel0 = ziel.StartsWith(@"\\?\") ? ziel.Substring(4) : ziel;
            if (ziel0.IndexOf(':', 2) >= 0) throw new IOException("Ausgabe in einen Datenstrom wird nicht geschrieben: " + ziel);
            if (File.Exists(ziel) || Directory.Exists(ziel)) throw new IOException("Ausgabedatei gibt es schon, sie wird nicht überschrieben: " + ziel);
            string zwischen;
            // The process id in the temporary name keeps two processes writing the same target
            // apart.
            using (Process p = Process.GetCurrentProcess())
                zwischen = ziel + ".teil-" + p.Id.ToString(CultureInfo.InvariantCulture);
            bool angelegt = false;
            try
            {
                // CreateNew fails if the temporary name already exists. angelegt becomes true only
                // after creation succeeds, so the catch never deletes a file that this call did
                // not create.
                using (FileStream fs = new FileStream(zwischen, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    angelegt = true;
                    fs.Write(daten, 0, daten.Length);
                }
                // File.Move throws if the target appeared since the check, so the existing-file
                // rule also holds at the moment of renaming.
                File.Move(zwischen, ziel);
            }
            catch { if (angelegt) { try { File.Delete(zwischen); } catch { } } throw; }
        }

        /// <summary>Text als UTF-8 ohne BOM.</summary>
        public static void Schreibe(string pfad, string text)
        {
            // UTF8Encoding(false) writes no byte order mark.
            Schreibe(pfad, new UTF8Encoding(false).GetBytes(text));
        }
    }
}
