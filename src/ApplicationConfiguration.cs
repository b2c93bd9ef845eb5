namespace AstroCalcApp
{
    /// <summary>
    /// Équivalent, pour net48, de la classe que le générateur de .NET 6+ produit : styles visuels et
    /// rendu de texte par défaut.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
