/*
 * Android implementation of IToastMessage, registered with the Xamarin.Forms DependencyService,
 * that shows each message as a short toast.
 */
using Android.App;
using Android.Widget;
using DraviMex;
using DraviMex.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Message_Driod))]
namespace DraviMex.Droid
{
    public class Message_Driod : IToastMessage
    {
        public void DisplayMessage(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
