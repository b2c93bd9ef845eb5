using System.Globalization;
using System.Reflection;
using Xunit;

// Les fichiers sont à côté de l'exécutable et la langue est globale : un test à la fois.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AstroCalcApp.Tests;

/// <summary>
/// La fenêtre telle que Program la crée, jamais affichée : les scripts envoyés aux deux pages et
/// les boîtes de dialogue sont relevés au lieu d'être exécutés ou montrés.
/// </summary>
public abstract class AvecFenetre : IDisposable
{
    protected static readonly string[] Fichiers = { "config.ini", "pointsSauvegardes.json", "historiqueRecherches.json" };
    protected readonly List<string> scriptsCarte = new();
    protected readonly List<string> scriptsGraphique = new();
    protected readonly List<string> messages = new();
    protected DialogResult reponse = DialogResult.Yes;
    private readonly CultureInfo cultureAvant = CultureInfo.CurrentCulture;

    protected AvecFenetre()
    {
        EffacerFichiers();
        Traductions.Courante = "FR";
        // Virgule décimale : aucun nombre ne doit l'emporter dans un script.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
    }

    public void Dispose()
    {
        EffacerFichiers();
        Traductions.Courante = "FR";
        CultureInfo.CurrentCulture = cultureAvant;
    }

    protected static string Chemin(string nom) => Path.Combine(AppContext.BaseDirectory, nom);

    private static void EffacerFichiers()
    {
        foreach (string nom in Fichiers) File.Delete(Chemin(nom));
    }

    protected MainForm Ouvrir()
    {
        var fenetre = new MainForm();
        fenetre.executerScript = (page, script) => (page == fenetre.carte ? scriptsCarte : scriptsGraphique).Add(script);
        fenetre.afficherMessage = (texte, titre, boutons) => { messages.Add(titre + " | " + texte); return reponse; };
        return fenetre;
    }

    /// <summary>Un bouton d'une fenêtre jamais affichée ne répond pas à PerformClick.</summary>
    protected static void Cliquer(Button bouton)
        => typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(bouton, new object[] { EventArgs.Empty });

    protected static void DefinirMoment(MainForm fenetre, DateTime moment)
    {
        fenetre.choixDate.Value = moment.Date;
        fenetre.champHeures.Value = moment.Hour;
        fenetre.champMinutes.Value = moment.Minute;
        fenetre.champSecondes.Value = moment.Second;
    }

    /// <summary>21 juin 2024 à midi (UTC+2) au point par défaut : le Soleil est haut.</summary>
    protected static HorizontalPosition MidiDEte(MainForm fenetre)
    {
        fenetre.champDecalage.Text = "2";
        DefinirMoment(fenetre, new DateTime(2024, 6, 21, 12, 0, 0));
        return AstroPosition.GetSunPosition(new DateTimeOffset(2024, 6, 21, 12, 0, 0, TimeSpan.FromHours(2)), 47.1331986, 7.0603225);
    }

    protected static DateTime Moment(MainForm fenetre)
        => fenetre.choixDate.Value.Date + new TimeSpan((int)fenetre.champHeures.Value, (int)fenetre.champMinutes.Value, (int)fenetre.champSecondes.Value);
}
