// Stand-in for Xamarin.Forms.Extended InfiniteScrollBehavior: when a ListView shows the last item
// of an InfiniteScrollCollection, it asks the collection to load more. IsLoadingMore is true while
// that load runs and is written back to what it is bound to.
using System;
using System.Collections;

namespace Xamarin.Forms.Extended
{
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty IsLoadingMoreProperty =
            BindableProperty.Create(nameof(IsLoadingMore), typeof(bool), typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);

        private ListView _listView;

        public bool IsLoadingMore
        {
            get => (bool)GetValue(IsLoadingMoreProperty);
            private set => SetValue(IsLoadingMoreProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            _listView = bindable;
            // A behavior does not get its list's binding context by itself; its bindings use it.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListViewBindingContextChanged;
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemAppearing -= OnItemAppearing;
            bindable.BindingContextChanged -= OnListViewBindingContextChanged;
            BindingContext = null;
            _listView = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnListViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _listView.BindingContext;
        }

        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadingMore || !(_listView.ItemsSource is IList items) || !(items is IInfiniteScrollLoader loader))
            {
                return;
            }
            if (loader.IsLoadingMore || items.Count == 0 || !Equals(items[items.Count - 1], e.Item))
            {
                return;
            }
            IsLoadingMore = true;
            try
            {
                await loader.LoadMoreAsync();
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }
}
