using System.Windows.Forms;
using ZenlaLia;

namespace FileTorravo
{
    // Eine beschriftete Zeile des Hauptfensters: Schild, Wertefeld und Kopierknopf
    internal class Reihe
    {
        // Deutscher Titel, übersetzt für das Schild; Block ist der Name im kopierten Gesamttext
        public string Titel;
        public string Block;
        public Label Schild;
        public Textfeld Feld;
        public Knopf Kopie;
        // Der angezeigte Wert ohne Zeilenumbruch, "" solange keiner da ist
        public string Wert = "";
        // Deutscher Platzhalter des leeren Felds; PlatzImBlock: er erscheint auch im Gesamttext
        public string Platz = "";
        public bool PlatzImBlock;
        // Text für den Gesamttext, wenn das Feld leer ist, etwa "(nicht berechnet)"
        public string Fehlt = "";
        // Anhang an den Wert im Gesamttext, etwa " · EV-Zertifikat"
        public string Blockzusatz = "";
    }
}
