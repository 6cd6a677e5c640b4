/*
 * Android renderer for CustomProgressBar that tints the native bar with the element's
 * ForegroundColor and makes it thicker. Both changes are applied once, when an element is
 * attached.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using DraviMex.Common;
using Android.Views;
using DraviMex.Droid.Renderers;

[assembly: ExportRenderer(typeof(CustomProgressBar), typeof(CustomProgressBarRenderer))]

namespace DraviMex.Droid.Renderers
{
    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        public CustomProgressBarRenderer() : base()
        {

        }

        void UpdateBarColor()
        {
            var progressBar = Element as CustomProgressBar;
            // SrcIn keeps the drawable's shape but replaces its pixels with the color.
            Control.ProgressDrawable.SetColorFilter(progressBar.ForegroundColor.ToAndroid(), PorterDuff.Mode.SrcIn);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }
            UpdateBarColor();
            // Stretches the native bar vertically to fifty times its default height.
            Control.ScaleY = 50;
        }
    }
}
