/*
 * Tests saving a clicked point to pointsSauvegardes.json, restoring it in a later window, erasing
 * it, and translating the saved labels. PointClique is the message the map sends when a profile to
 * a point finishes. Processing it enables the save button, and the saved record combines that
 * message with the window fields at the moment of saving.
 */
using System.Text.Json;
using Xunit;

namespace AstroCalcApp.Tests;

public class PointsSauvegardesTests : AvecFenetre
{
    private const string PointClique = "{\"type\":\"profilJusquauPointTermine\",\"p2Lat\":46.6,\"p2Lng\":7.1,\"visibilite\":1,\"vueLat\":46.55,\"vueLng\":7.05,\"vueZoom\":13," +
        "\"distances\":[0,617.3],\"altitudes\":[500,520],\"distanceCible\":1234.6,\"altitudeCible\":641.5,\"altitudeTotaleP1\":530,\"altitudeBaseP1\":500}";

    /// <summary>
    /// Reads the file from disk, so the assertions check what was written and not the window's
    /// in-memory list.
    /// </summary>
    private static List<PointSauvegarde> Fichier()
        => JsonSerializer.Deserialize<List<PointSauvegarde>>(File.ReadAllText(Chemin("pointsSauvegardes.json")))!;

    [Fact]
    public void Sauvegarder_RappelerPuisEffacer_UnPointCliqueGardeEntreDeuxDemarrages()
    {
        using (MainForm fenetre = Ouvrir())
        {
            DefinirMoment(fenetre, new DateTime(2024, 6, 21, 19, 30, 15));
            fenetre.champLatitude.Text = "46,5";
            fenetre.champLongitude.Text = "7.25";
            fenetre.champAltitude.Text = "500";
            fenetre.champTolerance.Value = 0.4m;
            fenetre.TraiterMessageCarte(PointClique);
            Cliquer(fenetre.boutonSauvegarder);

            PointSauvegarde point = Assert.Single(Fichier());
            // Text fields are stored as typed, the latitude keeping its comma, and the moment is
            // stored as text without an offset; HauteurObjet keeps 30 because it was not changed.
            Assert.Equal(("2024-06-21T19:30:15", "46,5", "500", "30", 0.4m, false), (point.DateHeure, point.Latitude, point.Altitude, point.HauteurObjet, point.Tolerance, point.Lune));
            Assert.Equal((46.6, 7.1, 1234.6, 1, 46.55, 7.05, 13), (point.LatP2, point.LngP2, point.DistanceM, point.Visibilite, point.VueLat, point.VueLng, point.VueZoom));
            // The map receives the whole list with each entry's id, coordinates and label,
            // followed by the new id as the selected point.
            Assert.StartsWith($"definirPointsSauvegardes([{{\"id\":\"{point.Id}\",\"lat\":46.6", scriptsCarte.Last());
            Assert.EndsWith($"\"etiquette\":{JsonSerializer.Serialize(point.Etiquette)}}}], \"{point.Id}\")", scriptsCarte.Last());
            Assert.True(fenetre.boutonEffacer.Enabled);
        }

        using MainForm suivante = Ouvrir();
        string id = Assert.Single(suivante.pointsSauvegardes).Id;
        Assert.Contains(id, suivante.PageCarte());
        // A new window loads the point and embeds its id in the map page, but erasing stays
        // disabled until a point is selected.
        Assert.False(suivante.boutonEffacer.Enabled);

        suivante.champLatitude.Text = "10";
        suivante.champTolerance.Value = 1;
        suivante.choixLune.Checked = true;
        scriptsCarte.Clear();
        // Clicking the saved point overwrites the values changed just before with the record's
        // moment, latitude and tolerance; Lune false selects the sun.
        suivante.TraiterMessageCarte($"{{\"type\":\"pointSauvegardeClique\",\"id\":\"{id}\"}}");
        Assert.Equal((new DateTime(2024, 6, 21, 19, 30, 15), "46,5", 0.4m, false, true), (Moment(suivante), suivante.champLatitude.Text, suivante.champTolerance.Value, suivante.choixLune.Checked, suivante.choixSoleil.Checked));
        // The view is restored first, then the profile to P2 is requested, and the list is resent
        // last with this id selected.
        Assert.Equal("restaurerVue(46.5, 7.25, 46.55, 7.05, 13)", scriptsCarte.First());
        Assert.Equal(new[] { "afficherProfilPoint(46.6, 7.1)" }, scriptsCarte.Skip(scriptsCarte.Count - 2).Take(1));
        Assert.EndsWith($", \"{id}\")", scriptsCarte.Last());
        Assert.True(suivante.boutonEffacer.Enabled);

        // Erasing the selected point leaves an empty file and sends an empty list with a null
        // selection.
        Cliquer(suivante.boutonEffacer);
        Assert.Empty(Fichier());
        Assert.Equal("definirPointsSauvegardes([], null)", scriptsCarte.Last());
    }

    [Fact]
    public void ChangementDeLangue_RenvoieLesEtiquettesTraduites()
    {
        using MainForm fenetre = Ouvrir();
        fenetre.TraiterMessageCarte(PointClique);
        Cliquer(fenetre.boutonSauvegarder);
        fenetre.choixLangue.SelectedIndex = 1;
        // Labels are built in the current language each time the list is sent, so switching to EN
        // resends the English text for Visibilite 1.
        Assert.Contains("Partially visible", scriptsCarte.Last(s => s.StartsWith("definirPointsSauvegardes(")));
    }
}
