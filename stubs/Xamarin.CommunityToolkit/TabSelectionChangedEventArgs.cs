// Stand-in for Xamarin.CommunityToolkit TabSelectionChangedEventArgs: what TabView.SelectionChanged
// tells, the index of the tab selected before and of the one selected now.
using System;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class TabSelectionChangedEventArgs : EventArgs
    {
        public TabSelectionChangedEventArgs(int oldPosition, int newPosition)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
        }

        public int OldPosition { get; }

        public int NewPosition { get; }
    }
}
