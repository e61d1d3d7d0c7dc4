// Stand-in for Xamarin.CommunityToolkit TabView: a strip of tabs (the TabItems, over the
// TabStripBackgroundView) and, above or below it, the content of the selected tab. Selecting a
// tab, by SelectedIndex or by tapping its header, marks it selected, shows its content and raises
// SelectionChanged; the first tab added is selected so. The phone stand-in draws no frames, so
// IsTabTransitionEnabled is kept but no transition is played.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1, propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty IsTabTransitionEnabledProperty =
            BindableProperty.Create(nameof(IsTabTransitionEnabled), typeof(bool), typeof(TabView), false);

        // -1: as high as the tab headers need.
        public static readonly BindableProperty TabStripHeightProperty =
            BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), -1.0, propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty TabContentBackgroundColorProperty =
            BindableProperty.Create(nameof(TabContentBackgroundColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top, propertyChanged: OnLayoutChanged);

        public static readonly BindableProperty TabStripBackgroundViewProperty =
            BindableProperty.Create(nameof(TabStripBackgroundView), typeof(View), typeof(TabView), propertyChanged: OnTabStripBackgroundViewChanged);

        private readonly Grid _root = new Grid { RowSpacing = 0 };
        private readonly Grid _strip = new Grid { ColumnSpacing = 0 };
        /// <summary>
        /// Tab content is a single ContentView, so swiping it never changes the tab here. In the
        /// toolkit's TabView, swiping the content moves between tabs.
        /// </summary>
        private readonly ContentView _content = new ContentView();

        public TabView()
        {
            TabItems.CollectionChanged += OnTabItemsChanged;
            _root.Children.Add(_strip);
            _root.Children.Add(_content);
            Content = _root;
            UpdateLayout();
        }

        public event EventHandler<TabSelectionChangedEventArgs> SelectionChanged;

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsTabTransitionEnabled
        {
            get => (bool)GetValue(IsTabTransitionEnabledProperty);
            set => SetValue(IsTabTransitionEnabledProperty, value);
        }

        public double TabStripHeight
        {
            get => (double)GetValue(TabStripHeightProperty);
            set => SetValue(TabStripHeightProperty, value);
        }

        public Color TabContentBackgroundColor
        {
            get => (Color)GetValue(TabContentBackgroundColorProperty);
            set => SetValue(TabContentBackgroundColorProperty, value);
        }

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public View TabStripBackgroundView
        {
            get => (View)GetValue(TabStripBackgroundViewProperty);
            set => SetValue(TabStripBackgroundViewProperty, value);
        }

        internal void Select(TabViewItem item)
        {
            var index = TabItems.IndexOf(item);
            if (index >= 0)
            {
                SelectedIndex = index;
            }
        }

        internal void ShowContentOf(TabViewItem item)
        {
            if (item.IsSelected)
            {
                _content.Content = item.Content;
            }
        }

        private void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TabViewItem item in e.OldItems)
                {
                    item.Owner = null;
                    item.IsSelected = false;
                }
            }
            foreach (var item in TabItems)
            {
                item.Owner = this;
            }
            UpdateTabs();
            if (SelectedIndex < 0 && TabItems.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        // Lays the headers out in equal columns over the strip's background, then marks the
        // selected one.
        private void UpdateTabs()
        {
            _strip.Children.Clear();
            _strip.ColumnDefinitions.Clear();
            for (var i = 0; i < TabItems.Count; i++)
            {
                _strip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            if (TabStripBackgroundView != null)
            {
                Grid.SetColumnSpan(TabStripBackgroundView, Math.Max(1, TabItems.Count));
                _strip.Children.Add(TabStripBackgroundView);
            }
            for (var i = 0; i < TabItems.Count; i++)
            {
                Grid.SetColumn(TabItems[i], i);
                _strip.Children.Add(TabItems[i]);
            }
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            TabViewItem selected = null;
            for (var i = 0; i < TabItems.Count; i++)
            {
                TabItems[i].IsSelected = i == SelectedIndex;
                if (i == SelectedIndex)
                {
                    selected = TabItems[i];
                }
            }
            _content.Content = selected?.Content;
        }

        private void UpdateLayout()
        {
            var stripRow = new RowDefinition { Height = TabStripHeight < 0 ? GridLength.Auto : new GridLength(TabStripHeight) };
            var contentRow = new RowDefinition { Height = GridLength.Star };
            _root.RowDefinitions.Clear();
            var top = TabStripPlacement == TabStripPlacement.Top;
            _root.RowDefinitions.Add(top ? stripRow : contentRow);
            _root.RowDefinitions.Add(top ? contentRow : stripRow);
            Grid.SetRow(_strip, top ? 0 : 1);
            Grid.SetRow(_content, top ? 1 : 0);
            _content.BackgroundColor = TabContentBackgroundColor;
        }

        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (TabView)bindable;
            tabView.UpdateSelection();
            tabView.SelectionChanged?.Invoke(tabView, new TabSelectionChangedEventArgs((int)oldValue, (int)newValue));
        }

        private static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabView)bindable).UpdateLayout();
        }

        private static void OnTabStripBackgroundViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (TabView)bindable;
            if (oldValue is View oldView)
            {
                tabView._strip.Children.Remove(oldView);
            }
            tabView.UpdateTabs();
        }
    }
}
