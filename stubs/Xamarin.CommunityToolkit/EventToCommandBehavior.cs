// Stand-in for Xamarin.CommunityToolkit EventToCommandBehavior: when the view raises the event
// named EventName, Command runs with CommandParameter (if it can execute). The behavior takes the
// view's binding context, so "{Binding .}" is the view's item.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));

        private View _view;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            Unsubscribe();
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void Subscribe()
        {
            if (_view == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }
            _event = _view.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"{_view.GetType().Name} has no event {EventName}.");
            _handler = OnEventMethod.CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(_view, _handler);
        }

        private void Unsubscribe()
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(_view, _handler);
                _event = null;
                _handler = null;
            }
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // The command always gets CommandParameter here, so it gets null when no parameter is
            // set. The Xamarin.CommunityToolkit behavior instead passes the event's args in that
            // case, converted by its EventArgsConverter when one is set.
            var parameter = CommandParameter;
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            behavior.Unsubscribe();
            behavior.Subscribe();
        }
    }
}
