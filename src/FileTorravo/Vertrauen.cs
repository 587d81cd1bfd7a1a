/*
 * Holds a program file's signature and trust state as public mutable fields, with non-null string
 * defaults so readers can test Length without null checks. Kopie gives a shallow copy, and
 * STATUSKENNUNGEN lists seven status identifiers.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace FileTorravo {
    /// <summary>
    /// Vertrauens-/Signaturzustand einer Programmdatei (Signierer, Aussteller,
    /// Fingerabdruck, Gültigkeit, Kette und Sperrlage).
    /// </summary>
    public class Vertrauen {
        public int Code;
        public string Status = "";
        public bool KatalogUebersprungen;
        public string Art = "";
        public string Katalog = "";
        public string Meldung = "";
        public string Fehler = "";
        public string Signierer = "";
        public string Aussteller = "";
        public string Fingerabdruck = "";
        /// <summary>
        /// Starts as "keine", while the other strings start empty.
        /// </summary>
        public string Zertifikatsart = "keine";
        public DateTime GueltigVon;
        public DateTime GueltigBis;
        public int SigIndex;
        public bool HatZeit;
        public DateTime Zeit;
        public byte[] ZertifikatRoh;
        /// <summary>
        /// Raw certificate bytes per chain element; stays null until set.
        /// </summary>
        public byte[][] Kette;
        public DateTime SperrlisteVon;
        public DateTime SperrlisteBis;
        public DateTime WiderrufDatum;
        public string Sperrlage = "";
        public string SperrlageHeute = "";
        public bool SperrOnline;
        public DateTime SperrOnlineZeit;
        public string Herausgeber = "";
        public Zertifikatsatz Satz;

        /// <summary>
        /// Flache Kopie, auf der die Online-Sperrprüfung arbeitet.
        /// </summary>
        public Vertrauen Kopie() {
            // MemberwiseClone shares ZertifikatRoh, Kette and Satz with the original, so changing
            // their contents affects both; reassigning a field on the copy does not.
            return (Vertrauen)MemberwiseClone();
        }

        /// <summary>
        /// Statuskennungen.
        /// </summary>
        public static readonly string[] STATUSKENNUNGEN = {
            "Valid",
            "NotSigned",
            "HashMismatch",
            "NotTrusted",
            "NotSupportedFileFormat",
            "Incompatible",
            "UnknownError"
        };
    }
}
