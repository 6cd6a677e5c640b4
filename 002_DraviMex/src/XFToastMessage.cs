/*
 * Shows a short toast through the platform's registered IToastMessage implementation.
 */
namespace DraviMex
{
    public static class XFToastMessage
    {
        public static void ShortMessage(string message)
        {
            (Xamarin.Forms.DependencyService.Get<IToastMessage>()).DisplayMessage(message);
        }
    }
}
