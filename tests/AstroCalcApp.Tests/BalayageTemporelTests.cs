/*
 * Checks the time sweep by driving TraiterMessageCarte with hand-built JSON messages and reading
 * the scripts the form sent and the messages it showed. Preparer fixes an offset of one hour and a
 * 10-minute step; Hauteur computes the Sun's altitude on its own to check where the sweep stops.
 * The helpers Ouvrir, Cliquer, DefinirMoment and Moment and the recorded lists scriptsCarte and
 * messages come from the test base.
 */
using Xunit;

namespace AstroCalcApp.Tests;

public class BalayageTemporelTests : AvecFenetre
{
    private MainForm Preparer(DateTime depart)
    {
        MainForm fenetre = Ouvrir();
        fenetre.champDecalage.Text = "1";
        fenetre.champPas.Value = 10;
        DefinirMoment(fenetre, depart);
        return fenetre;
    }

    /// <summary>
    /// Same coordinates as asserted in the preload script and the same one-hour offset, so sunrise
    /// can be checked independently.
    /// </summary>
    private static double Hauteur(DateTime moment)
        => AstroPosition.GetSunPosition(new DateTimeOffset(moment, TimeSpan.FromHours(1)), 47.1331986, 7.0603225).AltitudeDeg;

    /// <summary>
    /// A scan result with empty distance and altitude lists.
    /// </summary>
    private static string Termine(int id, int points) => $"{{\"type\":\"balayageTermine\",\"id\":{id},\"points\":{points},\"distances\":[],\"altitudes\":[]}}";

    [Fact]
    public void Balayage_PrechargePuisAvanceParPasJusquAuxPremiersPoints()
    {
        using MainForm fenetre = Preparer(new DateTime(2024, 3, 20, 5, 0, 0));
        Cliquer(fenetre.boutonBalayage);
        Assert.Equal("Arrêter", fenetre.boutonBalayage.Text);
        // The four setup scripts come just before the preload call, which is last.
        Assert.Equal(new[] { "definirCarteFigee(true)", "masquerLigneAzimut()", "effacerPointsJaunes()", "definirCurseurAttente(true)" }, scriptsCarte.Skip(scriptsCarte.Count - 5).Take(4));
        Assert.Matches($@"^prechargerTuilesAzimuts\(47.1331986, 7.0603225, \[\d.*\], 20000, 14, {fenetre.prechargementId}\)$", scriptsCarte.Last());

        fenetre.TraiterMessageCarte($"{{\"type\":\"prechargementProgression\",\"id\":{fenetre.prechargementId},\"faits\":5,\"total\":20}}");
        Assert.Equal("Balayage temporel — préchargement des altitudes : 5/20 tuiles", fenetre.piedFenetre.Text);
        // A preload reply with an older id starts no step.
        fenetre.TraiterMessageCarte($"{{\"type\":\"prechargementTermine\",\"id\":{fenetre.prechargementId - 1},\"faits\":0,\"total\":0}}");
        Assert.Equal(new DateTime(2024, 3, 20, 5, 0, 0), Moment(fenetre));

        // The first step lands on the first 10-minute instant with the Sun up.
        fenetre.TraiterMessageCarte($"{{\"type\":\"prechargementTermine\",\"id\":{fenetre.prechargementId},\"faits\":20,\"total\":20}}");
        DateTime leve = Moment(fenetre);
        Assert.Equal(0, leve.Minute % 10);
        Assert.True(Hauteur(leve) >= 0 && Hauteur(leve.AddMinutes(-10)) < 0, leve.ToString());
        Assert.StartsWith("calculerPointsJaunes(", scriptsCarte.Last());

        // A stale scan result changes nothing; a current one with no points advances one step; one
        // with points ends the sweep there.
        fenetre.TraiterMessageCarte(Termine(fenetre.balayageId - 1, 0));
        Assert.Equal(leve, Moment(fenetre));
        fenetre.TraiterMessageCarte(Termine(fenetre.balayageId, 0));
        Assert.Equal(leve.AddMinutes(10), Moment(fenetre));
        fenetre.TraiterMessageCarte(Termine(fenetre.balayageId, 3));
        Assert.Equal(leve.AddMinutes(10), Moment(fenetre));
        Assert.False(fenetre.balayageTemporel);
        Assert.Equal(("Balayage", ""), (fenetre.boutonBalayage.Text, fenetre.piedFenetre.Text));
        Assert.Equal(new[] { "annulerPrechargement()", "definirCarteFigee(false)", "definirCurseurAttente(false)" }, scriptsCarte.Skip(scriptsCarte.Count - 4).Take(3));
        // The azimuth line drawn on stopping says the Sun is above the horizon.
        Assert.EndsWith(", false)", scriptsCarte.Last());
    }

    [Fact]
    public void Arreter_StoppeLeBalayageEtSesMessagesSontIgnores()
    {
        using MainForm fenetre = Preparer(new DateTime(2024, 3, 20, 5, 0, 0));
        Cliquer(fenetre.boutonBalayage);
        Cliquer(fenetre.boutonBalayage);
        Assert.False(fenetre.balayageTemporel);
        Assert.Equal("Balayage", fenetre.boutonBalayage.Text);
        Assert.Contains("annulerPrechargement()", scriptsCarte);
        fenetre.TraiterMessageCarte($"{{\"type\":\"prechargementTermine\",\"id\":{fenetre.prechargementId},\"faits\":0,\"total\":0}}");
        Assert.Equal(new DateTime(2024, 3, 20, 5, 0, 0), Moment(fenetre));
    }

    [Fact]
    public void FinDeLaPlageDeDates_ArreteLeBalayageAvecUnMessage()
    {
        using MainForm fenetre = Preparer(new DateTime(2024, 3, 20, 23, 40, 0));
        // From 23:40 the sweep reaches 23:50, still night, and the next step would fall on the
        // next day, beyond MaxDate.
        fenetre.choixDate.MaxDate = new DateTime(2024, 3, 20);
        Cliquer(fenetre.boutonBalayage);
        fenetre.TraiterMessageCarte($"{{\"type\":\"prechargementTermine\",\"id\":{fenetre.prechargementId},\"faits\":0,\"total\":0}}");
        Assert.False(fenetre.balayageTemporel);
        Assert.Equal(new DateTime(2024, 3, 20, 23, 50, 0), Moment(fenetre));
        Assert.Equal(new[] { "Balayage temporel | " + Traductions.T("finPlage") }, messages);
    }
}
