// Stand-in for Rg.Plugins.Popup PopupNavigation: the stack of popup pages shown above the app's
// pages. A pushed popup joins the app (its Parent is Application.Current, so bindings and
// resources work) and appears; a popped one disappears and leaves it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        // The open popups, the top one last.
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        // Closes the top popup; throws InvalidOperationException when none is open.
        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        public static Task PopAsync(bool animate = true)
        {
            return Instance.PopAsync(animate);
        }

        // The animate flags are accepted but no animation is played (see PopupPage.Animation).
        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get
                {
                    lock (_stack)
                    {
                        return _stack.ToArray();
                    }
                }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }
                lock (_stack)
                {
                    _stack.Add(page);
                }
                page.Parent = Application.Current;
                ((IPageController)page).SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                    {
                        throw new InvalidOperationException("No popup is open.");
                    }
                    page = _stack[_stack.Count - 1];
                    _stack.RemoveAt(_stack.Count - 1);
                }
                ((IPageController)page).SendDisappearing();
                page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}
