using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraviMex.Tests
{
    /// <summary>
    /// Starts the app as the launcher does, with its own empty storage, and reads the screen (the
    /// console) from the moment of the start.
    /// </summary>
    static class Phone
    {
        static readonly StringWriter Screen = new StringWriter();
        static int _start;

        static Phone()
        {
            Console.SetOut(TextWriter.Synchronized(Screen));
        }

        public static void NewStorage()
        {
            var home = Path.Combine(Path.GetTempPath(), "dravimex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        }

        public static void Start()
        {
            lock (Screen)
            {
                _start = Screen.GetStringBuilder().Length;
            }
            Launcher.Launch();
        }

        public static string Printed
        {
            get
            {
                lock (Screen)
                {
                    return Screen.ToString().Substring(_start);
                }
            }
        }

        public static T On<T>(Func<T> work) => Launcher.OnMainThread(work);

        public static void On(Action work) => Launcher.OnMainThread(work);

        public static void WaitFor(string text)
        {
            Until(() => Printed.Contains(text), "the screen to show " + text);
        }

        public static TPage WaitForPage<TPage>() where TPage : Page
        {
            TPage page = null;
            Until(() => (page = On(() => Launcher.ShownPage() as TPage)) != null, "the page " + typeof(TPage).Name);
            return page;
        }

        public static void Until(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Waited for " + what + ". Printed:\n" + Printed);
                }
                Thread.Sleep(20);
            }
        }

        public static void Type(Page page, string entryName, string text) => On(() => page.FindByName<Entry>(entryName).Text = text);

        public static void Click(Page page, string buttonName) => On(() => page.FindByName<Button>(buttonName).SendClicked());

        public static void Tap(Page page, string viewName) => On(() =>
        {
            var view = page.FindByName<View>(viewName);
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(view);
            }
        });
    }
}
