/*
 * Reads a signer certificate and its chain from raw encoded bytes in two ways. Zertifikatsatz
 * decodes them with X509Certificate2 into plain text fields and display rows. Zertifikatsdialog
 * passes them to the Windows certificate viewer through crypt32 and cryptui. For the viewer, the
 * leaf becomes a certificate context and the chain goes into a Zertifikatspeicher memory store,
 * whose handle is passed as the single additional store to search. Zertifikatsdialog owns the
 * context, the store and the unmanaged handle array, and frees them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace FileTorravo
{
    // Das Signierer-Zertifikat einer Signatur: liest nur gespeicherte Felder,
    // rechnet nichts nach.
    public sealed class Zertifikatsatz
    {
        /// <summary>
        /// Upper bound on the chain names collected in Aus. Further entries are ignored, and empty
        /// or undecodable entries don't count toward it.
        /// </summary>
        public const int KETTE_HOECHSTENS = 16;

        /// <summary>
        /// Invariant culture, so key sizes and dates format the same under every machine locale.
        /// </summary>
        private static readonly System.Globalization.CultureInfo INV = System.Globalization.CultureInfo.InvariantCulture;

        public string SigniererDN = "";
        public string AusstellerDN = "";
        public string Verfahren = "";
        public string Schluessel = "";
        public string Fingerabdruck = "";
        public string Seriennummer = "";
        /// <summary>
        /// Taken from NotBefore and NotAfter, which X509Certificate2 reports in local time.
        /// </summary>
        public DateTime GueltigVon, GueltigBis;
        public string[] Kette = new string[0];
        public string[] Richtlinien = new string[0];
        /// <summary>
        /// Art stays "keine" when the policy step fails; Richtlinientext compares it against "ev"
        /// and "ov".
        /// </summary>
        public string Art = "keine";

        // Rohbytes → Felder: der Herausgeber (Signierer), der Aussteller,
        // Verfahren und Schlüssellänge, die Namen der Kette darüber.
        // Nicht dekodierbare Rohbytes ergeben null.
        public static Zertifikatsatz Aus(byte[] roh, byte[][] kette)
        {
            // Null or empty input returns null without calling the decoder. A leaf that fails to
            // decode falls through to the outer catch and also yields null.
            if (roh == null || roh.Length == 0) return null;
            try
            {
                var s = new Zertifikatsatz();
                using (var blatt = new System.Security.Cryptography.X509Certificates.X509Certificate2(roh))
                {
                    s.SigniererDN = blatt.Subject ?? "";
                    s.AusstellerDN = blatt.Issuer ?? "";
                    s.Fingerabdruck = (blatt.Thumbprint ?? "").ToUpperInvariant();
                    s.Seriennummer = (blatt.SerialNumber ?? "").ToUpperInvariant();
                    s.GueltigVon = blatt.NotBefore;
                    s.GueltigBis = blatt.NotAfter;
                    // The algorithm name falls back from the friendly name to the dotted OID, else
                    // empty. A failure here leaves Verfahren empty but keeps every other field.
                    try { s.Verfahren = blatt.SignatureAlgorithm.FriendlyName ?? blatt.SignatureAlgorithm.Value ?? ""; } catch { }
                    s.Schluessel = Schluesseltext(blatt);
                    try
                    {
                        // The extension is looked up by its OID; when it is absent, null is passed
                        // on. An exception here keeps whatever was assigned so far, by default an
                        // empty array and "keine".
                        var pol = blatt.Extensions["2.5.29.32"];
                        s.Richtlinien = SigLeser.Richtlinien(pol == null ? null : pol.RawData);
                        s.Art = SigLeser.Zertifikatsart(s.Richtlinien);
                    }
                    catch { }
                }
                var namen = new List<string>();
                if (kette != null)
                    foreach (var glied in kette)
                    {
                        if (namen.Count >= KETTE_HOECHSTENS) break;
                        if (glied == null || glied.Length == 0) continue;
                        try
                        {
                            // Only the simple subject name is kept, since false selects the
                            // subject and not the issuer. An entry that fails to decode is
                            // skipped, so Kette can be shorter than the input.
                            using (var c = new System.Security.Cryptography.X509Certificates.X509Certificate2(glied))
                                namen.Add(c.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false) ?? "");
                        }
                        catch { }
                    }
                s.Kette = namen.ToArray();
                return s;
            }
            catch { return null; }
        }

        /// <summary>
        /// Builds text such as "RSA 2048": the key algorithm's friendly name or OID, plus the size
        /// in bits. RSA is tried first, and ECDSA only if RSA gives no size. When neither yields a
        /// key the name stands alone, and any other error gives an empty string.
        /// </summary>
        private static string Schluesseltext(System.Security.Cryptography.X509Certificates.X509Certificate2 c)
        {
            try
            {
                string oid = c.PublicKey.Oid.FriendlyName ?? c.PublicKey.Oid.Value ?? "";
                int bits = 0;
                try { using (var r = System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPublicKey(c)) if (r != null) bits = r.KeySize; } catch { }
                if (bits == 0) try { using (var e = System.Security.Cryptography.X509Certificates.ECDsaCertificateExtensions.GetECDsaPublicKey(c)) if (e != null) bits = e.KeySize; } catch { }
                return bits > 0 ? oid + " " + bits.ToString(INV) : oid;
            }
            catch { return ""; }
        }

        // Die Richtlinie als Text (EV/OV, sonst die OIDs oder „keine").
        public string Richtlinientext()
        {
            // EV takes precedence over OV and over the raw OID list. Otherwise the policy OIDs are
            // joined with ", " (two OIDs give "a, b"), or "keine" is returned when there are none.
            if (Art == "ev") return "EV (2.23.140.1.3)";
            if (Art == "ov") return "OV (2.23.140.1.4.1)";
            return Richtlinien.Length > 0 ? string.Join(", ", Richtlinien) : "keine";
        }

        // Die Zeilen des Reiters: was im Feld steht, nichts Abgeleitetes daneben.
        public List<string[]> Zeilen()
        {
            // Label and value pairs in a fixed order. The chain is joined with " > " in input
            // order. The key text is appended after a middle dot only when it is non-empty, and
            // the start date is formatted as yyyy-MM-dd.
            return new List<string[]>
            {
                new[] { "Herausgeber (DN)", SigniererDN },
                new[] { "Aussteller (DN)", AusstellerDN },
                new[] { "Kette", string.Join(" > ", Kette) },
                new[] { "Verfahren", Verfahren + (Schluessel.Length > 0 ? " · " + Schluessel : "") },
                new[] { "Fingerabdruck (SHA-1)", Fingerabdruck },
                new[] { "Seriennummer", Seriennummer },
                new[] { "Gültig von", GueltigVon.ToString("yyyy-MM-dd", INV) },
                new[] { "Richtlinie", Richtlinientext() }
            };
        }
    }

    // Ein CERT_STORE_PROV_MEMORY-Speicher aus der Kette einer Signatur.
    public sealed class Zertifikatspeicher : IDisposable
    {
        /// <summary>
        /// Values passed to CertOpenStore and CertAddEncodedCertificateToStore. X509_ASN_ENCODING
        /// is also reused by Zertifikatsdialog for CertCreateCertificateContext.
        /// </summary>
        public const int CERT_STORE_PROV_MEMORY = 2;
        public const uint CERT_STORE_CREATE_NEW_FLAG = 0x00002000;
        public const uint CERT_STORE_ADD_NEW = 1;
        public const uint X509_ASN_ENCODING = 1;

        /// <summary>
        /// Limits on the number of certificates added and on the bytes per certificate. Oversized
        /// entries are skipped silently rather than failing the store.
        /// </summary>
        private const int HOECHSTENS = 16;
        private const int GLIED_HOECHSTENS = 0x00004000; // 16 KB je Zertifikat

        /// <summary>
        /// Store handle owned by this object. Zero means the open failed or the store is already
        /// disposed.
        /// </summary>
        private IntPtr handle;

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertOpenStore(IntPtr anbieter, uint kodierung, IntPtr krypto, uint flags, IntPtr para);
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertAddEncodedCertificateToStore(IntPtr speicher, uint kodierung,
            byte[] roh, int laenge, uint art, IntPtr ctx);
        [DllImport("crypt32.dll")]
        private static extern bool CertCloseStore(IntPtr speicher, uint flags);

        public IntPtr Handle { get { return handle; } }
        /// <summary>
        /// Certificates actually accepted by the store; Zertifikatsdialog drops a store whose count
        /// is zero.
        /// </summary>
        public int Anzahl { get; private set; }

        private Zertifikatspeicher() { }

        /// <summary>
        /// Never returns null: if opening fails, Handle is zero and Anzahl is 0. With
        /// CERT_STORE_ADD_NEW, a certificate already in the store makes the add return false and is
        /// not counted. For example, a three-entry chain whose second entry repeats the first gives
        /// Anzahl 2.
        /// </summary>
        public static Zertifikatspeicher Baue(byte[][] kette)
        {
            var s = new Zertifikatspeicher();
            try
            {
                // Memory provider with no encoding and no parameter, so the store exists only in
                // process memory until CertCloseStore.
                s.handle = CertOpenStore((IntPtr)CERT_STORE_PROV_MEMORY, 0, IntPtr.Zero, CERT_STORE_CREATE_NEW_FLAG, IntPtr.Zero);
                if (s.handle == IntPtr.Zero || kette == null) return s;
                foreach (var roh in kette)
                {
                    if (s.Anzahl >= HOECHSTENS) break;
                    if (roh == null || roh.Length == 0 || roh.Length > GLIED_HOECHSTENS) continue;
                    try
                    {
                        if (CertAddEncodedCertificateToStore(s.handle, X509_ASN_ENCODING, roh, roh.Length, CERT_STORE_ADD_NEW, IntPtr.Zero))
                            s.Anzahl++;
                    }
                    catch { }
                }
            }
            catch { }
            return s;
        }

        public void Dispose()
        {
            // The field is cleared before closing, so a second Dispose finds zero and does
            // nothing.
            var h = handle; handle = IntPtr.Zero;
            if (h != IntPtr.Zero) try { CertCloseStore(h, 0); } catch { }
        }
    }

    // Der Windows-Zertifikatsdialog (CryptUIDlgViewCertificate, cryptui.dll):
    // ohne Bearbeiten und ohne Übernahme in einen Speicher; rgszPurposes bleibt
    // null (alle EKUs gezeigt).
    public sealed class Zertifikatsdialog : IDisposable
    {
        public const int CRYPTUI_DISABLE_EDITPROPERTIES = 0x00000004;
        public const int CRYPTUI_DISABLE_ADDTOSTORE = 0x00000010;
        public const int CRYPTUI_DISABLE_HTMLLINK = 0x00010000;
        public const int CRYPTUI_DISABLE_ISSUERSTATEMENT = 0x00020000;
        public const int CRYPTUI_CACHE_ONLY_URL_RETRIEVAL = 0x00040000;

        /// <summary>
        /// Combined flags for a read-only view: no property editing, no add-to-store option, no
        /// links or issuer statement, and URL retrieval from cache only.
        /// </summary>
        public const int FLAGS = CRYPTUI_DISABLE_EDITPROPERTIES | CRYPTUI_DISABLE_ADDTOSTORE | CRYPTUI_DISABLE_HTMLLINK
            | CRYPTUI_DISABLE_ISSUERSTATEMENT | CRYPTUI_CACHE_ONLY_URL_RETRIEVAL;

        /// <summary>
        /// Managed mirror of the native parameter struct. Field order and sizes must match the
        /// native layout, because dwSize comes from Marshal.SizeOf and the struct is passed by
        /// reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPTUI_VIEWCERTIFICATE_STRUCT
        {
            public int dwSize;
            public IntPtr hwndParent;
            public int dwFlags;
            public IntPtr szTitle;
            public IntPtr pCertContext;
            public IntPtr rgszPurposes;
            public int cPurposes;
            public IntPtr pCryptProviderData;
            public int fpCryptProviderDataTrustedUsage;
            public int idxSigner;
            public int idxCert;
            public int fCounterSigner;
            public int idxCounterSigner;
            public int cStores;
            public IntPtr rghStores;
            public int cPropSheetPages;
            public IntPtr rgPropSheetPages;
            public int nStartPage;
        }

        [DllImport("cryptui.dll", SetLastError = true)]
        private static extern bool CryptUIDlgViewCertificate(ref CRYPTUI_VIEWCERTIFICATE_STRUCT info, IntPtr geaendert);
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertCreateCertificateContext(uint kodierung, byte[] roh, int laenge);
        [DllImport("crypt32.dll")]
        private static extern bool CertFreeCertificateContext(IntPtr ctx);

        /// <summary>
        /// ctx and speicherFeld are unmanaged memory owned here. speicherFeld is a one-element
        /// array holding the store handle and is allocated lazily in Aufbau.
        /// </summary>
        private IntPtr ctx;
        private IntPtr speicherFeld;
        private Zertifikatspeicher speicher;
        private readonly IntPtr fenster;
        public bool Geoeffnet { get; private set; }

        /// <summary>
        /// Throws ArgumentException for missing or undecodable leaf bytes, so a constructed dialog
        /// holds a context until Dispose. A chain whose store accepts nothing is disposed at once,
        /// leaving the dialog without an extra store.
        /// </summary>
        public Zertifikatsdialog(byte[] roh, byte[][] kette, IntPtr fenster)
        {
            if (roh == null || roh.Length == 0) throw new ArgumentException("kein Zertifikat");
            ctx = CertCreateCertificateContext(Zertifikatspeicher.X509_ASN_ENCODING, roh, roh.Length);
            if (ctx == IntPtr.Zero) throw new ArgumentException("kein Zertifikat (Rohbytes nicht dekodierbar)");
            this.fenster = fenster;
            if (kette != null && kette.Length > 0)
            {
                speicher = Zertifikatspeicher.Baue(kette);
                if (speicher.Anzahl == 0) { speicher.Dispose(); speicher = null; }
            }
        }

        /// <summary>
        /// Sets only the size, owner window, flags, certificate and, when a store exists, the store
        /// fields; all other fields stay zero. The handle array is allocated on the first call and
        /// reused by later ones.
        /// </summary>
        private CRYPTUI_VIEWCERTIFICATE_STRUCT Aufbau()
        {
            var s = new CRYPTUI_VIEWCERTIFICATE_STRUCT();
            s.dwSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CRYPTUI_VIEWCERTIFICATE_STRUCT));
            s.hwndParent = fenster;
            s.dwFlags = FLAGS;
            s.pCertContext = ctx;
            if (Speicher == 1)
            {
                if (speicherFeld == IntPtr.Zero)
                { speicherFeld = System.Runtime.InteropServices.Marshal.AllocHGlobal(IntPtr.Size);
                    System.Runtime.InteropServices.Marshal.WriteIntPtr(speicherFeld, speicher.Handle); }
                s.cStores = 1; s.rghStores = speicherFeld;
            }
            return s;
        }

        public int Flags { get { return FLAGS; } }
        public IntPtr Fenster { get { return fenster; } }
        public IntPtr Zertifikat { get { return ctx; } }
        /// <summary>
        /// Returns 1 when a live store holds at least one certificate, else 0. Aufbau uses it to
        /// decide whether to pass cStores = 1.
        /// </summary>
        public int Speicher { get { return speicher != null && speicher.Handle != IntPtr.Zero && speicher.Anzahl > 0 ? 1 : 0; } }

        public bool Oeffne(bool pruefmodus)
        {
            // Test mode, or a disposed dialog whose context is zero, returns false without showing
            // anything.
            if (pruefmodus || ctx == IntPtr.Zero) return false;
            var s = Aufbau();
            Geoeffnet = true;
            // Returns the native result. An exception from the call, such as a missing
            // cryptui.dll, yields false.
            try { return CryptUIDlgViewCertificate(ref s, IntPtr.Zero); }
            catch { return false; }
        }

        /// <summary>
        /// Releases the store, then the handle array, then the context. Each is reset to zero, so
        /// repeated calls release nothing twice.
        /// </summary>
        public void Dispose()
        {
            if (speicher != null) { speicher.Dispose(); speicher = null; }
            if (speicherFeld != IntPtr.Zero) { System.Runtime.InteropServices.Marshal.FreeHGlobal(speicherFeld); speicherFeld = IntPtr.Zero; }
            if (ctx != IntPtr.Zero)
            {
                try { CertFreeCertificateContext(ctx); } catch { }
                ctx = IntPtr.Zero;
            }
        }
    }
}
