/*
 * Progress bar extended with a bindable ForegroundColor property, stored through
 * ForegroundColorProperty.
 */
using Xamarin.Forms;
namespace DraviMex.Common
{
    public class CustomProgressBar : Xamarin.Forms.ProgressBar
    {
        /// <summary>
        /// Defaults to green and binds two-way, so a bound source also sees changes made on the
        /// control.
        /// </summary>
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create("ForegroundColor", typeof(Color), typeof(CustomProgressBar), Color.Green, BindingMode.TwoWay);

        public Color ForegroundColor
        {
            get { return (Color)GetValue(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }
    }
}
