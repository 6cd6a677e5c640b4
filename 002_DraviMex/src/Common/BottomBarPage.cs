using Xamarin.Forms;

namespace DraviMex.Common
{
    /// <summary>
    /// RaiseCurrentPageChanged exposes the protected OnCurrentPageChanged, so code outside the page
    /// can fire the event.
    /// </summary>
    public class BottomBarPage : TabbedPage
    {
        /// <summary>
        /// Light is the first member, so an unset BarTheme is Light.
        /// </summary>
        public enum BarThemeTypes
        {
            Light,
            DarkWithAlpha,
            DarkWithoutAlpha
        }

        #region Properties 
        public bool FixedMode { get; set; }

        /// <summary>
        /// The current theme of the bottom bar, light by default
        /// </summary>
        public BarThemeTypes BarTheme { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the CurrentPageChanged event
        /// </summary>
        public void RaiseCurrentPageChanged() => OnCurrentPageChanged();
        #endregion
    }
}
