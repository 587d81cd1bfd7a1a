/*
 * Computes several hash values of one file on a background thread, reading the file only once and
 * feeding each block to all requested algorithms. A caller calls Start once, polls Gesamt, Gelesen
 * and Zustand for progress, and may call Abbrechen at any time. Once Zustand is 2, the hex results
 * are in Ergebnis, and reasons for missing values are in Hinweis. After reading, it checks whether
 * the file changed, either through a Dateistand snapshot from the caller or by comparing size and
 * write time from FileInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace FileTorravo {

    // berechnet die Pruefsummen einer Datei. Die Datei wird nur einmal gelesen, beliebig viele
    // Verfahren rechnen mit.
    public class HashLauf {

        /// <summary>
        /// 4 MiB, used both as the FileStream buffer and as the block size handed to every
        /// algorithm per read.
        /// </summary>
        private const int PUFFER = 4 * 1024 * 1024;
        private const string FIPS = "nicht verfügbar (FIPS-Richtlinie)";

        private readonly string pfad;
        private readonly string[] verfahren;
        private readonly string[] ergebnis;
        private readonly string[] hinweis;
        private long gesamt;
        private long gelesen;
        private volatile int zustand;   // 0 bereit, 1 laeuft, 2 fertig, 3 abgebrochen, 4 Fehler
        private volatile string fehler = "";
        private volatile bool abbruch;
        private volatile bool veraendert;
        private double sekunden;
        private long endlaenge;
        private bool geloescht;
        private bool umgeleitet;
        /// <summary>
        /// Stays 0 until Start or Abbrechen claims it with CompareExchange, so the run starts at
        /// most once.
        /// </summary>
        private int gestartet;
        // Schnappschuss, den der Aufrufer schon in Hand hat. Ohne ihn wird die Datei selbst aufgemacht
        private readonly Dateistand stand;

        public HashLauf(string pfad, string[] verfahren) : this(pfad, verfahren, null) {
        }

        public HashLauf(string pfad, string[] verfahren, Dateistand stand) {
            if (pfad == null) throw new ArgumentNullException("pfad");
            if (verfahren == null) throw new ArgumentNullException("verfahren");
            // Long paths get the extended prefix here, and the algorithm list is cloned so that
            // later changes to the caller's array do not reach the run.
            this.pfad = Pfade.Zugriff(pfad);
            this.stand = stand;
            this.verfahren = (string[])verfahren.Clone();
            this.ergebnis = new string[this.verfahren.Length];
            this.hinweis = new string[this.verfahren.Length];
            // Every hint starts empty, so Hinweis holds no null for an algorithm that ran.
            for (int i = 0; i < hinweis.Length; i++) hinweis[i] = "";
        }

        public long Gesamt { get { return Interlocked.Read(ref gesamt); } }
        public long Gelesen { get { return Interlocked.Read(ref gelesen); } }
        public int Zustand { get { return zustand; } }
        public string Fehler { get { return fehler; } }
        public string[] Verfahren { get { return verfahren; } }

        // in Verfahrensreihenfolge. null, solange nichts errechnet ist; warum ein einzelnes
        // Verfahren nicht laeuft, steht in Hinweis.
        public string[] Ergebnis { get { return zustand == 2 ? ergebnis : null; } }
        public string[] Hinweis { get { return hinweis; } }
        public double Sekunden { get { return sekunden; } }

        // Ist die Datei anders geworden, als sie eingelesen wurde?
        public bool Veraendert { get { return veraendert; } }

        // und nachher wie viele Bytes?
        public long Endlaenge { get { return Interlocked.Read(ref endlaenge); } }

        // ist die Datei beim Rechnen verschwunden?
        public bool Geloescht { get { return geloescht; } }

        // angegeben war der Stand dieser Datei; die Zahlen gehoeren aber zu einer anderen
        public bool Umgeleitet { get { return umgeleitet; } }

        public void Start() {
            // A second Start, or a Start after Abbrechen, finds the flag already set and returns
            // without creating a thread.
            if (Interlocked.CompareExchange(ref gestartet, 1, 0) != 0) return;
            zustand = 1;
            var f = new Thread(Lauf);
            f.IsBackground = true;
            f.Start();
        }

        public void Abbrechen() {
            // ist noch nicht gestartet, kommt der Lauf gar nicht erst. ein schon laufender Lauf
            // setzt den Zustand selbst beim Abbruchpunkt
            if (Interlocked.CompareExchange(ref gestartet, 1, 0) == 0) zustand = 3;
            // The read loop checks this after each block, so a running run stops within one
            // buffer.
            abbruch = true;
        }

        private static HashAlgorithm Neu(string name) {
            // Names are matched exactly and case-sensitively; any other name yields null, which
            // Lauf reports as an unknown algorithm.
            switch (name) {
            // MD5 dient nur als Pruefsumme
            case "MD5": return MD5.Create();
            case "SHA1": return new SHA1Cng();
            case "SHA256": return new SHA256Cng();
            case "SHA384": return new SHA384Cng();
            case "SHA512": return new SHA512Cng();
            default: return null;
            }
        }

        private void Lauf() {
            var uhr = Stopwatch.StartNew();
            var algos = new HashAlgorithm[verfahren.Length];
            FileStream fs = null;
            try {
                for (int i = 0; i < algos.Length; i++) {
                    try {
                        // A failing constructor only marks its own slot and the other algorithms
                        // still run; the hint names the FIPS policy when that policy is active.
                        algos[i] = Neu(verfahren[i]);
                        if (algos[i] == null) hinweis[i] = "unbekanntes Verfahren";
                    } catch (Exception exAlg) {
                        hinweis[i] = CryptoConfig.AllowOnlyFipsAlgorithms ? FIPS : Fehlertext.Zu(exAlg);
                    }
                }
                if (abbruch) { zustand = 3; return; }

                FileInfo info = null;
                DateTime stempel = DateTime.MinValue;
                long laenge;
                // ein angegebener Schnappschuss ist der Stand, den der Aufrufer schon gelesen hat
                if (stand != null) {
                    fs = new FileStream(stand.Neu(true), FileAccess.Read, PUFFER, false);
                    laenge = stand.Laenge;
                } else {
                    info = new FileInfo(pfad);
                    laenge = info.Length;
                    stempel = info.LastWriteTimeUtc;
                    // Sharing read, write and delete lets other programs keep working on the file
                    // during the read, which is why the change check follows.
                    fs = new FileStream(pfad, FileMode.Open, FileAccess.Read,
                        FileShare.ReadWrite | FileShare.Delete, PUFFER, FileOptions.SequentialScan);
                }
                Interlocked.Exchange(ref gesamt, laenge);

                var puffer = new byte[PUFFER];
                int n;
                while (!abbruch && (n = fs.Read(puffer, 0, puffer.Length)) > 0) {
                    // Parallel.For returns only after every algorithm has consumed the block, so
                    // the next Read can refill the buffer; each algorithm object is used by one
                    // iteration only.
                    int blockLaenge = n;
                    // mehrere Verfahren rechnen parallel, der Datenträger wird trotzdem nur einmal gelesen
                    Parallel.For(0, algos.Length, i => {
                        if (algos[i] != null) algos[i].TransformBlock(puffer, 0, blockLaenge, null, 0);
                    });
                    Interlocked.Add(ref gelesen, n);
                }
                fs.Dispose();
                fs = null;

                // On abort no final block is computed, and Ergebnis stays null because Zustand
                // becomes 3.
                if (abbruch) { sekunden = uhr.Elapsed.TotalSeconds; zustand = 3; return; }

                for (int i = 0; i < algos.Length; i++) {
                    if (algos[i] != null) {
                        algos[i].TransformFinalBlock(new byte[0], 0, 0);
                        // Hex in upper case without separators: hash bytes AB 01 become "AB01".
                        ergebnis[i] = BitConverter.ToString(algos[i].Hash).Replace("-", "");
                    }
                }
                long laengeNachher = laenge;
                bool verschwunden = false, geaendert = false;
                if (stand != null) {
                    // When stand.Fest is set, there is no change check; only whether the snapshot
                    // still refers to this path is recorded, so Veraendert stays false and
                    // Endlaenge equals the start length.
                    if (!stand.Fest) {
                        geaendert = stand.Veraendert(out verschwunden, out laengeNachher);
                    } else {
                        umgeleitet = !stand.Derselbe(pfad);
                    }
                } else {
                    info.Refresh();
                    verschwunden = !info.Exists;
                    if (!verschwunden) laengeNachher = info.Length;
                    // Disappearance, a different length or a different last write time each count
                    // as a change.
                    geaendert = verschwunden || laengeNachher != laenge || info.LastWriteTimeUtc != stempel;
                }
                Interlocked.Exchange(ref endlaenge, laengeNachher);
                geloescht = verschwunden;
                veraendert = geaendert;
                sekunden = uhr.Elapsed.TotalSeconds;
                // Zustand is set last, so a reader that sees 2 finds the results and change flags
                // already written.
                zustand = 2;
            } catch (Exception ex) {
                // Any failure while opening or reading ends in state 4 with a German message; the
                // finally block releases the stream and the algorithms in every outcome.
                fehler = Fehlertext.Zu(ex);
                sekunden = uhr.Elapsed.TotalSeconds;
                zustand = 4;
            } finally {
                if (fs != null) fs.Dispose();
                for (int i = 0; i < algos.Length; i++) if (algos[i] != null) algos[i].Dispose();
            }
        }
    }
}
