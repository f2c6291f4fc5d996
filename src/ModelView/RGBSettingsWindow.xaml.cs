/*
 * Edits the RGB lighting mode and colour. The constructor loads the stored mode and RGBA
 * components into the mode combo and the colour picker. Save_Click writes the current picker
 * colour and mode index back to settings. When the window was given a device, it also sends both
 * to that device.
 */
using ObdaRia.Comunication;
using ObdaRia.Model;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


namespace ObdaRia.ModelView
{
    public partial class RGBSettingsWindow : Window
    {
        Device? Dev = null;
        public RGBSettingsWindow(Device? dev)
        {
            Dev = dev;
            InitializeComponent();
            Settings settings = new Settings();
            settings.Load();
            Trace.WriteLine("mode = " + settings.RgbMode.ToString() + " color = " + settings.RgbColorR.ToString() + " " + settings.RgbColorG.ToString()+ " " + settings.RgbColorB.ToString() + " " + settings.RgbColorA.ToString());
            // The mode is stored as the combo's index, so the order of the combo's items is what a
            // stored number means.
            ui_mode.SelectedIndex = settings.RgbMode;
            main.Color.RGB_R = settings.RgbColorR;
            main.Color.RGB_G = settings.RgbColorG;
            main.Color.RGB_B = settings.RgbColorB;
            main.Color.A = settings.RgbColorA;

        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("selectedcolor = " + this.main.SelectedColor.ToString());
            Trace.WriteLine("mode = " + ui_mode.SelectedIndex.ToString() + " " +ui_mode.SelectedValue?.ToString());
            Settings settings = new Settings();
            settings.Load();
            settings.RgbColorR = main.SelectedColor.R;
            settings.RgbColorG = main.SelectedColor.G;
            settings.RgbColorB = main.SelectedColor.B;
            settings.RgbColorA = main.SelectedColor.A;
            settings.RgbMode = ui_mode.SelectedIndex;
            settings.Save();

            // Without a device only the settings change.
            if(Dev != null)
            {
                Dev.SetRgbMode(ui_mode.SelectedIndex);
                Dev.SetRgbColor(main.SelectedColor);
            }
        }

        private void OnModeChanged(object sender, RoutedEventArgs e)
        {
            // Changing the mode only writes a trace line. Nothing is stored or sent until
            // Save_Click.
            Trace.WriteLine("OnModeChanged idx = " + ui_mode.SelectedIndex.ToString());
        }
    }
}
