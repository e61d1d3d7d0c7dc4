// Stand-in for Xamarin.CommunityToolkit TabViewItem: one tab of a TabView. The item itself is the
// tab's header, drawn by its ControlTemplate, which binds CurrentIcon, CurrentTextColor, Text and
// FontSize; Content is what the TabView shows while the tab is selected. A selected tab shows
// IconSelected and TextColorSelected when they are set, Icon and TextColor otherwise.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class TabViewItem : TemplatedView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TextColorSelectedProperty =
            BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), -1.0);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TabViewItem));

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(TabViewItem), propertyChanged: OnLookChanged);

        public static readonly BindableProperty IconSelectedProperty =
            BindableProperty.Create(nameof(IconSelected), typeof(ImageSource), typeof(TabViewItem), propertyChanged: OnLookChanged);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), propertyChanged: OnContentChanged);

        private static readonly BindablePropertyKey IsSelectedPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false, propertyChanged: OnLookChanged);

        public static readonly BindableProperty IsSelectedProperty = IsSelectedPropertyKey.BindableProperty;

        private static readonly BindablePropertyKey CurrentIconPropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentIcon), typeof(ImageSource), typeof(TabViewItem), null);

        public static readonly BindableProperty CurrentIconProperty = CurrentIconPropertyKey.BindableProperty;

        private static readonly BindablePropertyKey CurrentTextColorPropertyKey =
            BindableProperty.CreateReadOnly(nameof(CurrentTextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty CurrentTextColorProperty = CurrentTextColorPropertyKey.BindableProperty;

        public TabViewItem()
        {
            // A tap on the header selects the tab in the TabView that holds it.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Owner?.Select(this);
            GestureRecognizers.Add(tap);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TextColorSelected
        {
            get => (Color)GetValue(TextColorSelectedProperty);
            set => SetValue(TextColorSelectedProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ImageSource IconSelected
        {
            get => (ImageSource)GetValue(IconSelectedProperty);
            set => SetValue(IconSelectedProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            internal set => SetValue(IsSelectedPropertyKey, value);
        }

        public ImageSource CurrentIcon => (ImageSource)GetValue(CurrentIconProperty);

        public Color CurrentTextColor => (Color)GetValue(CurrentTextColorProperty);

        // The TabView whose TabItems hold this item.
        internal TabView Owner { get; set; }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (TabViewItem)bindable;
            var selected = item.IsSelected;
            item.SetValue(CurrentIconPropertyKey, selected && item.IconSelected != null ? item.IconSelected : item.Icon);
            item.SetValue(CurrentTextColorPropertyKey, selected && item.TextColorSelected != Color.Default ? item.TextColorSelected : item.TextColor);
        }

        private static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (TabViewItem)bindable;
            item.Owner?.ShowContentOf(item);
        }
    }
}
