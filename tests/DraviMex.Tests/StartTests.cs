/*
 * Checks app launch without signing in: the login MainPage as root of a NavigationPage, the toast
 * for an empty email, and the Android renderer for CustomProgressBar. Each test starts from new
 * storage and a started app, with no sign-in.
 */
using DraviMex.Common;
using DraviMex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DraviMex.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            Phone.NewStorage();
            Phone.Start();
        }

        [Fact]
        public void LaunchShowsTheLoginPageInANavigationPage()
        {
            var root = Phone.On(() => Application.Current.MainPage);

            Assert.IsType<MainPage>(Assert.IsType<NavigationPage>(root).RootPage);
        }

        [Fact]
        public void LoginWithNoEmailToastsThroughTheAndroidToast()
        {
            Phone.WaitForPage<MainPage>();

            Phone.Do("click btnLogin");

            Phone.WaitFor("TOAST: Please enter email address");
        }

        [Fact]
        public void ProgressBarJoiningTheTreeIsTintedByItsRenderer()
        {
            var login = Phone.WaitForPage<MainPage>();
            var bar = new CustomProgressBar { ForegroundColor = Color.Red, Progress = 0.5 };

            // Adding the bar to the login page's layout inside one Phone.On call gives it a
            // renderer, which is read in the same call.
            var renderer = Phone.On(() =>
            {
                ((Layout<View>)((ScrollView)login.Content).Content).Children.Add(bar);
                return Platform.GetRenderer(bar);
            });

            var control = Assert.IsType<CustomProgressBarRenderer>(renderer).Control;
            // The renderer tints the progress drawable with ForegroundColor in SrcIn mode and
            // stretches the control vertically by a factor of 50.
            Assert.Equal(Color.Red.ToAndroid(), control.ProgressDrawable.FilterColor);
            Assert.Equal(Android.Graphics.PorterDuff.Mode.SrcIn, control.ProgressDrawable.FilterMode);
            Assert.Equal(50, control.ScaleY);
        }
    }
}
