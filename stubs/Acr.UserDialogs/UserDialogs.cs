// Stand-in for Acr.UserDialogs: the loading overlay. Instead of drawing it, the dialogs keep its
// text in LoadingText, which the phone stand-in shows on its screen.
namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);

        void HideLoading();

        // Extra member for the phone stand-in: the loading text while it shows (empty when shown
        // without a title), null when hidden.
        string LoadingText { get; }
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new LoadingDialogs();

        // One overlay at a time: showing again replaces its text, one hide removes it.
        private class LoadingDialogs : IUserDialogs
        {
            private volatile string _loadingText;

            public string LoadingText => _loadingText;

            public void ShowLoading(string title = null)
            {
                _loadingText = title ?? string.Empty;
            }

            public void HideLoading()
            {
                _loadingText = null;
            }
        }
    }
}
