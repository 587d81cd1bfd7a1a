/*
 * Translates German interface strings into one of five selectable languages and supplies the
 * culture used to format numbers in the chosen language. All text sits in one flat array of
 * five-column rows with German first. When the type is initialized, that array is split into one
 * ordinal dictionary per language, keyed by the German text. A single static index selects the
 * column: it starts at German and is set by one of the two Setze methods, either from a call
 * argument, a stored code or the Windows display language. T looks the German text up, falls back
 * to English and then to a small table of translatable message prefixes, and otherwise returns the
 * German unchanged. Its formatting overload translates the template before inserting values with
 * the chosen culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FileTorravo
{
	// Oberflaeche umschaltbar: Deutsch (Quelle, Standard), English (Fallback), français, español, italiano.
	internal static class Sprache
	{
		/// <summary>
		/// Language codes whose index is the column number used throughout. It selects the entry in
		/// NAMEN and KULTUREN, the column in every ROH row and in VORN, and it is the value stored
		/// in wahl. Index 0 must stay German and index 1 English, because T, Deutsch and both Setze
		/// methods test those numbers directly. Adding a code also widens the row that Tabellen
		/// expects in ROH, so every ROH row and every VORN row then needs a new column in the same
		/// position.
		/// </summary>
		public static readonly string[] CODES = { "de", "en", "fr", "es", "it" };
		/// <summary>
		/// Display names, each written in its own language and matched to CODES by index. Nothing
		/// here checks that the two arrays line up, so additions and reorderings must be made in
		/// both at the same position.
		/// </summary>
		public static readonly string[] NAMEN = { "Deutsch", "English", "Français", "Español", "Italiano" };

		/// <summary>
		/// Cultures matched to CODES by index, returned by Zahlen for formatting numbers in the
		/// formatting overload of T. They are built during type initialization together with the
		/// other static fields. An exception from GetCultureInfo here would therefore make every
		/// member of the class fail with a TypeInitializationException, not only the formatting.
		/// </summary>
		private static readonly System.Globalization.CultureInfo[] KULTUREN = {
			System.Globalization.CultureInfo.GetCultureInfo("de-DE"),
			System.Globalization.CultureInfo.GetCultureInfo("en-US"),
			System.Globalization.CultureInfo.GetCultureInfo("fr-FR"),
			System.Globalization.CultureInfo.GetCultureInfo("es-ES"),
			System.Globalization.CultureInfo.GetCultureInfo("it-IT")
		};

		/// <summary>
		/// Index of the current language. As a static int it starts at 0, so until a Setze method
		/// runs, Code is "de" and T returns its input unchanged. Both setters only store a value
		/// that Spalte found in CODES or the literal 1. That keeps it inside the bounds of CODES,
		/// KULTUREN, tabellen and the VORN columns, which all index it without a check.
		/// </summary>
		private static int wahl;	// Spalte: passt zu CODES

		// Erste Spalte ist Deutsch: T uebersetzt ein bekanntes Praefix und den Rest der Meldung getrennt.
		private static readonly string[,] VORN = {
			{ "Fehler: ",										"Error: ",					"Erreur : ",			"Error: ",				"Errore: " },
			{ "Lesefehler: ",									"Read error: ",				"Erreur de lecture : ",	"Error de lectura: ",	"Errore di lettura: " },
			{ "Signatur: ",										"Signature: ",				"Signature : ",			"Firma: ",				"Firma: " },
			{ "Signatur nicht dekodierbar: ",					"Signature cannot be decoded: ", "Signature non décodable : ", "Firma no descodificable: ", "Firma non decodificabile: " },
			{ "Signaturprüfung fehlgeschlagen: ",				"Signature check failed: ",	"Vérification de la signature échouée : ", "Comprobación de la firma fallida: ", "Verifica della firma non riuscita: " },
			{ "Signaturblock nicht lesbar ",					"Signature block not readable ", "Bloc de signature illisible ", "Bloque de firma ilegible ", "Blocco di firma illeggibile " }
		};

		/// <summary>
		/// Flat list of translations, read in rows of CODES.Length strings in CODES order: German,
		/// English, French, Spanish, Italian. The German string is the lookup key, so it has to be
		/// exactly the text passed to T. That includes punctuation, the single ellipsis character,
		/// leading or trailing spaces and placeholders such as {0}. The comment lines inside the
		/// initializer do not count as entries. A row with a missing or extra string shifts every
		/// later row, so a non-German string becomes the key of the next row and all following rows
		/// pair up wrongly.
		/// </summary>
		private static readonly string[] ROH = {

			"Datei", "File", "Fichier", "Archivo", "File",									// Datei
			"Name", "Name", "Nom", "Nombre", "Nome",										// Name
			"Größe", "Size", "Taille", "Tamaño", "Dimensione",								// Größe
			"Pfad", "Path", "Chemin", "Ruta", "Percorso",									// Pfad
			"Version", "Version", "Version", "Versión", "Versione",						// Version
			"Dateiversion", "File version", "Version du fichier", "Versión del archivo", "Versione del file",	// Dateiversion
			"Produktname", "Product name", "Nom du produit", "Nombre del producto", "Nome del prodotto",		// Produktname
			"Produktversion", "Product version", "Version du produit", "Versión del producto", "Versione del prodotto",	// Produktversion
			"Dateiversion (roh)", "File version (raw)", "Version du fichier (brute)", "Versión del archivo (sin formato)", "Versione del file (grezza)",	// Dateiversion (roh)
			"Produktversion (roh)", "Product version (raw)", "Version du produit (brute)", "Versión del producto (sin formato)", "Versione del prodotto (grezza)",	// Produktversion (roh)
			"Signatur", "Signature", "Signature", "Firma", "Firma",							// Signatur
			"Status", "Status", "État", "Estado", "Stato",									// Status
			"Signierer", "Signer", "Signataire", "Firmante", "Firmatario",					// Signierer
			"Aussteller", "Issuer", "Émetteur", "Emisor", "Emittente",						// Aussteller
			"Signaturzeit", "Signing time", "Heure de signature", "Hora de la firma", "Ora della firma",	// Signaturzeit
			"Gültig bis", "Valid until", "Valide jusqu'au", "Válido hasta", "Valido fino al",				// Gültig bis
			"Prüfsummen", "Checksums", "Sommes de contrôle", "Sumas de comprobación", "Checksum",			// Prüfsummen
			"Vergleichen", "Compare", "Comparer", "Comparar", "Confronta",									// Vergleichen
			"Prüfsumme hier einfügen", "Paste checksum here", "Coller la somme de contrôle ici", "Pegar la suma de comprobación aquí", "Incolla qui il checksum",	// Prüfsumme hier einfügen
			"Einfügen", "Paste", "Coller", "Pegar", "Incolla",								// Einfügen
			"Aus der Zwischenablage", "From the clipboard", "Depuis le presse-papiers", "Desde el portapapeles", "Dagli appunti", // Aus der Zwischenablage
			"Kopieren", "Copy", "Copier", "Copiar", "Copia",								// Kopieren
			"In die Zwischenablage kopieren", "Copy to clipboard", "Copier dans le presse-papiers", "Copiar al portapapeles", "Copia negli appunti", 	// In die Zwischenablage kopieren
			"Alles kopieren", "Copy all", "Tout copier", "Copiar todo", "Copia tutto",	// Alles kopieren
			"Abbrechen", "Cancel", "Annuler", "Cancelar", "Annulla",						// Abbrechen
			"Neu berechnen", "Recalculate", "Recalculer", "Recalcular", "Ricalcola",		// Neu berechnen
			"Hell", "Light", "Clair", "Claro", "Chiaro",				// Hell
			"Dunkel", "Dark", "Sombre", "Oscuro", "Scuro",			// Dunkel

			"Laufzeit {0}",									"Elapsed {0}",					"Durée {0}",			"Transcurrido {0}",		"Trascorso {0}",

			// Betrieb und Einstellungen
			"Hinweis",										"Note",							"Remarque",				"Nota",					"Nota",
			"Unbekannter Fehler",							"Unknown error",				"Erreur inconnue",		"Error desconocido",	"Errore sconosciuto",
			"Einstellungen",								"Settings",						"Paramètres",			"Configuración",		"Impostazioni",
			"Einstellungen (Strg+,)",						"Settings (Ctrl+,)",			"Paramètres (Ctrl+,)",	"Configuración (Ctrl+,)", "Impostazioni (Ctrl+,)",
			"Sprache, Design und Updatesuche",				"Language, theme and update check", "Langue, thème et recherche de mises à jour", "Idioma, tema y búsqueda de actualizaciones", "Lingua, tema e ricerca di aggiornamenti",
			"Einzelne Datei (Strg+1)",						"Single file (Ctrl+1)",			"Fichier unique (Ctrl+1)", "Archivo individual (Ctrl+1)", "File singolo (Ctrl+1)",
			"Stapelverarbeitung (Strg+2)",					"Batch processing (Ctrl+2)",	"Traitement par lots (Ctrl+2)", "Procesamiento por lotes (Ctrl+2)", "Elaborazione in batch (Ctrl+2)",
			"Aktiver Modus: eine Datei mit Eigenschaften, Signatur und Prüfsummen", "Active mode: one file with properties, signature and checksums", "Mode actif : un fichier avec propriétés, signature et sommes de contrôle", "Modo activo: un archivo con propiedades, firma y sumas de comprobación", "Modalità attiva: un file con proprietà, firma e checksum",
			"In Vorbereitung: mehrere Dateien in einer Liste prüfen", "In preparation: check several files in one list", "En préparation : vérifier plusieurs fichiers dans une liste", "En preparación: comprobar varios archivos en una lista", "In preparazione: controllare più file in un elenco",
			"Stapelverarbeitung: in Vorbereitung",			"Batch processing: in preparation", "Traitement par lots : en préparation", "Procesamiento por lotes: en preparación", "Elaborazione in batch: in preparazione",
			"Sprache",										"Language",						"Langue",				"Idioma",				"Lingua",
			"Design",										"Theme",						"Thème",				"Tema",					"Tema",
			"Wie Windows",									"Like Windows",					"Comme Windows",		"Como Windows",			"Come Windows",
			"Zurzeit {0}",									"Currently {0}",				"Actuellement {0}",		"Actualmente {0}",		"Attualmente {0}",
			"Einmal täglich nach einer neueren Version suchen", "Check for a newer version once a day", "Rechercher une nouvelle version une fois par jour", "Buscar una versión más reciente una vez al día", "Cercare una versione più recente una volta al giorno",
			"Zuletzt geprüft heute",						"Last checked today",			"Dernière vérification aujourd'hui", "Última comprobación hoy", "Ultimo controllo oggi",
			"Zuletzt geprüft am {0}",						"Last checked on {0}",			"Dernière vérification le {0}", "Última comprobación el {0}", "Ultimo controllo il {0}",
			"Noch nicht geprüft",							"Not checked yet",				"Pas encore vérifié",	"Aún no comprobado",	"Non ancora controllato",
			"Vom Administrator festgelegt",					"Set by your administrator",	"Défini par l'administrateur", "Establecido por el administrador", "Impostato dall'amministratore",
			"Gespeichert",									"Saved",						"Enregistré",			"Guardado",				"Salvato",
			"Nicht gespeichert (keine Schreibrechte) · gilt bis zum Schließen", "Not saved (no write permission) · applies until closing", "Non enregistré (pas de droit d'écriture) · valable jusqu'à la fermeture", "No guardado (sin permiso de escritura) · válido hasta cerrar", "Non salvato (nessun permesso di scrittura) · valido fino alla chiusura",
			"Schließen",									"Close",						"Fermer",				"Cerrar",				"Chiudi",
			"Öffnen",										"Open",							"Ouvrir",				"Abrir",				"Apri",
			"Version {0}",									"Version {0}",					"Version {0}",			"Versión {0}",			"Versione {0}",
			"Hilfe und Anleitung auf www.ixretor.de",		"Help and guide on www.musterfirma.example", "Aide et guide sur www.musterfirma.example", "Ayuda y guía en www.musterfirma.example", "Guida e istruzioni su www.musterfirma.example",
			"Feedback geben",								"Give feedback",				"Donner un avis",		"Enviar comentarios",	"Invia un feedback",
			"Support-Info kopieren",						"Copy support info",			"Copier les infos de support", "Copiar información de soporte", "Copia info di supporto",
			"Version, Windows, Installationsort",			"Version, Windows, install location", "Version, Windows, emplacement d'installation", "Versión, Windows, ubicación de instalación", "Versione, Windows, percorso di installazione",
			"Kopiert",										"Copied",						"Copié",				"Copiado",				"Copiato",
			"Download auf www.ixretor.de",				"Download on www.musterfirma.example",	"Téléchargement sur www.musterfirma.example", "Descarga en www.musterfirma.example", "Download su www.musterfirma.example",
			"Keine neuere Version",							"No newer version",				"Pas de version plus récente", "No hay una versión más reciente", "Nessuna versione più recente",
			"Updateserver nicht erreichbar",				"Update server not reachable",	"Serveur de mise à jour inaccessible", "Servidor de actualización no accesible", "Server degli aggiornamenti non raggiungibile",
			"Der Proxy verlangt eine Anmeldung",			"The proxy requires sign-in",	"Le proxy exige une authentification", "El proxy requiere autenticación", "Il proxy richiede l'autenticazione",
			"Suche ausgeschaltet",							"Check switched off",			"Recherche désactivée",	"Búsqueda desactivada", "Ricerca disattivata",
			"Suche ausgeschaltet – vom Administrator",		"Check switched off – by your administrator", "Recherche désactivée – par l'administrateur", "Búsqueda desactivada – por el administrador", "Ricerca disattivata – dall'amministratore",
			"Zuletzt geprüft {0}",							"Last checked {0}",				"Dernière vérification {0}", "Última comprobación {0}", "Ultimo controllo {0}",
			"heute, {0}",									"today, {0}",					"aujourd'hui, {0}",		"hoy, {0}",				"oggi, {0}",
			"gestern, {0}",									"yesterday, {0}",				"hier, {0}",			"ayer, {0}",			"ieri, {0}",
			"am {0}",										"on {0}",						"le {0}",				"el {0}",				"il {0}",
			"Jetzt prüfen",									"Check now",					"Vérifier maintenant",	"Comprobar ahora",		"Controlla ora",
			"Wird geprüft…",								"Checking…",					"Vérification…",		"Comprobando…",			"Controllo in corso…",
			"Registriert für: {0}",							"Registered to: {0}",			"Enregistré pour : {0}", "Registrado para: {0}", "Registrato per: {0}",
			"Privat kostenlos · Unternehmen und Behörden registrieren sich", "Free for private use · companies and public bodies register", "Gratuit pour les particuliers · les entreprises et administrations s'enregistrent", "Gratis para uso privado · empresas y administraciones se registran", "Gratuito per uso privato · aziende ed enti pubblici si registrano",
			"Registrieren auf www.ixretor.de",			"Register on www.musterfirma.example",	"S'enregistrer sur www.musterfirma.example", "Registrarse en www.musterfirma.example", "Registrarsi su www.musterfirma.example",
			"Rechtliches",									"Legal",						"Mentions légales",		"Información legal",	"Note legali",
			"Hilfe, Feedback, Version und Updates (F1)",	"Help, feedback, version and updates (F1)", "Aide, avis, version et mises à jour (F1)", "Ayuda, comentarios, versión y actualizaciones (F1)", "Guida, feedback, versione e aggiornamenti (F1)",
			"Wird ermittelt…",								"Determining…",					"Détermination…",		"Determinando…",		"Rilevamento…",
			"Weblinks vom Administrator abgeschaltet",		"Web links switched off by your administrator", "Liens web désactivés par l'administrateur", "Enlaces web desactivados por el administrador", "Collegamenti web disattivati dall'amministratore",
			"stimmt mit SHA256 überein · laut Manifest: Original von IxreTor", "matches SHA256 · per manifest: original from Musterfirma", "correspond à SHA256 · selon le manifeste : original de Musterfirma", "coincide con SHA256 · según el manifiesto: original de Musterfirma", "corrisponde a SHA256 · secondo il manifesto: originale di Musterfirma",
			"stimmt NICHT mit SHA256 überein · laut Manifest: kein Original", "does NOT match SHA256 · per manifest: not the original", "ne correspond PAS à SHA256 · selon le manifeste : pas l'original", "NO coincide con SHA256 · según el manifiesto: no es el original", "NON corrisponde a SHA256 · secondo il manifesto: non è l'originale",
			"Datei wird geöffnet…",							"Opening file…",				"Ouverture du fichier…", "Abriendo el archivo…", "Apertura del file…",
			"Keine Datei angegeben.",						"No file specified.",			"Aucun fichier indiqué.", "No se ha indicado ningún archivo.", "Nessun file indicato.",
			"Datei auf dieses Fenster ziehen oder über das Kontextmenü im Explorer aufrufen.", "Drag a file onto this window or open one from the Explorer context menu.", "Faites glisser un fichier sur cette fenêtre ou ouvrez-en un depuis le menu contextuel de l'Explorateur.", "Arrastre un archivo a esta ventana o ábralo desde el menú contextual del Explorador.", "Trascina un file su questa finestra o aprine uno dal menu contestuale di Esplora file.",
			"Datei hierher ziehen",							"Drop a file here",				"Déposer un fichier ici", "Suelte un archivo aquí", "Trascina qui un file",
			"Neue Version {0} verfügbar",					"New version {0} available",	"Nouvelle version {0} disponible", "Nueva versión {0} disponible", "Nuova versione {0} disponibile",
			"Öffnet die Download-Seite auf www.ixretor.de", "Opens the download page on www.musterfirma.example", "Ouvre la page de téléchargement sur www.musterfirma.example", "Abre la página de descarga en www.musterfirma.example", "Apre la pagina di download su www.musterfirma.example",
			"Was bedeutet dieser Status?",					"What does this status mean?",	"Que signifie cet état ?", "¿Qué significa este estado?", "Cosa significa questo stato?",
			"mit Klick auch die Hilfe auf www.ixretor.de","click also opens the help on www.musterfirma.example", "un clic ouvre aussi l'aide sur www.musterfirma.example", "al hacer clic se abre también la ayuda en www.musterfirma.example", "un clic apre anche la guida su www.musterfirma.example",
			"Öffnet www.ixretor.de",						"Opens www.musterfirma.example",		"Ouvre www.musterfirma.example", "Abre www.musterfirma.example", "Apre www.musterfirma.example",
			"Hilfe & Feedback",								"Help & feedback",				"Aide & avis",			"Ayuda y comentarios",	"Guida e feedback",
			"Hilfe & Feedback (F1)",							"Help & feedback (F1)",			"Aide & avis (F1)",		"Ayuda y comentarios (F1)", "Guida e feedback (F1)",
			"Öffnet Hilfe und Feedback zu File-TorraVo auf www.ixretor.de", "Opens help and feedback for File-TorraVo on www.musterfirma.example", "Ouvre l'aide et les avis sur File-TorraVo sur www.musterfirma.example", "Abre la ayuda y los comentarios de File-TorraVo en www.musterfirma.example", "Apre guida e feedback su File-TorraVo su www.musterfirma.example",
			"Das ist ein Ordner, keine Datei.",				"This is a folder, not a file.",	"C'est un dossier, pas un fichier.", "Es una carpeta, no un archivo.", "È una cartella, non un file.",
			"Datei nicht gefunden.",						"File not found.",				"Fichier introuvable.",	"Archivo no encontrado.", "File non trovato.",
			"Datei nicht lesbar.",							"File not readable.",				"Fichier illisible.",	"Archivo ilegible.",	"File illeggibile.",
			"Prüfsummen werden berechnet…",					"Calculating checksums…",		"Calcul des sommes de contrôle…", "Calculando sumas de comprobación…", "Calcolo dei checksum…",
			"Wird abgebrochen…",							"Cancelling…",					"Annulation…",			"Cancelando…",			"Annullamento…",
			"Fertig",										"Done",							"Terminé",				"Listo",				"Fatto",
			"Abgebrochen",									"Cancelled",					"Annulé",				"Cancelado",			"Annullato",
			"Die Prüfsummen wurden nicht berechnet.",		"The checksums were not calculated.", "Les sommes de contrôle n'ont pas été calculées.", "No se han calculado las sumas de comprobación.", "I checksum non sono stati calcolati.",
			"{0} von {1} {2} · {3} %",				"{0} of {1} {2} · {3} %",		"{0} sur {1} {2} · {3} %",	"{0} de {1} {2} · {3} %",	"{0} di {1} {2} · {3} %",
			"{0} in {1} s",						"{0} in {1} s",				"{0} en {1} s",			"{0} en {1} s",				"{0} in {1} s",
			"{0} in unter 0,1 s",				"{0} in under 0.1 s",		"{0} en moins de 0,1 s", "{0} en menos de 0,1 s",	"{0} in meno di 0,1 s",
			"Byte",										"bytes",		"octets",		"bytes",		"byte",
			"Achtung: Datei während des Rechnens geändert · Prüfsummen ohne festen Stand", "Warning: file changed during calculation · checksums without a fixed state", "Attention : fichier modifié pendant le calcul · sommes de contrôle sans état figé", "Atención: archivo modificado durante el cálculo · sumas sin estado fijo", "Attenzione: file modificato durante il calcolo · checksum senza stato fisso",
			"Achtung: Datei während des Rechnens gelöscht · Prüfsummen ohne festen Stand", "Warning: file deleted during calculation · checksums without a fixed state", "Attention : fichier supprimé pendant le calcul · sommes de contrôle sans état figé", "Atención: archivo eliminado durante el cálculo · sumas sin estado fijo", "Attenzione: file eliminato durante il calcolo · checksum senza stato fisso",
			"Achtung: Datei ist anderswo zum Schreiben geöffnet · Angaben ohne festen Stand", "Warning: file is open for writing elsewhere · results without a fixed state", "Attention : fichier ouvert en écriture ailleurs · données sans état figé", "Atención: archivo abierto para escritura en otro lugar · datos sin estado fijo", "Attenzione: file aperto in scrittura altrove · dati senza stato fisso",
			"Achtung: Der Pfad führt inzwischen zu einer anderen Datei · geprüft ist die ursprüngliche", "Warning: the path now leads to a different file · the original one was checked", "Attention : le chemin mène désormais à un autre fichier · c'est l'original qui a été vérifié", "Atención: la ruta lleva ahora a otro archivo · se ha comprobado el original", "Attenzione: il percorso porta ora a un altro file · è stato controllato l'originale",
			"Kopiert: {0}",								"Copied: {0}",					"Copié : {0}",			"Copiado: {0}",			"Copiato: {0}",
			"Kopiert: alle Angaben",					"Copied: all values",			"Copié : toutes les données", "Copiado: todos los datos", "Copiato: tutti i dati",
			"Zwischenablage ist belegt · nicht kopiert.", "Clipboard is busy · not copied.", "Presse-papiers occupé · non copié.", "Portapapeles ocupado · no copiado.", "Appunti occupati · non copiato.",
			"Zwischenablage ist belegt · nichts eingefügt.", "Clipboard is busy · nothing pasted.", "Presse-papiers occupé · rien collé.", "Portapapeles ocupado · nada pegado.", "Appunti occupati · niente incollato.",
			"Mehrere Dateien gezogen · geprüft wird die erste.", "Several files dropped · the first one is checked.", "Plusieurs fichiers déposés · seul le premier est vérifié.", "Varios archivos soltados · se comprueba el primero.", "Più file trascinati · viene controllato il primo.",
			"keine Angabe",							"not specified",				"non indiqué",			"no especificado",		"non specificato",
			"wird geprüft…",						"checking…",					"vérification…",		"comprobando…",			"controllo…",
			"nicht geprüft",						"not checked",					"non vérifié",			"no comprobado",		"non controllato",
			"wird berechnet…",						"calculating…",					"calcul…",				"calculando…",			"calcolo…",
			"abgebrochen",							"cancelled",					"annulé",				"cancelado",			"annullato",
			"nicht berechnet",						"not calculated",				"non calculé",			"no calculado",			"non calcolato",
			"nicht verfügbar (FIPS-Richtlinie)",	"not available (FIPS policy)",	"non disponible (stratégie FIPS)", "no disponible (directiva FIPS)", "non disponibile (criterio FIPS)",
			"unbekanntes Verfahren",				"unknown algorithm",			"algorithme inconnu",	"algoritmo desconocido", "algoritmo sconosciuto",
			"Gültig (Valid)",						"Valid",						"Valide (Valid)",		"Válida (Valid)",		"Valida (Valid)",
			"Gültig signiert, Signierer nicht ermittelt", "Validly signed, signer not determined", "Signature valide, signataire non déterminé", "Firma válida, firmante no determinado", "Firma valida, firmatario non determinato",
			"Gültig über Windows-Katalog",			"Valid via Windows catalog",	"Valide via le catalogue Windows", "Válida mediante el catálogo de Windows", "Valida tramite il catalogo di Windows",
			"Gültig signiert von {0}",				"Validly signed by {0}",		"Signé valablement par {0}", "Firmado válidamente por {0}", "Firmato validamente da {0}",
			"Gültig signiert von {0}, aber ohne Zeitstempel", "Validly signed by {0}, but without a timestamp", "Signé valablement par {0}, mais sans horodatage", "Firmado válidamente por {0}, pero sin marca de tiempo", "Firmato validamente da {0}, ma senza marca temporale",
			"Signatur ungültig (NotSigned)",		"Signature invalid (NotSigned)", "Signature non valide (NotSigned)", "Firma no válida (NotSigned)", "Firma non valida (NotSigned)",
			"Ungültig: Signaturblock vorhanden, Signatur stimmt nicht", "Invalid: signature block present, signature does not match", "Non valide : bloc de signature présent, signature incorrecte", "No válida: bloque de firma presente, la firma no coincide", "Non valida: blocco di firma presente, la firma non corrisponde",
			"Nicht signiert (NotSigned)",			"Not signed (NotSigned)",		"Non signé (NotSigned)", "Sin firmar (NotSigned)", "Non firmato (NotSigned)",
			"Nicht signiert",						"Not signed",					"Non signé",			"Sin firmar",			"Non firmato",
			"Ungültig: Inhalt nach dem Signieren verändert", "Invalid: content changed after signing", "Non valide : contenu modifié après la signature", "No válida: contenido modificado tras la firma", "Non valida: contenuto modificato dopo la firma",
			"Ungültig: Signaturblock beschädigt",	"Invalid: signature block damaged", "Non valide : bloc de signature endommagé", "No válida: bloque de firma dañado", "Non valida: blocco di firma danneggiato",
			"Nicht vertrauenswürdig (NotTrusted)",	"Not trusted (NotTrusted)",		"Non approuvé (NotTrusted)", "No confiable (NotTrusted)", "Non attendibile (NotTrusted)",
			"Signiert von {0}, aber nicht vertrauenswürdig", "Signed by {0}, but not trusted", "Signé par {0}, mais non approuvé", "Firmado por {0}, pero no confiable", "Firmato da {0}, ma non attendibile",
			"Dateityp trägt keine Signatur (NotSupportedFileFormat)", "File type carries no signature (NotSupportedFileFormat)", "Type de fichier sans signature (NotSupportedFileFormat)", "El tipo de archivo no admite firma (NotSupportedFileFormat)", "Il tipo di file non supporta firme (NotSupportedFileFormat)",
			"Signaturverfahren nicht unterstützt",	"Signature algorithm not supported", "Algorithme de signature non pris en charge", "Algoritmo de firma no compatible", "Algoritmo di firma non supportato",
			"Unbekannt",							"Unknown",						"Inconnu",				"Desconocido",			"Sconosciuto",
			"Signatur nicht prüfbar ({0})",			"Signature cannot be checked ({0})", "Signature non vérifiable ({0})", "Firma no verificable ({0})", "Firma non verificabile ({0})",
			"Nicht vertrauenswürdig, angeblich von {0}", "Not trusted, allegedly by {0}", "Non approuvé, prétendument de {0}", "No confiable, supuestamente de {0}", "Non attendibile, presumibilmente di {0}",
			"Keine Signatur",						"No signature",					"Pas de signature",		"Sin firma",			"Nessuna firma",
			"Nicht vertrauenswürdig",				"Not trusted",					"Non approuvé",			"No confiable",			"Non attendibile",
			"Stammzertifikat nicht vertrauenswürdig", "Root certificate not trusted", "Certificat racine non approuvé", "Certificado raíz no confiable", "Certificato radice non attendibile",
			"Zertifikatskette unvollständig",		"Certificate chain incomplete", "Chaîne de certificats incomplète", "Cadena de certificados incompleta", "Catena di certificati incompleta",
			"Zertifikat abgelaufen, Signatur ohne Zeitstempel", "Certificate expired, signature without timestamp", "Certificat expiré, signature sans horodatage", "Certificado caducado, firma sin marca de tiempo", "Certificato scaduto, firma senza marca temporale",
			"Signiert von {0}, aber abgelaufen und ohne Zeitstempel", "Signed by {0}, but expired and without a timestamp", "Signé par {0}, mais expiré et sans horodatage", "Firmado por {0}, pero caducado y sin marca de tiempo", "Firmato da {0}, ma scaduto e senza marca temporale",
			"Zertifikat widerrufen",				"Certificate revoked",			"Certificat révoqué",	"Certificado revocado",	"Certificato revocato",
			"Ungültig: Zertifikat widerrufen",		"Invalid: certificate revoked", "Non valide : certificat révoqué", "No válida: certificado revocado", "Non valida: certificato revocato",
			"Zertifikat im Signaturblock verfälscht", "Certificate in signature block tampered with", "Certificat du bloc de signature falsifié", "Certificado del bloque de firma manipulado", "Certificato nel blocco di firma manomesso",
			"Ungültig: Zertifikat im Signaturblock verfälscht", "Invalid: certificate in signature block tampered with", "Non valide : certificat du bloc de signature falsifié", "No válida: certificado del bloque de firma manipulado", "Non valida: certificato nel blocco di firma manomesso",
			"Signaturblock verändert",				"Signature block modified",		"Bloc de signature modifié", "Bloque de firma modificado", "Blocco di firma modificato",
			"Ungültig: Signaturblock verändert",	"Invalid: signature block modified", "Non valide : bloc de signature modifié", "No válida: bloque de firma modificado", "Non valida: blocco di firma modificato",
			"Zeitstempel ungültig",					"Timestamp invalid",			"Horodatage non valide", "Marca de tiempo no válida", "Marca temporale non valida",
			"Ungültig: Zeitstempel der Signatur stimmt nicht", "Invalid: signature timestamp does not match", "Non valide : l'horodatage de la signature est incorrect", "No válida: la marca de tiempo de la firma no coincide", "Non valida: la marca temporale della firma non corrisponde",
			"Signaturblock beschädigt",				"Signature block damaged",		"Bloc de signature endommagé", "Bloque de firma dañado", "Blocco di firma danneggiato",
			"Nicht eingebettet signiert, Katalog nicht geprüft", "No embedded signature, catalog not checked", "Pas de signature intégrée, catalogue non vérifié", "Sin firma incrustada, catálogo no comprobado", "Nessuna firma incorporata, catalogo non controllato",
			"eingebettet",							"embedded",						"intégrée",				"incrustada",			"incorporata",
			"Katalog",								"catalog",						"catalogue",			"catálogo",				"catalogo",
			"{0} Signaturen",						"{0} signatures",				"{0} signatures",		"{0} firmas",			"{0} firme",
			"Katalogsuche ab 512 MB übersprungen",	"catalog lookup skipped above 512 MB", "recherche dans le catalogue ignorée au-delà de 512 Mo", "búsqueda en el catálogo omitida a partir de 512 MB", "ricerca nel catalogo saltata oltre 512 MB",
			"kein Zeitstempel",						"no timestamp",					"pas d'horodatage",		"sin marca de tiempo",	"nessuna marca temporale",
			"Gegensignatur",							"countersignature",				"contre-signature",		"contrafirma",			"controfirma",
			"ungeprüft: ",								"unverified: ",					"non vérifié : ",		"sin verificar: ",		"non verificato: ",
			" (abgelaufen, Zeitstempel gilt)",		" (expired, timestamp holds)",	" (expiré, l'horodatage fait foi)", " (caducado, la marca de tiempo es válida)", " (scaduto, vale la marca temporale)",
			"{0}: Zertifikat abgelaufen; der Zeitstempel hält die Signatur gültig", "{0}: certificate expired; the timestamp keeps the signature valid", "{0} : certificat expiré ; l'horodatage maintient la signature valide", "{0}: certificado caducado; la marca de tiempo mantiene la firma válida", "{0}: certificato scaduto; la marca temporale mantiene valida la firma",
			"{0} · geprüft ohne Netz, die Sperrlage des Zertifikats ist nicht geprüft", "{0} · checked offline, the certificate's revocation status was not checked", "{0} · vérifié hors ligne, la révocation du certificat n'a pas été vérifiée", "{0} · comprobado sin red, la revocación del certificado no se ha comprobado", "{0} · controllato offline, la revoca del certificato non è stata controllata",
			"unbekannt",							"unknown",						"inconnu",				"desconocido",			"sconosciuto",
			"Gültig: Inhalt unverändert, Zertifikatskette vertrauenswürdig.", "Valid: content unchanged, certificate chain trusted.", "Valide : contenu inchangé, chaîne de certificats de confiance.", "Válida: contenido sin cambios, cadena de certificados de confianza.", "Valida: contenuto invariato, catena di certificati attendibile.",
			"Keine Signatur: Herkunft nicht belegt, nicht zwingend schädlich.", "No signature: origin not proven, not necessarily harmful.", "Pas de signature : origine non prouvée, pas forcément nuisible.", "Sin firma: origen no demostrado, no necesariamente dañino.", "Nessuna firma: origine non provata, non necessariamente dannoso.",
			"Inhalt nach dem Signieren verändert: nicht ausführen.", "Content changed after signing: do not run it.", "Contenu modifié après la signature : ne pas exécuter.", "Contenido modificado tras la firma: no ejecutar.", "Contenuto modificato dopo la firma: non eseguire.",
			"Zertifikat auf diesem Rechner ausdrücklich nicht vertrauenswürdig.", "Certificate explicitly distrusted on this computer.", "Certificat explicitement non approuvé sur cet ordinateur.", "Certificado explícitamente no confiable en este equipo.", "Certificato esplicitamente non attendibile su questo computer.",
			"Dateityp ohne Signaturformat: eine Signatur ist hier nicht möglich.", "File type without signature format: a signature is not possible here.", "Type de fichier sans format de signature : signature impossible ici.", "Tipo de archivo sin formato de firma: aquí no es posible una firma.", "Tipo di file senza formato di firma: qui una firma non è possibile.",
			"Signaturverfahren wird von diesem Windows nicht unterstützt.", "Signature algorithm not supported by this Windows.", "Algorithme de signature non pris en charge par ce Windows.", "Algoritmo de firma no compatible con esta versión de Windows.", "Algoritmo di firma non supportato da questa versione di Windows.",
			"Nicht prüfbar: Kette unvollständig, abgelaufen oder Wurzel unbekannt.", "Not verifiable: chain incomplete, expired or root unknown.", "Non vérifiable : chaîne incomplète, expirée ou racine inconnue.", "No verificable: cadena incompleta, caducada o raíz desconocida.", "Non verificabile: catena incompleta, scaduta o radice sconosciuta.",
			"Laut lokaler Sperrliste nicht widerrufen.",	"Not revoked according to the local revocation list.", "Non révoqué selon la liste de révocation locale.", "No revocado según la lista de revocación local.", "Non revocato secondo l'elenco di revoca locale.",
			"Sperrlage unbekannt: ohne Netz normal, Windows prüft beim Start selbst.", "Revocation unknown: normal offline; Windows checks on launch itself.", "Révocation inconnue : normal hors ligne, Windows vérifie au lancement.", "Revocación desconocida: normal sin red, Windows lo comprueba al abrir.", "Revoca sconosciuta: normale offline, Windows controlla all'avvio.",
			"Sperrlage nicht prüfbar: das Zertifikat nennt keine Sperrliste.", "Revocation not checkable: the certificate names no revocation list.", "Révocation non vérifiable : le certificat n'indique aucune liste.", "Revocación no verificable: el certificado no indica ninguna lista.", "Revoca non verificabile: il certificato non indica alcun elenco.",
			"Zertifikat widerrufen: die Signatur ist nicht mehr vertrauenswürdig.", "Certificate revoked: the signature is no longer trustworthy.", "Certificat révoqué : la signature n'est plus digne de confiance.", "Certificado revocado: la firma ya no es de confianza.", "Certificato revocato: la firma non è più attendibile.",
			"Zertifikat nach der Signatur widerrufen: Vorsicht bei dieser Datei.", "Certificate revoked after signing: treat this file with caution.", "Certificat révoqué après la signature : prudence avec ce fichier.", "Certificado revocado tras la firma: precaución con este archivo.", "Certificato revocato dopo la firma: attenzione a questo file.",
			"nicht gesperrt",						"not revoked",					"non révoqué",			"no revocado",			"non revocato",
			"Sperrlage unbekannt",					"revocation unknown",			"révocation inconnue",	"revocación desconocida", "revoca sconosciuta",
			"Sperrlage nicht prüfbar",				"revocation not checkable",		"révocation non vérifiable", "revocación no verificable", "revoca non verificabile",
			"inzwischen widerrufen",				"since revoked",				"révoqué depuis",		"revocado desde entonces", "revocato nel frattempo",
			"Zertifikat widerrufen (CERT_E_REVOKED)", "Certificate revoked (CERT_E_REVOKED)", "Certificat révoqué (CERT_E_REVOKED)", "Certificado revocado (CERT_E_REVOKED)", "Certificato revocato (CERT_E_REVOKED)",
			"Gültig – Zertifikat inzwischen widerrufen", "Valid – certificate since revoked", "Valide – certificat révoqué depuis", "Válida – certificado revocado desde entonces", "Valida – certificato revocato nel frattempo",
			"Gültig – Zertifikat seit {0} widerrufen", "Valid – certificate revoked since {0}", "Valide – certificat révoqué depuis le {0}", "Válida – certificado revocado desde el {0}", "Valida – certificato revocato dal {0}",
			"{0} · geprüft ohne Netz · Sperrliste vom {1}",				"{0} · checked offline · CRL of {1}",				"{0} · vérifié hors ligne · liste de révocation du {1}",				"{0} · comprobado sin red · lista de revocación del {1}",				"{0} · controllato offline · elenco di revoca del {1}",
			"{0} · geprüft ohne Netz · Sperrliste vom {1}, gültig bis {2}", "{0} · checked offline · CRL of {1}, valid until {2}", "{0} · vérifié hors ligne · liste de révocation du {1}, valide jusqu'au {2}", "{0} · comprobado sin red · lista de revocación del {1}, válida hasta el {2}", "{0} · controllato offline · elenco di revoca del {1}, valido fino al {2}",
			"{0} · geprüft ohne Netz · keine Sperrliste im Zwischenspeicher (ohne Netz normal)", "{0} · checked offline · no CRL in the local cache (normal offline)", "{0} · vérifié hors ligne · aucune liste de révocation en cache (normal hors ligne)", "{0} · comprobado sin red · sin lista de revocación en la caché (normal sin red)", "{0} · controllato offline · nessun elenco di revoca nella cache (normale offline)",
			"{0} · geprüft ohne Netz · das Zertifikat nennt keine Sperrliste", "{0} · checked offline · the certificate names no CRL", "{0} · vérifié hors ligne · le certificat n'indique aucune liste de révocation", "{0} · comprobado sin red · el certificado no indica ninguna lista de revocación", "{0} · controllato offline · il certificato non indica alcun elenco di revoca",
			"{0} · laut Sperrliste vom {1}",							"{0} · per CRL of {1}",								"{0} · selon la liste de révocation du {1}",						"{0} · según la lista de revocación del {1}",						"{0} · secondo l'elenco di revoca del {1}",
			"widerrufen seit {0}",					"revoked since {0}",			"révoqué depuis le {0}",	"revocado desde el {0}", "revocato dal {0}",
			"Sperrlage des Katalogzertifikats", "revocation status of the catalog certificate", "révocation du certificat du catalogue", "revocación del certificado del catálogo", "revoca del certificato del catalogo",
			"Sperrlage",							"Revocation",					"Révocation",			"Revocación",			"Revoca",
			"zur Signaturzeit {0} · heute {1}",		"at signing time {0} · today {1}", "à la signature {0} · aujourd'hui {1}", "en la firma {0} · hoy {1}", "alla firma {0} · oggi {1}",
			"Sperrliste vom {0}",					"CRL of {0}",				"liste de révocation du {0}", "lista de revocación del {0}", "elenco di revoca del {0}",
			"nicht prüfbar",						"not checkable",				"non vérifiable",		"no verificable",		"non verificabile",
			"widerrufen",							"revoked",					"révoqué",				"revocado",				"revocato",
			"Zeitstempel",							"Timestamp",					"Horodatage",			"Marca de tiempo",		"Marca temporale",
			"Zeitstempelstelle",					"Timestamp authority",			"Autorité d'horodatage", "Autoridad de marca de tiempo", "Autorità di marcatura temporale",
			"Zeitstempelstelle unbekannt",			"timestamp authority unknown",	"autorité d'horodatage inconnue", "autoridad de marca de tiempo desconocida", "autorità di marcatura temporale sconosciuta",
			"angenommen",							"accepted",						"accepté",				"aceptada",				"accettata",
			"nicht angenommen",						"not accepted",					"non accepté",			"no aceptada",			"non accettata",
			"keiner · läuft mit dem Zertifikat ab",	"none · expires with the certificate", "aucun · expire avec le certificat", "ninguna · caduca con el certificado", "nessuna · scade con il certificato",
			"Authenticode-Gegensignatur",			"Authenticode countersignature", "contre-signature Authenticode", "contrafirma Authenticode", "controfirma Authenticode",
			" · EV-Zertifikat",						" · EV certificate",			" · certificat EV",		" · certificado EV",	" · certificato EV",
			" · OV-Zertifikat",						" · OV certificate",			" · certificat OV",		" · certificado OV",	" · certificato OV",
			"EV-Zertifikat",							"EV certificate",				"certificat EV",		"certificado EV",		"certificato EV",
			"Extended Validation: Identität streng geprüft, Schlüssel in Hardware; für SmartScreen seit 2024 ohne Bedeutung", "Extended Validation: identity strictly verified, key in hardware; irrelevant for SmartScreen since 2024", "Extended Validation : identité strictement vérifiée, clé dans un matériel ; sans effet pour SmartScreen depuis 2024", "Extended Validation: identidad verificada estrictamente, clave en hardware; sin efecto para SmartScreen desde 2024", "Extended Validation: identità verificata rigorosamente, chiave in hardware; irrilevante per SmartScreen dal 2024",
			"Organization Validation: Identität der Organisation geprüft", "Organization Validation: identity of the organization verified", "Organization Validation : identité de l'organisation vérifiée", "Organization Validation: identidad de la organización verificada", "Organization Validation: identità dell'organizzazione verificata",
			"Zertifikat anzeigen…",						"Show certificate…",					"Afficher le certificat…", "Mostrar certificado…", "Mostra certificato…",
			"Öffnet den Zertifikatsdialog von Windows",	"Opens the Windows certificate dialog", "Ouvre la boîte de dialogue de certificat de Windows", "Abre el diálogo de certificados de Windows", "Apre la finestra del certificato di Windows",
			"Windows zeigt das Zertifikat zum heutigen Tag, die Karte zur Signaturzeit", "Windows shows the certificate as of today, the card as of the signing time", "Windows montre le certificat à la date du jour, la carte à la date de signature", "Windows muestra el certificado a fecha de hoy, la tarjeta a la fecha de la firma", "Windows mostra il certificato alla data odierna, la scheda alla data della firma",
			"Zertifikat des Katalogs",					"certificate of the catalog",			"certificat du catalogue", "certificado del catálogo", "certificato del catalogo",
			"Kein Zertifikat in der Datei",				"No certificate in the file",			"Aucun certificat dans le fichier", "Ningún certificado en el archivo", "Nessun certificato nel file",
			"Datei nicht lesbar",						"File not readable",					"Fichier illisible", "Archivo ilegible", "File illeggibile",
			"Signierer nicht ermittelt",				"Signer not determined",				"Signataire non déterminé", "Firmante no determinado", "Firmatario non determinato",
			"Kopieren: {0}",							"Copy: {0}",							"Copier : {0}",			"Copiar: {0}",			"Copia: {0}",
			"Geprüft mit",								"Checked with",					"Vérifié avec",				"Comprobado con",			"Controllato con",
			"{0} am {1}",								"{0} on {1}",					"{0} le {1}",				"{0} el {1}",				"{0} il {1}",
			"Herkunft",									"Origin",						"Origine",					"Origen",					"Origine",
			"nicht gekennzeichnet",						"not marked",					"non marqué",				"sin marcar",				"non contrassegnato",
			"Dieser Computer",							"My Computer",					"Ordinateur local",			"Equipo local",				"Computer locale",
			"Lokales Intranet",							"Local intranet",				"Intranet local",			"Intranet local",			"Intranet locale",
			"Vertrauenswürdige Sites",					"Trusted sites",				"Sites de confiance",		"Sitios de confianza",		"Siti attendibili",
			"Internet",									"Internet",						"Internet",					"Internet",					"Internet",
			"Eingeschränkte Sites",						"Restricted sites",				"Sites sensibles",			"Sitios restringidos",		"Siti con restrizioni",
			"Windows warnt bei neuen Dateien aus dem Internet; das sagt nichts über Signatur und Inhalt", "Windows warns about new files from the Internet; that says nothing about signature or content", "Windows avertit pour les nouveaux fichiers venant d'Internet ; cela ne dit rien de la signature ni du contenu", "Windows avisa con los archivos nuevos de Internet; eso no dice nada sobre la firma ni el contenido", "Windows avvisa per i nuovi file da Internet; questo non dice nulla su firma e contenuto",
			"Ohne Kennzeichnung: nicht aus dem Internet geladen, von einer Freigabe, von FAT/exFAT oder entpackt – oder die Kennzeichnung ist entfernt (Zulassen)", "Not marked: not downloaded from the Internet, from a share, from FAT/exFAT or extracted – or the mark was removed (Unblock)", "Sans marquage : pas téléchargé d'Internet, venant d'un partage, de FAT/exFAT ou extrait – ou le marquage a été retiré (Débloquer)", "Sin marca: no descargado de Internet, de un recurso compartido, de FAT/exFAT o extraído – o la marca se ha eliminado (Desbloquear)", "Senza contrassegno: non scaricato da Internet, da una condivisione, da FAT/exFAT o estratto – oppure il contrassegno è stato rimosso (Sblocca)",
			"aus {0}-Datei",							"from {0} file",				"du fichier {0}",			"del archivo {0}",			"dal file {0}",
			"aus {0}",									"from {0}",						"de {0}",					"de {0}",					"da {0}",
			"stimmt mit {0} überein · {1}",				"matches {0} · {1}",			"correspond à {0} · {1}",	"coincide con {0} · {1}",	"corrisponde a {0} · {1}",
			"stimmt NICHT mit {0} überein · {1}",		"does NOT match {0} · {1}",		"ne correspond PAS à {0} · {1}", "NO coincide con {0} · {1}", "NON corrisponde a {0} · {1}",
			"Beilage ohne passenden Namen",				"sidecar without a matching name", "fichier annexe sans nom correspondant", "archivo adjunto sin nombre coincidente", "file allegato senza nome corrispondente",
			"Soll aus {0} im selben Ordner. Übereinstimmung heißt: beide gehören zusammen – nicht, dass sie echt sind. Vergleichen Sie mit der Prüfsumme der Download-Seite.", "Expected value from {0} in the same folder. A match means both belong together – not that they are genuine. Compare with the checksum on the download page.", "Valeur attendue issue de {0} dans le même dossier. Une correspondance signifie que les deux vont ensemble – pas qu'ils sont authentiques. Comparez avec la somme de contrôle de la page de téléchargement.", "Valor esperado de {0} en la misma carpeta. Una coincidencia significa que ambos van juntos, no que sean auténticos. Compare con la suma de comprobación de la página de descarga.", "Valore atteso da {0} nella stessa cartella. Una corrispondenza significa che i due appartengono insieme – non che siano autentici. Confronta con il checksum della pagina di download.",
			"{0} gefunden, keine Zeile zu {1}",			"{0} found, no line for {1}",	"{0} trouvé, aucune ligne pour {1}", "{0} encontrado, sin línea para {1}", "{0} trovato, nessuna riga per {1}",
			"kein Soll (Beilage ohne Zeile zu {0})",	"no expected value (sidecar without a line for {0})", "pas de valeur attendue (fichier annexe sans ligne pour {0})", "sin valor esperado (archivo adjunto sin línea para {0})", "nessun valore atteso (file allegato senza riga per {0})",
			"Vergleich",								"Comparison",					"Comparaison",				"Comparación",				"Confronto",
			"Soll aus {0}",								"expected value from {0}",		"valeur attendue de {0}",	"valor esperado de {0}",	"valore atteso da {0}",
			"laut Manifest",							"per manifest",					"selon le manifeste",		"según el manifiesto",		"secondo il manifesto",
			"eingegeben",								"entered",						"saisi",					"introducido",				"inserito",
			"Herausgeber (DN)",							"Publisher (DN)",			"Éditeur (DN)",		"Editor (DN)",		"Autore (DN)",
			"Aussteller (DN)",							"Issuer (DN)",				"Émetteur (DN)",	"Emisor (DN)",		"Emittente (DN)",
			"Kette",									"Chain",					"Chaîne",			"Cadena",			"Catena",
			"Verfahren",								"Algorithm",				"Algorithme",		"Algoritmo",		"Algoritmo",
			"Fingerabdruck (SHA-1)",					"Thumbprint (SHA-1)",		"Empreinte (SHA-1)", "Huella digital (SHA-1)", "Impronta (SHA-1)",
			"Seriennummer",								"Serial number",			"Numéro de série",	"Número de serie",	"Numero di serie",
			"Gültig von",								"Valid from",				"Valide à partir du", "Válido desde",	"Valido dal",
			"Richtlinie",								"Policy",					"Stratégie",		"Directiva",		"Criterio",
			"keine",									"none",						"aucune",			"ninguna",			"nessuna",
			"Signatur {0}",							"Signature {0}",				"Signature {0}",		"Firma {0}",			"Firma {0}",
			"{0} weitere",							"{0} more",						"{0} de plus",			"{0} más",				"{0} altre",
			"geprüft",								"verified",						"vérifié",				"verificada",			"verificata",
			"Benutzer",								"user",							"utilisateur",			"usuario",				"utente",
			"Rechner",								"computer",						"ordinateur",			"equipo",				"computer",
			" · vertrauenswürdiger Herausgeber ({0})", " · trusted publisher ({0})", " · éditeur approuvé ({0})", " · editor de confianza ({0})", " · autore attendibile ({0})",
			"Nicht geprüft",						"Not checked",					"Non vérifié",			"No comprobado",		"Non controllato",
			"nicht lesbar", "not readable", "illisible", "ilegible", "illeggibile",
			"Erneut versuchen", "Try again", "Réessayer", "Reintentar", "Riprova",
			"Sperrstatus online prüfen…",		"Check revocation online…",				"Vérifier la révocation en ligne…", "Comprobar revocación en línea…", "Verifica revoca online…",
			"Sperrstatus wird online geprüft…",	"Checking revocation online…",			"Vérification de la révocation en ligne…", "Comprobando la revocación en línea…", "Verifica della revoca online…",
			"Sperrstatus online: keine Antwort in 15 s", "Revocation online: no answer within 15 s", "Révocation en ligne : pas de réponse en 15 s", "Revocación en línea: sin respuesta en 15 s", "Revoca online: nessuna risposta entro 15 s",
			"Sperrstatus online geprüft",		"Revocation checked online",			"Révocation vérifiée en ligne",			"Revocación comprobada en línea",		"Revoca verificata online",
			"online, {0}",						"online, {0}",							"en ligne, {0}",					"en línea, {0}",					"online, {0}",
			"Fragt Sperrliste und OCSP-Dienst aus dem Zertifikat der Datei ab (übermittelt dessen Seriennummer an die Zertifizierungsstelle) – nie von selbst", "Queries the CRL and OCSP service named in the file's certificate (sends its serial number to the certification authority) – never on its own", "Interroge la liste de révocation et le service OCSP indiqués dans le certificat du fichier (transmet son numéro de série à l'autorité de certification) – jamais de lui-même", "Consulta la lista de revocación y el servicio OCSP del certificado del archivo (envía su número de serie a la autoridad de certificación) – nunca por sí solo", "Interroga l'elenco di revoca e il servizio OCSP indicati nel certificato del file (invia il suo numero di serie all'autorità di certificazione) – mai da solo",
			"Vom Administrator abgeschaltet",	"Switched off by your administrator",	"Désactivé par l'administrateur",	"Desactivado por el administrador",	"Disattivato dall'amministratore",
			"keine Prüfsumme bekannter Länge (32, 40, 64, 96 oder 128 Hex-Zeichen)", "no checksum of known length (32, 40, 64, 96 or 128 hex characters)", "pas de somme de contrôle de longueur connue (32, 40, 64, 96 ou 128 caractères hex)", "ninguna suma de comprobación de longitud conocida (32, 40, 64, 96 o 128 caracteres hex)", "nessun checksum di lunghezza nota (32, 40, 64, 96 o 128 caratteri esadecimali)",
			"{0} wird noch berechnet…",			"{0} is still being calculated…",		"{0} est encore en cours de calcul…", "{0} todavía se está calculando…", "{0} è ancora in calcolo…",
			"{0} ist nicht berechnet",			"{0} has not been calculated",			"{0} n'a pas été calculé",			"{0} no se ha calculado",			"{0} non è stato calcolato",
			"stimmt mit {0} überein",			"matches {0}",							"correspond à {0}",					"coincide con {0}",					"corrisponde a {0}",
			"stimmt NICHT mit {0} überein",		"does NOT match {0}",					"ne correspond PAS à {0}",			"NO coincide con {0}",				"NON corrisponde a {0}",
			// Öffnungsfehlermeldungen
			"Datei nicht gefunden",				"File not found",						"Fichier introuvable",				"Archivo no encontrado",			"File non trovato",
			"Kein Leserecht",					"No read permission",					"Pas de droit de lecture",			"Sin permiso de lectura",			"Nessun permesso di lettura",
			"Pfad zu lang",						"Path too long",						"Chemin trop long",					"Ruta demasiado larga",				"Percorso troppo lungo",
			"Datei ist in Benutzung",			"File is in use",						"Fichier en cours d'utilisation",	"El archivo está en uso",			"Il file è in uso",
			"Datenträger nicht erreichbar",		"Drive not reachable",					"Lecteur inaccessible",				"Unidad no accesible",				"Unità non raggiungibile",
			"Lesefehler auf dem Datenträger",	"Read error on the drive",				"Erreur de lecture sur le lecteur",	"Error de lectura en la unidad",	"Errore di lettura sull'unità",
			"App-Alias, nicht lesbar",			"App execution alias, not readable",	"Alias d'exécution d'application, illisible", "Alias de ejecución de aplicación, ilegible", "Alias di esecuzione app, illeggibile",
			"Datei nicht zu öffnen",			"File cannot be opened",				"Impossible d'ouvrir le fichier",	"No se puede abrir el archivo",	"Impossibile aprire il file",
			"Der Pfad führt nicht mehr zur geöffneten Datei", "The path no longer leads to the opened file", "Le chemin ne mène plus au fichier ouvert", "La ruta ya no lleva al archivo abierto", "Il percorso non porta più al file aperto",
			"Signaturblock zu groß",			"Signature block too large",			"Bloc de signature trop grand",		"Bloque de firma demasiado grande", "Blocco di firma troppo grande",
			"Signaturblock ohne Signierer",		"Signature block without signer",		"Bloc de signature sans signataire", "Bloque de firma sin firmante", "Blocco di firma senza firmatario",
			"Signiererzertifikat fehlt im Signaturblock", "Signer certificate missing in signature block", "Certificat du signataire absent du bloc de signature", "Falta el certificado del firmante en el bloque de firma", "Certificato del firmatario mancante nel blocco di firma",
			"Geschachtelte Signatur nicht dekodierbar", "Nested signature cannot be decoded", "Signature imbriquée non décodable", "Firma anidada no descodificable", "Firma annidata non decodificabile"
		};

		// Zeilen von je {de, en, fr, ...}; schneidet nur hinten ab, vollstaendige Zeilen bleiben
		private static Dictionary<string, string>[] Tabellen()
		{
			// The row width comes from the number of codes, so ROH and CODES must agree. With five
			// codes, the strings at positions 0 to 4 form the first row, 5 to 9 the second, and so
			// on.
			int n = CODES.Length;
			// One slot per language, so that tabellen[wahl] exists for every index that Spalte can
			// return.
			Dictionary<string, string>[] t = new Dictionary<string, string>[n];
			// Each dictionary compares ordinally: keys match only when their UTF-16 code units are
			// identical. So "Nicht geprüft" and "nicht geprüft" are separate rows, and a
			// precomposed ö does not match an o followed by a combining mark. The German
			// dictionary at index 0 is created but stays empty, because T returns German text
			// before it consults any table.
			for (int i = 0; i < n; i++) t[i] = new Dictionary<string, string>(StringComparer.Ordinal);
			// The condition admits a row only when its last entry, z + n - 1, lies inside the
			// array, so an incomplete tail is ignored instead of being read past the end. Example
			// with n = 5 and 12 strings: z = 0 checks index 4, z = 5 checks index 9, and z = 10
			// would need index 14, so strings 10 and 11 are dropped. The inner loop starts at
			// column 1 and stores the English, French, Spanish and Italian text under the German
			// key. Assigning through the indexer lets a later duplicate German key overwrite an
			// earlier one instead of throwing, as Add would.
			for (int z = 0; z + n - 1 < ROH.Length; z += n)
				for (int i = 1; i < n; i++) t[i][ROH[z]] = ROH[z + i];
			// The array index matches CODES, which lets T use wahl directly as the dictionary
			// index.
			return t;
		}

		/// <summary>
		/// Current code, for example "fr" when wahl is 2. Spalte, and therefore both Setze methods,
		/// accept this value back unchanged.
		/// </summary>
		public static string Code { get { return CODES[wahl]; } }
		/// <summary>
		/// True only while German, the source language, is active. In that state T returns its
		/// input untranslated and skips every table.
		/// </summary>
		public static bool Deutsch { get { return wahl == 0; } }
		/// <summary>
		/// Culture of the active language, used by the formatting overload of T. Example: under the
		/// "N1" format, 1234.5 renders as 1.234,5 with de-DE and as 1,234.5 with en-US. It does not
		/// change the thread's current culture.
		/// </summary>
		public static System.Globalization.CultureInfo Zahlen { get { return KULTUREN[wahl]; } }

		/// <summary>
		/// Maps a language code to its column in CODES, or returns -1 when the code is not one of
		/// them. Every setter goes through this method, so -1 is the single signal for unknown
		/// input and the cue to try the next source.
		/// </summary>
		public static int Spalte(string code)
		{
			// Null and "" return -1 before Trim could be called on a null reference.
			if (string.IsNullOrEmpty(code)) return -1;
			// Surrounding whitespace is removed and letters are lower-cased with invariant rules,
			// so " FR " finds column 2 on any machine. A whitespace-only string becomes "" here
			// and then matches nothing.
			code = code.Trim().ToLowerInvariant();
			// Only equality with a whole code counts: "de-DE" or "deu" returns -1.
			// Region-qualified names must be reduced to the two-letter code by the caller, as
			// SystemCode does.
			for (int i = 0; i < CODES.Length; i++) if (CODES[i] == code) return i;
			// Reached for any code not in CODES, for example "nl".
			return -1;
		}

		// Aus der aktuell laufenden Windows-Oberflaeche
		public static string SystemCode()
		{
			// Returns the code of the Windows display language when it is one of the five,
			// otherwise "en", so the result is always a code that Spalte accepts. Example: a UI
			// culture of nl-NL has the two-letter name "nl", which is not listed, so "en" comes
			// back. Any exception while reading the culture is caught and also gives "en".
			try
			{
				// TwoLetterISOLanguageName drops the region, so regional variants such as de-AT,
				// de-CH or fr-CA land on their language's column. The invariant culture reports
				// "iv", which has no column and falls through to English.
				int i = Spalte(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
				// The method returns a code string rather than an index, so Setze passes it
				// through Spalte a second time.
				return i >= 0 ? CODES[i] : "en";
			}
			catch { return "en"; }
		}

		// Vorrang: Aufruf vor Gespeichert vor System, mit Englisch als Rückfall
		public static void Setze(string gespeichert, string aufruf)
		{
			// The code passed on the call takes precedence. Spalte returns -1 for null, empty or
			// unknown values, which hands the decision to the next source.
			int i = Spalte(aufruf);
			// Next comes the stored code. Example: aufruf "xx" and gespeichert "it" give column 4
			// here, and the system language is never consulted.
			if (i < 0) i = Spalte(gespeichert);
			// The last source is the Windows display language, which SystemCode already narrows to
			// a listed code or "en".
			if (i < 0) i = Spalte(SystemCode());
			// Column 1 is English. The conditional keeps wahl within the array bounds even if
			// every source yielded -1. The choice applies only to later calls to T and to the
			// properties; text produced earlier stays in the previous language.
			wahl = i < 0 ? 1 : i;
		}

		/// <summary>
		/// Switches the language at run time to a single given code. Unlike the two-argument
		/// overload it has no fallback chain: an unknown code returns false and leaves the current
		/// language as it was. The caller can then report the failure while the interface stays
		/// unchanged.
		/// </summary>
		public static bool Setze(string code)
		{
			// Uses the same normalization as every other path, so " Es " selects Spanish and
			// "es-ES" is rejected.
			int i = Spalte(code);
			// Returning before the assignment is what keeps the previous wahl on failure.
			if (i < 0) return false;
			// No tables are rebuilt, because tabellen already holds every language; switching
			// takes only this one assignment.
			wahl = i;
			// True means the language is now the requested one, whether it changed or was already
			// active; the method does not tell the two apart.
			return true;
		}

		// Deutsch = Quelle: wo eine Sprache noch keinen Eintrag hat, gilt erst Englisch,
		// dann ein bekanntes Praefix, zuletzt das Deutsche im Quelltext
		public static string T(string deutsch)
		{
			// German is the source text and needs no lookup, so it is returned as is, including
			// any prefix handling being skipped. Null and "" are also passed through unchanged in
			// every language, so T(null) returns null rather than throwing.
			if (wahl == 0 || string.IsNullOrEmpty(deutsch)) return deutsch;
			// Receives the hit from whichever of the two dictionary lookups below succeeds.
			string v;
			// The first lookup uses the column of the active language. Example with wahl = 3:
			// "Abbrechen" yields "Cancelar". The key must match the whole German string;
			// "Abbrechen " with a trailing space is not found and moves on to the fallbacks.
			if (tabellen[wahl].TryGetValue(deutsch, out v)) return v;
			// The English column comes next, skipped when English is already active because the
			// previous line has just searched that dictionary. A key that is absent from both goes
			// on to the prefix table.
			if (wahl != 1 && tabellen[1].TryGetValue(deutsch, out v)) return v;

			// A message starting with a German prefix from VORN is translated in two parts: the
			// prefix from the VORN column of the active language, and the remainder by a recursive
			// call to T. Example in French: "Fehler: Datei nicht gefunden." has no row of its own,
			// matches "Fehler: ", and becomes "Erreur : Fichier introuvable.". The first matching
			// VORN row wins. Each recursion removes a non-empty prefix, so stacked prefixes such
			// as "Fehler: Lesefehler: " are peeled off one at a time and the recursion ends.
			for (int i = 0; i < VORN.GetLength(0); i++)
				if (deutsch.StartsWith(VORN[i, 0], StringComparison.Ordinal))
					return VORN[i, wahl] + T(deutsch.Substring(VORN[i, 0].Length));

			// Nothing matched, so the German source text is shown. The same happens inside the
			// prefix recursion: a remainder without a row stays German behind a translated prefix,
			// giving mixed text such as "Error: " followed by German.
			return deutsch;
		}

		// Die Zahlenform folgt der laufenden Sprache
		public static string T(string deutsch, params object[] werte)
		{
			// Translates the German template first, then inserts the values with the active
			// language's culture. The key is therefore always the unformatted template, never text
			// that already contains values. Example: T("Laufzeit {0}", 1.5) gives "Durée 1,5" in
			// French and "Elapsed 1.5" in English. A call without extra arguments binds to the
			// one-parameter overload, so braces in such text stay literal. A placeholder beyond
			// the supplied values makes string.Format throw a FormatException.
			return string.Format(Zahlen, T(deutsch), werte);
		}

		/// <summary>
		/// Exposes the ROH array itself, not a copy, in the same layout of rows of CODES.Length
		/// strings. The dictionaries were filled from it during type initialization, so changing
		/// its elements afterwards does not alter what T returns.
		/// </summary>
		internal static string[] Rohtabelle { get { return ROH; } }

		/// <summary>
		/// This field must stay below ROH and CODES. Static field initializers run in textual
		/// order, and Tabellen reads fully built arrays only because they are declared above it.
		/// Moved to the top, it would see CODES and ROH as null, and the first use of the class
		/// would fail with a TypeInitializationException. Because it is built once, a language
		/// switch never rebuilds the dictionaries.
		/// </summary>
		private static readonly Dictionary<string, string>[] tabellen = Tabellen();
	}
}
