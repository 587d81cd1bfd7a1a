/*
 * Collects diagnostic label/value pairs about the running program and its environment, and renders
 * them as text. Sammle builds an ordered list of [label, value] arrays from several sources: the
 * executable's file version, registry reads (Windows build, shell verbs, uninstall entries, update
 * state), settings lookups through Netz, and the current Windows identity. Text then joins the
 * pairs one per line and passes each value through Wert. Paths are shortened by Pfadtext before
 * they enter the list. Most readers swallow exceptions and return a fixed fallback text, so one
 * failing source does not stop the collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FileTorravo
{
    /// Support-Paket: kompakte, einfach lesbare Angaben zu Programm, Umgebung
    /// und Status. Bewusst keine Geheimnisse (keine Kontodaten, Tokens, IPs,
    /// Passwörter) – nur das, was ein Supporter braucht, um einzugrenzen:
    /// Version (Datei- und Installationsstand), Windows, Sprache und Theme
    /// samt Herkunft (Richtlinie/Speicher), Weblinks, Kontextmenüeintrag,
    /// Paketstand, Lizenznehmer, Updatesuche und Kontoart.
    internal static class Supportinfo
    {
        /// <summary>
        /// Appended verbatim to the package line when an uninstall entry matches; it is not read
        /// back from the registry.
        /// </summary>
        public const string UPGRADECODE = "{365E343F-FE93-4811-9224-9DCFDFAFA071}";

        /// [Kennung, Wert]-Paare → Text, eine Zeile je Paar.
        public static string Text(List<string[]> werte)
        {
            var b = new StringBuilder();
            // Each array needs at least two elements, and a null value becomes an empty string
            // through Wert; for example ["Konto","Benutzer"] yields "Konto: Benutzer" followed by
            // CRLF.
            foreach (string[] wert in werte)
                b.Append(wert[0]).Append(": ").Append(Wert(wert[1])).Append("\r\n");
            return b.ToString();
        }

        /// nur druckbares ins Protokoll
        public static string Wert(string s)
        {
            // Null is mapped to an empty string first, so callers may pass missing registry values
            // directly.
            return Fenster.Sichtbar(s ?? "");
        }

        /// Benutzer-/Anmeldepfade für das Protokoll kompakt benennen (keine Konto-
        /// Zeichenketten, keine Benutzernamen über die Variablennamen hinaus).
        public static string Pfadtext(string pfad)
        {
            if (string.IsNullOrEmpty(pfad)) return "";
            // The first matching base wins, so the AppData folders, which normally lie inside the
            // profile, are listed before UserProfile to get the more specific placeholder.
            string[][] basen =
            {
                new string[] { Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "%LOCALAPPDATA%" },
                new string[] { Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "%APPDATA%" },
                new string[] { Environment.GetFolderPath(
                    Environment.SpecialFolder.UserProfile), "%USERPROFILE%" }
            };
            // An empty base is skipped because every path starts with the empty string; for
            // example, with LocalApplicationData "C:\U\AppData\Local", "C:\U\AppData\Local\x.exe"
            // becomes "%LOCALAPPDATA%\x.exe".
            foreach (string[] basis in basen)
                if (basis[0].Length > 0 &&
                    pfad.StartsWith(basis[0], StringComparison.OrdinalIgnoreCase))
                    return basis[1] + pfad.Substring(basis[0].Length);
            return pfad;
        }

        /// Einheitliche Kontoart fürs Protokoll.
        public static string Kontoart()
        {
            try
            {
                using (WindowsIdentity b = WindowsIdentity.GetCurrent())
                {
                    // SYSTEM is tested first, and the local and network service SIDs come next, so
                    // those accounts never fall through to the interactivity check.
                    if (b.IsSystem) return "SYSTEM";
                    if (b.User != null)
                    {
                        if (b.User.IsWellKnown(WellKnownSidType.LocalServiceSid) ||
                            b.User.IsWellKnown(WellKnownSidType.NetworkServiceSid))
                            return "Dienstkonto";
                    }
                }
                // A non-interactive process is also reported as a service account, even when its
                // SID belongs to an ordinary user.
                if (!Environment.UserInteractive) return "Dienstkonto";
            }
            catch { }
            // Also reached when any identity call throws.
            return "Benutzer";
        }

        /// Alles sammeln. Geliefert wird [Kennung, Wert]-Paare in Reihenfolge.
        /// Die Kennungen bleiben unübersetzt (Protokoll, Vergleich).
        public static List<string[]> Sammle()
        {
            return Sammle("");
        }

        /// <summary>
        /// The caller passes the signature text in; an empty value shows a translated placeholder.
        /// The order of the Add calls is the order of the output lines.
        /// </summary>
        public static List<string[]> Sammle(string signatur)
        {
            List<string[]> werte = new List<string[]>();
            string exe = "";
            // If this fails, exe stays empty, so Dateiversion adds nothing and the Programm line
            // is empty.
            try { exe = Application.ExecutablePath; }
            catch { }

            werte.Add(new string[] { "Version",
                Fenster.Versionstext().Replace("Version ", "") + Dateiversion(exe) });
            werte.Add(new string[] { "Programm", Pfadtext(exe) });
            werte.Add(new string[] { "Signatur",
                string.IsNullOrEmpty(signatur) ? Sprache.T("Wird ermittelt…") : signatur });
            werte.Add(new string[] { "Windows", Windows() });
            bool vonRichtlinie;
            // The language line shows the code actually in effect (Sprache.Code); the stored
            // setting only decides the source label.
            string sprache = Netz.Text("Sprache", out vonRichtlinie);
            werte.Add(new string[] { "Sprache",
                Sprache.Code + " (" + Quelle(sprache, vonRichtlinie) + ")" });
            // vonRichtlinie is reused, and this call overwrites it before Quelle reads it for the
            // theme.
            string thema = Netz.Text("Farbschema", out vonRichtlinie);
            werte.Add(new string[] { "Farbschema",
                (ZenlaLia.Thema.Dunkel ? "dunkel" : "hell")
                + " (" + Quelle(thema, vonRichtlinie) + ")" });
            werte.Add(new string[] { "UpdatePruefung",
                (Netz.Erlaubt("UpdatePruefung") ? "1" : "0")
                + " (" + Netz.Ebene("UpdatePruefung") + ")" });
            werte.Add(new string[] { "Weblinks",
                (Netz.Erlaubt("Weblinks") ? "1" : "0")
                + " (" + Netz.Ebene("Weblinks") + ")" });
            werte.Add(new string[] { "Kontextmenue", Kontextmenue() });
            // Kontoangaben bleiben draußen (keine Konto-Zeichenketten fürs
            // Protokoll); nur die Kontoart wird angegeben.
            werte.Add(new string[] { "Paket", Paket() });
            string lizenznehmer = Netz.Lizenznehmer();
            werte.Add(new string[] { "Lizenznehmer",
                lizenznehmer.Length > 0 ? lizenznehmer : "(keiner)" });
            werte.Add(new string[] { "Updatesuche", Updatesuche() });
            werte.Add(new string[] { "Konto", Kontoart() });
            return werte;
        }

        /// <summary>
        /// Example: not enforced with stored "de" gives "gespeichert"; stored "" or "auto" gives
        /// "Windows"; enforced gives "Richtlinie" whatever the value. wert must not be null, since
        /// Length is read.
        /// </summary>
        private static string Quelle(string wert, bool fest)
        {
            if (!fest) return wert.Length > 0 && wert != "auto" ? "gespeichert" : "Windows";
            return "Richtlinie";
        }

        private static string Dateiversion(string exe)
        {
            try
            {
                // An empty path is skipped rather than handed to GetVersionInfo.
                if (exe.Length > 0)
                {
                    string v = FileVersionInfo.GetVersionInfo(exe).FileVersion;
                    if (!string.IsNullOrEmpty(v))
                        return " (Dateiversion " + v.Trim() + ")";
                }
            }
            catch { }
            return "";
        }

        /// Windows-Produktname samt Build (UBR).
        private static string Windows()
        {
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                {
                    // A missing CurrentVersion key falls back to the .NET OS version string.
                    if (k == null) return Environment.OSVersion.VersionString;
                    string produkt = k.GetValue("ProductName") as string ?? "Windows";
                    // The major number and UBR are stored as numbers, so they are converted with
                    // the invariant culture; without a major number, the version starts with the
                    // build alone.
                    string major = Convert.ToString(
                        k.GetValue("CurrentMajorVersionNumber") ?? "",
                        CultureInfo.InvariantCulture);
                    string build = (k.GetValue("CurrentBuild") as string ?? "");
                    string ubr = Convert.ToString(
                        k.GetValue("UBR") ?? "", CultureInfo.InvariantCulture);
                    string anzeige = k.GetValue("DisplayVersion") as string ?? "";
                    // Example: major 10, build "22631" and UBR 3447 give "10.0.22631.3447".
                    string version = (major.Length > 0 ? major + ".0." : "") + build
                        + (ubr.Length > 0 ? "." + ubr : "");
                    int zahl;
                    // On builds 22000 and above, the registry ProductName still says Windows 10,
                    // so the name is corrected; a non-numeric build leaves it unchanged.
                    if (int.TryParse(build, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out zahl) && zahl >= 22000)
                        produkt = produkt.Replace("Windows 10", "Windows 11");
                    return produkt + " " + version
                        + (anzeige.Length > 0 ? " (" + anzeige + ")" : "");
                }
            }
            catch
            {
                return Environment.OSVersion.VersionString;
            }
        }

        /// Ist der Kontextmenüeintrag installiert? (Zielpfad wenn ja)
        private static string Kontextmenue()
        {
            // Labels are index-aligned with wurzeln, so both arrays must stay in the same order.
            string[] zweige = { "HKLM", "HKCU" };
            RegistryKey[] wurzeln = { Registry.LocalMachine,
                Registry.CurrentUser };
            StringBuilder treffer = new StringBuilder();
            for (int i = 0; i < wurzeln.Length; i++)
            {
                // The try is per hive: an exception stops scanning that hive, keeps matches
                // already appended, and still scans the next hive.
                try
                {
                    using (RegistryKey k = wurzeln[i].OpenSubKey(
                        "Software\\Classes\\*\\shell"))
                    {
                        if (k == null) continue;
                        // Every verb under the file shell key is checked; a verb counts only if
                        // its default command contains "File-TorraVo", and all matches from HKLM
                        // and HKCU are joined with " · ".
                        foreach (string name in k.GetSubKeyNames())
                        {
                            using (RegistryKey befehl = k.OpenSubKey(
                                name + "\\command"))
                            {
                                // GetValue(null) reads the key's default value; a missing command
                                // key or a non-string value is skipped.
                                string cmd = befehl == null ? null
                                    : befehl.GetValue(null) as string;
                                if (cmd == null ||
                                    cmd.IndexOf("File-TorraVo",
                                        StringComparison.OrdinalIgnoreCase) < 0)
                                    continue;
                                if (treffer.Length > 0)
                                    treffer.Append(" · ");
                                // Example entry: "HKCU open -> %LOCALAPPDATA%\x.exe "%1"", with
                                // the command path shortened by Pfadtext.
                                treffer.Append(zweige[i]).Append(' ')
                                    .Append(name).Append(" -> ")
                                    .Append(Pfadtext(cmd.Trim()));
                            }
                        }
                    }
                }
                catch { }
            }
            return treffer.Length > 0 ? treffer.ToString() : "nicht eingetragen";
        }

        /// Gefundener msi-Eintrag.
        private static string Paket()
        {
            try
            {
                // The 64-bit view is opened explicitly, so a 32-bit process reads the same
                // Uninstall key instead of the redirected one.
                using (RegistryKey wurzel = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey u = wurzel.OpenSubKey(
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall"))
                {
                    if (u == null) return "nicht installiert (EXE ohne Paket)";
                    foreach (string name in u.GetSubKeyNames())
                    {
                        using (RegistryKey k = u.OpenSubKey(name))
                        {
                            if (k == null) continue;
                            string pname = k.GetValue("DisplayName") as string;
                            string publisher = k.GetValue("Publisher") as string;
                            // Display name and publisher must match exactly and case-sensitively;
                            // the first matching subkey ends the search.
                            if (pname == "File-TorraVo"
                                && publisher == "IxreTor GmbH")
                            {
                                // Reports the uninstall subkey name, which for MSI installs is the
                                // product code, followed by the stored display version.
                                return name + " "
                                    + (k.GetValue("DisplayVersion") as string
                                       ?? "")
                                    + " · UpgradeCode " + UPGRADECODE;
                            }
                        }
                    }
                }
            }
            catch { }
            // Reached when no entry matches and also after any registry exception, so both cases
            // read as "not installed".
            return "nicht installiert (EXE ohne Paket)";
        }

        /// Letzte Prüfung (Datum Ergebnis [Stand]) – nur aus dem Zustand, ohne
        /// neuen Durchgang.
        private static string Updatesuche()
        {
            // Only stored state is read; no update check runs here.
            DateTime zeit = Netz.GeprueftZeit();
            string erg = Netz.Ergebnis();
            string stand = "";
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(
                    Netz.Schluessel))
                    if (k != null)
                        stand = k.GetValue("UpdateVersion") as string ?? "";
            }
            catch { }
            // "noch nie" appears only when both time and result are absent; otherwise a missing
            // part shows as "?", and the time uses the invariant format yyyy-MM-dd HH:mm.
            if (zeit == DateTime.MinValue && erg.Length == 0) return "noch nie";
            return (zeit == DateTime.MinValue ? "?"
                    : zeit.ToString("yyyy-MM-dd HH:mm",
                          CultureInfo.InvariantCulture))
                + " · " + (erg.Length > 0 ? erg : "?")
                + (stand.Length > 0 ? " · bekannt " + stand : "");
        }
    }
}
