/*
 * Reads the Authenticode PKCS#7 block of a file and turns it into Signatur objects without
 * checking anything. Lies first checks that the file can be opened or takes the path from a
 * Dateistand, then Pkcs7 copies the raw block through crypt32. SignedCms decodes that block, and
 * LiesBlock and LiesSigner read each signer, including the nested signatures carried in the first
 * signer's unsigned attributes. LiesSigner gets the certificate class through Richtlinien and
 * Zertifikatsart, and the timestamp through ErsteGeneralizedTime and LiesGeneralizedTime. All
 * blocks of one file share one Alle array, so Waehle can switch between them by index and
 * thumbprint.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace FileTorravo
{
    // Liest die Authenticode-Signatur einer Datei. Es wird nichts geprüft.
    public static class SigLeser
    {
        /// <summary>
        /// If the native query ends with this code, Lies treats the file as unsigned and leaves
        /// Fehler empty.
        /// </summary>
        private const int CRYPT_E_NO_MATCH = unchecked((int)0x80092009);

        // Zeitstempel: 1.3.6.1.4.1.311.3.3.1 (RFC 3161) und
        // 1.2.840.113549.1.9.6 (Gegensignatur als unsigned attribute).
        private const string OidZeitstempel = "1.3.6.1.4.1.311.3.3.1";
        private const string OidGegensignatur = "1.2.840.113549.1.9.6";
        /// <summary>
        /// Looked up only in the signed attributes of the first countersigner, where it carries the
        /// signing time.
        /// </summary>
        private const string OidSignaturzeit = "1.2.840.113549.1.9.5";
        /// <summary>
        /// Further signatures appear under this unsigned attribute of the first signer as nested
        /// SignedCms blocks.
        /// </summary>
        private const string OidGeschachtelt = "1.3.6.1.4.1.311.2.4.1";
        /// <summary>
        /// Compared against the digest OIDs to decide whether a nested signature is returned
        /// instead of the outer one.
        /// </summary>
        private const string OidSha1 = "1.3.14.3.2.26";

        // Grenzen fuer Signaturbloecke.
        private const int BLOCK_MAX = 128 * 1024 * 1024;
        /// <summary>
        /// The nested loop breaks once the list holds more than this many entries, so one result
        /// holds at most 33 blocks: the outer one and 32 nested ones.
        /// </summary>
        private const int GESCHACHTELT_MAX = 32;
        /// <summary>
        /// Pkcs7 stores this code for an oversized block, and Lies maps it to the "zu groß"
        /// message; a native call that reports the same value gets the same message.
        /// </summary>
        private const int ZU_GROSS = unchecked((int)0x8007000E);

        /// <summary>
        /// SetLastError lets Pkcs7 read the failure reason with Marshal.GetLastWin32Error directly
        /// after a failed call.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CryptQueryObject(
            int objType, string obj, int expContent, int expFormat, int flags,
            out int encoding, out int contentType, out int formatType,
            out IntPtr store, out IntPtr msg, out IntPtr context);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgGetParam(IntPtr msg, int paramType, int index,
            byte[] data, ref int len);

        [DllImport("crypt32.dll")]
        private static extern bool CryptMsgClose(IntPtr msg);

        [DllImport("crypt32.dll")]
        private static extern bool CertCloseStore(IntPtr store, int flags);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptDecodeObjectEx(uint kodierung, IntPtr art,
            byte[] roh, int laenge, uint flags, IntPtr para, out IntPtr ziel, ref int zielLaenge);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr h);

        // Richtlinienkennungen der Erweiterung 2.5.29.32 (Certificate Policies);
        // der dekodierte Block wird mit LocalFree freigegeben.
        public static string[] Richtlinien(byte[] roh)
        {
            // Null, empty or over-64-KiB input gives an empty list without calling native code.
            if (roh == null || roh.Length == 0 || roh.Length > 64 * 1024)
            {
                return new string[0];
            }
            IntPtr block = IntPtr.Zero;
            try
            {
                int laenge = 0;
                // The decoder allocates the result itself and stores its address in block; the
                // finally clause frees it with LocalFree on every path, early returns included.
                if (!CryptDecodeObjectEx(Zertifikatspeicher.X509_ASN_ENCODING, new IntPtr(16),
                        roh, roh.Length, 0x8000u, IntPtr.Zero, out block, ref laenge))
                {
                    return new string[0];
                }
                if (block == IntPtr.Zero)
                {
                    return new string[0];
                }

                // The decoded block is read as a 32-bit count, with a pointer to the entry array
                // at offset IntPtr.Size; counts outside 1 to 64 are rejected.
                int anzahl = Marshal.ReadInt32(block);
                if (anzahl <= 0 || anzahl > 64)
                {
                    return new string[0];
                }
                IntPtr feld = Marshal.ReadIntPtr(block, IntPtr.Size);
                if (feld == IntPtr.Zero)
                {
                    return new string[0];
                }
                var liste = new System.Collections.Generic.List<string>();
                for (int i = 0; i < anzahl; i++)
                {
                    // Each entry is taken as three pointers wide, and its first field points to
                    // the ANSI policy identifier; entry 2 on a 64-bit process starts at 2 * 3 * 8
                    // = 48 bytes.
                    IntPtr zeile = Marshal.ReadIntPtr(feld, i * 3 * IntPtr.Size);
                    string wert = zeile == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(zeile);
                    // Empty identifiers and identifiers longer than 64 characters are dropped, so
                    // the array can be shorter than the count.
                    if (!string.IsNullOrEmpty(wert) && wert.Length <= 64)
                    {
                        liste.Add(wert);
                    }
                }
                return liste.ToArray();
            }
            catch
            {
                // Any exception while reading native memory also yields an empty list; the finally
                // clause still frees the block.
                return new string[0];
            }
            finally
            {
                if (block != IntPtr.Zero)
                {
                    LocalFree(block);
                }
            }
        }

        // Einstufung aus den Richtlinienkennungen.
        public static string Zertifikatsart(string[] richtlinien)
        {
            if (richtlinien == null || richtlinien.Length == 0)
            {
                // "keine" stands for an empty policy list, which is also what Richtlinien returns
                // for a missing extension or a failed decode.
                return "keine";
            }
            bool ev = false;
            bool ov = false;
            foreach (string r in richtlinien)
            {
                // EV wins regardless of order: {"2.23.140.1.4.1", "2.23.140.1.3"} gives "ev", and
                // a list with only other identifiers gives "unbekannt".
                if (r == "2.23.140.1.3")
                {
                    ev = true;
                }
                else if (r == "2.23.140.1.4.1")
                {
                    ov = true;
                }
            }
            return ev ? "ev" : (ov ? "ov" : "unbekannt");
        }

        // Liest die Signatur; das Ergebnis ist immer auswertbar.
        public static Signatur Lies(string pfad)
        {
            // Without a Dateistand, the file is opened once as a check and no identity check
            // follows the read.
            return Lies(pfad, null);
        }

        // Mit dem beim Oeffnen festgehaltenen Stand wird dessen Pfad gelesen und
        // danach geprueft, ob er noch zur geoeffneten Datei fuehrt.
        public static Signatur Lies(string pfad, Dateistand stand)
        {
            var ergebnis = new Signatur();
            try
            {
                pfad = Pfade.Zugriff(pfad);
                if (stand != null)
                {
                    // A Dateistand that already carries an error ends the read with that error and
                    // no signature data.
                    if (stand.Fehler.Length > 0)
                    {
                        ergebnis.Fehler = stand.Fehler;
                        return ergebnis;
                    }
                    pfad = stand.Pfad;
                }
                else
                {
                    try
                    {
                        // Opening and closing at once, with read, write and delete sharing, checks
                        // access before the native query; a failure becomes the Fehler text.
                        using (new FileStream(pfad, FileMode.Open, FileAccess.Read,
                            FileShare.Read | FileShare.Write | FileShare.Delete)) { }
                    }
                    catch (Exception e)
                    {
                        ergebnis.Fehler = Fehlertext.Zu(e);
                        return ergebnis;
                    }
                }
                int code;
                byte[] roh = Pkcs7(pfad, out code);
                // The check runs after the block was read, so data is only returned if the path
                // still leads to the opened file once reading is done.
                if (stand != null && !stand.Derselbe(pfad))
                {
                    ergebnis.Fehler = "Der Pfad führt nicht mehr zur geöffneten Datei";
                    return ergebnis;
                }
                if (roh == null)
                {
                    // With no block, code 0 or CRYPT_E_NO_MATCH leaves Fehler empty and
                    // Eingebettet false, which marks the file as unsigned; other codes are shown
                    // as eight hex digits.
                    if (code == ZU_GROSS)
                    {
                        ergebnis.Fehler = "Signaturblock zu groß";
                    }
                    else if (code != 0 && code != CRYPT_E_NO_MATCH)
                    {
                        ergebnis.Fehler = "Signaturblock nicht lesbar (0x" + code.ToString("X8") + ")";
                    }
                    return ergebnis;
                }
                ergebnis.Eingebettet = true;

                var cms = new SignedCms();
                cms.Decode(roh);
                if (cms.SignerInfos.Count == 0)
                {
                    ergebnis.Fehler = "Signaturblock ohne Signierer";
                    return ergebnis;
                }
                // Only the first outer signer is read here; further Authenticode signatures come
                // from its nested attribute below.
                SignerInfo si = cms.SignerInfos[0];
                var alle = new System.Collections.Generic.List<Signatur>();
                alle.Add(LiesBlock(si));

                // Bei mehreren Authenticode-Signaturen stehen die weiteren im
                // unsigned attribute 1.3.6.1.4.1.311.2.4.1 als geschachtelte
                // SignedCms-Bloecke. Ist die erste Signatur SHA-1, wird die erste
                // geschachtelte mit anderem Verfahren zurueckgegeben.
                int sha256Index = 0;
                foreach (CryptographicAttributeObject attr in si.UnsignedAttributes)
                {
                    if (attr.Oid.Value != OidGeschachtelt)
                    {
                        continue;
                    }
                    foreach (AsnEncodedData raw in attr.Values)
                    {
                        // break leaves only the inner loop, but every later value of any attribute
                        // hits the same check at once.
                        if (alle.Count > GESCHACHTELT_MAX)
                        {
                            break;
                        }
                        SignerInfo innen = null;
                        try
                        {
                            var geschachtelt = new SignedCms();
                            geschachtelt.Decode(raw.RawData);
                            if (geschachtelt.SignerInfos.Count > 0)
                            {
                                innen = geschachtelt.SignerInfos[0];
                            }
                        }
                        catch { }
                        // A nested block that fails to decode still gets an entry carrying Fehler,
                        // so positions in Alle follow the attribute order.
                        Signatur mehr = innen == null ? new Signatur() : LiesBlock(innen);
                        if (innen == null)
                        {
                            mehr.Fehler = "Geschachtelte Signatur nicht dekodierbar";
                        }
                        alle.Add(mehr);
                        // If the outer digest is SHA-1 and the first decodable nested one is
                        // SHA-256, alle holds two entries and sha256Index becomes 1; if the outer
                        // digest is not SHA-1, the index stays 0.
                        if (sha256Index == 0 && innen != null &&
                            si.DigestAlgorithm.Value == OidSha1 &&
                            innen.DigestAlgorithm.Value != OidSha1)
                        {
                            sha256Index = alle.Count - 1;
                        }
                    }
                }
                // Im CMS-Block mitgelieferte X.509-Zertifikate.
                var kette = new System.Collections.Generic.List<byte[]>();
                try
                {
                    foreach (X509Certificate2 c in cms.Certificates)
                    {
                        // At most 16 certificates are kept, and each must be 1 to 16384 bytes; a
                        // failure while enumerating keeps those collected so far.
                        if (kette.Count >= 16)
                        {
                            break;
                        }
                        byte[] gliedRoh = c.RawData;
                        if (gliedRoh != null && gliedRoh.Length > 0 &&
                            gliedRoh.Length <= 16384)
                        {
                            kette.Add(gliedRoh);
                        }
                    }
                }
                catch { }

                Signatur[] blöcke = alle.ToArray();
                // Every block gets the same Anzahl and the same Alle array, so a caller can move
                // from the returned block to any other; each block receives its own array holding
                // the same certificate bytes.
                foreach (Signatur s in blöcke)
                {
                    s.Eingebettet = true;
                    s.Anzahl = blöcke.Length;
                    s.Alle = blöcke;
                    s.Kette = kette.ToArray();
                    s.Satz = Zertifikatsatz.Aus(s.ZertifikatRoh, s.Kette);
                }
                return blöcke[sha256Index];
            }
            catch (Exception e)
            {
                // Exceptions while decoding the outer block end here; Eingebettet may already be
                // true at that point.
                ergebnis.Fehler = "Signatur nicht dekodierbar: " + e.Message;
            }
            return ergebnis;
        }

        // Signatur nach Block-Index und Fingerabdruck suchen: eine Wahl
        // aus der Liste wird nicht an die Reihenfolge geknuepft.
        public static Signatur Waehle(Signatur s, int index, string fingerabdruck)
        {
            if (s == null || string.IsNullOrEmpty(fingerabdruck))
            {
                return null;
            }
            Signatur[] alle = s.Alle;
            // The index counts only if the thumbprint at that position matches, ignoring case;
            // otherwise the first block with that thumbprint wins, and null means none matches.
            if (index >= 0 && index < alle.Length &&
                string.Equals(alle[index].Fingerabdruck, fingerabdruck,
                    StringComparison.OrdinalIgnoreCase))
            {
                return alle[index];
            }
            foreach (Signatur x in alle)
            {
                if (string.Equals(x.Fingerabdruck, fingerabdruck,
                    StringComparison.OrdinalIgnoreCase))
                {
                    return x;
                }
            }
            return null;
        }

        // Einen Signaturblock aus seinem SignerInfo: Verfahren, Signierer,
        // Aussteller, Fingerabdruck, Gueltigkeit, Art, Zeit.
        private static Signatur LiesBlock(SignerInfo si)
        {
            var s = new Signatur();
            try
            {
                // An exception in LiesSigner keeps the fields already set and adds Fehler, so one
                // broken block does not stop Lies from returning the others.
                LiesSigner(si, s);
            }
            catch (Exception e)
            {
                s.Fehler = "Signatur nicht dekodierbar: " + e.Message;
            }
            return s;
        }

        private static void LiesSigner(SignerInfo si, Signatur s)
        {
            string verfahren = si.DigestAlgorithm.FriendlyName;
            // Falls back to the dotted OID when .NET knows no friendly name for the digest
            // algorithm.
            s.Verfahren = string.IsNullOrEmpty(verfahren) ? si.DigestAlgorithm.Value : verfahren;

            X509Certificate2 z = si.Certificate;
            if (z != null)
            {
                s.Signierer = z.GetNameInfo(X509NameType.SimpleName, false);
                s.Aussteller = z.GetNameInfo(X509NameType.SimpleName, true);
                s.Fingerabdruck = z.Thumbprint;
                s.GueltigVon = z.NotBefore;
                s.GueltigBis = z.NotAfter;
                try
                {
                    s.ZertifikatRoh = z.RawData;
                }
                catch { }
                try
                {
                    X509Extension pol = z.Extensions["2.5.29.32"];
                    // A certificate without the policy extension passes null, which gives "keine".
                    s.Art = Zertifikatsart(Richtlinien(pol == null ? null : pol.RawData));
                }
                catch
                {
                    s.Art = "keine";
                }
            }
            else
            {
                // A missing signer certificate is recorded, but the timestamp attributes below are
                // still read.
                s.Fehler = "Signiererzertifikat fehlt im Signaturblock";
            }

            foreach (CryptographicAttributeObject attr in si.UnsignedAttributes)
            {
                if (attr.Values.Count == 0)
                {
                    continue;
                }
                // RFC 3161 takes precedence: once a time exists, a countersignature is skipped,
                // and a later RFC 3161 attribute overwrites time and authority taken from a
                // countersignature.
                if (attr.Oid.Value == OidZeitstempel)
                {
                    // Innerer SignedData-Block eines RFC-3161-Zeitstempels.
                    var ts = new SignedCms();
                    // A decode failure here is not caught locally; it ends the block in LiesBlock
                    // with Fehler, and fields already set are kept.
                    ts.Decode(attr.Values[0].RawData);
                    byte[] inhalt = ts.ContentInfo.Content;
                    DateTime zeit;
                    // The time is taken from the first GeneralizedTime anywhere in the
                    // encapsulated content, searched from depth 0.
                    if (inhalt != null && ErsteGeneralizedTime(inhalt, 0, inhalt.Length, 0, out zeit))
                    {
                        s.Zeit = zeit;
                        s.HatZeit = true;
                        s.ZeitArt = "RFC 3161";
                    }
                    // Name der Zeitstempelstelle aus ihrem Zertifikat.
                    try
                    {
                        if (ts.SignerInfos.Count > 0 &&
                            ts.SignerInfos[0].Certificate != null)
                        {
                            s.Zeitstempelstelle =
                                ts.SignerInfos[0].Certificate.GetNameInfo(
                                    X509NameType.SimpleName, false);
                        }
                    }
                    catch { }
                }
                else if (attr.Oid.Value == OidGegensignatur && !s.HatZeit)
                {
                    // Gegensignatur: ein SignerInfo, dessen authenticated
                    // attributes die Zeit enthalten.
                    if (si.CounterSignerInfos.Count > 0)
                    {
                        // Only the first countersigner is read, and if it holds several
                        // signing-time attributes, the last one wins.
                        foreach (CryptographicAttributeObject gegenAttr in si.CounterSignerInfos[0].SignedAttributes)
                        {
                            if (gegenAttr.Oid.Value == OidSignaturzeit && gegenAttr.Values.Count > 0)
                            {
                                // Pkcs9SigningTime decodes the raw attribute, and the result is
                                // converted to UTC to match the RFC 3161 path.
                                s.Zeit = new Pkcs9SigningTime(gegenAttr.Values[0].RawData).SigningTime.ToUniversalTime();
                                s.HatZeit = true;
                                s.ZeitArt = "Gegensignatur";
                            }
                        }
                        try
                        {
                            if (si.CounterSignerInfos[0].Certificate != null)
                            {
                                s.Zeitstempelstelle =
                                    si.CounterSignerInfos[0].Certificate.GetNameInfo(
                                        X509NameType.SimpleName, false);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        // Signaturblock einer Datei holen; code nennt bei Fehler den Grund.
        // Ergebnis ist der unveraenderte PKCS#7-Block in DER.
        private static byte[] Pkcs7(string pfad, out int code)
        {
            code = 0;
            int encoding, contentType, formatType;
            IntPtr store, msg, context;
            // Besides the message handle, the query returns a certificate store; the finally block
            // closes both, also when the block is returned successfully.
            if (!CryptQueryObject(1, pfad, 1024, 14, 0,
                    out encoding, out contentType, out formatType,
                    out store, out msg, out context))
            {
                code = Marshal.GetLastWin32Error();
                return null;
            }
            try
            {
                int len = 0;
                // CMSG_ENCODED_MESSAGE
                const int PARAM = 29;
                // The first call with a null buffer only reports the needed size in len; the
                // second call fills the array of that size.
                if (!CryptMsgGetParam(msg, PARAM, 0, null, ref len))
                {
                    code = Marshal.GetLastWin32Error();
                    return null;
                }
                // The size is checked before allocation, so an oversized length never reaches new
                // byte[].
                if (len < 0 || len > BLOCK_MAX)
                {
                    code = ZU_GROSS;
                    return null;
                }
                var data = new byte[len];
                if (!CryptMsgGetParam(msg, PARAM, 0, data, ref len))
                {
                    code = Marshal.GetLastWin32Error();
                    return null;
                }
                return data;
            }
            finally
            {
                if (msg != IntPtr.Zero)
                {
                    CryptMsgClose(msg);
                }
                if (store != IntPtr.Zero)
                {
                    CertCloseStore(store, 0);
                }
            }
        }

        // Erstes GeneralizedTime-Element in einer DER-Folge, in UTC umgerechnet.
        // Konstruierte Elemente werden bis zu drei Ebenen tief durchsucht.
        // Laengenangaben ueber vier Bytes werden abgelehnt.
        internal static bool ErsteGeneralizedTime(byte[] d, int p, int ende, int tiefe, out DateTime zeit)
        {
            zeit = DateTime.MinValue;
            // Rejects a negative start or an end past the array; p greater than ende simply finds
            // nothing.
            if (d == null || p < 0 || ende > d.Length)
            {
                return false;
            }
            while (p + 1 < ende)
            {
                // The tag is taken as a single byte, followed by one length byte that may start
                // the long form.
                int marke = d[p++];
                int laenge = d[p++];
                if ((laenge & 0x80) != 0)
                {
                    // Long form: the low seven bits give the count of length bytes, so 0x82 0x01
                    // 0x00 means two bytes and a length of 256.
                    int n = laenge & 0x7f;
                    if (n == 0 || n > 4 || p + n > ende)
                    {
                        return false;
                    }
                    laenge = 0;
                    for (int i = 0; i < n; i++)
                    {
                        laenge = (laenge << 8) | d[p++];
                    }
                }
                // Four length bytes can exceed the int range and turn negative; that, or a length
                // past ende, stops the whole search with false.
                if (laenge < 0 || laenge > ende - p)
                {
                    return false;
                }
                if (marke == 0x18)
                {
                    return LiesGeneralizedTime(
                        Encoding.ASCII.GetString(d, p, laenge), out zeit);
                }
                // Constructed elements, with bit 0x20 set, are searched up to three levels below
                // the starting call; if nothing is found inside, the element is skipped as a
                // whole.
                if ((marke & 0x20) != 0 && tiefe < 3 &&
                    ErsteGeneralizedTime(d, p, p + laenge, tiefe + 1, out zeit))
                {
                    return true;
                }
                p += laenge;
            }
            return false;
        }

        private static bool LiesGeneralizedTime(string s, out DateTime zeit)
        {
            zeit = DateTime.MinValue;
            int ende = 0;
            // Only the leading digit run is used, so a fractional part such as ".5" or a trailing
            // "Z" ends the run and is not parsed.
            while (ende < s.Length && s[ende] >= '0' && s[ende] <= '9')
            {
                ende++;
            }
            // A run of 14 or more digits uses the seconds format, 12 or 13 minutes, 10 or 11
            // hours, and fewer than 10 gives false; the substring takes as many characters as the
            // format has letters.
            string form = ende >= 14 ? "yyyyMMddHHmmss" :
                ende >= 12 ? "yyyyMMddHHmm" :
                ende >= 10 ? "yyyyMMddHH" : null;
            if (form == null)
            {
                return false;
            }
            if (!DateTime.TryParseExact(s.Substring(0, form.Length), form,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out zeit))
            {
                return false;
            }
            // Nachlauf wie +HHMM / -HHMM
            int q = s.IndexOfAny(new[] { '+', '-' }, ende);
            int std, min;
            if (q >= 0 && s.Length >= q + 5 &&
                int.TryParse(s.Substring(q + 1, 2), out std) &&
                int.TryParse(s.Substring(q + 3, 2), out min))
            {
                var v = new TimeSpan(std, min, 0);
                // A "+0200" suffix subtracts two hours to reach UTC and "-0130" adds one and a
                // half; without a sign, the parsed time stays as UTC.
                zeit = s[q] == '+' ? zeit - v : zeit + v;
            }
            zeit = DateTime.SpecifyKind(zeit, DateTimeKind.Utc);
            return true;
        }
    }
}
