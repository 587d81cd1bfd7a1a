/*
 * Checks a file's signature through the Windows trust APIs and fills a Vertrauen result. Pruefe
 * first runs WinVerifyTrust on the file. If that reports no embedded signature or an unknown form,
 * the file's hash is looked up in the installed catalogs, unless the file exceeds the size limit,
 * and the file is verified against the first catalog found. A valid result with a certificate
 * chain then gets its revocation state for signing time and for today, taken from the cache only.
 * SperrlageOnline repeats that step with network retrieval. Pruefe reports failures in
 * Vertrauen.Fehler instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace FileTorravo
{
    // Die Vertrauensprüfung, wie Windows sie sieht: WinVerifyTrust (Authenticode, ohne Oberfläche,
    // URLs nur aus dem Zwischenspeicher), ohne eingebettete Signatur die Kataloge, danach die
    // Sperrlage der Kette aus dem Zwischenspeicher.
    internal static class Pruefer
    {
        /// <summary>
        /// HRESULTs compared against the WinVerifyTrust result and the revocation status; Kennung
        /// maps several of them to status names.
        /// </summary>
        private const int TRUST_E_PROVIDER_UNKNOWN = unchecked((int)0x800B0001);
        private const int TRUST_E_SUBJECT_FORM_UNKNOWN = unchecked((int)0x800B0003);
        private const int TRUST_E_NOSIGNATURE = unchecked((int)0x800B0100);
        private const int TRUST_E_EXPLICIT_DISTRUST = unchecked((int)0x800B0111);
        internal const int TRUST_E_BAD_DIGEST = unchecked((int)0x80096010);
        private const int CRYPT_E_BAD_MSG = unchecked((int)0x8009200D);
        private const int NTE_BAD_ALGID = unchecked((int)0x80090008);
        private const int CRYPT_E_REVOKED = unchecked((int)0x80092010);
        private const int CRYPT_E_NO_REVOCATION_CHECK = unchecked((int)0x80092012);

        /// <summary>
        /// Flags for WINTRUST_DATA: no UI, no revocation check inside WinVerifyTrust (Sperrlage
        /// does that separately), a file or catalog subject, and URL retrieval from the cache only.
        /// </summary>
        private const int WTD_UI_NONE = 2, WTD_REVOKE_NONE = 0, WTD_CHOICE_FILE = 1, WTD_CHOICE_CATALOG = 2;
        private const int WTD_STATEACTION_VERIFY = 1, WTD_STATEACTION_CLOSE = 2, WTD_CACHE_ONLY_URL_RETRIEVAL = 0x1000;
        private const int KODIERUNG = 0x10001; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
        private const int CERT_CONTEXT_REVOCATION_TYPE = 1;
        private const int CERT_VERIFY_CACHE_ONLY_BASED_REVOCATION = 2, CERT_VERIFY_REV_ACCUMULATIVE_TIMEOUT_FLAG = 4;
        /// <summary>
        /// Milliseconds allowed for network retrieval in the online pass. With the accumulative
        /// flag, this limits all retrievals of one call together.
        /// </summary>
        private const int NETZ_WARTEZEIT = 12000;

        // WINTRUST_ACTION_GENERIC_VERIFY_V2
        private static readonly Guid AKTION = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Passed by reference to WinVerifyTrust, so the fields keep the native order and widths.
        /// cbStruct is set from Marshal.SizeOf. The verify call writes hWVTStateData back, and the
        /// close call reads it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData, pSIPClientData;
            public int dwUIChoice, fdwRevocationChecks, dwUnionChoice;
            public IntPtr pInfo;
            public int dwStateAction;
            public IntPtr hWVTStateData, pwszURLReference;
            public int dwProvFlags, dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public IntPtr pcwszFilePath, hFile, pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_CATALOG_INFO
        {
            public int cbStruct, dwCatalogVersion;
            public IntPtr pcwszCatalogFilePath, pcwszMemberTag, pcwszMemberFilePath, hMemberFile, pbCalculatedFileHash;
            public int cbCalculatedFileHash;
            public IntPtr pcCatalogContext, hCatAdmin;
        }

        /// <summary>
        /// The fixed 260-character buffer matches the native MAX_PATH array, so Marshal.SizeOf
        /// gives the size the API expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CATALOG_INFO
        {
            public int cbStruct;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string wszCatalogFile;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FILETIME
        {
            public uint Nieder, Hoch;
            /// <summary>
            /// Joins the two 32-bit halves into the count of 100-nanosecond ticks since 1601 and
            /// reads it as UTC.
            /// </summary>
            public DateTime Zeit { get { return DateTime.FromFileTimeUtc((long)Hoch << 32 | Nieder); } }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_SGNR
        {
            public int cbStruct;
            public FILETIME sftVerifyAsOf;
            public int csCertChain;
            public IntPtr pasCertChain;
            public int dwSignerType;
            public IntPtr psSigner;
            public int dwError, csCounterSigners;
            public IntPtr pasCounterSigners, pChainContext;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_CONTEXT
        {
            public int dwCertEncodingType;
            public IntPtr pbCertEncoded;
            public int cbCertEncoded;
            public IntPtr pCertInfo, hCertStore;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_REVOCATION_PARA
        {
            public int cbSize;
            public IntPtr pIssuerCert;
            public int cCertStore;
            public IntPtr rgCertStore, hCrlStore, pftTimeToUse;
            public int dwUrlRetrievalTimeout, fCheckFreshnessTime, dwFreshnessTime;
            public IntPtr pftCurrentTime, pCrlInfo, pftCacheResync, pChainPara;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_REVOCATION_STATUS
        {
            public int cbSize, dwIndex, dwError, dwReason, fHasFreshnessTime, dwFreshnessTime;
        }

        /// <summary>
        /// Lage writes this into crlFeld before each CertVerifyRevocation call and reads it back
        /// afterwards to find the CRL that was used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_REVOCATION_CRL_INFO
        {
            public int cbSize;
            public IntPtr pBaseCrlContext, pDeltaCrlContext, pCrlEntry;
            public int fDeltaCrlEntry;
        }

        // CRL_CONTEXT bis pCrlInfo, CRL_INFO bis NextUpdate, CRL_ENTRY bis RevocationDate
        [StructLayout(LayoutKind.Sequential)]
        private struct CRL_CONTEXT
        {
            public int dwCertEncodingType;
            public IntPtr pbCrlEncoded;
            public int cbCrlEncoded;
            public IntPtr pCrlInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRL_INFO
        {
            public int dwVersion;
            public IntPtr pszObjId;
            public int cbParameter;
            public IntPtr pbParameter;
            public int cbIssuer;
            public IntPtr pbIssuer;
            public FILETIME ThisUpdate, NextUpdate;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRL_ENTRY
        {
            public int cbSerialNumber;
            public IntPtr pbSerialNumber;
            public FILETIME RevocationDate;
        }

        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr fenster, [In] ref Guid aktion, ref WINTRUST_DATA daten);

        [DllImport("wintrust.dll")]
        private static extern IntPtr WTHelperProvDataFromStateData(IntPtr zustand);

        [DllImport("wintrust.dll")]
        private static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr daten, int signierer, bool gegen, int gegenIndex);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern bool CryptCATAdminAcquireContext(out IntPtr verwaltung, IntPtr subsystem, int flags);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern bool CryptCATAdminCalcHashFromFileHandle(IntPtr datei, ref int laenge, byte[] hash, int flags);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern IntPtr CryptCATAdminEnumCatalogFromHash(IntPtr verwaltung, byte[] hash, int laenge, int flags, ref IntPtr vorher);

        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern bool CryptCATCatalogInfoFromContext(IntPtr katalog, ref CATALOG_INFO info, int flags);

        [DllImport("wintrust.dll")]
        private static extern bool CryptCATAdminReleaseCatalogContext(IntPtr verwaltung, IntPtr katalog, int flags);

        [DllImport("wintrust.dll")]
        private static extern bool CryptCATAdminReleaseContext(IntPtr verwaltung, int flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertVerifyRevocation(int kodierung, int art, int anzahl, IntPtr[] kontexte, int flags,
            ref CERT_REVOCATION_PARA para, ref CERT_REVOCATION_STATUS status);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertCreateCertificateContext(int kodierung, byte[] roh, int laenge);

        [DllImport("crypt32.dll")]
        private static extern bool CertFreeCertificateContext(IntPtr kontext);

        [DllImport("crypt32.dll")]
        private static extern bool CertFreeCRLContext(IntPtr sperrliste);

        public static Vertrauen Pruefe(string pfad, long katalogGrenze)
        {
            return Pruefe(pfad, katalogGrenze, null);
        }

        // Mit einem Dateistand wird dessen Pfad geprüft und danach, ob er noch zur gehaltenen Datei
        // führt – wie in SigLeser.
        public static Vertrauen Pruefe(string pfad, long katalogGrenze, Dateistand stand)
        {
            var v = new Vertrauen();
            try
            {
                // The path is prepared by Pfade.Zugriff first; with a Dateistand it is then
                // replaced by the held path.
                pfad = Pfade.Zugriff(pfad);
                long laenge;
                if (stand != null)
                {
                    if (stand.Fehler.Length > 0) { v.Fehler = stand.Fehler; return v; }
                    pfad = stand.Pfad;
                    // This is the length read when the Dateistand was opened, so the catalog limit
                    // applies to the held state.
                    laenge = stand.Laenge;
                }
                else
                {
                    try
                    {
                        // Without a held state, the file is opened briefly only to read its
                        // length, with sharing that allows other writers. An open failure ends the
                        // check with Fehler set.
                        using (var f = new FileStream(pfad, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                            laenge = f.Length;
                    }
                    catch (Exception e) { v.Fehler = Fehlertext.Zu(e); return v; }
                }

                // WINTRUST_FILE_INFO points into unmanaged memory, so the path and the struct are
                // copied to the global heap. Both are freed after Verifiziere, whatever it
                // returns.
                IntPtr name = Marshal.StringToHGlobalUni(pfad);
                IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                try
                {
                    var d = new WINTRUST_FILE_INFO { cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = name };
                    Marshal.StructureToPtr(d, info, false);
                    v.Code = Verifiziere(info, WTD_CHOICE_FILE, v);
                }
                finally { Marshal.FreeHGlobal(info); Marshal.FreeHGlobal(name); }

                // Ohne eingebettete Signatur entscheidet ein Windows-Katalog, sofern die Datei nicht
                // über der Grenze liegt.
                if (v.Code == TRUST_E_NOSIGNATURE || v.Code == TRUST_E_SUBJECT_FORM_UNKNOWN || v.Code == TRUST_E_PROVIDER_UNKNOWN)
                {
                    // For example, a 150,000,000-byte file against a limit of 100,000,000 is not
                    // hashed. It keeps its no-signature code and is marked KatalogUebersprungen.
                    if (laenge > katalogGrenze) v.KatalogUebersprungen = true;
                    else Katalog(pfad, v);
                }
                else v.Art = "eingebettet";
                // Kennung runs after the catalog step. A successful catalog check overwrites
                // v.Code and so yields "Valid". If no catalog is found, the code stays as
                // WinVerifyTrust returned it.
                v.Status = Kennung(v.Code);

                // Kette is set only when the signer's chain was read, so an invalid result or an
                // empty chain skips the revocation check.
                if (v.Status == "Valid" && v.Kette != null)
                {
                    Sperrlage(v, false);
                }
                // Checked last so that a file replaced under its path during the check throws away
                // every result gathered so far.
                if (stand != null && !stand.Derselbe(pfad))
                {
                    v = new Vertrauen();
                    v.Fehler = "Der Pfad führt nicht mehr zur geöffneten Datei";
                }
            }
            catch (Exception e)
            {
                v = new Vertrauen();
                v.Fehler = Fehlertext.Zu(e);
            }
            return v;
        }

        // Die Sperrlage noch einmal, diesmal mit Abruf von Sperrliste und OCSP über das Netz.
        public static void SperrlageOnline(Vertrauen v)
        {
            // Nothing is done unless the cached check found a valid signature with a chain. The
            // online result overwrites both revocation fields and the CRL dates.
            if (v == null || v.Status != "Valid" || v.Kette == null) return;
            Sperrlage(v, true);
            v.SperrOnline = true;
            v.SperrOnlineZeit = DateTime.Now;
        }

        /// <summary>
        /// Maps an HRESULT to a status name. Codes not listed here, such as
        /// TRUST_E_SUBJECT_FORM_UNKNOWN, become "UnknownError".
        /// </summary>
        private static string Kennung(int code)
        {
            switch (code)
            {
                case 0: return "Valid";
                case TRUST_E_NOSIGNATURE: return "NotSigned";
                case TRUST_E_BAD_DIGEST:
                case CRYPT_E_BAD_MSG: return "HashMismatch";
                case TRUST_E_EXPLICIT_DISTRUST: return "NotTrusted";
                case TRUST_E_PROVIDER_UNKNOWN: return "NotSupportedFileFormat";
                case NTE_BAD_ALGID: return "Incompatible";
            }
            return "UnknownError";
        }

        // Ein Aufruf von WinVerifyTrust; bei Gültig liest er Signierer, Kette und Prüfzeit aus den
        // Anbieterdaten, bevor der Zustand geschlossen wird.
        private static int Verifiziere(IntPtr info, int wahl, Vertrauen v)
        {
            var d = new WINTRUST_DATA
            {
                cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA)),
                dwUIChoice = WTD_UI_NONE,
                fdwRevocationChecks = WTD_REVOKE_NONE,
                dwUnionChoice = wahl,
                pInfo = info,
                dwStateAction = WTD_STATEACTION_VERIFY,
                dwProvFlags = WTD_CACHE_ONLY_URL_RETRIEVAL
            };
            Guid aktion = AKTION;
            // The verify call leaves its state in d.hWVTStateData. The close call in the finally
            // block releases that state and is made whether or not verification succeeded.
            int code = WinVerifyTrust(IntPtr.Zero, ref aktion, ref d);
            try
            {
                if (code == 0) LiesSignierer(d.hWVTStateData, v);
            }
            finally
            {
                d.dwStateAction = WTD_STATEACTION_CLOSE;
                WinVerifyTrust(IntPtr.Zero, ref aktion, ref d);
            }
            // Returns the code of the verify call; the result of the close call is ignored.
            return code;
        }

        private static void LiesSignierer(IntPtr zustand, Vertrauen v)
        {
            // Only the first signer (index 0) is read, not a counter-signer. With no provider data
            // or no signer, no certificate data is stored and Kette stays null.
            IntPtr daten = WTHelperProvDataFromStateData(zustand);
            IntPtr zeiger = daten == IntPtr.Zero ? IntPtr.Zero : WTHelperGetProvSignerFromChain(daten, 0, false, 0);
            if (zeiger == IntPtr.Zero) return;
            var s = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(zeiger, typeof(CRYPT_PROVIDER_SGNR));
            var kette = new List<byte[]>();
            // CRYPT_PROVIDER_CERT: cbStruct gibt den Abstand der Glieder, pCert folgt ausgerichtet.
            int schritt = s.csCertChain > 0 && s.pasCertChain != IntPtr.Zero ? Marshal.ReadInt32(s.pasCertChain) : 0;
            for (int i = 0; i < s.csCertChain && schritt > 0; i++)
            {
                // pCert sits one pointer width into each element: at offset 8 on 64-bit, where the
                // int is padded, and at offset 4 on 32-bit. For example, element 2 with a stride
                // of 32 on 64-bit is read at 2 * 32 + 8 = 72.
                IntPtr z = Marshal.ReadIntPtr(s.pasCertChain, i * schritt + IntPtr.Size);
                if (z == IntPtr.Zero) continue;
                var c = (CERT_CONTEXT)Marshal.PtrToStructure(z, typeof(CERT_CONTEXT));
                var roh = new byte[c.cbCertEncoded];
                Marshal.Copy(c.pbCertEncoded, roh, 0, roh.Length);
                kette.Add(roh);
            }
            // A chain with no readable certificates leaves every signer field unset.
            if (kette.Count == 0) return;

            // Element 0 is the signing certificate. The array keeps the signer-to-root order that
            // Lage relies on when it pairs each element with the next one as its issuer.
            v.ZertifikatRoh = kette[0];
            v.Kette = kette.ToArray();
            using (var x = new X509Certificate2(v.ZertifikatRoh))
            {
                v.Signierer = x.GetNameInfo(X509NameType.SimpleName, false) ?? "";
                v.Aussteller = x.GetNameInfo(X509NameType.SimpleName, true) ?? "";
                v.Fingerabdruck = (x.Thumbprint ?? "").ToUpperInvariant();
                v.GueltigVon = x.NotBefore;
                v.GueltigBis = x.NotAfter;
                X509Extension pol = x.Extensions["2.5.29.32"];
                v.Zertifikatsart = SigLeser.Zertifikatsart(SigLeser.Richtlinien(pol == null ? null : pol.RawData));
            }
            v.Satz = Zertifikatsatz.Aus(v.ZertifikatRoh, v.Kette);
            // WinVerifyTrust prüft ohne Signatureinstellungen die erste Signatur der Datei.
            v.SigIndex = 0;
            // Mit angenommenem Zeitstempel ist die Prüfzeit dessen Zeit.
            v.HatZeit = s.csCounterSigners > 0;
            if (v.HatZeit) v.Zeit = s.sftVerifyAsOf.Zeit;
            // The user store is checked before the machine store, so a certificate found in both
            // reports "Benutzer".
            v.Herausgeber = ImSpeicher(StoreLocation.CurrentUser, v.Fingerabdruck) ? "Benutzer"
                : ImSpeicher(StoreLocation.LocalMachine, v.Fingerabdruck) ? "Rechner" : "";
        }

        // Unter den vertrauenswürdigen Herausgebern?
        private static bool ImSpeicher(StoreLocation ort, string fingerabdruck)
        {
            try
            {
                using (var s = new X509Store("TrustedPublisher", ort))
                {
                    // OpenExistingOnly throws for a store that does not exist, and the catch turns
                    // that into false.
                    s.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    return s.Certificates.Find(X509FindType.FindByThumbprint, fingerabdruck, false).Count > 0;
                }
            }
            catch { return false; }
        }

        // Sucht die Datei über ihren Hash in den Katalogen; ein Treffer prüft die Datei über den Katalog.
        private static void Katalog(string pfad, Vertrauen v)
        {
            IntPtr verwaltung;
            // Without a catalog admin context nothing can be looked up, and v keeps the result of
            // the embedded check.
            if (!CryptCATAdminAcquireContext(out verwaltung, IntPtr.Zero, 0)) return;
            IntPtr katalog = IntPtr.Zero;
            try
            {
                byte[] hash;
                using (var f = new FileStream(pfad, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    int laenge = 0;
                    IntPtr griff = f.SafeFileHandle.DangerousGetHandle();
                    // The first call, with a null buffer, only asks for the hash length; the
                    // second call fills a buffer of that size.
                    CryptCATAdminCalcHashFromFileHandle(griff, ref laenge, null, 0);
                    if (laenge <= 0) return;
                    hash = new byte[laenge];
                    if (!CryptCATAdminCalcHashFromFileHandle(griff, ref laenge, hash, 0)) return;
                }
                IntPtr vorher = IntPtr.Zero;
                // Only the first catalog that lists the hash is used. vorher starts at zero, and
                // the enumeration is not continued.
                katalog = CryptCATAdminEnumCatalogFromHash(verwaltung, hash, hash.Length, 0, ref vorher);
                if (katalog == IntPtr.Zero) return;
                var ci = new CATALOG_INFO { cbStruct = Marshal.SizeOf(typeof(CATALOG_INFO)) };
                if (!CryptCATCatalogInfoFromContext(katalog, ref ci, 0)) return;

                // Art and Katalog are set before the catalog verification, so they stay set even
                // if that verification fails.
                v.Art = "Katalog";
                v.Katalog = ci.wszCatalogFile ?? "";
                IntPtr kat = Marshal.StringToHGlobalUni(v.Katalog);
                // The member tag is the hash as uppercase hex without separators; for example, the
                // bytes 0x0A 0xFF give "0AFF".
                IntPtr marke = Marshal.StringToHGlobalUni(BitConverter.ToString(hash).Replace("-", ""));
                IntPtr datei = Marshal.StringToHGlobalUni(pfad);
                IntPtr hashFeld = Marshal.AllocHGlobal(hash.Length);
                IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_CATALOG_INFO)));
                try
                {
                    Marshal.Copy(hash, 0, hashFeld, hash.Length);
                    var k = new WINTRUST_CATALOG_INFO
                    {
                        cbStruct = Marshal.SizeOf(typeof(WINTRUST_CATALOG_INFO)),
                        pcwszCatalogFilePath = kat,
                        pcwszMemberTag = marke,
                        pcwszMemberFilePath = datei,
                        pbCalculatedFileHash = hashFeld,
                        cbCalculatedFileHash = hash.Length
                    };
                    Marshal.StructureToPtr(k, info, false);
                    // This overwrites the code from the embedded check, so the status in Pruefe
                    // reflects the catalog result. A valid catalog result also fills in the signer
                    // fields.
                    v.Code = Verifiziere(info, WTD_CHOICE_CATALOG, v);
                }
                finally
                {
                    Marshal.FreeHGlobal(info); Marshal.FreeHGlobal(hashFeld);
                    Marshal.FreeHGlobal(datei); Marshal.FreeHGlobal(marke); Marshal.FreeHGlobal(kat);
                }
            }
            finally
            {
                // The catalog context is released against the admin context before the admin
                // context itself is released.
                if (katalog != IntPtr.Zero) CryptCATAdminReleaseCatalogContext(verwaltung, katalog, 0);
                CryptCATAdminReleaseContext(verwaltung, 0);
            }
        }

        // Sperrlage der Kette zur Signaturzeit und heute: jedes Glied unter der Wurzel gegen seinen
        // Aussteller; das schlechteste Glied zählt (gesperrt vor unbekannt vor nicht prüfbar).
        private static void Sperrlage(Vertrauen v, bool online)
        {
            // Reset once for both passes. Each pass may set them again, and the second pass, for
            // today, writes last.
            v.SperrlisteVon = v.SperrlisteBis = v.WiderrufDatum = DateTime.MinValue;
            // With an accepted timestamp, the first pass checks at the signing time; otherwise
            // both passes use the current time.
            v.Sperrlage = Lage(v, v.HatZeit ? v.Zeit : DateTime.UtcNow, online);
            v.SperrlageHeute = Lage(v, DateTime.UtcNow, online);
        }

        /// <summary>
        /// Ordered from best to worst; Lage keeps the highest index that any link reaches.
        /// </summary>
        private static readonly string[] RANG = { "nein", "nichtpruefbar", "unbekannt", "gesperrt" };

        private static string Lage(Vertrauen v, DateTime zeit, bool online)
        {
            byte[][] kette = v.Kette;
            var kontexte = new IntPtr[kette.Length];
            IntPtr zeitFeld = Marshal.AllocHGlobal(8);
            IntPtr crlFeld = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CERT_REVOCATION_CRL_INFO)));
            int rang = 0;
            try
            {
                // Contexts are created for every element, including the root, because each element
                // serves as the issuer of the one before it.
                for (int i = 0; i < kette.Length; i++)
                    kontexte[i] = CertCreateCertificateContext(KODIERUNG, kette[i], kette[i].Length);
                Marshal.WriteInt64(zeitFeld, zeit.ToFileTimeUtc());
                // Die Wurzel am Ende hat keinen Aussteller, der sie sperren könnte.
                int bis = kette.Length > 1 ? kette.Length - 1 : kette.Length;
                // The loop stops at the first element whose context could not be created, so the
                // links after it are not checked.
                for (int i = 0; i < bis && kontexte[i] != IntPtr.Zero; i++)
                {
                    var crl = new CERT_REVOCATION_CRL_INFO { cbSize = Marshal.SizeOf(typeof(CERT_REVOCATION_CRL_INFO)) };
                    // The CRL info block is written fresh before each call because
                    // CertVerifyRevocation stores the CRL contexts it used in it.
                    Marshal.StructureToPtr(crl, crlFeld, false);
                    var para = new CERT_REVOCATION_PARA
                    {
                        cbSize = Marshal.SizeOf(typeof(CERT_REVOCATION_PARA)),
                        pIssuerCert = i + 1 < kette.Length ? kontexte[i + 1] : IntPtr.Zero,
                        pftTimeToUse = zeitFeld,
                        dwUrlRetrievalTimeout = online ? NETZ_WARTEZEIT : 0,
                        pCrlInfo = crlFeld
                    };
                    var status = new CERT_REVOCATION_STATUS { cbSize = Marshal.SizeOf(typeof(CERT_REVOCATION_STATUS)) };
                    // Offline, the check may use only cached CRLs and OCSP responses. Online, it
                    // may fetch them within the shared NETZ_WARTEZEIT.
                    int flags = online ? CERT_VERIFY_REV_ACCUMULATIVE_TIMEOUT_FLAG : CERT_VERIFY_CACHE_ONLY_BASED_REVOCATION;
                    bool ok = CertVerifyRevocation(KODIERUNG, CERT_CONTEXT_REVOCATION_TYPE, 1, new[] { kontexte[i] }, flags, ref para, ref status);
                    int fehler = ok ? 0 : status.dwError;
                    // Any failure other than revoked or no-check counts as unknown.
                    string lage = ok ? "nein" : fehler == CRYPT_E_REVOKED ? "gesperrt"
                        : fehler == CRYPT_E_NO_REVOCATION_CHECK ? "nichtpruefbar" : "unbekannt";
                    crl = (CERT_REVOCATION_CRL_INFO)Marshal.PtrToStructure(crlFeld, typeof(CERT_REVOCATION_CRL_INFO));
                    // Die Sperrliste des Signierers, bei einem Widerruf die des gesperrten Glieds.
                    if (crl.pBaseCrlContext != IntPtr.Zero && (i == 0 || lage == "gesperrt"))
                    {
                        var kontext = (CRL_CONTEXT)Marshal.PtrToStructure(crl.pBaseCrlContext, typeof(CRL_CONTEXT));
                        var liste = (CRL_INFO)Marshal.PtrToStructure(kontext.pCrlInfo, typeof(CRL_INFO));
                        v.SperrlisteVon = liste.ThisUpdate.Zeit.ToLocalTime();
                        // An all-zero NextUpdate means the list names no next update, and it is
                        // kept as MinValue.
                        v.SperrlisteBis = liste.NextUpdate.Hoch == 0 && liste.NextUpdate.Nieder == 0 ? DateTime.MinValue : liste.NextUpdate.Zeit.ToLocalTime();
                        if (lage == "gesperrt" && crl.pCrlEntry != IntPtr.Zero)
                            v.WiderrufDatum = ((CRL_ENTRY)Marshal.PtrToStructure(crl.pCrlEntry, typeof(CRL_ENTRY))).RevocationDate.Zeit.ToLocalTime();
                    }
                    // Both CRL contexts are freed on every iteration, after their dates have been
                    // copied out.
                    if (crl.pBaseCrlContext != IntPtr.Zero) CertFreeCRLContext(crl.pBaseCrlContext);
                    if (crl.pDeltaCrlContext != IntPtr.Zero) CertFreeCRLContext(crl.pDeltaCrlContext);
                    // For example, a signer at "nein" (0) and an intermediate at "unbekannt" (2)
                    // give rank 2, which is reported as "unbekannt".
                    rang = Math.Max(rang, Array.IndexOf(RANG, lage));
                }
            }
            finally
            {
                // This also runs when a call throws, freeing every created certificate context and
                // both buffers.
                foreach (IntPtr k in kontexte) if (k != IntPtr.Zero) CertFreeCertificateContext(k);
                Marshal.FreeHGlobal(crlFeld);
                Marshal.FreeHGlobal(zeitFeld);
            }
            return RANG[rang];
        }
    }
}
