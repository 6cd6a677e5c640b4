// Stand-in for Syncfusion's SfListView for Xamarin.Forms (Syncfusion.Xamarin.SfListView is not
// served here). A plain Forms layout that shows one row a item from ItemTemplate, keeps the items
// in DataSource.Items, raises SelectionChanged when SelectedItem changes and ItemDragging when a
// dragged row is dropped (Drop, since touch input is not here). Only the members DraviMex uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height
    }

    [Flags]
    public enum DragStartMode
    {
        None = 0,
        OnHold = 1,
        OnDragIndicator = 2
    }

    public enum DragAction
    {
        Start,
        Dragging,
        Drop
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public DragAction Action { get; set; }
        public object ItemData { get; set; }
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
        public bool Cancel { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; }
        public IList<object> RemovedItems { get; set; }
    }

    public class ListViewLayoutManager
    {
        readonly VisualContainer _container;

        public ListViewLayoutManager(VisualContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Only records the row in ScrollRows.ScrollLineIndex and ignores disableAnimation, so
        /// nothing moves on screen, where the real list view scrolls to the row.
        /// </summary>
        public void ScrollToRowIndex(int rowIndex, bool disableAnimation)
        {
            _container.ScrollRows.ScrollLineIndex = rowIndex;
        }
    }

    public class SfListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).Reload());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).Reload());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(o, n));

        readonly VisualContainer _visualContainer = new VisualContainer();

        public event EventHandler<ItemDraggingEventArgs> ItemDragging;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public SfListView()
        {
            LayoutManager = new ListViewLayoutManager(_visualContainer);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        /// <summary>
        /// These four are only kept: nothing here sizes, drags or colours a row by them, as the
        /// real list view does.
        /// </summary>
        public double ItemSize { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public DragStartMode DragStartMode { get; set; }
        public Color SelectionBackgroundColor { get; set; }
        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();
        public ListViewLayoutManager LayoutManager { get; }

        public VisualContainer GetVisualContainer() => _visualContainer;

        /// <summary>What a finished drag does: raises ItemDragging with Drop, then moves the row unless a handler cancelled it.</summary>
        public void Drop(object item, int newIndex)
        {
            var args = new ItemDraggingEventArgs { Action = DragAction.Drop, ItemData = item, OldIndex = DataSource.Items.IndexOf(item), NewIndex = newIndex };
            ItemDragging?.Invoke(this, args);
            if (!args.Cancel && args.OldIndex >= 0)
            {
                DataSource.Items.Move(args.OldIndex, newIndex);
                ShowRows();
            }
        }

        /// <summary>
        /// Runs only when ItemsSource or ItemTemplate is replaced, so items later added to or
        /// removed from the bound collection are not shown, where the real list view follows an
        /// observable collection's changes.
        /// </summary>
        void Reload()
        {
            DataSource.Items.Clear();
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                DataSource.Items.Add(item);
            }
            ShowRows();
        }

        void ShowRows()
        {
            Children.Clear();
            if (ItemTemplate == null)
            {
                return;
            }
            foreach (var item in DataSource.Items)
            {
                var content = ItemTemplate.CreateContent();
                var row = content is ViewCell cell ? cell.View : (View)content;
                row.BindingContext = item;
                Children.Add(row);
            }
        }

        void OnSelectedItemChanged(object oldItem, object newItem)
        {
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs
            {
                AddedItems = newItem == null ? new List<object>() : new List<object> { newItem },
                RemovedItems = oldItem == null ? new List<object>() : new List<object> { oldItem }
            });
        }
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    public class ScrollAxisBase
    {
        public double ScrollLineIndex { get; set; }
    }

    public class VisualContainer
    {
        public ScrollAxisBase ScrollRows { get; } = new ScrollAxisBase();
    }
}

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }
}
