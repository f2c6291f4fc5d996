/*
 * A language chooser that stores "en", "zh" or "ja" as the Language setting and closes. While it
 * is open, the application ignores window closes for shutdown. Closing it restores shutdown on
 * main window close, so this window can close before any main window without ending the program.
 */
using ObdaRia.Model;
using System;
using System.Windows;
using System.Windows.Markup;

namespace ObdaRia.ModelView {
    public partial class LanguageSelectWindow : Window {

        public const string L_English = "en";
        public const string L_Chinese = "zh";
        public const string L_Japanese = "ja";

        public LanguageSelectWindow() {
            InitializeComponent();
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        private void Save_Language(string language) {
            Settings settings = new Settings();
            settings.Load();
            settings.Language = language;
            settings.Save();
        }

        private void English_Click(object sender, RoutedEventArgs e) {

            // The setting is saved before closing. Closing the window any other way leaves the
            // stored language unchanged.
            Save_Language(L_English); this.Close();
        }

        private void Chinese_Click(object sender, RoutedEventArgs e) {
            Save_Language(L_Chinese); this.Close();

        }

        private void Japanese_Click(object sender, RoutedEventArgs e) {
            Save_Language(L_Japanese); this.Close();
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }









}
