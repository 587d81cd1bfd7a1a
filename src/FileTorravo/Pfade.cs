/*
 * Two helpers: Zugriff prefixes long paths for extended-length access, and Fehlertext maps
 * exceptions to short German messages.
 */
using System;
using System.IO;

namespace FileTorravo {

    static class Pfade {

        // Pfade ab 260 Zeichen bekommen die verlaengerte Schreibweise \\?\ bzw. \\?\UNC\
        public static string Zugriff(string pfad) {
            if (string.IsNullOrEmpty(pfad) || pfad.StartsWith(@"\\?\")) return pfad;
            string lang;
            try { lang = Path.GetFullPath(pfad); } catch { return pfad; }
            // Paths under 260 characters come back unchanged rather than in full form; a
            // 300-character "C:\..." path becomes "\\?\C:\...", and "\\server\share\..." becomes
            // "\\?\UNC\server\share\...".
            if (lang.Length < 260) return pfad;
            if (!lang.StartsWith(@"\\")) return @"\\?\" + lang;
            return @"\\?\UNC\" + lang.Substring(2);
        }
    }
    static class Fehlertext {

        // deutsche Beschreibung statt des englischen .NET-Textes
        public static string Zu(Exception e) {
            var gruppe = e as AggregateException;
            // An AggregateException is unwrapped one level to its inner exception.
            if (gruppe != null && gruppe.InnerException != null) e = gruppe.InnerException;
            if (e is FileNotFoundException || e is DirectoryNotFoundException) return "Datei nicht gefunden";
            if (e is UnauthorizedAccessException) return "Kein Leserecht";
            if (e is PathTooLongException) return "Pfad zu lang";
            // The specific types above derive from IOException, so they must be tested first. Here
            // the low 16 bits of HResult are the Win32 error code, e.g. 0x80070020 gives 32, which
            // maps to "in use".
            if (e is IOException) {
                int code = e.HResult & 0xFFFF;
                switch (code) {
                case 32: case 33:   return "Datei ist in Benutzung";
                case 2: case 3:     return "Datei nicht gefunden";
                case 5:             return "Kein Leserecht";
                case 15: case 21: case 53: case 55: case 59: case 64: case 1167: case 1231:
                                    return "Datenträger nicht erreichbar";
                case 23: case 1117: return "Lesefehler auf dem Datenträger";
                case 1920:          return "App-Alias, nicht lesbar";
                }
                return "Lesefehler: " + e.Message.Trim();
            }
            return "Fehler: " + e.Message.Trim();
        }
    }
}
