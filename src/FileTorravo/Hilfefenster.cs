/*
 * Builds and runs a help-and-feedback dialog. The constructor lays out labels, links and buttons
 * by advancing a running vertical offset, then fills every text through Beschrifte and the update
 * status through ZeigeStand. One WinForms timer ticks every second and serves three jobs: ending a
 * manual update check after 15 seconds, clearing the copy confirmation after 5 seconds, and moving
 * the signature result from a background thread onto the UI thread. The timer stops as soon as
 * none of these jobs is pending. In test mode (Pruefmodus) the status comes from a fixed table
 * indexed by Stand instead of from Netz, and the support and check buttons are disabled.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ZenlaLia;
using Timer = System.Windows.Forms.Timer;

namespace FileTorravo;

internal class Hilfefenster : Dialogfenster
{
    private readonly Fenster fenster;
    private readonly Aufruf aufruf;
    private readonly Zeile titel, version, lizenz, supportEinzel, standEinzel, recht;
    private readonly Verweis registrieren, hilfe, feedback, download, www;
    private readonly Firmenlogo logo;
    private readonly Knopf support, pruefen, zu;
    private readonly Hinweis stand;
    private readonly Label linie;
    private readonly Timer takt = new();
    private readonly string lizenznehmer;
    private string signatur = "";
    /// <summary>
    /// Written once by the signature thread, then read and cleared on the UI thread in Takt or
    /// Kopiere; null means no new result is waiting.
    /// </summary>
    private volatile string? signaturNeu;
    /// <summary>
    /// True from Pruefen until the next ZeigeStand call, which resets it; while it is true,
    /// Beschrifte leaves the "checking" text alone.
    /// </summary>
    private bool wartet;
    /// <summary>
    /// bis is the deadline of a manual check; kopiertBis is when the copy confirmation expires,
    /// with MinValue meaning no confirmation is shown.
    /// </summary>
    private DateTime bis, kopiertBis;

    public Hilfefenster(Fenster f, Aufruf a) : base(Titel(Sprache.T("Hilfe & Feedback")), 460)
    {
        fenster = f;
        aufruf = a;
        // In test mode with Stand 7, the caller's licensee is used, or a fixed sample name if that
        // is empty; otherwise Netz supplies it. An empty result counts as unregistered.
        lizenznehmer = a.Pruefmodus && a.Stand == 7 ? a.Lizenznehmer.Length > 0 ? a.Lizenznehmer : "Contoso GmbH" : Netz.Lizenznehmer();
        bool registriert = lizenznehmer.Length > 0;
        // y is the top of the next row; the licence block is 62 high when registered, because the
        // register link is then hidden, and 80 otherwise.
        double y = 16, hoeheSeite = registriert ? 62 : 80;

        logo = new Firmenlogo();
        double w = Firmenlogo.HOEHE * logo.Seitenverhaeltnis;
        Bau.Platz(logo, B - 20 - w, y + 1, w, Firmenlogo.HOEHE);
        Controls.Add(logo);
        // Text column width: 20 margin on each side, the logo width and a 12 gap; for example,
        // B=460 and w=100 give 308.
        double andereBreite = B - 40 - w - 12;

        titel = Beschriftung("File-TorraVo", "text", 15, true, 20, y, andereBreite, 22);
        version = Beschriftung("", "schwach", 11.5, false, 20, y + 22, andereBreite, 18);
        lizenz = Beschriftung("", "leise", 11.5, false, 20, y + 42, B - 40, 18);
        registrieren = Link("", 11.5, 20, y + 60, B - 40, 18);
        registrieren.Visible = !registriert;
        registrieren.Click += (_, _) => Netz.Oeffne(Netz.Produktseite("registrierung") + "#registrierung");
        y += hoeheSeite + 8;

        hilfe = Link("", 12.5, 20, y, B - 40, 22);
        hilfe.Click += (_, _) => Netz.Oeffne(Netz.Hilfe("hilfe"));
        feedback = Link("", 12.5, 20, y + 22, B - 40, 22);
        feedback.Click += (_, _) => Netz.Oeffne(Netz.Hilfe("feedback"));
        y += 52;

        support = Bau.NeuKnopf("", "normal", "kopie");
        support.Font = Thema.Schriftart(12.5f, false, false);
        Bau.Platz(support, 20, y, 170, 32);
        Controls.Add(support);
        support.Click += (_, _) => Kopiere();
        supportEinzel = Beschriftung("", "leise", 11.5, false, 202, y + 7, B - 40 - 170 - 12, 18);
        y += 44;

        linie = new Label { AutoSize = false, Text = "" };
        Bau.Platz(linie, 20, y, B - 40, 1);
        Controls.Add(linie);
        y += 13;

        stand = new Hinweis { Leiste = false, Stark = true, Ansagen = true };
        stand.Font = Thema.Schriftart(12.5f, false, false);
        double hinweisBreite = B - 40.0 - 130 - 12;
        Bau.Platz(stand, 20, y, hinweisBreite, 22);
        Controls.Add(stand);
        standEinzel = Beschriftung("", "leise", 11.5, false, 20, y + 22, hinweisBreite, 18);
        download = Link("", 11.5, 20, y + 40, hinweisBreite, 18);
        download.Visible = false;
        download.Click += (_, _) => Netz.Oeffne(Netz.Produktseite("update"));

        pruefen = Bau.NeuKnopf("", "normal", "");
        pruefen.Font = Thema.Schriftart(12.5f, false, false);
        Bau.Platz(pruefen, B - 20 - 130, y + 5, 130, 32);
        Controls.Add(pruefen);
        pruefen.Click += (_, _) => Pruefen();
        y += 68;

        recht = Beschriftung("", "leise", 11.5, false, 20, y, B - 40, 18);
        y += 38;

        www = Bau.NeuVerweis("www.ixretor.de", "akzent", 12.5);
        // The measured width is divided by Thema.Faktor to convert it back into layout units, plus
        // 6 of slack; the link sits in the footer at a fixed y of 21, not at the running y.
        double breiteWww = Thema.Breite("www.ixretor.de", www.Font) / Thema.Faktor + 6;
        Bau.Platz(www, 20, 21, breiteWww, 22);
        fuss.Controls.Add(www);
        www.Click += (_, _) => Netz.Oeffne(Netz.Startseite());
        zu = Fussknopf("", "normal", "", 0, 110, (_, _) => Close());

        takt.Interval = 1000;
        takt.Tick += (_, _) => Takt();
        Beschrifte();
        ZeigeStand();
        // y now holds the bottom of the last row.
        Fertig(y, zu);
        linie.BackColor = Thema.Trenner;

        if (a.Pruefmodus)
        {
            support.Enabled = false;
            pruefen.Enabled = false;
            // No signature thread is started in test mode, so support info carries this
            // placeholder instead.
            signatur = "(Prüfmodus)";
        }
        else
        {
            StarteSignatur();
        }
    }

    private Zeile Beschriftung(string text, string rolle, double px, bool fett,
        double x, double y, double b, double h)
    {
        Zeile z = Bau.NeuText(text, rolle, px, fett);
        Bau.Platz(z, x, y, b, h);
        Controls.Add(z);
        return z;
    }

    private Verweis Link(string text, double px, double x, double y, double b, double h)
    {
        Verweis v = Bau.NeuVerweis(text, "akzent", px);
        Bau.Platz(v, x, y, b, h);
        Controls.Add(v);
        return v;
    }

    /// <summary>
    /// Re-applies every translated text; it can be re-run at any time because it only overwrites
    /// texts and visibility.
    /// </summary>
    public void Beschrifte()
    {
        bool web = Netz.Erlaubt("Weblinks");
        Text = Titel(Sprache.T("Hilfe & Feedback"));
        version.Text = Fenster.Versionstext();
        lizenz.Text = Lizenzzeile(lizenznehmer);
        AccessibleName = "File-TorraVo, " + version.Text + ", " + lizenz.Text;
        Verweis(registrieren, Sprache.T("Registrieren auf www.ixretor.de"), web);
        Verweis(hilfe, Sprache.T("Hilfe und Anleitung auf www.ixretor.de"), web);
        Verweis(feedback, Sprache.T("Feedback geben"), web);
        Verweis(download, Sprache.T("Download auf www.ixretor.de"), web);
        Verweis(www, "www.ixretor.de", web);
        support.Text = Sprache.T("Support-Info kopieren");
        // Keeps a "Kopiert" confirmation visible until Takt clears it.
        if (kopiertBis == DateTime.MinValue)
        {
            supportEinzel.Text = Sprache.T("Version, Windows, Installationsort");
        }
        pruefen.Text = Sprache.T("Jetzt prüfen");
        recht.Text = Fenster.Copyrighttext().Replace(" - ", "–");
        zu.Text = Sprache.T("Schließen");
        // kein ZeigeStand(), solange eine Prüfung läuft, damit 'Wird geprüft' nicht verschwindet.
        if (!wartet)
        {
            ZeigeStand();
        }
    }

    private static void Verweis(Verweis v, string text, bool links)
    {
        v.Aktiv = links;
        // When web links are not allowed, the link is deactivated and the site address is appended
        // in parentheses, unless the text already contains it, so the reader still learns where to
        // go.
        v.Text = links || text.Contains("www.ixretor.de")
            ? text : text + " (www.ixretor.de)";
    }

    /// <summary>
    /// A null or empty licensee yields the free-use line instead of the "registered for" line.
    /// </summary>
    public static string Lizenzzeile(string lizenznehmer)
    {
        if (!string.IsNullOrEmpty(lizenznehmer))
        {
            return Sprache.T("Registriert für: {0}", new object[] { lizenznehmer });
        }
        return Sprache.T("Privat kostenlos · Unternehmen und Behörden registrieren sich");
    }

    public override void Umfaerben()
    {
        base.Umfaerben();
        linie.BackColor = Thema.Trenner;
        logo.Invalidate();
    }

    /// <summary>Die Zeile unter dem Hinweis, also wann zuletzt geprüft wurde oder warum die Suche steht.</summary>
    public void ZeigeStand()
    {
        string ergebnis = Netz.Ergebnis();
        string bekannt = "";
        // A newer known version for the running assembly overrides the stored result; a stored
        // "neuer" without such a version is downgraded to "aktuell".
        Netz.Stand aktuell = Netz.Bekannt(typeof(Fenster).Assembly.GetName().Version);
        if (aktuell is not null)
        {
            ergebnis = "neuer";
            bekannt = aktuell.Version;
        }
        else if (ergebnis == "neuer")
        {
            ergebnis = "aktuell";
        }
        // The test table is indexed 1 to 7. Stand 5 disables the search, and Stands 2, 3, 4 and 7
        // stamp the current time as the last check.
        if (aufruf.Pruefmodus && aufruf.Stand > 0)
        {
            string[] gestellt = ["", "neuer", "aktuell", "unerreichbar", "proxy", "", "", "aktuell"];
            ergebnis = gestellt[aufruf.Stand];
            bekannt = "46.11.9";
        }
        string einzelheit;
        bool erlaubt = aufruf.Pruefmodus && aufruf.Stand > 0 ? aufruf.Stand != 5
            : Netz.Erlaubt("UpdatePruefung");
        // Set only outside test mode, when the setting is fixed; a disabled search then shows the
        // administrator variant of the text.
        bool gesperrt = !(aufruf.Pruefmodus && aufruf.Stand > 0) && Netz.Festgelegt("UpdatePruefung");
        DateTime geprueft = aufruf.Pruefmodus && aufruf.Stand > 0
            ? (aufruf.Stand is 2 or 3 or 4 or 7 ? DateTime.Now : DateTime.MinValue) : Netz.GeprueftZeit();
        // Clearing wartet here ends any pending manual check display, and the next tick can then
        // stop the timer.
        wartet = false;
        string text = Standtext(ergebnis, bekannt, geprueft, erlaubt, out einzelheit);
        if (!erlaubt && gesperrt)
        {
            text = Sprache.T("Suche ausgeschaltet – vom Administrator");
        }
        stand.Zeige(ergebnis == "neuer" && erlaubt ? 1 : 0, text);
        stand.AccessibleName = text;
        standEinzel.Text = einzelheit;
        download.Visible = ergebnis == "neuer" && erlaubt;
        pruefen.Enabled = erlaubt && !aufruf.Pruefmodus;
        pruefen.AccessibleDescription = erlaubt ? "" : text;
    }

    /// <summary>
    /// einzelheit first holds the last-check time, or "" when zeit is MinValue. A disabled search
    /// returns early and keeps it. "proxy" prefixes it: a check today at 14:05 gives "Der Proxy
    /// verlangt eine Anmeldung · Zuletzt geprüft heute, 14:05". An empty or null result clears it,
    /// and any unknown result counts as unreachable.
    /// </summary>
    public static string Standtext(string ergebnis, string version, DateTime zeit, bool erlaubt, out string einzelheit)
    {
        einzelheit = zeit == DateTime.MinValue
            ? "" : Sprache.T("Zuletzt geprüft {0}", new object[] { Zeitwort(zeit) });
        if (!erlaubt)
        {
            return Sprache.T("Suche ausgeschaltet");
        }
        switch (ergebnis ?? "")
        {
            case "neuer":
                return Sprache.T("Neue Version {0} verfügbar", new object[] { version });
            case "aktuell":
                return Sprache.T("Keine neuere Version");
            case "proxy":
                einzelheit = Sprache.T("Der Proxy verlangt eine Anmeldung")
                    + (einzelheit.Length > 0 ? " · " + einzelheit : "");
                return Sprache.T("Updateserver nicht erreichbar");
            case "":
                einzelheit = "";
                return Sprache.T("Noch nicht geprüft");
            default:
                return Sprache.T("Updateserver nicht erreichbar");
        }
    }

    /// <summary>
    /// Today and yesterday show only the short time ("t"); older dates use the general date and
    /// time pattern ("g") of Sprache.Zahlen.
    /// </summary>
    private static string Zeitwort(DateTime z)
    {
        if (z.Date == DateTime.Today)
        {
            return Sprache.T("heute, {0}", new object[] { z.ToString("t", Sprache.Zahlen) });
        }
        if (z.Date == DateTime.Today.AddDays(-1))
        {
            return Sprache.T("gestern, {0}", new object[] { z.ToString("t", Sprache.Zahlen) });
        }
        return Sprache.T("am {0}", new object[] { z.ToString("g", Sprache.Zahlen) });
    }

    /// <summary>
    /// Does nothing unless fenster.SucheJetzt returns true. Otherwise it shows the checking state
    /// and lets Takt call ZeigeStand once the 15-second deadline has passed.
    /// </summary>
    private void Pruefen()
    {
        if (!fenster.SucheJetzt())
        {
            return;
        }
        wartet = true;
        bis = DateTime.Now.AddSeconds(15);
        pruefen.Enabled = false;
        stand.Zeige(1, Sprache.T("Wird geprüft…"));
        standEinzel.Text = "";
        download.Visible = false;
        takt.Start();
    }

    /// <summary>
    /// Each branch handles one pending job. The stop test runs after the hand-off, so a result that
    /// has just been picked up lets the timer stop on the same tick.
    /// </summary>
    private void Takt()
    {
        if (wartet && DateTime.Now > bis)
        {
            ZeigeStand();
        }
        if (kopiertBis != DateTime.MinValue && DateTime.Now > kopiertBis)
        {
            kopiertBis = DateTime.MinValue;
            supportEinzel.Text = Sprache.T("Version, Windows, Installationsort");
        }
        if (signaturNeu is not null)
        {
            signatur = signaturNeu;
            signaturNeu = null;
        }
        if (!wartet && kopiertBis == DateTime.MinValue && signaturNeu is null)
        {
            takt.Stop();
        }
    }

    /// <summary>
    /// Prüft die Signatur der laufenden Anwendung im Hintergrund.
    /// </summary>
    private void StarteSignatur()
    {
        // A background thread does not keep the process alive. Its result is the error text if
        // there is one, otherwise the status plus the signer when known; any exception becomes
        // "nicht ermittelt" with the exception type name.
        new Thread(() =>
        {
            string ergebnis;
            try
            {
                // Prüft wie der Hauptlauf höchstens KATALOG_GRENZE (512 MiB) der Programmdatei.
                Vertrauen v = Pruefer.Pruefe(Application.ExecutablePath, Fenster.KATALOG_GRENZE, null);
                ergebnis = v.Fehler.Length > 0 ? v.Fehler
                    : v.Status + (v.Signierer.Length > 0 ? " · " + v.Signierer : "");
            }
            catch (Exception e)
            {
                ergebnis = "nicht ermittelt: " + e.GetType().Name;
            }
            signaturNeu = ergebnis;
        })
        {
            IsBackground = true,
            Name = "Supportinfo-Signatur",
        }.Start();
        // Started so that Takt picks up signaturNeu on the UI thread.
        takt.Start();
    }

    /// <summary>
    /// Takes any pending signature first so the copy includes it without waiting for a tick. If the
    /// thread has not finished, the signature is still the empty initial value.
    /// </summary>
    private void Kopiere()
    {
        if (signaturNeu is not null)
        {
            signatur = signaturNeu;
            signaturNeu = null;
        }
        string text = Supportinfo.Text(Supportinfo.Sammle(signatur));
        bool frei;
        try
        {
            // Clipboard.SetText throws when another process holds the clipboard; the catch turns
            // that into the "belegt" message instead of an error.
            Clipboard.SetText(text);
            frei = true;
        }
        catch
        {
            frei = false;
        }
        supportEinzel.Text = Sprache.T(frei ? "Kopiert" : "Zwischenablage ist belegt · nicht kopiert.");
        supportEinzel.AccessibleName = supportEinzel.Text;
        // Takt restores the default line once these 5 seconds have passed.
        kopiertBis = DateTime.Now.AddSeconds(5);
        takt.Start();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Stops the timer so no tick touches controls of the closed form.
        takt.Stop();
        base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The timer is created by this form and is disposed only on the managed path.
            takt.Dispose();
        }
        base.Dispose(disposing);
    }
}
