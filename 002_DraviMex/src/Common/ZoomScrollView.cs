/*
 * Scroll view extended with bindable MinimumZoom and MaximumZoom values, each stored through its
 * own BindableProperty.
 */
using Xamarin.Forms;

namespace DraviMex.Common
{
    public class ZoomScrollView : ScrollView
    {
        /// <summary>
        /// Both limits default to 1.0 and bind two-way, so the minimum and the maximum stay equal
        /// until a page or a binding sets them.
        /// </summary>
        public static readonly BindableProperty MaximumZoomProperty = BindableProperty.Create("MaximumZoom", typeof(double), typeof(ZoomScrollView), 1.0, BindingMode.TwoWay);
        public static readonly BindableProperty MinimumZoomProperty = BindableProperty.Create("MinimumZoom", typeof(double), typeof(ZoomScrollView), 1.0, BindingMode.TwoWay);

        public double MaximumZoom
        {
            get { return (double)GetValue(MaximumZoomProperty); }
            set { SetValue(MaximumZoomProperty, value); }
        }

        public double MinimumZoom
        {
            get { return (double)GetValue(MinimumZoomProperty); }
            set { SetValue(MinimumZoomProperty, value); }
        }
    }
}
