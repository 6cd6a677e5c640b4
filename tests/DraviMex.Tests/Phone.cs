using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using AndroidHost;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraviMex.Tests
{
    /// <summary>
    /// Starts the app as the launcher does, with its own empty storage, against the backend
    /// stand-in on a free loopback port (reached through https_proxy, as README's start does), and
    /// reads the screen (the console) from the moment of the start.
    /// </summary>
    static class Phone
    {
        static readonly StringWriter Screen = new StringWriter();
        // Its writes lock the synchronized writer itself, so reads of Screen lock it too.
        static readonly TextWriter ScreenWriter = TextWriter.Synchronized(Screen);
        static readonly AppWork Work = new AppWork();
        static int _start;

        static Phone()
        {
            Console.SetOut(ScreenWriter);
            Console.SetError(Console.Out);
            // The backend's certificate is the one the app trusts, as README's start sets it. The
            // runtime reads SSL_CERT_FILE from the process's own environment, hence setenv.
            var pem = Path.Combine(Path.GetTempPath(), "dravimex-tests-" + Guid.NewGuid().ToString("N") + ".pem");
            setenv("SSL_CERT_FILE", pem, 1);
            var backend = Backend.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--pem", pem });
            backend.Start();
            // Kestrel names its port https, as every connection turns to TLS after the proxy's CONNECT.
            Environment.SetEnvironmentVariable("https_proxy", "http://" + new Uri(backend.Urls.First()).Authority);
        }

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        public static void NewStorage()
        {
            Settle();
            var home = Path.Combine(Path.GetTempPath(), "dravimex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        }

        public static void Start()
        {
            Settle();
            lock (ScreenWriter)
            {
                _start = Screen.GetStringBuilder().Length;
            }
            Launcher.Launch();
        }

        /// <summary>
        /// Waits until what the app set going has ended: none of its async methods is still
        /// waiting, on two passes of the main thread one behind the other (what the first pass
        /// found queued after it has run by the second).
        /// </summary>
        static void Settle()
        {
            Until(() => On(() => Work.Idle) && On(() => Work.Idle), "the app's earlier work to end");
        }

        public static string Printed
        {
            get
            {
                lock (ScreenWriter)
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
            Until(() => (page = On(() => Launcher.ShownPage() as TPage ?? Xamarin.Forms.Application.Current.MainPage as TPage)) != null, "the page " + typeof(TPage).Name);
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

        /// <summary>Touches as a person does, one a line, each as the launcher takes them (Launcher.Touch), once what the page set going has ended.</summary>
        public static void Do(params string[] touches)
        {
            foreach (var touch in touches)
            {
                Settle();
                On(() => Launcher.Touch(touch));
            }
        }

        public static TView Find<TView>(string name) where TView : Element => (TView)On(() => Launcher.Find(Launcher.ShownPage(), name));

        /// <summary>Opens the tab at that index (0 Home, 1 Snap Receipt, 2 Fixed Costs, 3 My Items, 4 Search Receipts) and gives its first page.</summary>
        public static TPage OpenTab<TPage>(int index) where TPage : Page
        {
            On(() =>
            {
                var tabs = (DraviMex.Views.TabPage)((DraviMex.Views.MellezaMaster)Xamarin.Forms.Application.Current.MainPage).Detail;
                tabs.CurrentPage = tabs.Children[index];
            });
            return WaitForPage<TPage>();
        }

        /// <summary>Creates an account and signs in with it through the app's pages; gives the email.</summary>
        public static string SignIn(string password = "secret1")
        {
            var email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.com";
            WaitForPage<MainPage>();
            Do("click CREATE ACCOUNT");
            WaitForPage<DraviMex.Views.Registration>();
            Do("type txtRegEmail " + email, "type txtRegPassword " + password, "type txtRegcPassword " + password, "type txtRegZip 10001", "click btnregister");
            WaitFor("TOAST: You have been successfully registered");
            WaitForPage<MainPage>();
            Do("type txtEmailAddress " + email, "type txtPassword " + password, "click btnLogin");
            WaitForPage<DraviMex.Views.MellezaMaster>();
            return email;
        }
    }

    /// <summary>
    /// The app's async methods that have begun to wait and not yet ended, from the runtime's
    /// async causality events (TplEventSource), kept by the name of their state machine.
    /// </summary>
    sealed class AppWork : EventListener
    {
        static readonly HashSet<string> AppMethods = new HashSet<string>(
            new[] { typeof(App).Assembly, typeof(DraviMex.Droid.MainActivity).Assembly }
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(IAsyncStateMachine).IsAssignableFrom(type))
                .Select(type => "Async: " + type.Name));

        // Static: events can come in while the base constructor runs, before instance fields are set.
        static readonly HashSet<int> Waiting = new HashSet<int>();

        public bool Idle
        {
            get
            {
                lock (Waiting)
                {
                    return Waiting.Count == 0;
                }
            }
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Threading.Tasks.TplEventSource")
            {
                const EventKeywords AsyncCausalityOperation = (EventKeywords)8;
                EnableEvents(source, EventLevel.Informational, AsyncCausalityOperation);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            lock (Waiting)
            {
                if (e.EventName == "TraceOperationBegin" && AppMethods.Contains((string)e.Payload[1]))
                {
                    Waiting.Add((int)e.Payload[0]);
                }
                else if (e.EventName == "TraceOperationEnd")
                {
                    Waiting.Remove((int)e.Payload[0]);
                }
            }
        }
    }
}
