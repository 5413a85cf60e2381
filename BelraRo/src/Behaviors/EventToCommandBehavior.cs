/*
 * Connects any event of a view, found by name through reflection at attach time, to a bindable
 * command. On attach it copies the view's BindingContext so that Command and CommandParameter
 * bindings resolve against the view's data. It then builds a delegate to OnEvent of the event's
 * handler type and subscribes it. Detaching removes both subscriptions.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace BelraRo.Behaviors
{
    /// <summary>
    /// Runs Command when the named event of the attached view fires. The parameter is
    /// CommandParameter if set, else the event args passed through Converter if set, else the event args.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        View _view;
        EventInfo _eventInfo;
        Delegate _handler;

        public string EventName { get; set; }
        public IValueConverter Converter { get; set; }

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
            // EventName must be set before attaching; a name the view's type lacks gives null
            // here, and the next line then throws.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // The (object, object) signature of OnEvent binds to any handler type whose parameters
            // are reference types, such as EventHandler<T>, through delegate parameter
            // contravariance.
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            // Keeps the behavior's bindings following the view whenever the view's BindingContext
            // is replaced.
            BindingContext = _view.BindingContext;
        }

        void OnEvent(object sender, object eventArgs)
        {
            // A set CommandParameter wins even over the converter, and the converter receives no
            // parameter or culture.
            var parameter = CommandParameter ?? (Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs);
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
