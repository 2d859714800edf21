using System.Windows;
using System.Windows.Threading;

namespace MelleTro
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Pro jednu složku hry smí běžet jen jeden patcher.
            if (!SingleInstance.Claim(Config.GameDir))
            {
                Shutdown();
                return;
            }

            // Jazyk se musí nastavit dřív, než vznikne okno: jeho konstruktor i texty v XAML ho potřebují.
            Localization.Apply(PatcherConfig.LoadLanguage());
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (MainWindow is MelleTro.MainWindow window)
            {
                window.ShowUnexpectedError(e.Exception);
                e.Handled = true;
            }
        }
    }
}
