// Stand-in for Xamarin.Forms.Platform.Android (its Android build can't run here). Forms.Init does
// the platform's part: Device.PlatformServices on the main Looper (RuntimePlatform "Android"),
// what Application needs from DependencyService, alerts and action sheets printed and answered
// (the accept button, the first choice), the [ExportRenderer] renderer made for each element
// as it joins the app's tree, and scroll requests finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        // MessagingCenter holds its subscribers weakly; this one lives as long as the process.
        static readonly object Platform = new object();

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Android.Content.Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(Platform, Page.AlertSignalName, (page, args) =>
            {
                Console.WriteLine("ALERT: " + args.Title + ": " + args.Message + " [" + (args.Accept ?? args.Cancel) + "]");
                args.SetResult(args.Accept != null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Platform, Page.ActionSheetSignalName, (page, args) =>
            {
                var choice = args.Buttons.FirstOrDefault() ?? args.Cancel;
                Console.WriteLine("ACTION SHEET: " + args.Title + ": " + string.Join(" | ", args.Buttons) + " [" + choice + "]");
                args.SetResult(choice);
            });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

            /// <summary>
            /// Always Light in this stub; on Android it follows the device's light or dark setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            /// <summary>
            /// targetElementType and useOldSizes are ignored, so every element gets the same number
            /// for a size; Android's sizes can depend on both.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 14;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// The cancellation token is not passed on, so cancelling does not stop the download in
            /// this stub as it does on Android.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri);

            /// <summary>
            /// Throws in this stub, where Android returns a store in the app's own files.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Only prints the address; Android hands it to another app, such as the browser, to
            /// open.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("OPEN: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Every view measures 100 by 40 in this stub, whatever it holds and whatever the
            /// constraints; Android measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        }

        class LooperTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        /// <summary>Makes the renderer that [ExportRenderer] names for an element that joins the tree, and for its descendants.</summary>
        internal static void ElementAdded(Element element)
        {
            // As the platform does when a page comes on screen: what the page held back till then (alerts) goes out.
            if (element is Page page)
            {
                typeof(VisualElement).GetProperty("IsPlatformEnabled").SetValue(page, true);
            }
            // As the platform's scroll view does: it scrolls where it is asked and says when it has finished.
            if (element is IScrollViewController scroll)
            {
                scroll.ScrollToRequested += (sender, e) => scroll.SendScrollFinished();
            }
            if (element is VisualElement visual && GetRenderer(visual) == null && Registrar.Registered.GetHandlerTypeForObject(visual) != null)
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual);
                visual.SetValue(RendererProperty, renderer);
                renderer.SetElement(visual);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                ElementAdded(child);
            }
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            application.DescendantAdded += (sender, e) => Platform.ElementAdded(e.Element);
            Platform.ElementAdded(application);
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : global::Android.Views.View
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }
            if (Control == null)
            {
                SetNativeControl(new global::Android.Widget.ProgressBar { Max = 10000 });
            }
            Control.Progress = (int)(e.NewElement.Progress * 10000);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
    }
}
