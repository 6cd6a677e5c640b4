using Xamarin.Forms;

namespace DraviMex.Common
{
    /// <summary>
    /// The colour a page's tab takes in a BottomBarPage's bar, set on each page in XAML.
    /// </summary>
    public static class BottomBarPageExtensions
    {
        public static readonly BindableProperty TabColorProperty = BindableProperty.CreateAttached("TabColor", typeof(Color), typeof(BottomBarPageExtensions), Color.Default);

        public static Color GetTabColor(BindableObject bindable) => (Color)bindable.GetValue(TabColorProperty);

        public static void SetTabColor(BindableObject bindable, Color color) => bindable.SetValue(TabColorProperty, color);
    }
}
