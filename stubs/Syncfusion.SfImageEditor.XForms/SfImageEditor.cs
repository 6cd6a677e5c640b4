// Stand-in for Syncfusion's SfImageEditor for Xamarin.Forms (Syncfusion.Xamarin.SfImageEditor is
// not served here): a Forms view that shows its Source in an Image, with the toolbar settings,
// zooming and panning that DraviMex's XAML sets.
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum PanningMode
    {
        SingleFinger
    }

    public class ToolbarSettings
    {
        public bool IsVisible { get; set; } = true;
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
            propertyChanged: (b, o, n) => ((Image)((SfImageEditor)b).Content).Source = (ImageSource)n);

        public SfImageEditor()
        {
            Content = new Image();
        }

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();
        public bool EnableZooming { get; set; }
        public PanningMode PanningMode { get; set; }
    }
}
