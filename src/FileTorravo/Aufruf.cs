/*
 * Turns the command-line arguments into public fields, for normal starts as well as for windowless
 * check runs and screenshot runs. Lies walks the arguments once and matches option names
 * case-insensitively. An option that takes a value consumes the next argument only if there is
 * one. The first free argument becomes Pfad, and any unrecognised argument after that is kept in
 * stuecke. Aufloesen later glues those pieces back onto a path that was split at spaces.
 * ZustandGueltig checks the option combination before Programm acts on it, and OhneFenster and
 * Pruefmodus are derived from the parsed fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace FileTorravo
{
    /// <summary>Die Angaben der Befehlszeile, auch für Prüfläufe und Bildschirmaufnahmen.</summary>
    public class Aufruf
    {
        /// <summary>
        /// Upper bound for Skalierung: Lies clamps to it, so "-skalierung 8" gives 5.
        /// </summary>
        public const double GROESSTE_SKALIERUNG = 5d;
        /// <summary>
        /// Lies sets this only for a positive finite number; NaN fails the v &gt; 0 test and leaves
        /// it at 0.
        /// </summary>
        public double Skalierung = 0;            // >0: Skalierung der Oberfläche
        public bool Einstellungen = false;
        public bool Hilfe = false;
        /// <summary>
        /// Lies stores 0 for any value that does not parse or lies outside 1–7, so "-stand 9" gives
        /// 0.
        /// </summary>
        public int Stand = 0;                    // 1–7: nachgestellter Zustand; 0: keiner
        public string Bild = "";
        public string Bericht = "";
        public string Lizenznehmer = "";
        public string Zustand = "";              // nur mit «-bild» und ohne «-bericht», einer aus ZUSTAENDE
        public string Soll = "";
        public string Signierer = "";
        public string Fingerabdruck = "";
        public string Json = "";
        /// <summary>
        /// Keeps the default unless -zeit gives a whole number from 0 to 86400.
        /// </summary>
        public int Zeit = Pruefelauf.ZEIT_VORGABE;
        public bool Pruefe = false;
        public string Diagnose = "";
        /// <summary>
        /// Arguments that arrived after Pfad was already set; Aufloesen consumes them.
        /// </summary>
        private readonly List<string> stuecke = new List<string>();

        /// <summary>
        /// True with -pruefe or -diagnose; Programm then skips the window entirely.
        /// </summary>
        public bool OhneFenster { get { return Pruefe || Diagnose.Length > 0; } }
        /// <summary>
        /// True with -bild or -bericht; Programm.Melde then writes the report and exits instead of
        /// showing a dialog.
        /// </summary>
        public bool Pruefmodus { get { return Bild.Length > 0 || Bericht.Length > 0; } }

        public static readonly string[] ZUSTAENDE = { "kurzdeutung", "sperrlage=nein", "sperrlage=unbekannt", "sperrlage=unpruefbar", "sperrlage=gesperrt", "sperrlage=inzwischen", "zertifikatsart=ev" };

        public bool ZustandGueltig()
        {
            // An empty Zustand is always valid. Otherwise it needs -bild without -bericht and an
            // exact match in ZUSTAENDE, which works because Lies has already lowercased it.
            if (Zustand.Length == 0) return true;
            if (Bild.Length == 0 || Bericht.Length > 0) return false;
            return System.Array.IndexOf(ZUSTAENDE, Zustand) >= 0;
        }

        /// <summary>Liest die Befehlszeile. Stücke nach dem Pfad werden für Aufloesen gemerkt.</summary>
        public static Aufruf Lies(string[] args)
        {
            Aufruf a = new Aufruf();
            for (int i = 0; i < args.Length; i++)
            {
                string k = args[i];
                string kl = k.ToLowerInvariant();
                // Without a following argument, a value option is not consumed here and falls
                // through to the free-argument branches. A trailing "-bild" is then ignored while
                // Pfad is empty, or stored in stuecke once Pfad is set.
                bool hat = i + 1 < args.Length;
                // The first matching branch wins, and args[++i] skips the value so it is not read
                // again as an option.
                if (kl == "-filepath" && hat) { a.Pfad = args[++i]; }
                else if (kl == "-farbschema" && hat) { a.Farbschema = args[++i].ToLowerInvariant(); }
                else if (kl == "-sprache" && hat) { a.Sprache = args[++i].ToLowerInvariant(); }
                else if (kl == "-skalierung" && hat) { double v; if (double.TryParse(args[++i].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0 && !double.IsInfinity(v)) a.Skalierung = Math.Min(v, GROESSTE_SKALIERUNG); }
                else if (kl == "-bild" && hat) { a.Bild = args[++i]; }
                else if (kl == "-bericht" && hat) { a.Bericht = args[++i]; }
                else if (kl == "-einstellungen") { a.Einstellungen = true; }
                else if (kl == "-hilfe") { a.Hilfe = true; }
                else if (kl == "-stand" && hat) { int v; a.Stand = int.TryParse(args[++i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) && v >= 1 && v <= 7 ? v : 0; }
                else if (kl == "-lizenznehmer" && hat) { a.Lizenznehmer = args[++i]; }
                else if (kl == "-zustand" && hat) { a.Zustand = args[++i].ToLowerInvariant(); }
                else if (kl == "-pruefe" && hat) { a.Pruefe = true; a.Pfad = args[++i]; }
                else if (kl == "-fingerabdruck" && hat) { a.Fingerabdruck = args[++i]; }
                else if (kl == "-diagnose" && hat) { a.Diagnose = args[++i]; }
                else if (kl == "-soll" && hat) { a.Soll = args[++i]; }
                else if (kl == "-signierer" && hat) { a.Signierer = args[++i]; }
                else if (kl == "-json" && hat) { a.Json = args[++i]; }
                else if (kl == "-zeit" && hat) { int v; if (int.TryParse(args[++i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) && v >= 0 && v <= 86400) a.Zeit = v; }
                else if (a.Pfad.Length == 0) { if (!k.StartsWith("-")) a.Pfad = k; }
                else { a.stuecke.Add(k); }
            }
            // Only trimmed here when there are no pieces; otherwise Aufloesen trims after joining.
            if (a.stuecke.Count == 0) a.Pfad = a.Pfad.TrimEnd('"');   // Gänsefüßchen am Ende des Pfads
            return a;
        }

        /// <summary>Fügt übrige Stücke an den Pfad an, solange es ihn nicht gibt.</summary>
        public string Aufloesen()
        {
            // Pieces are appended with one space each while the combined path names neither a file
            // nor a folder. Once it exists, the remaining pieces are dropped. For example, Pfad
            // "C:\Meine" with piece "Datei.txt" becomes "C:\Meine Datei.txt" if "C:\Meine" does
            // not exist.
            if (stuecke.Count > 0)
            {
                string p = Pfad;
                foreach (string s in stuecke)
                    if (!File.Exists(p) && !Directory.Exists(p)) p = p + " " + s;
                // Clearing makes later calls return Pfad unchanged.
                stuecke.Clear();
                Pfad = p.TrimEnd('"');
            }
            return Pfad;
        }

        /// <summary>
        /// Set by Lies from -filepath, from -pruefe, or from the first free argument.
        /// </summary>
        public string Pfad = "";
        public string Farbschema = "";
        public string Sprache = "";
    }
}
