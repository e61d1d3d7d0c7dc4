// Stand-in for Lottie.Forms AnimationView: the view that shows a Lottie animation, named by its
// file path (e.g. "Animations/success.json"). The phone stand-in draws no frames, so the view
// keeps which animation it shows and whether it starts by itself.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView));

        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        // When true, the animation plays as soon as it is shown.
        public bool AutoPlay { get; set; }
    }
}
