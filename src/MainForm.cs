/*
 * Computes where the Sun or the Moon stands in the sky for a date, time, UTC offset and ground
 * position, and drives two WebView2 pages, a map and an elevation chart, by sending them
 * JavaScript calls. Every input change goes through Recalculer, which refreshes the shown azimuth
 * and altitude, draws the azimuth line and asks the map for its yellow points. The map answers
 * with JSON messages that TraiterMessageCarte routes back into the form. The flag miseAJourEnCours
 * holds back computation while code sets several fields at once, and balayageTemporel switches the
 * form into a step-by-step time sweep paced by those messages. Saved points and search history are
 * JSON files beside the executable, and the fields go back into the configuration when the form
 * closes.
 */
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.Json;
using Microsoft.Web.WebView2.WinForms;

namespace AstroCalcApp
{
    // ==================== FENÊTRE PRINCIPALE ====================
    public class MainForm : Form
    {
        /// <summary>
        /// Both names are resolved against AppContext.BaseDirectory by EcrireJson and LireJson.
        /// </summary>
        private const string FichierPoints = "pointsSauvegardes.json";
        private const string FichierHistorique = "historiqueRecherches.json";
        /// <summary>
        /// Used to store a saved point's local date-time and to parse it back in RappelerPoint; a
        /// stored value that doesn't match leaves the date fields as they are.
        /// </summary>
        private const string FormatDateHeure = "yyyy-MM-ddTHH:mm:ss";

        private readonly ConfigurationApplication config;

        // Saisie.
        internal readonly DateTimePicker choixDate = new() { Format = DateTimePickerFormat.Short, Width = 110 };
        /// <summary>
        /// Their Overflow and Underflow events are chained in ConstruireControles so that a wrap
        /// carries into the next larger unit.
        /// </summary>
        internal readonly RolloverNumericUpDown champHeures = new() { Maximum = 23, Width = 42 };
        internal readonly RolloverNumericUpDown champMinutes = new() { Maximum = 59, Width = 42 };
        internal readonly RolloverNumericUpDown champSecondes = new() { Maximum = 59, Width = 42 };
        internal readonly Button boutonMaintenant = new() { Text = "↻", Width = 30 };
        internal readonly TextBox champDecalage = new();
        internal readonly TextBox champLatitude = new();
        internal readonly TextBox champLongitude = new();
        internal readonly TextBox champAltitude = new();
        internal readonly TextBox champHauteur = new();
        /// <summary>
        /// The configured tolerance is clamped into this 0 to 10 range by the constructor.
        /// </summary>
        internal readonly NumericUpDown champTolerance = new() { DecimalPlaces = 3, Increment = 0.01m, Maximum = 10 };
        internal readonly RadioButton choixSoleil = new() { AutoSize = true };
        internal readonly RadioButton choixLune = new() { AutoSize = true };
        /// <summary>
        /// Step of the time sweep in minutes; 1440 is the full day that the sweep looks ahead.
        /// </summary>
        internal readonly NumericUpDown champPas = new() { Minimum = 1, Maximum = 1440, Value = 1, Width = 60 };
        internal readonly ComboBox choixLangue = new() { DropDownStyle = ComboBoxStyle.DropDownList };

        // Résultats, commandes et pages.
        internal readonly Label valeurAzimut = new() { AutoSize = true };
        internal readonly Label valeurAltitude = new() { AutoSize = true };
        internal readonly PanneauDoubleBuffer panneauAstre = new() { Dock = DockStyle.Top, Height = 130 };
        internal readonly Button boutonBalayage = new() { AutoSize = true };
        internal readonly Button boutonSauvegarder = new() { AutoSize = true, Enabled = false };
        internal readonly Button boutonEffacer = new() { AutoSize = true, Enabled = false };
        // Cachées jusqu'au démarrage de leur runtime : sans lui, le contrôle ne sait pas se peindre.
        internal readonly WebView2 carte = new() { Dock = DockStyle.Fill, Visible = false };
        internal readonly WebView2 graphique = new() { Dock = DockStyle.Fill, Visible = false };
        internal readonly Label piedFenetre = new() { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolTip infoBulles = new();

        // Contrôles dont le texte (ou l'info-bulle) vient de Traductions.T(clé).
        private readonly List<(Control controle, string cle)> libelles = new();
        private readonly List<(Control controle, string cle)> bulles = new();

        // Boîtes de dialogue, scripts des pages et navigateur : remplaçables par les tests,
        // qui n'ouvrent ni boîte modale ni navigateur.
        internal Func<string, string, MessageBoxButtons, DialogResult> afficherMessage =
            (texte, titre, boutons) => MessageBox.Show(texte, titre, boutons);
        /// <summary>
        /// The returned task is discarded, so neither the script's result nor any failure reaches
        /// the caller.
        /// </summary>
        internal Action<WebView2, string> executerScript = (page, script) =>
        {
            // Rien tant que la page n'a pas démarré (carte indisponible, ou pas encore chargée).
            if (page.CoreWebView2 != null) _ = page.ExecuteScriptAsync(script);
        };
        internal Action<string> ouvrirAdresse = adresse => Process.Start(adresse);

        // Dernier calcul réussi.
        private DateTimeOffset instant;
        /// <summary>
        /// Parsed inputs of the last successful computation; the map and chart calls read these, so
        /// an unreadable field leaves the previous values in use.
        /// </summary>
        private double latitude, longitude, altitudeSol, hauteurObjet;
        private HorizontalPosition position;

        // Champs modifiés par le programme : un seul calcul, à la fin.
        private bool miseAJourEnCours = true;
        /// <summary>
        /// Each request to the map increments its counter and carries it; a reply whose id no
        /// longer matches belongs to a superseded request and is ignored.
        /// </summary>
        internal int balayageId, prechargementId;
        internal bool balayageTemporel;
        /// <summary>
        /// Copy of the last clicked-point message, the source of the P2 data in SauvegarderPoint;
        /// null until the map sends one.
        /// </summary>
        private JsonElement? pointClique;
        /// <summary>
        /// Id of the saved point highlighted on the map, which boutonEffacer removes.
        /// </summary>
        private string? selectionId;
        internal readonly List<PointSauvegarde> pointsSauvegardes;
        private List<string> historiqueRecherches;

        public MainForm()
        {
            // The language is set before anything reads a translation, including
            // Traductions.Indice further down.
            config = ConfigurationApplication.Charger();
            Traductions.Courante = config.Langue;
            // A missing or unreadable file gives null from LireJson, hence an empty list.
            pointsSauvegardes = LireJson<List<PointSauvegarde>>(FichierPoints) ?? new List<PointSauvegarde>();
            historiqueRecherches = LireJson<List<string>>(FichierHistorique) ?? new List<string>();

            Text = "AstroCalcApp";
            ClientSize = new Size(1200, 760);
            ConstruireControles();

            // miseAJourEnCours is still true from its initializer here, so the TextChanged and
            // ValueChanged events raised by this block compute nothing.
            champDecalage.Text = Nombre(config.DecalageUtc);
            champLatitude.Text = Nombre(config.Latitude);
            champLongitude.Text = Nombre(config.Longitude);
            champAltitude.Text = Nombre(config.Altitude);
            champHauteur.Text = Nombre(config.HauteurObjet);
            // Keeps the spin box's range: a configured 12.5 becomes 10, a negative value becomes
            // 0.
            champTolerance.Value = Math.Max(champTolerance.Minimum, Math.Min(champTolerance.Maximum, (decimal)config.ToleranceAngle));
            choixLune.Checked = config.AfficherLune;
            choixSoleil.Checked = !config.AfficherLune;
            DefinirChampsDateHeure(DateTime.Now);
            choixLangue.Items.AddRange(Traductions.NomsLangues);
            // Raises SelectedIndexChanged, so ChangerLangue runs now; its page scripts are dropped
            // because neither page has started yet.
            choixLangue.SelectedIndex = Traductions.Indice; // ChangerLangue applique les textes
            // Avertissements de config.ini : non bloquants, en pied de fenêtre.
            piedFenetre.Text = string.Join("   ", config.Avertissements);

            // One computation once all fields hold their starting values.
            miseAJourEnCours = false;
            Recalculer();
            // The pages start only once the form is shown, outside the constructor.
            Shown += async (s, e) => await DemarrerPages();
            // The fields are written back whenever the form closes, whatever the outcome of the
            // pages.
            FormClosing += (s, e) => EnregistrerConfiguration();
        }

        // ==================== CONSTRUCTION ====================
        private void ConstruireControles()
        {
            // Two columns: a translated label, then a row of controls.
            var grille = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(6) };
            // Adds one grid row; the label's text comes later from libelles, and the call order is
            // the row order.
            void Ligne(string cle, params Control[] controles)
            {
                var etiquette = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
                libelles.Add((etiquette, cle));
                var groupe = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                groupe.Controls.AddRange(controles);
                grille.Controls.Add(etiquette);
                grille.Controls.Add(groupe);
            }
            Ligne("date", choixDate);
            Ligne("heure", champHeures, champMinutes, champSecondes, boutonMaintenant);
            Ligne("offset", champDecalage);
            Ligne("latitude", champLatitude);
            Ligne("longitude", champLongitude);
            Ligne("altitudeObjet", champAltitude);
            Ligne("hauteurObjet", champHauteur);
            Ligne("tolerance", champTolerance);
            Ligne("azimut", valeurAzimut);
            Ligne("altitude", valeurAltitude);
            Ligne("pas", champPas, boutonBalayage);
            var astre = new FlowLayoutPanel { AutoSize = true };
            astre.Controls.AddRange(new Control[] { choixSoleil, choixLune });
            var boutons = new FlowLayoutPanel { AutoSize = true };
            boutons.Controls.AddRange(new Control[] { boutonSauvegarder, boutonEffacer, choixLangue });
            // The body and button rows span both columns and have no label.
            grille.Controls.Add(astre);
            grille.SetColumnSpan(astre, 2);
            grille.Controls.Add(boutons);
            grille.SetColumnSpan(boutons, 2);

            libelles.AddRange(new (Control, string)[] { (choixSoleil, "soleil"), (choixLune, "lune"),
                (boutonSauvegarder, "sauvegarder"), (boutonEffacer, "effacer") });
            bulles.AddRange(new (Control, string)[] { (boutonMaintenant, "tipMaintenant"), (champTolerance, "tipTolerance"),
                (boutonSauvegarder, "tipSauvegarder"), (boutonEffacer, "tipEffacer"), (choixLangue, "tipLangue") });

            var panneauGauche = new Panel { Dock = DockStyle.Left, Width = 380 };
            // WinForms docks the last-added control first, so grille sits at the top, panneauAstre
            // below it, and graphique fills the rest.
            panneauGauche.Controls.AddRange(new Control[] { graphique, panneauAstre, grille });
            // Same rule: piedFenetre takes the bottom, panneauGauche the left, and carte fills
            // what remains.
            Controls.AddRange(new Control[] { carte, panneauGauche, piedFenetre });

            // Chaque saisie relance le calcul.
            foreach (Control champ in new Control[] { champDecalage, champLatitude, champLongitude, champAltitude, champHauteur })
                champ.TextChanged += (s, e) => Recalculer();
            choixDate.ValueChanged += (s, e) => Recalculer();
            champHeures.ValueChanged += (s, e) => Recalculer();
            champMinutes.ValueChanged += (s, e) => Recalculer();
            champSecondes.ValueChanged += (s, e) => Recalculer();
            champTolerance.ValueChanged += (s, e) => Recalculer();
            // choixSoleil needs no handler: both radio buttons change together, and CheckedChanged
            // on choixLune fires whether it is checked or unchecked.
            choixLune.CheckedChanged += (s, e) => Recalculer();

            // Report des secondes sur les minutes, des minutes sur les heures, des heures sur la date.
            champSecondes.Overflow += (s, e) => champMinutes.UpButton();
            // A carry can cascade: up from 23:59:59 wraps the seconds, bumps the minutes, which
            // wrap and bump the hours, which wrap and add a day.
            champSecondes.Underflow += (s, e) => champMinutes.DownButton();
            champMinutes.Overflow += (s, e) => champHeures.UpButton();
            champMinutes.Underflow += (s, e) => champHeures.DownButton();
            // Hours wrapping past 23 or below 0 move the date by one day.
            champHeures.Overflow += (s, e) => choixDate.Value = choixDate.Value.AddDays(1);
            champHeures.Underflow += (s, e) => choixDate.Value = choixDate.Value.AddDays(-1);

            boutonMaintenant.Click += (s, e) => { DefinirChampsDateHeure(DateTime.Now); Recalculer(); };
            choixLangue.SelectedIndexChanged += (s, e) => ChangerLangue();
            boutonBalayage.Click += (s, e) => BasculerBalayageTemporel();
            boutonSauvegarder.Click += (s, e) => SauvegarderPoint();
            boutonEffacer.Click += (s, e) => EffacerPoint();
            panneauAstre.Paint += (s, e) => DessinerAstre(e.Graphics, panneauAstre.ClientRectangle);
            // The map posts its messages as strings holding JSON.
            carte.WebMessageReceived += (s, e) => TraiterMessageCarte(e.TryGetWebMessageAsString());
        }

        private void AppliquerTextes()
        {
            foreach (var (controle, cle) in libelles) controle.Text = Traductions.T(cle);
            foreach (var (controle, cle) in bulles) infoBulles.SetToolTip(controle, Traductions.T(cle));
            // The sweep button shows the action available in the current state.
            boutonBalayage.Text = Traductions.T(balayageTemporel ? "arreter" : "balayage");
        }

        private void ChangerLangue()
        {
            // The index is -1 when nothing is selected.
            if (choixLangue.SelectedIndex < 0) return;
            Traductions.Courante = Traductions.Langues[choixLangue.SelectedIndex];
            config.Langue = Traductions.Courante;
            AppliquerTextes();
            ScriptCarte($"definirTextes({Traductions.TextesCarteJson()})");
            ScriptGraphique($"definirTextes({Traductions.TextesGraphiqueJson()})");
            // The saved points are sent again together with the current selection.
            EnvoyerPointsSauvegardes();
        }

        // ==================== PAGES (WebView2) ====================
        internal string PageCarte() => MapHtml.Construire(config.Latitude, config.Longitude, config.HauteurObservateur,
            JsonSerializer.Serialize(historiqueRecherches), PointsCarteJson(), Traductions.TextesCarteJson());

        /// <summary>
        /// The map starts first; an exception from it skips the chart as well, since both share one
        /// catch.
        /// </summary>
        internal async Task DemarrerPages()
        {
            try
            {
                await carte.EnsureCoreWebView2Async();
                carte.Visible = true;
                // The page is built with the configured position, search history, saved points and
                // map texts embedded.
                carte.NavigateToString(PageCarte());
                await graphique.EnsureCoreWebView2Async();
                graphique.Visible = true;
                graphique.NavigateToString(GraphiqueHtml.Construire(Traductions.TextesGraphiqueJson()));
            }
            catch (Exception)
            {
                // Runtime WebView2 absent : la carte et le graphique restent vides, le reste fonctionne.
                afficherMessage(Traductions.T("carteErreur"), Traductions.T("carteIndispo"), MessageBoxButtons.OK);
            }
        }

        // Nombres écrits avec la culture invariante.
        private void ScriptCarte(FormattableString script) => executerScript(carte, FormattableString.Invariant(script));
        private void ScriptGraphique(FormattableString script) => executerScript(graphique, FormattableString.Invariant(script));

        /// <summary>
        /// Invariant culture so that numbers written into the fields and into scripts use a point
        /// as decimal separator.
        /// </summary>
        private static string Nombre(double valeur) => valeur.ToString(CultureInfo.InvariantCulture);

        /// <summary>Messages postés par la page de la carte (window.chrome.webview.postMessage).</summary>
        internal void TraiterMessageCarte(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            // A message with no type or an empty type carries the position of P1 and falls into
            // the first case.
            JsonElement m = document.RootElement;
            double D(string nom) => m.GetProperty(nom).GetDouble();
            string type = m.TryGetProperty("type", out JsonElement t) ? t.GetString() ?? "" : "";
            switch (type)
            {
                case "":
                    // Position de P1 (altitude nulle si la tuile d'altitude manque).
                    miseAJourEnCours = true;
                    champLatitude.Text = Nombre(D("lat"));
                    champLongitude.Text = Nombre(D("lng"));
                    // A non-number altitude, such as null, leaves the altitude field unchanged.
                    if (m.GetProperty("altitude").ValueKind == JsonValueKind.Number) champAltitude.Text = Nombre(D("altitude"));
                    miseAJourEnCours = false;
                    Recalculer();
                    break;
                case "carteInactive":
                    Recalculer();
                    break;
                case "demandeDeplacementPoint":
                    if (afficherMessage(Traductions.T("deplacerPoint"), Traductions.T("confirmation"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                        ScriptCarte($"confirmerDeplacementPoint({D("lat")}, {D("lng")})");
                    break;
                case "balayageTermine":
                    // A result from an older scan is dropped.
                    if (m.GetProperty("id").GetInt32() != balayageId) return;
                    // The profile is drawn even outside a sweep, between the top of the object and
                    // the ground under it.
                    TracerProfil(m, altitudeSol + hauteurObjet, altitudeSol);
                    // Outside a sweep, drawing the profile is all this message does.
                    if (!balayageTemporel) return;
                    // Points found end the sweep at this time; none found moves to the next step.
                    if (m.GetProperty("points").GetInt32() > 0)
                    {
                        // Points trouvés : le balayage s'arrête à cette heure, ligne d'azimut affichée.
                        TerminerBalayageTemporel();
                        DessinerLigneAzimut();
                    }
                    else PasSuivant();
                    break;
                case "profilJusquauPointTermine":
                    // Profile up to the clicked point, with the heights of P1 given by the page.
                    TracerProfil(m, D("altitudeTotaleP1"), D("altitudeBaseP1"));
                    ScriptGraphique($"tracerLigneVisee({D("distanceCible")}, {D("altitudeCible")})");
                    // Clone is needed because the document is disposed when this method returns;
                    // the copy outlives it and is read by SauvegarderPoint.
                    pointClique = m.Clone();
                    boutonSauvegarder.Enabled = true;
                    break;
                case "pointSauvegardeClique":
                    RappelerPoint(m.GetProperty("id").GetString());
                    break;
                case "historiqueRecherches":
                    // The page sends the whole list, which replaces the stored one and is written
                    // at once.
                    historiqueRecherches = m.GetProperty("liste").EnumerateArray().Select(e => e.GetString() ?? "").ToList();
                    EcrireJson(FichierHistorique, historiqueRecherches);
                    break;
                case "ouvrirGoogleMaps":
                    // Invariant formatting keeps a point as decimal separator in the address
                    // whatever the user's culture.
                    ouvrirAdresse(FormattableString.Invariant($"https://www.google.com/maps/@{D("lat")},{D("lng")},{D("zoom")}z"));
                    break;
                case "prechargementProgression":
                    // Progress is shown only for the current preload and while a sweep runs.
                    if (m.GetProperty("id").GetInt32() == prechargementId && balayageTemporel)
                        piedFenetre.Text = $"{Traductions.T("balayageTemporel")} — {Traductions.T("prechargement")} : {m.GetProperty("faits").GetInt32()}/{m.GetProperty("total").GetInt32()} {Traductions.T("tuiles")}";
                    break;
                case "prechargementTermine":
                    // A preload that is stale, or whose sweep was stopped, starts nothing.
                    if (m.GetProperty("id").GetInt32() != prechargementId || !balayageTemporel) return;
                    piedFenetre.Text = Traductions.T("balayageTemporel");
                    // The first step of the sweep starts only once the preload is done.
                    PasSuivant();
                    break;
            }
        }

        // Les deux listes sont du texte JSON, passé en chaîne JavaScript (la page fait JSON.parse).
        private void TracerProfil(JsonElement m, double altitudeObjet, double altitudeObjetBase)
            => ScriptGraphique($"tracerProfil({JsonSerializer.Serialize(m.GetProperty("distances").GetRawText())}, {JsonSerializer.Serialize(m.GetProperty("altitudes").GetRawText())}, {altitudeObjet}, {altitudeObjetBase})");

        // ==================== CALCUL ====================
        private DateTime DateHeureChamps()
            => choixDate.Value.Date + new TimeSpan((int)champHeures.Value, (int)champMinutes.Value, (int)champSecondes.Value);

        /// <summary>
        /// Restores the previous flag value rather than clearing it, so callers that already set
        /// it, like RappelerPoint, keep computation suppressed until they finish.
        /// </summary>
        private void DefinirChampsDateHeure(DateTime dateHeure)
        {
            bool enCours = miseAJourEnCours;
            miseAJourEnCours = true;
            choixDate.Value = dateHeure.Date;
            champHeures.Value = dateHeure.Hour;
            champMinutes.Value = dateHeure.Minute;
            champSecondes.Value = dateHeure.Second;
            miseAJourEnCours = enCours;
        }

        /// <summary>
        /// The Moon choice decides the body; the ground altitude enters both calculations, not the
        /// object height.
        /// </summary>
        private HorizontalPosition PositionAstre(DateTimeOffset moment) => choixLune.Checked
            ? AstroPosition.GetMoonPosition(moment, latitude, longitude, altitudeSol)
            : AstroPosition.GetSunPosition(moment, latitude, longitude, altitudeSol);

        /// <summary>Position de l'astre pour les champs ; un champ illisible laisse le dernier résultat.</summary>
        private bool CalculerPosition()
        {
            // All five fields must parse; otherwise nothing is changed and the previous result
            // stays.
            if (!ConfigurationApplication.TryParseDouble(champDecalage.Text, out double decalage)
                || !ConfigurationApplication.TryParseDouble(champLatitude.Text, out double lat)
                || !ConfigurationApplication.TryParseDouble(champLongitude.Text, out double lng)
                || !ConfigurationApplication.TryParseDouble(champAltitude.Text, out double alt)
                || !ConfigurationApplication.TryParseDouble(champHauteur.Text, out double hauteur))
                return false;
            // Local time minus the offset gives UTC: 05:00 with an offset of 1 becomes 04:00 UTC.
            instant = new DateTimeOffset(DateHeureChamps().AddHours(-decalage), TimeSpan.Zero);
            (latitude, longitude, altitudeSol, hauteurObjet) = (lat, lng, alt, hauteur);
            position = PositionAstre(instant);
            valeurAzimut.Text = position.AzimuthDeg.ToString("F2") + "°";
            valeurAltitude.Text = position.AltitudeDeg.ToString("F2") + "°";
            // The body's drawing depends on the new instant and position.
            panneauAstre.Invalidate();
            return true;
        }

        /// <summary>Position, puis ligne d'azimut et recherche des points jaunes sur la carte.</summary>
        internal void Recalculer()
        {
            // Nothing happens while fields are being set by code, when a field is unreadable, or
            // during a sweep, which does its own steps through PasSuivant.
            if (miseAJourEnCours || !CalculerPosition() || balayageTemporel) return;
            DessinerLigneAzimut();
            // Below the horizon there are no points to look for, so the old ones are cleared.
            if (position.AltitudeDeg < 0) ScriptCarte($"effacerPointsJaunes()");
            else CalculerPointsJaunes();
        }

        /// <summary>
        /// The last argument tells the page whether the body is below the horizon.
        /// </summary>
        private void DessinerLigneAzimut()
            => ScriptCarte($"definirLigneAzimut({latitude}, {longitude}, {position.AzimuthDeg}, {(position.AltitudeDeg < 0 ? "true" : "false")})");

        private void CalculerPointsJaunes()
        {
            // A new id makes any pending result of the previous request stale.
            balayageId++;
            ScriptCarte($"calculerPointsJaunes({latitude}, {longitude}, {position.AzimuthDeg}, {altitudeSol + hauteurObjet}, {altitudeSol}, {position.AltitudeDeg}, {champTolerance.Value}, {config.EchantillonnagePixels}, {config.PorteeMaxBalayageM}, {balayageId}, {config.ZoomElevationBalayage}, true)");
        }

        /// <summary>Disque de l'astre tel qu'on le voit : le Soleil, ou la partie éclairée de la Lune.</summary>
        internal void DessinerAstre(Graphics g, Rectangle zone)
        {
            // The disk's radius is 40% of the smaller side: a 380 by 130 panel gives 52, drawn
            // around the panel's center.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.FromArgb(20, 24, 40));
            float rayon = Math.Min(zone.Width, zone.Height) * 0.4f;
            g.TranslateTransform(zone.Width / 2f, zone.Height / 2f);
            var disque = new RectangleF(-rayon, -rayon, 2 * rayon, 2 * rayon);
            if (!choixLune.Checked)
            {
                g.FillEllipse(Brushes.Gold, disque);
                return;
            }
            // The whole Moon is first painted dark, then the lit part is painted over it.
            using var partieSombre = new SolidBrush(Color.FromArgb(60, 60, 70));
            g.FillEllipse(partieSombre, disque);
            // Bord éclairé tourné vers le haut, puis l'ensemble tourné de l'angle compté depuis le zénith.
            double cosinus = Math.Cos(AstroPosition.GetMoonPhaseElongationDeg(instant) * Math.PI / 180);
            g.RotateTransform(-(float)AstroPosition.GetMoonBrightLimbAngleFromZenithDeg(instant, latitude, longitude));
            // The floor of 0.01 keeps the ellipse from having a zero height.
            float demiAxe = Math.Max((float)Math.Abs(cosinus) * rayon, 0.01f);
            using var partieEclairee = new GraphicsPath();
            // With GDI+ angles clockwise from the x axis and y pointing down, 180° to 360° is the
            // upper half, the lit limb.
            partieEclairee.AddArc(disque, 180, 180);
            // Terminateur : demi-ellipse, creusée (croissant) ou bombée (gibbeuse).
            partieEclairee.AddArc(-rayon, -demiAxe, 2 * rayon, 2 * demiAxe, 0, cosinus > 0 ? -180 : 180);
            g.FillPath(Brushes.WhiteSmoke, partieEclairee);
        }

        // ==================== BALAYAGE TEMPOREL ====================
        private void BasculerBalayageTemporel()
        {
            // Stopping also resumes normal computation for the current fields.
            if (balayageTemporel)
            {
                TerminerBalayageTemporel();
                Recalculer();
                return;
            }
            // An unreadable field starts no sweep.
            if (!CalculerPosition()) return;
            balayageTemporel = true;
            boutonBalayage.Text = Traductions.T("arreter");
            // The map is frozen and cleared while the sweep controls it.
            ScriptCarte($"definirCarteFigee(true)");
            ScriptCarte($"masquerLigneAzimut()");
            ScriptCarte($"effacerPointsJaunes()");
            ScriptCarte($"definirCurseurAttente(true)");
            // Azimuts de l'astre à chaque pas des 24 prochaines heures, tant qu'il est levé.
            var azimuts = new List<double>();
            // From one step up to 1440 minutes inclusive: a 10-minute step gives 144 instants, of
            // which only those with the body at or above the horizon are kept.
            for (decimal minutes = champPas.Value; minutes <= 24 * 60; minutes += champPas.Value)
            {
                HorizontalPosition suivante = PositionAstre(instant.AddMinutes((double)minutes));
                if (suivante.AltitudeDeg >= 0) azimuts.Add(suivante.AzimuthDeg);
            }
            // The sweep waits for prechargementTermine with this id before its first step.
            prechargementId++;
            ScriptCarte($"prechargerTuilesAzimuts({latitude}, {longitude}, {JsonSerializer.Serialize(azimuts)}, {config.PorteeMaxBalayageM}, {config.ZoomElevationBalayage}, {prechargementId})");
            piedFenetre.Text = $"{Traductions.T("balayageTemporel")} — {Traductions.T("prechargement")}";
        }

        /// <summary>Avance de « pas » minutes jusqu'à un instant où l'astre est levé, puis attend son balayage.</summary>
        private void PasSuivant()
        {
            // Instants below the horizon are skipped here without asking the map; the loop ends
            // once a scan is requested or the sweep stops.
            while (balayageTemporel)
            {
                DateTime suivant = DateHeureChamps().AddMinutes((double)champPas.Value);
                // Stops when the next step would leave the date picker's range: 23:50 plus 10
                // minutes lands on the next day and ends the sweep if that day is beyond MaxDate.
                if (suivant.Date > choixDate.MaxDate)
                {
                    TerminerBalayageTemporel();
                    afficherMessage(Traductions.T("finPlage"), Traductions.T("balayageTemporel"), MessageBoxButtons.OK);
                    return;
                }
                DefinirChampsDateHeure(suivant);
                // A field made unreadable during the sweep stops it.
                if (!CalculerPosition())
                {
                    TerminerBalayageTemporel();
                    return;
                }
                if (position.AltitudeDeg >= 0)
                {
                    // The next step comes from the balayageTermine message for this scan.
                    CalculerPointsJaunes();
                    return;
                }
            }
        }

        /// <summary>
        /// Only resets the state, the map and the texts; callers decide whether to recompute.
        /// </summary>
        private void TerminerBalayageTemporel()
        {
            balayageTemporel = false;
            ScriptCarte($"annulerPrechargement()");
            ScriptCarte($"definirCarteFigee(false)");
            ScriptCarte($"definirCurseurAttente(false)");
            piedFenetre.Text = "";
            boutonBalayage.Text = Traductions.T("balayage");
        }

        // ==================== POINTS SAUVEGARDÉS ====================
        private string PointsCarteJson() => JsonSerializer.Serialize(pointsSauvegardes.Select(p => new { id = p.Id, lat = p.LatP2, lng = p.LngP2, etiquette = p.Etiquette }));

        /// <summary>
        /// A null selection is sent as JSON null.
        /// </summary>
        private void EnvoyerPointsSauvegardes()
            => ScriptCarte($"definirPointsSauvegardes({PointsCarteJson()}, {JsonSerializer.Serialize(selectionId)})");

        private void SauvegarderPoint()
        {
            // Nothing to save until a clicked-point profile has arrived.
            if (pointClique is not JsonElement p) return;
            double D(string nom) => p.GetProperty(nom).GetDouble();
            // Fields are kept as their raw text so RappelerPoint can put them back exactly.
            var point = new PointSauvegarde
            {
                DateHeure = DateHeureChamps().ToString(FormatDateHeure, CultureInfo.InvariantCulture),
                DecalageUtc = champDecalage.Text,
                Latitude = champLatitude.Text,
                Longitude = champLongitude.Text,
                Altitude = champAltitude.Text,
                HauteurObjet = champHauteur.Text,
                Tolerance = champTolerance.Value,
                Lune = choixLune.Checked,
                LatP2 = D("p2Lat"),
                LngP2 = D("p2Lng"),
                DistanceM = D("distanceCible"),
                Visibilite = p.GetProperty("visibilite").GetInt32(),
                VueLat = D("vueLat"),
                VueLng = D("vueLng"),
                VueZoom = p.GetProperty("vueZoom").GetInt32()
            };
            pointsSauvegardes.Add(point);
            // The whole list is rewritten on each change.
            EcrireJson(FichierPoints, pointsSauvegardes);
            selectionId = point.Id;
            EnvoyerPointsSauvegardes();
            boutonEffacer.Enabled = true;
        }

        private void RappelerPoint(string? id)
        {
            // An unknown id does nothing.
            PointSauvegarde? point = pointsSauvegardes.Find(p => p.Id == id);
            if (point == null) return;
            // All fields change before a single computation.
            miseAJourEnCours = true;
            if (DateTime.TryParseExact(point.DateHeure, FormatDateHeure, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateHeure))
                DefinirChampsDateHeure(dateHeure);
            champDecalage.Text = point.DecalageUtc;
            champLatitude.Text = point.Latitude;
            champLongitude.Text = point.Longitude;
            champAltitude.Text = point.Altitude;
            champHauteur.Text = point.HauteurObjet;
            champTolerance.Value = point.Tolerance;
            choixLune.Checked = point.Lune;
            choixSoleil.Checked = !point.Lune;
            miseAJourEnCours = false;
            // The view is restored only when the stored coordinates parse.
            if (ConfigurationApplication.TryParseDouble(point.Latitude, out double lat) && ConfigurationApplication.TryParseDouble(point.Longitude, out double lng))
                ScriptCarte($"restaurerVue({lat}, {lng}, {point.VueLat}, {point.VueLng}, {point.VueZoom})");
            Recalculer();
            // Runs after Recalculer, so the profile is asked for once the new position is in
            // place.
            ScriptCarte($"afficherProfilPoint({point.LatP2}, {point.LngP2})");
            selectionId = point.Id;
            EnvoyerPointsSauvegardes();
            boutonEffacer.Enabled = true;
        }

        private void EffacerPoint()
        {
            // Removes every point with the selected id; the list is then written and the selection
            // cleared.
            pointsSauvegardes.RemoveAll(p => p.Id == selectionId);
            EcrireJson(FichierPoints, pointsSauvegardes);
            selectionId = null;
            EnvoyerPointsSauvegardes();
            boutonEffacer.Enabled = false;
        }

        // ==================== FICHIERS ====================
        // À côté de config.ini ; un échec est silencieux, comme dans ConfigurationApplication.Sauvegarder.
        private static void EcrireJson<T>(string nom, T valeur)
        {
            // A failed write is ignored and the data lives on only in memory.
            try { File.WriteAllText(Path.Combine(AppContext.BaseDirectory, nom), JsonSerializer.Serialize(valeur)); }
            catch { }
        }

        private static T? LireJson<T>(string nom) where T : class
        {
            // A missing or malformed file gives null.
            try { return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, nom))); }
            catch { return null; }
        }

        /// <summary>À la fermeture : les champs retournent dans config.ini (jamais la date ni l'heure).</summary>
        private void EnregistrerConfiguration()
        {
            // A field that doesn't parse keeps the configuration's previous value.
            if (ConfigurationApplication.TryParseDouble(champDecalage.Text, out double valeur)) config.DecalageUtc = valeur;
            if (ConfigurationApplication.TryParseDouble(champLatitude.Text, out valeur)) config.Latitude = valeur;
            if (ConfigurationApplication.TryParseDouble(champLongitude.Text, out valeur)) config.Longitude = valeur;
            if (ConfigurationApplication.TryParseDouble(champAltitude.Text, out valeur)) config.Altitude = valeur;
            if (ConfigurationApplication.TryParseDouble(champHauteur.Text, out valeur)) config.HauteurObjet = valeur;
            config.ToleranceAngle = (double)champTolerance.Value;
            config.AfficherLune = choixLune.Checked;
            config.Sauvegarder();
        }
    }
}
