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
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using XLabs.Forms.Controls;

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
            if (Thread.CurrentThread == Looper.MainLooper.Thread)
            {
                return work();
            }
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

        /// <summary>
        /// A person's touch on the page shown, on the main thread:
        ///   type NAME TEXT   touches the entry (or other text view) NAME, so it has the focus, and types into it;
        ///                    picks the date or item TEXT in a picker
        ///   pick NAME TEXT   picks the row TEXT in the list NAME (or the list it shows, such as suggestions)
        ///   drag NAME TEXT INDEX  drags the row TEXT of the list NAME to position INDEX and drops it there
        ///   scroll NAME      scrolls the list NAME to its end, so each of its rows comes on screen
        ///   click NAME       clicks the button NAME
        ///   tap NAME         taps the view NAME, or the nearest view around it that takes taps
        ///   press NAME       presses the view NAME long: the gesture view around it gets a long press
        ///   tab TITLE        opens the tab TITLE;  menu: opens the side menu;  back: goes back a page
        /// NAME is an x:Name, or else the text the view shows, an image's file or the view's type;
        /// TEXT/NAME is the NAME in the same row as the text TEXT.
        /// </summary>
        public static void Touch(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, line.StartsWith("type") || line.StartsWith("pick") || line.StartsWith("drag") ? 3 : 2);
            var page = ShownPage();
            switch (words[0])
            {
                case "tab":
                    var tabs = (TabbedPage)((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail;
                    tabs.CurrentPage = tabs.Children.First(tab => tab.Title == words[1]);
                    return;
                case "menu":
                    ((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).IsPresented = true;
                    return;
                case "back":
                    page.Navigation.PopAsync();
                    return;
            }
            var element = Find(page, words[1]) ?? throw new ArgumentException("no view " + words[1] + " on " + page.GetType().Name);
            switch (words[0])
            {
                case "type" when element is DatePicker datePicker:
                    datePicker.Date = DateTime.Parse(words[2]);
                    break;
                case "type" when element is Picker picker:
                    picker.SelectedIndex = picker.Items.IndexOf(words[2]);
                    break;
                case "type":
                    Focus((VisualElement)element);
                    element.GetType().GetProperty("Text").SetValue(element, words.Length > 2 ? words[2] : "");
                    break;
                case "pick" when element is SfListView listRows:
                    listRows.SelectedItem = Row(listRows, words[2]).BindingContext;
                    break;
                case "pick":
                    var list = element as ListView ?? Descendants(element).OfType<ListView>().First();
                    list.SelectedItem = list.ItemsSource.Cast<object>().First(item => item.ToString() == words[2]);
                    break;
                case "scroll":
                    var rows = (ListView)element;
                    foreach (var cell in ((ITemplatedItemsView<Cell>)rows).TemplatedItems.ToList())
                    {
                        rows.SendCellAppearing(cell);
                    }
                    break;
                case "click":
                    ((Button)element).SendClicked();
                    break;
                case "tap":
                    Tap(element);
                    break;
                case "press":
                    while (element != null && !(element is GesturesContentView))
                    {
                        element = element.Parent;
                    }
                    (element as GesturesContentView)?.SendGesture(GestureType.LongPress);
                    break;
                case "drag":
                    var dragged = (SfListView)element;
                    var at = words[2].LastIndexOf(' ');
                    dragged.Drop(Row(dragged, words[2].Substring(0, at)).BindingContext, int.Parse(words[2].Substring(at + 1)));
                    break;
                default:
                    throw new ArgumentException("unknown touch " + words[0]);
            }
        }

        /// <summary>Taps the element, or the nearest element around it that takes taps; nothing happens where none does.</summary>
        public static void Tap(Element element)
        {
            while (element is View view && !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                element = element.Parent;
            }
            if (!(element is View))
            {
                return;
            }
            foreach (var tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                tap.SendTapped((View)element);
            }
        }

        /// <summary>What a touch on a field does: the field that had the focus loses it and this one gets it (its Focused handlers run).</summary>
        static void Focus(VisualElement view)
        {
            foreach (var other in Descendants(ShownPage()).OfType<VisualElement>().Where(v => v.IsFocused && v != view))
            {
                other.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>The row of the list that shows the text.</summary>
        static View Row(SfListView rows, string text) => rows.Children.First(row => FindShowing(row, text) != null);

        /// <summary>The visible elements below this one.</summary>
        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            Children(element).SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>
        /// The visible element of that x:Name on the page or in the views it holds (which keep names of their own), else the one
        /// showing that text or image file or of that type; for TEXT/NAME, the NAME in the nearest layout around TEXT that holds one.
        /// </summary>
        public static Element Find(Element root, string name)
        {
            var found = FindByName(root, name) ?? FindShowing(root, name);
            var slash = name.LastIndexOf('/');
            for (var around = found == null && slash > 0 ? FindShowing(root, name.Substring(0, slash))?.Parent : null; around != null && found == null; around = around.Parent)
            {
                found = Find(around, name.Substring(slash + 1));
            }
            return found;
        }

        static Element FindByName(Element root, string name)
        {
            if (root.FindByName(name) is Element found)
            {
                return found;
            }
            return Children(root).Select(child => FindByName(child, name)).FirstOrDefault(e => e != null);
        }

        static Element FindShowing(Element root, string text)
        {
            if (root.GetType().GetProperty("Text")?.GetValue(root) as string == text || (root as Image)?.Source is FileImageSource image && image.File == text || root.GetType().Name == text)
            {
                return root;
            }
            return Children(root).Select(child => FindShowing(child, text)).FirstOrDefault(e => e != null);
        }

        /// <summary>The visible elements an element holds; a list holds its rows, made as a list makes them when they come on screen.</summary>
        static System.Collections.Generic.IEnumerable<Element> Children(Element element) =>
            (element is ListView list ? ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>().Select(cell => (Element)cell.View) : ((IElementController)element).LogicalChildren)
                .Where(e => !(e is VisualElement v) || v.IsVisible);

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
