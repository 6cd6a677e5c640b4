// Stand-in for the phone: launches the app, prints each page as it comes on screen, and takes a
// person's touches from its input, one a line (Launcher.Touch says which), until its input ends.
using System;
using System.Threading;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main()
        {
            Launcher.Launch();
            Page shown = null;
            using (new Timer(_ => Launcher.OnMainThread(() =>
            {
                var page = Launcher.ShownPage();
                if (page != shown)
                {
                    shown = page;
                    Console.WriteLine("PAGE: " + page?.GetType().Name + (string.IsNullOrEmpty(page?.Title) ? "" : " (" + page.Title + ")"));
                }
            }), null, 0, 100))
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    try
                    {
                        Launcher.OnMainThread(() => Launcher.Touch(line));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("?? " + (ex.InnerException ?? ex).Message);
                    }
                }
            }
        }
    }
}
