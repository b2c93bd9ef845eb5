/*
 * Holds the interface text for six languages and the record for a point saved on the map. A table
 * is built once at class load. It maps each key to six strings, ordered like Langues, and one
 * shared language index picks the column that T, JourAbrege and the two JSON bundles return. The
 * JSON bundles serialize anonymous objects, so their property names, not the table keys, are what
 * the map and chart scripts read. PointSauvegarde keeps a point's inputs as strings alongside
 * numeric results, and its Etiquette label reads the translations each time, so it follows the
 * language active when it is read.
 */
using System.Text.Json;
using System.Globalization;

namespace AstroCalcApp
{
    // ==================== I18N ====================
    public static class Traductions
    {
        /// <summary>
        /// The order of these codes fixes the column order of every row in Textes and Jours, so
        /// reordering or inserting a language means reordering every A call and every Jours row to
        /// match.
        /// </summary>
        public static readonly string[] Langues = { "FR", "EN", "DE", "IT", "ES", "PO" };
        /// <summary>
        /// Display names, matched to Langues by index.
        /// </summary>
        public static readonly string[] NomsLangues = { "Français", "English", "Deutsch", "Italiano", "Español", "Português" };
        /// <summary>
        /// One row per language in Langues order, each indexed by (int)DayOfWeek, so every row must
        /// start on Sunday, which is 0.
        /// </summary>
        private static readonly string[][] Jours = {
            new[]{"Dim","Lun","Mar","Mer","Jeu","Ven","Sam"},
            new[]{"Sun","Mon","Tue","Wed","Thu","Fri","Sat"},
            new[]{"So","Mo","Di","Mi","Do","Fr","Sa"},
            new[]{"Dom","Lun","Mar","Mer","Gio","Ven","Sab"},
            new[]{"Dom","Lun","Mar","Mié","Jue","Vie","Sáb"},
            new[]{"Dom","Seg","Ter","Qua","Qui","Sex","Sáb"} };
        /// <summary>
        /// Built once during static initialization, after Jours; Construire uses only its own local
        /// dictionary, so initialization order does not matter here.
        /// </summary>
        private static readonly Dictionary<string, string[]> Textes = Construire();
        /// <summary>
        /// Starts at 0, so the interface is French until Courante is set.
        /// </summary>
        private static int _indice;

        /// <summary>Code langue courant ("FR", "EN", "DE", "IT", "ES", "PO").</summary>
        public static string Courante
        {
            get => Langues[_indice];
            set
            {
                // Null becomes empty, and the value is trimmed and uppercased, so " en " selects
                // index 1; an unknown code such as "XX" falls back to index 0 (French) instead of
                // throwing.
                int i = Array.IndexOf(Langues, (value ?? "").Trim().ToUpperInvariant());
                _indice = i >= 0 ? i : 0;
            }
        }
        /// <summary>
        /// Index into Langues and NomsLangues, for callers that keep a list in that same order.
        /// </summary>
        public static int Indice => _indice;

        /// <summary>
        /// An unknown key returns the key itself, so a misspelled key shows up as raw text on
        /// screen instead of throwing.
        /// </summary>
        public static string T(string cle) => Textes.TryGetValue(cle, out var v) ? v[_indice] : cle;
        /// <summary>
        /// (int)jour runs from 0 for Sunday to 6 for Saturday, which matches the column order of
        /// each Jours row.
        /// </summary>
        public static string JourAbrege(DayOfWeek jour) => Jours[_indice][(int)jour];

        /// <summary>Chaînes de la carte Google Maps (filtre + marqueurs) pour la langue active.</summary>
        public static string TextesCarteJson() => JsonSerializer.Serialize(new
        {
            lieu = T("lieuPlaceholder"),
            rechercher = T("rechercher"),
            tipRecherche = T("tipRecherche"),
            recentrer = T("recentrer"),
            googleMaps = T("googleMaps"),
            plan = T("plan"),
            terrain = T("terrain"),
            satellite = T("satellite")
        });

        /// <summary>Chaînes du graphique altitude (info-bulle, axes) pour la langue active.</summary>
        public static string TextesGraphiqueJson() => JsonSerializer.Serialize(new
        {
            cliquez = T("cliquez"),
            distance = T("axeDistance"),
            altitude = T("axeAltitude"),
            visible = T("visible"),
            partiel = T("partiel"),
            nonVisible = T("nonVisible")
        });

        /// <summary>
        /// Fills the key table; both the text bundles and Etiquette depend on the keys it
        /// registers.
        /// </summary>
        private static Dictionary<string, string[]> Construire()
        {
            // clé → { FR, EN, DE, IT, ES, PO }
            var d = new Dictionary<string, string[]>();
            // Parameters follow the Langues order; the indexer assignment means a repeated key
            // silently replaces the earlier entry instead of throwing as Add would.
            void A(string cle, string fr, string en, string de, string it, string es, string po) =>
                d[cle] = new[] { fr, en, de, it, es, po };

            // Libellés.
            A("date", "Date :", "Date:", "Datum:", "Data:", "Fecha:", "Data:");
            A("heure", "Heure :", "Time:", "Uhrzeit:", "Ora:", "Hora:", "Hora:");
            A("offset", "Décalage UTC (h) :", "UTC offset (h):", "UTC-Versatz (h):", "Differenza UTC (h):",
                "Desfase UTC (h):", "Desvio UTC (h):");
            A("latitude", "Latitude :", "Latitude:", "Breitengrad:", "Latitudine:", "Latitud:", "Latitude:");
            A("longitude", "Longitude :", "Longitude:", "Längengrad:", "Longitudine:", "Longitud:", "Longitude:");
            A("altitudeObjet", "Altitude objet (m) :", "Object altitude (m):", "Seehöhe Objekt (m):",
                "Altitudine ogg. (m):", "Altitud objeto (m):", "Altitude objeto (m):");
            A("hauteurObjet", "Hauteur objet (m) :", "Object height (m):", "Objekthöhe (m):", "Altezza oggetto (m):",
                "Altura objeto (m):", "Altura objeto (m):");
            A("tolerance", "Tolérance d'angle [°] :", "Angle tolerance [°]:", "Winkeltoleranz [°]:",
                "Tolleranza angolo [°]:", "Tolerancia ángulo [°]:", "Tolerância ângulo [°]:");
            A("pas", "Pas [min] :", "Step [min]:", "Schritt [min]:", "Passo [min]:", "Paso [min]:", "Passo [min]:");
            A("balayage", "Balayage", "Sweep", "Suchlauf", "Scansione", "Barrido", "Varredura");
            A("arreter", "Arrêter", "Stop", "Stopp", "Ferma", "Detener", "Parar");
            A("soleil", "Soleil", "Sun", "Sonne", "Sole", "Sol", "Sol");
            A("lune", "Lune", "Moon", "Mond", "Luna", "Luna", "Lua");
            A("azimut", "Azimut :", "Azimuth:", "Azimut:", "Azimut:", "Acimut:", "Azimute:");
            A("altitude", "Altitude :", "Altitude:", "Höhe:", "Altezza:", "Altitud:", "Altitude:");
            A("bieres", "M'offrir quelques bières !", "Buy me a few beers!", "Spendier mir ein paar Bier!",
                "Offrimi qualche birra!", "¡Invítame a unas cervezas!", "Paga-me umas cervejas!");
            A("sauvegarder", "Sauvegarder", "Save", "Speichern", "Salva", "Guardar", "Guardar");
            A("effacer", "Effacer", "Delete", "Löschen", "Elimina", "Borrar", "Apagar");

            // Infobulles.
            A("tipMaintenant", "Date et heure actuelles", "Current date and time", "Aktuelles Datum und aktuelle Uhrzeit",
                "Data e ora attuali", "Fecha y hora actuales", "Data e hora atuais");
            // Tooltip texts may be long; the ones below use \n to force line breaks.
            A("tipSauvegarder", "Mémorise le point jaune/orange cliqué (date, heure, position et réglages) : il reste en bleu sur la carte.",
                "Saves the clicked yellow/orange point (date, time, position and settings): it stays blue on the map.",
                "Speichert den angeklickten gelben/orangen Punkt (Datum, Uhrzeit, Position und Einstellungen): er bleibt blau auf der Karte.",
                "Memorizza il punto giallo/arancione cliccato (data, ora, posizione e impostazioni): resta blu sulla mappa.",
                "Guarda el punto amarillo/naranja pulsado (fecha, hora, posición y ajustes): permanece azul en el mapa.",
                "Guarda o ponto amarelo/laranja clicado (data, hora, posição e definições): permanece azul no mapa.");
            A("tipEffacer", "Efface le point bleu sélectionné (sauvegardé ou rappelé en cliquant dessus).",
                "Deletes the selected blue point (saved, or recalled by clicking it).",
                "Löscht den ausgewählten blauen Punkt (gespeichert oder durch Anklicken abgerufen).",
                "Elimina il punto blu selezionato (salvato o richiamato cliccandolo).",
                "Borra el punto azul seleccionado (guardado o recuperado al pulsarlo).",
                "Apaga o ponto azul selecionado (guardado ou recuperado ao clicar nele).");
            A("tipTolerance", "Tolérance d'angle au-dessus du sommet de l'objet.\nSous l'horizon (pied de l'objet), elle est fixe : 0.265°, soit le disque tangent à l'horizon.",
                "Angle tolerance above the top of the object.\nBelow the horizon (foot of the object) it is fixed at 0.265°, i.e. the disc tangent to the horizon.",
                "Winkeltoleranz oberhalb der Objektspitze.\nUnterhalb des Horizonts (Objektfuß) ist sie fest auf 0.265° gesetzt, d. h. die Scheibe berührt den Horizont.",
                "Tolleranza angolare sopra la sommità dell'oggetto.\nSotto l'orizzonte (base dell'oggetto) è fissa a 0.265°, cioè il disco tangente all'orizzonte.",
                "Tolerancia angular por encima de la cima del objeto.\nBajo el horizonte (base del objeto) es fija: 0.265°, es decir, el disco tangente al horizonte.",
                "Tolerância angular acima do topo do objeto.\nAbaixo do horizonte (base do objeto) é fixa: 0.265°, ou seja, o disco tangente ao horizonte.");
            A("tipLangue", "Langue", "Language", "Sprache", "Lingua", "Idioma", "Idioma");

            // Pied de fenêtre et boîtes de dialogue.
            A("balayageTemporel", "Balayage temporel", "Time sweep", "Zeitlicher Suchlauf", "Scansione temporale",
                "Barrido temporal", "Varredura temporal");
            A("finPlage", "Fin de la plage de dates du programme atteinte sans point trouvé. Balayage arrêté.",
                "The end of the program's date range was reached without finding a point. Sweep stopped.",
                "Das Ende des Datumsbereichs des Programms wurde erreicht, ohne einen Punkt zu finden. Suchlauf gestoppt.",
                "Raggiunta la fine dell'intervallo di date del programma senza trovare alcun punto. Scansione interrotta.",
                "Se alcanzó el final del rango de fechas del programa sin encontrar ningún punto. Barrido detenido.",
                "Atingido o fim do intervalo de datas do programa sem encontrar nenhum ponto. Varredura interrompida.");
            A("confirmation", "Confirmation", "Confirmation", "Bestätigung", "Conferma", "Confirmación", "Confirmação");
            A("deplacerPoint", "Déplacer le point ?", "Move the point?", "Punkt verschieben?", "Spostare il punto?",
                "¿Mover el punto?", "Mover o ponto?");
            A("carteIndispo", "Carte indisponible", "Map unavailable", "Karte nicht verfügbar", "Mappa non disponibile",
                "Mapa no disponible", "Mapa indisponível");
            A("carteErreur", "Impossible d'initialiser la carte (WebView2 Runtime manquant ?).",
                "Unable to initialize the map (WebView2 Runtime missing?).",
                "Die Karte konnte nicht initialisiert werden (WebView2 Runtime fehlt?).",
                "Impossibile inizializzare la mappa (WebView2 Runtime mancante?).",
                "No se pudo inicializar el mapa (¿falta WebView2 Runtime?).",
                "Não foi possível inicializar o mapa (WebView2 Runtime em falta?).");
            A("prechargement", "préchargement des altitudes", "preloading elevations", "Höhendaten werden vorgeladen",
                "precaricamento delle altitudini", "precarga de altitudes", "pré-carregamento das altitudes");
            A("tuiles", "tuiles", "tiles", "Kacheln", "tessere", "teselas", "blocos");

            // Visibilité (graphique altitude).
            A("visible", "Visible", "Visible", "Sichtbar", "Visibile", "Visible", "Visível");
            A("partiel", "Partiellement visible", "Partially visible", "Teilweise sichtbar", "Parzialmente visibile",
                "Parcialmente visible", "Parcialmente visível");
            A("nonVisible", "Non-visible", "Not visible", "Nicht sichtbar", "Non visibile", "No visible", "Não visível");
            A("cliquez", "Cliquez sur un point jaune/orange", "Click a yellow/orange point",
                "Gelben/orangen Punkt anklicken", "Clicca un punto giallo/arancione", "Haz clic en un punto amarillo/naranja",
                "Clique num ponto amarelo/laranja");
            // The axis keys reach the chart under the JSON names distance and altitude, not under
            // their table keys.
            A("axeDistance", "Distance depuis l'observateur (m)", "Distance from the observer (m)",
                "Entfernung vom Beobachter (m)", "Distanza dall'osservatore (m)", "Distancia desde el observador (m)",
                "Distância do observador (m)");
            A("axeAltitude", "Altitude (m)", "Altitude (m)", "Höhe (m)", "Altitudine (m)", "Altitud (m)", "Altitude (m)");

            // Carte.
            A("lieuPlaceholder", "Lieu ou coordonnées...", "Place or coordinates...", "Ort oder Koordinaten...",
                "Luogo o coordinate...", "Lugar o coordenadas...", "Local ou coordenadas...");
            A("rechercher", "Rechercher", "Search", "Suchen", "Cerca", "Buscar", "Pesquisar");
            A("recentrer", "Recentrer", "Recenter", "Zentrieren", "Ricentra", "Recentrar", "Recentrar");
            A("googleMaps", "Voir sur Google Maps", "View on Google Maps", "In Google Maps ansehen",
                "Vedi su Google Maps", "Ver en Google Maps", "Ver no Google Maps");
            A("plan", "Plan", "Map", "Karte", "Mappa", "Plano", "Mapa");
            A("terrain", "Terrain", "Terrain", "Gelände", "Terreno", "Terreno", "Terreno");
            A("satellite", "Satellite", "Satellite", "Satellit", "Satellite", "Satélite", "Satélite");
            // The string only describes the accepted search formats, using \n breaks and escaped
            // quotes; no code in this class parses those formats.
            A("tipRecherche", "Rechercher un lieu ou des coordonnées :\n• Texte : nom d'un lieu, d'une ville, d'une adresse (ex : Chasseral)\n• Degrés décimaux : 47.199352, 7.289613\n• Degrés, minutes, secondes : 47°11'57.7\"N 7°17'22.6\"E\n(coordonnées : latitude d'abord ; N/S/E/W, ou signe - pour Sud/Ouest)",
                "Search for a place or coordinates:\n• Text: name of a place, city or address (e.g. Chasseral)\n• Decimal degrees: 47.199352, 7.289613\n• Degrees, minutes, seconds: 47°11'57.7\"N 7°17'22.6\"E\n(coordinates: latitude first; N/S/E/W, or a - sign for South/West)",
                "Ort oder Koordinaten suchen:\n• Text: Name eines Ortes, einer Stadt oder einer Adresse (z. B. Chasseral)\n• Dezimalgrad: 47.199352, 7.289613\n• Grad, Minuten, Sekunden: 47°11'57.7\"N 7°17'22.6\"E\n(Koordinaten: zuerst der Breitengrad; N/S/E/W oder Minuszeichen für Süd/West)",
                "Cerca un luogo o delle coordinate:\n• Testo: nome di un luogo, di una città, di un indirizzo (es. Chasseral)\n• Gradi decimali: 47.199352, 7.289613\n• Gradi, minuti, secondi: 47°11'57.7\"N 7°17'22.6\"E\n(coordinate: prima la latitudine; N/S/E/W, oppure segno - per Sud/Ovest)",
                "Buscar un lugar o unas coordenadas:\n• Texto: nombre de un lugar, una ciudad o una dirección (p. ej. Chasseral)\n• Grados decimales: 47.199352, 7.289613\n• Grados, minutos, segundos: 47°11'57.7\"N 7°17'22.6\"E\n(coordenadas: primero la latitud; N/S/E/W, o signo - para Sur/Oeste)",
                "Pesquisar um local ou coordenadas:\n• Texto: nome de um local, cidade ou morada (ex.: Chasseral)\n• Graus decimais: 47.199352, 7.289613\n• Graus, minutos, segundos: 47°11'57.7\"N 7°17'22.6\"E\n(coordenadas: primeiro a latitude; N/S/E/W, ou sinal - para Sul/Oeste)");

            return d;
        }
    }

    /// <summary>Points sauvegardés sur la carte.</summary>
    public class PointSauvegarde
    {
        /// <summary>
        /// Each new instance gets a fresh GUID as 32 hex digits without hyphens; assigning Id
        /// afterwards replaces it.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Etiquette formats this only when it matches yyyy-MM-ddTHH:mm:ss exactly; any other text,
        /// including empty, is shown unchanged.
        /// </summary>
        public string DateHeure { get; set; } = "";
        public string DecalageUtc { get; set; } = "";
        public string Latitude { get; set; } = "";
        public string Longitude { get; set; } = "";
        public string Altitude { get; set; } = "";
        public string HauteurObjet { get; set; } = "";
        public decimal Tolerance { get; set; }
        public bool Lune { get; set; }
        public double LatP2 { get; set; }
        public double LngP2 { get; set; }
        public double DistanceM { get; set; }
        /// <summary>
        /// Etiquette reads 2 as visible and 1 as partial; every other value, 0 or out of range, is
        /// labelled not visible.
        /// </summary>
        public int Visibilite { get; set; }
        public double VueLat { get; set; }
        public double VueLng { get; set; }
        public int VueZoom { get; set; }
        /// <summary>
        /// Recomputed on every read, so it reflects the current language and the current field
        /// values.
        /// </summary>
        public string Etiquette
        {
            get
            {
                // Exact parse with the invariant culture, so the stored format stays the same
                // whatever the machine locale. On success the label is the translated day
                // abbreviation followed by dd.MM.yyyy HH:mm:ss.
                string heure = DateTime.TryParseExact(DateHeure, "yyyy-MM-ddTHH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                    ? $"{Traductions.JourAbrege(d.DayOfWeek)} {d:dd.MM.yyyy HH:mm:ss}" : DateHeure;
                string vis = Visibilite == 2 ? Traductions.T("visible") : Visibilite == 1 ? Traductions.T("partiel") : Traductions.T("nonVisible");
                // F0 rounds the distance to whole metres, so 1234.6 shows as "1235 m".
                return $"{heure} — {Traductions.T(Lune ? "lune" : "soleil")} — {vis} — {DistanceM:F0} m";
            }
        }
    }
}
