/*
 * Holds what was read from one signature, such as certificate data, timestamp, names and an error
 * text. Strings start empty, arrays start empty and Art starts as "keine".
 */
using System;

namespace FileTorravo
{
    public class Signatur
    {
        /// <summary>
        /// Pruefelauf counts a set Eingebettet as a present signature unless the trust result is a
        /// catalog one.
        /// </summary>
        public bool Eingebettet;
        public DateTime GueltigVon;
        public DateTime GueltigBis;
        public bool HatZeit;
        public DateTime Zeit;
        public int Anzahl;
        public byte[] ZertifikatRoh;
        public Zertifikatsatz Satz;
        public string Signierer = "";
        public string Aussteller = "";
        public string Fingerabdruck = "";
        public string ZeitArt = "";
        public string Verfahren = "";
        public string Fehler = "";
        public string Zeitstempelstelle = "";
        public string Art = "keine";
        public byte[][] Kette = new byte[0][];
        public Signatur[] Alle = new Signatur[0];
    }
}
