using ObdaRia.Comunication;
using ObdaRia.ModelView;
using ObdaRia.Properties;
using System.Globalization;
using System.IO;
using System.Windows;

namespace ObdaRia
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // settings.txt, Log.txt and .\defaults\ are read relative to the working directory, and a
            // start from the registry's Run key lands elsewhere.
            Directory.SetCurrentDirectory(PcInfo.GetExecutableDir());

            var settings = new Settings();
            settings.Load();
            if (string.IsNullOrEmpty(settings.Language))
            {
                new LanguageSelectWindow().ShowDialog();
                settings.Load();
            }
            Resource.Culture = new CultureInfo(settings.Language ?? "");

            // The language window was the first window, so it would otherwise stay MainWindow.
            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
