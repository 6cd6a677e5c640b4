// Stand-in for the Mono.Android types that DraviMex's Android head uses (Android itself can't be
// had here). The phone's screen is the console: a toast prints "TOAST: <text>". Activities run on
// one main thread, Looper.MainLooper, as Android runs them. Only the members the head calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Android updates the library ids to the app's here; this build has one set of ids.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values;

        public Bundle() : this(0)
        {
        }

        public Bundle(int capacity)
        {
            _values = new Dictionary<string, string>(capacity);
        }

        public void PutString(string key, string value) => _values[key] = value;

        public override string ToString() => "Bundle[{" + string.Join(", ", _values.Select(v => v.Key + "=" + v.Value)) + "}]";
    }

    /// <summary>The main thread's message loop: what is posted runs there, one at a time, with async continuations coming back to it.</summary>
    public sealed class Looper
    {
        static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper());
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper => Main.Value;

        public Thread Thread => _thread;

        public void Post(Action action) => _queue.Add(action);

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // An exception from a posted action is printed and the loop takes the next one; on
                // Android an uncaught exception on the main thread ends the app.
                try
                {
                    action();
                }
                catch (System.Exception ex)
                {
                    Console.Error.WriteLine("FATAL EXCEPTION: main: " + ex);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == _looper.Thread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        /// <summary>
        /// Each activity makes its own Application in this stub; on Android every activity of one
        /// app returns the same Application.
        /// </summary>
        public Application Application { get; } = new Application();

        /// <summary>What Android does to start an activity: on the main thread, OnCreate with the saved state.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.Context = Application;
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>Android's permission dialog: the person allows, and the answer comes back to OnRequestPermissionsResult on the main thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Console.WriteLine("PERMISSION: " + string.Join(", ", permissions) + " allowed");
            // Each permission comes back Granted whatever was asked; on Android any of them may
            // come back Denied.
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Context and duration are ignored, and Show prints at once; on Android a toast stays on
        /// screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("TOAST: " + _text);
    }

    public class ProgressBar : Android.Views.View
    {
        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; } = new Android.Graphics.Drawables.Drawable();
        /// <summary>
        /// Max starts at 10000 in this stub; an Android ProgressBar starts at 100.
        /// </summary>
        public int Max { get; set; } = 10000;
        public int Progress { get; set; }
    }
}

namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = int.MinValue
    }

    public class View : Java.Lang.Object
    {
        public float ScaleY { get; set; } = 1;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            SrcIn = 5
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Android.Graphics.Color? FilterColor { get; private set; }
        public Android.Graphics.PorterDuff.Mode? FilterMode { get; private set; }

        /// <summary>
        /// Only stores the colour and mode, which Android would apply when drawing; FilterColor and
        /// FilterMode are not Android members.
        /// </summary>
        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode)
        {
            FilterColor = color;
            FilterMode = mode;
        }
    }
}
