// Stand-in for XLabs.Forms' AutoCompleteView (the XLabs.Forms NuGet package is not served here).
// A plain Forms view: an Entry (with an optional search button) over a list of the suggestions
// that contain the typed text; picking one sets Text and SelectedItem. Only the members that
// DraviMex's XAML and pages use.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class AutoCompleteView : StackLayout
    {
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(AutoCompleteView), string.Empty,
            propertyChanged: (b, o, n) => ((AutoCompleteView)b)._entry.Placeholder = (string)n);
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(AutoCompleteView));
        public static readonly BindableProperty SelectedCommandProperty = BindableProperty.Create(nameof(SelectedCommand), typeof(ICommand), typeof(AutoCompleteView));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(AutoCompleteView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ShowSearchButtonProperty = BindableProperty.Create(nameof(ShowSearchButton), typeof(bool), typeof(AutoCompleteView), true,
            propertyChanged: (b, o, n) => ((AutoCompleteView)b)._searchButton.IsVisible = (bool)n);
        public static readonly BindableProperty SuggestionsProperty = BindableProperty.Create(nameof(Suggestions), typeof(IEnumerable), typeof(AutoCompleteView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((AutoCompleteView)b).ShowSuggestions());
        public static readonly BindableProperty SuggestionsHeightRequestProperty = BindableProperty.Create(nameof(SuggestionsHeightRequest), typeof(double), typeof(AutoCompleteView), 250d,
            propertyChanged: (b, o, n) => ((AutoCompleteView)b)._suggestionsList.HeightRequest = (double)n);
        public static readonly BindableProperty SuggestionBackgroundColorProperty = BindableProperty.Create(nameof(SuggestionBackgroundColor), typeof(Color), typeof(AutoCompleteView), Color.Default,
            propertyChanged: (b, o, n) => ((AutoCompleteView)b)._suggestionsList.BackgroundColor = (Color)n);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoCompleteView), string.Empty, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((AutoCompleteView)b).OnTextChanged((string)o, (string)n));
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create(nameof(SearchText), typeof(string), typeof(AutoCompleteView), string.Empty);

        readonly Entry _entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly Button _searchButton = new Button { Text = "Search" };
        readonly ListView _suggestionsList = new ListView { IsVisible = false, HeightRequest = 250 };

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public AutoCompleteView()
        {
            var entryRow = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _entry, _searchButton } };
            Children.Add(new StackLayout { Children = { entryRow, _suggestionsList } });
            _entry.TextChanged += (sender, e) => Text = e.NewTextValue;
            _searchButton.Clicked += (sender, e) =>
            {
                if (SearchCommand != null && SearchCommand.CanExecute(Text))
                {
                    SearchCommand.Execute(Text);
                }
            };
            _suggestionsList.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                {
                    return;
                }
                SelectedItem = e.SelectedItem;
                Text = e.SelectedItem.ToString();
                _suggestionsList.SelectedItem = null;
                _suggestionsList.IsVisible = false;
                if (SelectedCommand != null && SelectedCommand.CanExecute(e.SelectedItem))
                {
                    SelectedCommand.Execute(e.SelectedItem);
                }
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(e.SelectedItem, e.SelectedItemIndex));
            };
        }

        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public ICommand SelectedCommand { get => (ICommand)GetValue(SelectedCommandProperty); set => SetValue(SelectedCommandProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool ShowSearchButton { get => (bool)GetValue(ShowSearchButtonProperty); set => SetValue(ShowSearchButtonProperty, value); }
        public IEnumerable Suggestions { get => (IEnumerable)GetValue(SuggestionsProperty); set => SetValue(SuggestionsProperty, value); }
        public double SuggestionsHeightRequest { get => (double)GetValue(SuggestionsHeightRequestProperty); set => SetValue(SuggestionsHeightRequestProperty, value); }
        public Color SuggestionBackgroundColor { get => (Color)GetValue(SuggestionBackgroundColorProperty); set => SetValue(SuggestionBackgroundColorProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value); }

        void OnTextChanged(string oldText, string newText)
        {
            if (_entry.Text != newText)
            {
                _entry.Text = newText;
            }
            TextChanged?.Invoke(this, new TextChangedEventArgs(oldText, newText));
            ShowSuggestions();
        }

        void ShowSuggestions()
        {
            var text = Text ?? string.Empty;
            var matches = text.Length == 0 || Suggestions == null
                ? new object[0]
                : Suggestions.Cast<object>().Where(s => s != null && s.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 && s.ToString() != text).ToArray();
            _suggestionsList.ItemsSource = matches;
            _suggestionsList.IsVisible = matches.Length > 0;
        }
    }
}
