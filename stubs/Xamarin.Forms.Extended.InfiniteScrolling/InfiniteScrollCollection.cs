// Stand-in for Xamarin.Forms.Extended InfiniteScrollCollection: an observable collection that
// loads more items on request. LoadMoreAsync asks OnLoadMore for the next items and adds what it
// returns.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    // What InfiniteScrollBehavior needs of a list's items source, whatever its item type.
    public interface IInfiniteScrollLoader
    {
        bool IsLoadingMore { get; }

        Task LoadMoreAsync();
    }

    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        private bool _isLoadingMore;

        // Returns the items to add; nothing is added while it is unset.
        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        // True while OnLoadMore runs.
        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            private set
            {
                _isLoadingMore = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMore)));
            }
        }

        public async Task LoadMoreAsync()
        {
            if (OnLoadMore == null)
            {
                return;
            }
            IsLoadingMore = true;
            try
            {
                var items = await OnLoadMore();
                if (items != null)
                {
                    AddRange(items);
                }
            }
            finally
            {
                IsLoadingMore = false;
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
