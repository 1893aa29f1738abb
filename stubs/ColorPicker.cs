// Stand-in for the ColorPicker of Extended.Wpf.Toolkit (Xceed), which the registry does not
// serve: a button that shows the chosen colour and opens the Windows colour dialog.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker), new PropertyMetadata(null, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        public ColorPicker()
        {
            MinWidth = 40;
            Content = "...";
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? color = (Color?)e.NewValue;
            picker.Background = color.HasValue ? new SolidColorBrush(color.Value) : null;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, color, SelectedColorChangedEvent));
        }

        protected override void OnClick()
        {
            base.OnClick();
            using (WinForms.ColorDialog dialog = new WinForms.ColorDialog())
            {
                if (SelectedColor.HasValue)
                {
                    Color c = SelectedColor.Value;
                    dialog.Color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                }
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                {
                    System.Drawing.Color chosen = dialog.Color;
                    // The chosen colour always comes back opaque here, since the Windows dialog
                    // has no alpha; the Xceed picker can keep an alpha channel.
                    SelectedColor = Color.FromArgb(255, chosen.R, chosen.G, chosen.B);
                }
            }
        }
    }
}
