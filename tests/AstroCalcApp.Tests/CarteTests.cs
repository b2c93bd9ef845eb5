/*
 * Tests the exchange between the main window and its map page. Each test opens a window through
 * the AvecFenetre base and feeds JSON messages into TraiterMessageCarte as the page would. It then
 * checks the scripts recorded in scriptsCarte or scriptsGraphique, the window's fields and the
 * dialog texts in messages. Several assertions read the last or next-to-last recorded script, so
 * they depend on the order in which the window emits its calls.
 */
using System.Globalization;
using Xunit;

namespace AstroCalcApp.Tests;

public class CarteTests : AvecFenetre
{
    /// <summary>
    /// Formats with the invariant culture so expected script text always uses a dot decimal
    /// separator, whatever the culture of the machine running the tests.
    /// </summary>
    private static string N(double valeur) => valeur.ToString(CultureInfo.InvariantCulture);

    [Fact]
    public void Calcul_TraceLaLigneDAzimutEtBalaieAuDessusDeLHorizonSeulement()
    {
        using MainForm fenetre = Ouvrir();
        HorizontalPosition jour = MidiDEte(fenetre);
        // After a calculation the azimuth line is the next-to-last script and the sweep request
        // the last; both carry the same azimuth, and their final boolean flags differ.
        Assert.Equal($"definirLigneAzimut(47.1331986, 7.0603225, {N(jour.AzimuthDeg)}, false)", scriptsCarte[scriptsCarte.Count - 2]);
        // The sweep request embeds the current balayageId, which is what later balayageTermine
        // replies are compared against.
        Assert.Equal($"calculerPointsJaunes(47.1331986, 7.0603225, {N(jour.AzimuthDeg)}, 30, 0, {N(jour.AltitudeDeg)}, 0.25, 10, 20000, {fenetre.balayageId}, 14, true)", scriptsCarte.Last());

        // At 23 h the line's flag turns to true and the sweep is replaced by effacerPointsJaunes,
        // so no sweep is requested at that hour.
        fenetre.champHeures.Value = 23;
        Assert.EndsWith(", true)", scriptsCarte[scriptsCarte.Count - 2]);
        Assert.Equal("effacerPointsJaunes()", scriptsCarte.Last());

        scriptsCarte.Clear();
        // Clearing the list first proves that carteInactive alone makes the window resend the
        // azimuth line.
        fenetre.TraiterMessageCarte("{\"type\":\"carteInactive\"}");
        Assert.StartsWith("definirLigneAzimut(", scriptsCarte.First());
    }

    [Fact]
    public void DeplacementDeP1_ConfirmeParOuiPuisPositionRecueDeLaPage()
    {
        using MainForm fenetre = Ouvrir();
        // reponse is the answer given to the confirmation dialog: with No nothing is confirmed to
        // the page, with Yes confirmerDeplacementPoint echoes the requested coordinates, and the
        // dialog is shown both times.
        reponse = DialogResult.No;
        fenetre.TraiterMessageCarte("{\"type\":\"demandeDeplacementPoint\",\"lat\":46.1,\"lng\":6.5}");
        Assert.DoesNotContain(scriptsCarte, s => s.StartsWith("confirmerDeplacementPoint"));
        reponse = DialogResult.Yes;
        fenetre.TraiterMessageCarte("{\"type\":\"demandeDeplacementPoint\",\"lat\":46.1,\"lng\":6.5}");
        Assert.Equal("confirmerDeplacementPoint(46.1, 6.5)", scriptsCarte.Last());
        Assert.Equal(2, messages.Count(m => m == "Confirmation | Déplacer le point ?"));

        string avant = fenetre.valeurAzimut.Text;
        int balayage = fenetre.balayageId;
        // A message without a type carries a new position: the three values are copied into the
        // fields as received, and both the displayed azimuth and the map's azimuth line are
        // recomputed for the new place.
        fenetre.TraiterMessageCarte("{\"lat\":-33.9,\"lng\":18.4,\"altitude\":512.5}");
        Assert.Equal(("-33.9", "18.4", "512.5"), (fenetre.champLatitude.Text, fenetre.champLongitude.Text, fenetre.champAltitude.Text));
        Assert.NotEqual(avant, fenetre.valeurAzimut.Text);
        Assert.StartsWith("definirLigneAzimut(-33.9, 18.4, ", scriptsCarte.Last(s => s.StartsWith("definirLigneAzimut")));

        // A null altitude leaves the previous altitude field unchanged while the latitude is still
        // updated.
        fenetre.TraiterMessageCarte("{\"lat\":46,\"lng\":7,\"altitude\":null}");
        Assert.Equal(("46", "512.5"), (fenetre.champLatitude.Text, fenetre.champAltitude.Text));
    }

    [Fact]
    public void BalayageTermine_TraceLeProfilDuBalayageCourantSeulement()
    {
        using MainForm fenetre = Ouvrir();
        fenetre.champAltitude.Text = "500";
        // The id balayageId - 1 belongs to an older sweep, so its reply is dropped and nothing is
        // drawn.
        fenetre.TraiterMessageCarte($"{{\"type\":\"balayageTermine\",\"id\":{fenetre.balayageId - 1},\"points\":0,\"distances\":[1],\"altitudes\":[2]}}");
        Assert.Empty(scriptsGraphique);
        fenetre.TraiterMessageCarte($"{{\"type\":\"balayageTermine\",\"id\":{fenetre.balayageId},\"points\":2,\"distances\":[0,150.5],\"altitudes\":[500,512.25]}}");
        // Distances and altitudes are passed as JSON strings; 530 is the altitude field 500 plus
        // 30, the same 30 that appears in the sweep request.
        Assert.Equal(new[] { "tracerProfil(\"[0,150.5]\", \"[500,512.25]\", 530, 500)" }, scriptsGraphique);
    }

    [Fact]
    public void ProfilJusquauPoint_TraceProfilEtLigneDeViseeEtPermetDeSauvegarder()
    {
        using MainForm fenetre = Ouvrir();
        Assert.False(fenetre.boutonSauvegarder.Enabled);
        fenetre.TraiterMessageCarte("{\"type\":\"profilJusquauPointTermine\",\"p2Lat\":46.6,\"p2Lng\":7.1,\"visibilite\":2,\"vueLat\":46.55,\"vueLng\":7.05,\"vueZoom\":13," +
            "\"distances\":[0,617.3],\"altitudes\":[500,520],\"distanceCible\":1234.6,\"altitudeCible\":641.5,\"altitudeTotaleP1\":530,\"altitudeBaseP1\":500}");
        // Here both profile altitudes come from the message itself, and distanceCible with
        // altitudeCible adds a tracerLigneVisee call after the profile.
        Assert.Equal(new[] { "tracerProfil(\"[0,617.3]\", \"[500,520]\", 530, 500)", "tracerLigneVisee(1234.6, 641.5)" }, scriptsGraphique);
        Assert.True(fenetre.boutonSauvegarder.Enabled);
    }

    [Fact]
    public void HistoriqueDesRecherches_GardeEtRenduALaPageAuDemarrageSuivant()
    {
        // The first window is disposed before the second opens, so the history sent by the page
        // has to survive between starts and reappear in the next page's historique variable.
        using (MainForm fenetre = Ouvrir())
            fenetre.TraiterMessageCarte("{\"type\":\"historiqueRecherches\",\"liste\":[\"Chasseral\",\"47.1, 7.2\"]}");
        using MainForm suivante = Ouvrir();
        Assert.Contains("let historique = [\"Chasseral\",\"47.1, 7.2\"];", suivante.PageCarte());
    }

    [Fact]
    public void GoogleMaps_OuvreLeNavigateurSurLeCentreEtLeZoom()
    {
        using MainForm fenetre = Ouvrir();
        var adresses = new List<string>();
        // Replacing ouvrirAdresse captures the address instead of opening a browser; the address
        // puts latitude, longitude, then the zoom followed by z.
        fenetre.ouvrirAdresse = adresses.Add;
        fenetre.TraiterMessageCarte("{\"type\":\"ouvrirGoogleMaps\",\"lat\":46.5,\"lng\":7.25,\"zoom\":13}");
        Assert.Equal(new[] { "https://www.google.com/maps/@46.5,7.25,13z" }, adresses);
    }
}
