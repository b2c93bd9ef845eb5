/*
 * Entry point: applies the application configuration, then runs MainForm until it closes.
 */
namespace AstroCalcApp
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
}
