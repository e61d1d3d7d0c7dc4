// Stand-in for Rg.Plugins.Popup ScaleAnimation: the settings of a popup that scales in and out,
// as the popup XAML gives them.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    // What a popup's Animation is: how long it takes to come in and to go out, and with which
    // easing.
    public interface IPopupAnimation
    {
        uint DurationIn { get; set; }

        uint DurationOut { get; set; }

        Easing EasingIn { get; set; }

        Easing EasingOut { get; set; }
    }

    // Where the popup comes in from and goes out to.
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        // Scale the content starts from when coming in, and ends at when going out.
        public double ScaleIn { get; set; }

        public double ScaleOut { get; set; }

        // Milliseconds.
        public uint DurationIn { get; set; }

        public uint DurationOut { get; set; }

        public Easing EasingIn { get; set; }

        public Easing EasingOut { get; set; }

        // When true, the dimmed background fades in and out with the popup.
        public bool HasBackgroundAnimation { get; set; }
    }
}
