// Stand-in for the StandardColorPicker control of the ColorPicker library, which no registry here
// serves: a small UserControl with one slider each for R, G, B and A and a preview of the colour.
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorPicker
{
    /// <summary>
    /// The channels of the picker; setting one moves its slider.
    /// </summary>
    public class PickerColor
    {
        private readonly Slider _r, _g, _b, _a;

        internal PickerColor(Slider r, Slider g, Slider b, Slider a)
        {
            _r = r;
            _g = g;
            _b = b;
            _a = a;
        }

        public double RGB_R { get => _r.Value; set => _r.Value = value; }
        public double RGB_G { get => _g.Value; set => _g.Value = value; }
        public double RGB_B { get => _b.Value; set => _b.Value = value; }
        public double A { get => _a.Value; set => _a.Value = value; }
    }

    public class StandardColorPicker : UserControl
    {
        private readonly Border _preview = new Border { Height = 40, Margin = new System.Windows.Thickness(0, 5, 0, 0) };

        public PickerColor Color { get; }

        public Color SelectedColor =>
            System.Windows.Media.Color.FromArgb((byte)Color.A, (byte)Color.RGB_R, (byte)Color.RGB_G, (byte)Color.RGB_B);

        public StandardColorPicker()
        {
            var panel = new StackPanel();
            Color = new PickerColor(AddSlider(panel, "R"), AddSlider(panel, "G"), AddSlider(panel, "B"), AddSlider(panel, "A"));
            panel.Children.Add(_preview);
            Content = panel;
            ShowColor();
        }

        private Slider AddSlider(StackPanel panel, string channel)
        {
            var slider = new Slider { Minimum = 0, Maximum = 255, Value = 255, TickFrequency = 1, IsSnapToTickEnabled = true };
            slider.ValueChanged += (s, e) => ShowColor();
            panel.Children.Add(new TextBlock { Text = channel });
            panel.Children.Add(slider);
            return slider;
        }

        private void ShowColor()
        {
            // The sliders are created one after another, so a change can come before all exist.
            if (Color != null)
            {
                _preview.Background = new SolidColorBrush(SelectedColor);
            }
        }
    }
}
