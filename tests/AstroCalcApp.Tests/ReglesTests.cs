/*
 * Tests the rules beneath the window: sun and moon positions at known configurations, how
 * config.ini is read and rewritten, how a saved point's label is built, and how the page builders
 * fill in their values. AstroPositionTests needs no window. The other classes derive from
 * AvecFenetre and use its Chemin for the configuration file.
 */
using System.Globalization;
using Xunit;

namespace AstroCalcApp.Tests;

public class AstroPositionTests
{
    [Fact]
    public void Soleil_AMidiAuSolsticeDEte_HauteurEgale90MoinsLatitudePlusObliquite()
    {
        // Midi solaire à la longitude 0 le 20 juin 2024 : 90 - 47 + 23.44, plus ~0.02° de réfraction.
        var position = AstroPosition.GetSunPosition(new DateTimeOffset(2024, 6, 20, 14, 2, 0, TimeSpan.FromHours(2)), 47, 0);
        // An azimuth near 180 shows the sun due south at solar noon for this northern latitude.
        Assert.InRange(position.AltitudeDeg, 66.3, 66.6);
        Assert.InRange(position.AzimuthDeg, 177, 183);
    }

    [Fact]
    public void Lune_PhaseEtAzimutAuxPleineEtNouvelleLunesDAvril2024()
    {
        var pleine = new DateTimeOffset(2024, 4, 23, 23, 49, 0, TimeSpan.Zero);
        Assert.InRange(AstroPosition.GetMoonPhaseElongationDeg(pleine), 174, 186);
        double ecart = AstroPosition.GetMoonPosition(pleine, 47, 7).AzimuthDeg - AstroPosition.GetSunPosition(pleine, 47, 7).AzimuthDeg;
        // At full moon the two azimuths differ by about 180°; adding 360 before the modulo maps a
        // negative difference into 0..360.
        Assert.InRange((ecart + 360) % 360, 170, 190);

        double nouvelle = AstroPosition.GetMoonPhaseElongationDeg(new DateTimeOffset(2024, 4, 8, 20, 21, 0, TimeSpan.FromHours(2)));
        // A new-moon elongation lies near 0, which can appear just above 0 or just below 360, so
        // both ends are accepted.
        Assert.True(nouvelle < 6 || nouvelle > 354, nouvelle.ToString(CultureInfo.InvariantCulture));
    }
}

public class ConfigurationApplicationTests : AvecFenetre
{
    [Fact]
    public void Charger_RegleDeLectureDesCles()
    {
        // Section headers and lines starting with ; are skipped, values are trimmed, Langue is
        // upper-cased, and an unknown key produces no warning.
        File.WriteAllLines(Chemin("config.ini"), new[]
        {
            "[section]", "; commentaire", "latitude = 46.5 ; en fin de ligne", "Latitude=45", "Longitude=abc",
            "DecalageUtc=2,5", "Altitude=1,5", "ZoomElevationBalayage=18", "Langue= en ", "AfficherLune=true",
            "HauteurObservateur=20000", "CleInconnue=1"
        });
        ConfigurationApplication config = ConfigurationApplication.Charger();

        Assert.Equal(45, config.Latitude);              // la dernière occurrence l'emporte
        Assert.Equal(7.0603225, config.Longitude);      // illisible : valeur par défaut
        Assert.Equal(2.0, config.DecalageUtc);          // seul « . » est lu ici
        Assert.Equal(1.5, config.Altitude);             // « , » accepté
        Assert.Equal(15, config.ZoomElevationBalayage); // borné à 10..15
        Assert.Equal("EN", config.Langue);
        Assert.True(config.AfficherLune);
        // 20000 is rejected and replaced by 1.5 with a warning naming the value; it is the only
        // warning, so the unreadable Longitude adds none.
        Assert.Equal(1.5, config.HauteurObservateur);
        Assert.Contains("20000", Assert.Single(config.Avertissements));
    }

    [Fact]
    public void SauvegarderPuisCharger_RendLesValeursEtLesClesEnLectureSeuleIntactes()
    {
        File.WriteAllLines(Chemin("config.ini"), new[] { "PorteeMaxBalayageM=15000 ; plus court", "HauteurObservateur=abc" });
        ConfigurationApplication config = ConfigurationApplication.Charger();
        config.Latitude = -33.25;
        config.DecalageUtc = 5.5;
        config.AfficherLune = true;
        config.Langue = "IT";
        // Sauvegarder rewrites only the values it holds: the PorteeMaxBalayageM line, with its
        // trailing comment, and the unreadable HauteurObservateur line stay as they were, so the
        // same warning returns on reload.
        config.Sauvegarder();

        ConfigurationApplication relue = ConfigurationApplication.Charger();
        Assert.Equal((-33.25, 5.5, true, "IT", 15000.0), (relue.Latitude, relue.DecalageUtc, relue.AfficherLune, relue.Langue, relue.PorteeMaxBalayageM));
        string[] lignes = File.ReadAllLines(Chemin("config.ini"));
        Assert.Contains("PorteeMaxBalayageM=15000 ; plus court", lignes);
        Assert.Contains("HauteurObservateur=abc", lignes);
        Assert.Single(relue.Avertissements);
    }
}

public class PagesEtPointsTests : AvecFenetre
{
    [Fact]
    public void Etiquette_JourDateAstreVisibiliteDistanceDansLaLangueCourante()
    {
        // The label joins weekday and date, body, visibility text and distance with — separators,
        // the distance rounded to whole metres: 1234.6 gives 1235.
        var point = new PointSauvegarde { DateHeure = "2024-04-23T21:49:00", Lune = true, Visibilite = 1, DistanceM = 1234.6 };
        Assert.Equal("Mar 23.04.2024 21:49:00 — Lune — Partiellement visible — 1235 m", point.Etiquette);
        // Changing Courante changes the very next label built from the same instance.
        Traductions.Courante = "EN";
        point.Visibilite = 0;
        Assert.Equal("Tue 23.04.2024 21:49:00 — Moon — Not visible — 1235 m", point.Etiquette);
        // A DateHeure that is not in the saved format is shown as it stands, with no weekday.
        point.DateHeure = "23/04/2024";
        Assert.StartsWith("23/04/2024 — ", point.Etiquette);
    }

    [Fact]
    public void Construire_RemplaceChaqueMarqueurAvecDesNombresInvariants()
    {
        // Numbers are written with a dot and the JSON arguments are inserted verbatim; the final
        // check requires that no double underscore remains in the built page.
        string carte = MapHtml.Construire(46.5, 7.25, 1.75, "[\"Chasseral\"]", "[{\"id\":\"a\"}]", "{\"lieu\":\"x\"}");
        Assert.Contains("const centreLat = 46.5;", carte);
        Assert.Contains("const centreLng = 7.25;", carte);
        Assert.Contains("const HAUTEUR_OBSERVATEUR_M = 1.75;", carte);
        Assert.Contains("let historique = [\"Chasseral\"];", carte);
        Assert.Contains("definirPointsSauvegardes([{\"id\":\"a\"}], null);", carte);
        Assert.Contains("let TEXTES = {\"lieu\":\"x\"};", carte);
        Assert.Contains("let TEXTES = {\"cliquez\":\"y\"};", GraphiqueHtml.Construire("{\"cliquez\":\"y\"}"));
        Assert.DoesNotContain("__", carte);
    }
}
