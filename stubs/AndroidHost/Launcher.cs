// Stand-in for the Android system's launcher: finds the activity marked
// [Activity(MainLauncher = true)] in the app's assemblies, creates it and runs its OnCreate on the
// main thread, as Android does when the app's icon is tapped. Program prints the page shown;
// toasts, alerts and permission answers print themselves.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;

namespace AndroidHost
{
    public static class Launcher
    {
        /// <summary>Starts the app's launcher activity and returns it once its OnCreate has run.</summary>
        public static Activity Launch()
        {
            var activityType = Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
                .SelectMany(TypesOf)
                .First(t => typeof(Activity).IsAssignableFrom(t) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false));
            return OnMainThread(() =>
            {
                var activity = (Activity)Activator.CreateInstance(activityType);
                activity.PerformCreate(null);
                return activity;
            });
        }

        /// <summary>Runs work on the main thread and waits for it, as a person's touch is handled there.</summary>
        public static T OnMainThread<T>(Func<T> work)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Looper.MainLooper.Post(() =>
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new InvalidOperationException("Failed on the main thread", error);
            }
            return result;
        }

        public static void OnMainThread(Action work) => OnMainThread<object>(() =>
        {
            work();
            return null;
        });

        /// <summary>The page on the screen: the top modal page, else what the root page shows.</summary>
        public static Page ShownPage()
        {
            var root = Xamarin.Forms.Application.Current?.MainPage;
            return root == null ? null : Shown(root.Navigation.ModalStack.LastOrDefault() ?? root);
        }

        static Page Shown(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    return Shown(navigation.CurrentPage);
                case MasterDetailPage masterDetail:
                    return masterDetail.IsPresented ? masterDetail.Master : Shown(masterDetail.Detail);
                case TabbedPage tabbed:
                    return tabbed.CurrentPage == null ? tabbed : Shown(tabbed.CurrentPage);
                default:
                    return page;
            }
        }

        static Type[] TypesOf(string path)
        {
            try
            {
                return Assembly.LoadFrom(path).GetTypes();
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }
    }
}
