using System;
using System.IO;
using System.Globalization;

namespace AstroCalcApp
{
    /// <summary>
    /// Each property keeps its default value when the file is missing, the key is absent, or its
    /// value does not parse. When a key appears more than once, the last occurrence wins.
    /// </summary>
    public class ConfigurationApplication
    {
        public double DecalageUtc { get; set; } = 2.0; // heures
        public double Latitude { get; set; } = 47.1331986;
        public double Longitude { get; set; } = 7.0603225;
        public double Altitude { get; set; } = 0.0; // mètres
        public double HauteurObjet { get; set; } = 30.0; // degrés
        public double ToleranceAngle { get; set; } = 0.25; // degrés
        public bool AfficherLune { get; set; } = false;
        public string Langue { get; set; } = "FR";

        public int EchantillonnagePixels { get; set; } = 10; // Taille de la case de la grille d'échantillonnage, en pixels
        public double PorteeMaxBalayageM { get; set; } = 20000; // Longueur maximale du rayon balayé
        public int ZoomElevationBalayage { get; set; } = 14; // Zoom utilisé pour le balayage
        public double HauteurObservateur { get; set; } = 1.5; // Hauteur de l'œil de l'observateur, en mètres

        // Valeurs brutes telles qu'elles figuraient dans config.ini pour les clés en lecture seule
        // (EchantillonnagePixels, PorteeMaxBalayageM, ZoomElevationBalayage, HauteurObservateur),
        // utilisées par Sauvegarder pour les restituer à l'identique plutôt que de les réécrire.
        private readonly System.Collections.Generic.Dictionary<string, string> _valeursBrutesLectureSeule =
            new System.Collections.Generic.Dictionary<string, string>();

        // Avertissements non bloquants relevés pendant le Charger (ex : HauteurObservateur
        // illisible, ramenée à sa valeur par défaut).
        public System.Collections.Generic.List<string> Avertissements { get; } = new System.Collections.Generic.List<string>();

        // Clés non éditables via l'interface utilisateur, restituées telles quelles par Sauvegarder.
        private static readonly string[] ClesLectureSeule = new[] { "EchantillonnagePixels", "PorteeMaxBalayageM", "ZoomElevationBalayage", "HauteurObservateur" };

        // Liste des clés reconnues par ce programme : toute clé inconnue est ignorée silencieusement.
        private static readonly string[] ClesConnues = new[] { "DecalageUtc", "Latitude", "Longitude", "HauteurObjet", "Altitude", "ToleranceAngle", "AfficherLune", "Langue", "EchantillonnagePixels", "PorteeMaxBalayageM", "ZoomElevationBalayage", "HauteurObservateur" };

        // Accepte indifféremment « . » et « , » comme séparateur décimal : une valeur comme « 1,5 »
        // est une entrée plausible sur un système en français.
        internal static bool TryParseDouble(string texte, out double valeur)
            => double.TryParse(texte.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out valeur);

        /// <summary>
        /// The file sits next to the executable, so writing it needs permission on that directory.
        /// </summary>
        private static string CheminFichier => Path.Combine(AppContext.BaseDirectory, "config.ini");

        public static ConfigurationApplication Charger()
        {
            var config = new ConfigurationApplication();
            try
            {
                string chemin = CheminFichier;
                // A missing file is not an error: the object is returned with its defaults.
                if (!File.Exists(chemin)) return config;

                foreach (string ligne in File.ReadAllLines(chemin))
                {
                    string texte = ligne.Trim();
                    // Lines starting with "[" are skipped, so section headers are ignored and all
                    // keys are read as one flat list.
                    if (texte.Length == 0 || texte.StartsWith(";") || texte.StartsWith("#") || texte.StartsWith("[")) continue;

                    // Only the first "=" separates key from value, so any later "=" stays in the
                    // value.
                    int sep = texte.IndexOf('=');
                    if (sep < 0) continue;

                    string cle = texte.Substring(0, sep).Trim();
                    string valeurBrute = texte.Substring(sep + 1).Trim();

                    // Normalise la casse de la clé (ex « hauteurobservateur » -> « HauteurObservateur »),
                    // puis mémorise la valeur brute des clés en lecture seule, avant toute suppression
                    // de commentaire en fin de ligne.
                    foreach (string cleConnue in ClesConnues)
                    {
                        // Key names are compared without regard to case, and the canonical
                        // spelling is used from here on.
                        if (string.Equals(cle, cleConnue, StringComparison.OrdinalIgnoreCase))
                        {
                            cle = cleConnue;
                            break;
                        }
                    }
                    // The raw text is stored before any inline comment is removed, so Sauvegarder
                    // writes read-only keys back with their comments intact.
                    if (Array.IndexOf(ClesLectureSeule, cle) >= 0)
                    {
                        config._valeursBrutesLectureSeule[cle] = valeurBrute;
                    }

                    // Suppression d'un éventuel commentaire en fin de ligne.
                    int separateurCommentaire = valeurBrute.IndexOfAny(new[] { ';', '#' });
                    string valeur = separateurCommentaire >= 0 ? valeurBrute.Substring(0, separateurCommentaire).Trim() : valeurBrute;

                    // Keys not matched in ClesConnues fall through every case and are ignored.
                    switch (cle)
                    {
                        case "DecalageUtc":
                            // Only "." is accepted here. A value such as "2,5" fails to parse and
                            // leaves the default in place, unlike the keys read through
                            // TryParseDouble.
                            if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double dec))
                                config.DecalageUtc = dec;
                            break;
                        case "Latitude":
                            if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double lat))
                                config.Latitude = lat;
                            break;
                        case "Longitude":
                            if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                                config.Longitude = lon;
                            break;
                        case "Altitude":
                            if (TryParseDouble(valeur, out double alt))
                                config.Altitude = alt;
                            break;
                        case "HauteurObjet":
                            if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double hau))
                                config.HauteurObjet = hau;
                            break;
                        case "ToleranceAngle":
                            if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double tol))
                                config.ToleranceAngle = tol;
                            break;
                        case "Langue":
                            // The value is compared in upper case and must be listed in
                            // Traductions.Langues; any other value keeps "FR".
                            if (Array.IndexOf(Traductions.Langues, valeur.Trim().ToUpperInvariant()) >= 0)
                                config.Langue = valeur.Trim().ToUpperInvariant();
                            break;
                        case "AfficherLune":
                            if (bool.TryParse(valeur, out bool lune))
                                config.AfficherLune = lune;
                            break;
                        case "EchantillonnagePixels":
                            if (int.TryParse(valeur, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ech))
                                config.EchantillonnagePixels = ech;
                            break;
                        case "PorteeMaxBalayageM":
                            if (TryParseDouble(valeur, out double porte))
                                config.PorteeMaxBalayageM = porte;
                            break;
                        case "HauteurObservateur":
                            // Bornée 0..10000 m.
                            if (TryParseDouble(valeur, out double hob) && hob >= 0 && hob <= 10000)
                            {
                                // A value of "NaN" does parse but fails both range checks, so it
                                // produces the warning. Because the raw text is written back
                                // unchanged, the same warning returns on every load.
                                config.HauteurObservateur = hob;
                            }
                            else
                            {
                                // Valeur inutilisable : la valeur par défaut est gardée et un
                                // avertissement non bloquant est relevé.
                                config.Avertissements.Add(
                                    "HauteurObservateur illisible dans config.ini (« " + valeur + " ») : la valeur par défaut 1.5 m est utilisée. Format attendu : un nombre en mètres, par exemple HauteurObservateur=1.5");
                            }
                            break;
                        case "ZoomElevationBalayage":
                            // The zoom is clamped to 10..15. For example, 18 becomes 15 and 3
                            // becomes 10.
                            if (int.TryParse(valeur, NumberStyles.Integer, CultureInfo.InvariantCulture, out int zoo))
                                config.ZoomElevationBalayage = Math.Max(10, Math.Min(15, zoo));
                            break;
                    }
                }
            }
            catch
            {
                // En cas de fichier illisible/corrompu, on garde les valeurs par défaut.
            }
            // If reading throws partway through, the values parsed before the failure remain set.
            return config;
        }

        /// <summary>Valeur brute d'une clé en lecture seule telle qu'elle figurait dans config.ini au
        /// chargement, ou la valeur par défaut si la clé était absente.</summary>
        private string LectureSeule(string cle, string parDefaut)
            => _valeursBrutesLectureSeule.TryGetValue(cle, out string? v) ? v : parDefaut;

        /// <summary>
        /// The file is rewritten as a whole, so unknown keys, sections and user comments are lost.
        /// Read-only keys are written back from their raw loaded text, even if that text was
        /// invalid.
        /// </summary>
        public void Sauvegarder()
        {
            try
            {
                // Numbers are written with the invariant culture, which produces ".", and
                // AfficherLune as "True" or "False". Both read back through Charger.
                string[] donnees =
                    {
                        "; Fichier de configuration de ZalviTix — modifiable directement avec un éditeur de texte.",
                        "; La date et l'heure ne sont jamais mémorisées : elles repartent toujours sur l'instant présent.",
                        "",
                        "DecalageUtc=" + DecalageUtc.ToString(CultureInfo.InvariantCulture),
                        "Latitude=" + Latitude.ToString(CultureInfo.InvariantCulture),
                        "Longitude=" + Longitude.ToString(CultureInfo.InvariantCulture),
                        "Altitude=" + Altitude.ToString(CultureInfo.InvariantCulture),
                        "HauteurObjet=" + HauteurObjet.ToString(CultureInfo.InvariantCulture),
                        "ToleranceAngle=" + ToleranceAngle.ToString(CultureInfo.InvariantCulture),
                        $"{nameof(AfficherLune)}={AfficherLune}",
                        "Langue=" + Langue,
                        "EchantillonnagePixels=" + LectureSeule("EchantillonnagePixels", EchantillonnagePixels.ToString(CultureInfo.InvariantCulture)),
                        "PorteeMaxBalayageM=" + LectureSeule("PorteeMaxBalayageM", PorteeMaxBalayageM.ToString(CultureInfo.InvariantCulture)),
                        "ZoomElevationBalayage=" + LectureSeule("ZoomElevationBalayage", ZoomElevationBalayage.ToString(CultureInfo.InvariantCulture)),
                        "HauteurObservateur=" + LectureSeule("HauteurObservateur", HauteurObservateur.ToString(CultureInfo.InvariantCulture))
                    };
                // Write failures are swallowed, so the caller is never told whether the file was
                // saved.
                File.WriteAllLines(CheminFichier, donnees);
            }
            catch
            {
                // Échec silencieux (permission en écriture, disque plein, etc.).
            }
        }
    }
}
