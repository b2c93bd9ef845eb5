/*
 * Tests the main window through its controls. It covers loading and saving config.ini, the
 * displayed sun or moon position as the date, hour, body and fields change, the drawn disc,
 * language switching, and a map that cannot start. Each test opens a window through the
 * AvecFenetre base and sets controls directly. It then checks labels, recorded scripts, dialog
 * messages, or the file written under Chemin.
 */
using System.Drawing;
using Xunit;

namespace AstroCalcApp.Tests;

public class MainFormTests : AvecFenetre
{
    [Fact]
    public void Demarrage_RempliLesChampsDepuisConfigIniEtMontreLesAvertissementsEnPied()
    {
        // The unreadable HauteurObservateur is reported in the footer rather than by a dialog, so
        // messages stays empty; the moment starts at the current time.
        File.WriteAllLines(Chemin("config.ini"), new[] { "Latitude=46.5", "AfficherLune=True", "Langue=EN", "HauteurObservateur=abc" });
        DateTime avant = DateTime.Now;
        using MainForm fenetre = Ouvrir();

        Assert.Equal("46.5", fenetre.champLatitude.Text);
        Assert.True(fenetre.choixLune.Checked);
        Assert.Equal("Sweep", fenetre.boutonBalayage.Text);
        Assert.Contains("HauteurObservateur illisible", fenetre.piedFenetre.Text);
        Assert.InRange(Moment(fenetre), avant.AddSeconds(-1), DateTime.Now);
        Assert.Empty(messages);
    }

    [Fact]
    public void Position_SuitLaDateLAstreEtLeDecalageEtGardeLeDernierResultatSurUnChampIllisible()
    {
        using MainForm fenetre = Ouvrir();
        // MidiDEte gives the expected position, and the labels show two decimals in the current
        // culture followed by a degree sign.
        HorizontalPosition attendu = MidiDEte(fenetre);
        Assert.Equal(attendu.AzimuthDeg.ToString("F2") + "°", fenetre.valeurAzimut.Text);
        Assert.Equal(attendu.AltitudeDeg.ToString("F2") + "°", fenetre.valeurAltitude.Text);

        fenetre.choixDate.Value = new DateTime(2024, 12, 21);
        string hiver = fenetre.valeurAltitude.Text;
        Assert.NotEqual(attendu.AltitudeDeg.ToString("F2") + "°", hiver);
        fenetre.choixLune.Checked = true;
        Assert.NotEqual(hiver, fenetre.valeurAltitude.Text);

        string lune = fenetre.valeurAzimut.Text;
        // An unreadable latitude keeps the last result on screen instead of clearing it; a comma
        // decimal such as -33,5 is accepted and changes the result.
        fenetre.champLatitude.Text = "abc";
        Assert.Equal(lune, fenetre.valeurAzimut.Text);
        fenetre.champLatitude.Text = "-33,5";
        Assert.NotEqual(lune, fenetre.valeurAzimut.Text);
    }

    [Fact]
    public void Heure_LesChampsSeReportentJusquALaDateEtMaintenantRemetLInstantPresent()
    {
        using MainForm fenetre = Ouvrir();
        // The seconds, minutes, hours and date behave as one moment: stepping the seconds up from
        // the last second of a year carries into the next year, and stepping down carries back.
        DefinirMoment(fenetre, new DateTime(2024, 12, 31, 23, 59, 59));
        fenetre.champSecondes.UpButton();
        Assert.Equal(new DateTime(2025, 1, 1, 0, 0, 0), Moment(fenetre));
        fenetre.champSecondes.DownButton();
        Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 59), Moment(fenetre));

        DateTime avant = DateTime.Now;
        // Maintenant resets the moment to now; the range allows one second before the click.
        Cliquer(fenetre.boutonMaintenant);
        Assert.InRange(Moment(fenetre), avant.AddSeconds(-1), DateTime.Now);
    }

    [Fact]
    public void Disque_MontreLaPartieEclaireeDeLaLuneTourneeVersLeSoleil()
    {
        using MainForm fenetre = Ouvrir();
        // With offset 0 the moments set below are read as UTC, which is why the moon-phase times
        // here equal the UTC instants used in AstroPositionTests.
        fenetre.champDecalage.Text = "0";
        fenetre.choixLune.Checked = true;
        Color Pixel(DateTime moment, int x, int y)
        {
            DefinirMoment(fenetre, moment);
            using var image = new Bitmap(100, 100);
            // DessinerAstre paints into any Graphics and rectangle, so the disc can be sampled
            // from an off-screen bitmap without showing the window.
            using (Graphics g = Graphics.FromImage(image)) fenetre.DessinerAstre(g, new Rectangle(0, 0, 100, 100));
            return image.GetPixel(x, y);
        }
        // The disc centre is bright at full moon and dark at new moon.
        Assert.True(Pixel(new DateTime(2024, 4, 23, 23, 49, 0), 50, 50).GetBrightness() > 0.8, "pleine Lune");
        Assert.True(Pixel(new DateTime(2024, 4, 8, 18, 21, 0), 50, 50).GetBrightness() < 0.4, "nouvelle Lune");
        // Premier quartier, le soir : le Soleil est couché à l'ouest, le bord éclairé est à droite.
        var quartier = new DateTime(2024, 4, 15, 20, 0, 0);
        Assert.True(Pixel(quartier, 70, 55).GetBrightness() > 0.8, "droite éclairée");
        Assert.True(Pixel(quartier, 30, 45).GetBrightness() < 0.4, "gauche sombre");

        fenetre.choixSoleil.Checked = true;
        fenetre.choixLune.Checked = false;
        // With the sun selected the centre is plain Gold, even at a new-moon moment.
        Assert.Equal(Color.Gold.ToArgb(), Pixel(new DateTime(2024, 4, 8, 18, 21, 0), 50, 50).ToArgb());
    }

    [Fact]
    public void Langue_ReetiquetteLaFenetreEtLesDeuxPages()
    {
        using MainForm fenetre = Ouvrir();
        // Index 1 selects EN: the controls are relabelled, and both pages receive the translated
        // texts through definirTextes.
        fenetre.choixLangue.SelectedIndex = 1;

        Assert.Equal("EN", Traductions.Courante);
        Assert.Equal("Save", fenetre.boutonSauvegarder.Text);
        Assert.Equal("Moon", fenetre.choixLune.Text);
        Assert.Contains("definirTextes(" + Traductions.TextesCarteJson() + ")", scriptsCarte);
        Assert.Contains("definirTextes(" + Traductions.TextesGraphiqueJson() + ")", scriptsGraphique);
    }

    [Fact]
    public void Fermeture_EcritLesChampsDansConfigIniSansLaDate()
    {
        using (MainForm fenetre = Ouvrir())
        {
            // The comma in 46,25 is written back as a dot, and neither the date nor the hour is
            // saved.
            fenetre.champLatitude.Text = "46,25";
            fenetre.champHauteur.Text = "12";
            fenetre.champTolerance.Value = 0.5m;
            fenetre.choixLune.Checked = true;
            fenetre.choixLangue.SelectedIndex = 2;
            // Reading Handle creates the window handle; without one, Close would only dispose the
            // form and raise no closing events, and the test expects the file to be written on
            // close.
            _ = fenetre.Handle;
            fenetre.Close();
        }
        string[] lignes = File.ReadAllLines(Chemin("config.ini"));
        Assert.Contains("Latitude=46.25", lignes);
        Assert.Contains("HauteurObjet=12", lignes);
        Assert.Contains("ToleranceAngle=0.5", lignes);
        Assert.Contains("AfficherLune=True", lignes);
        Assert.Contains("Langue=DE", lignes);
        Assert.DoesNotContain(lignes, l => l.StartsWith("Date") || l.StartsWith("Heure"));
    }

    [Fact]
    public void CarteIndisponible_UnSeulMessageEtLeCalculContinue()
    {
        using MainForm fenetre = Ouvrir();
        // The map cannot be initialised here; pumping messages until the task completes lets the
        // failure surface as exactly one dialog.
        Task demarrage = fenetre.DemarrerPages();
        while (!demarrage.IsCompleted) Application.DoEvents();

        Assert.Equal(new[] { "Carte indisponible | Impossible d'initialiser la carte (WebView2 Runtime manquant ?)." }, messages);
        string avant = fenetre.valeurAzimut.Text;
        // Adding 6 hours modulo 24 keeps the value in 0..23 and always changes the moment, proving
        // that calculation still runs without the map.
        fenetre.champHeures.Value = (fenetre.champHeures.Value + 6) % 24;
        Assert.NotEqual(avant, fenetre.valeurAzimut.Text);
    }
}
