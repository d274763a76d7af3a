// Stand-in for Prism.Forms (not served here): runs a command when an event of the attached view fires.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsParameterPathProperty =
            BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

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

        /// <summary>A property of the event args passed as the command's parameter, e.g. Item.</summary>
        public string EventArgsParameterPath
        {
            get => (string)GetValue(EventArgsParameterPathProperty);
            set => SetValue(EventArgsParameterPathProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            // Behaviors do not inherit the binding context, so they follow the view's.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += (sender, e) => BindingContext = bindable.BindingContext;
            var eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            var handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // Unlike Prism, this handler is never removed, as the stub does not override
            // OnDetachingFrom.
            eventInfo.AddEventHandler(bindable, handler.CreateDelegate(eventInfo.EventHandlerType, this));
        }

        void OnEvent(object sender, EventArgs args)
        {
            // Only one property name is read, where Prism follows a dotted path; Prism's
            // CommandParameter and EventArgsConverter are absent here.
            object parameter = string.IsNullOrEmpty(EventArgsParameterPath)
                ? args : args.GetType().GetRuntimeProperty(EventArgsParameterPath).GetValue(args);
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
