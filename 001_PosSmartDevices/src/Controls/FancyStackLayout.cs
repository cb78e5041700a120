/*
 * Gives a StackLayout the same touch handling as FancyImage. Touch actions arrive through a
 * TouchEffect added in the constructor and drive a press animation. Releasing raises Tapped and
 * then runs TappedCommand. A long press raises LongPressed and then runs LongPressedCommand, each
 * command with its own parameter. The press feedback is stronger here than on the image: the
 * layout fades to 20% and shrinks to 90%.
 */
using System;
using PosSmartDevices.Effects;
using Xamarin.Forms;
using TouchTracking = PosSmartDevices.Effects.TouchTracking;

namespace PosSmartDevices.Controls
{
    public class FancyStackLayout : StackLayout
    {
        /// <summary>
        /// Defaults to a TwoWay binding, so setting the command in code updates a bound source as
        /// well.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
                    BindableProperty.Create(nameof(TappedCommand), typeof(Command), typeof(FancyStackLayout), null,
                        BindingMode.TwoWay);


        public static readonly BindableProperty TappedCommandParameterProperty =
               BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(FancyStackLayout), null,
                   BindingMode.TwoWay);

        public Command TappedCommand
        {
            get { return (Command)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }


        public static readonly BindableProperty LongPressedCommandProperty =
               BindableProperty.Create(nameof(LongPressedCommand), typeof(Command), typeof(FancyStackLayout), null,
                   BindingMode.TwoWay);


        /// <summary>
        /// The parameter is read at long-press time and passed unchanged to CanExecute and Execute.
        /// </summary>
        public static readonly BindableProperty LongPressedCommandParameterProperty =
               BindableProperty.Create(nameof(LongPressedCommandParameter), typeof(object), typeof(FancyStackLayout), null,
                   BindingMode.TwoWay);

        public Command LongPressedCommand
        {
            get { return (Command)GetValue(LongPressedCommandProperty); }
            set { SetValue(LongPressedCommandProperty, value); }
        }
        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }

        public object LongPressedCommandParameter
        {
            get { return GetValue(LongPressedCommandParameterProperty); }
            set { SetValue(LongPressedCommandParameterProperty, value); }
        }

        private static void OnTappedCommandChanged(BindableObject bindable, Command oldValue, Command newValue)
        {
            var button = (FancyStackLayout)bindable;
            if (button != null)
                button.TappedCommand = newValue;
        }

        private static void OnLongPressedCommandChanged(BindableObject bindable, Command oldValue, Command newValue)
        {
            var button = (FancyStackLayout)bindable;
            if (button != null)
                button.LongPressedCommand = newValue;
        }
        /// <summary>
        /// Starting each event with a no-op delegate keeps it non-null, so it can be raised before
        /// any page subscribes.
        /// </summary>
        public event Action<object, EventArgs> Tapped = (s, a) => { };
        public event Action<object, EventArgs> LongPressed = (s, a) => { };
        Color background = Color.White;
        public FancyStackLayout()
        {
            AddTouchEffect();
        }
        void AddTouchEffect()
        {
            // The TouchAction subscription has to exist before the effect is attached so that
            // touch actions reach OnTouchEffectAction.
            var touchEffect = new TouchEffect();
            touchEffect.TouchAction += OnTouchEffectAction;
            Effects.Add(touchEffect);
        }
        void OnTouchEffectAction(object sender, TouchTracking.TouchActionEventArgs args)
        {
            // On Pressed, opacity goes to 0.2 over 250 ms and scale to 0.9 over 50 ms. Released,
            // Cancelled and LongPress return both to 1. None of the animations are awaited, so
            // fading and scaling overlap.
            switch (args.Type)
            {
                case TouchTracking.TouchActionType.Pressed:
                    this.FadeTo(0.2, 250, Easing.CubicOut);
                    this.ScaleTo(0.9, 50, Easing.CubicOut);
                    break;
                case TouchTracking.TouchActionType.Released:
                    this.FadeTo(1, 250, Easing.CubicOut);
                    this.ScaleTo(1, 50, Easing.CubicOut);
                    // Only Released triggers the tap; Cancelled just undoes the press look.
                    ExecuteTap(this, args);
                    break;
                case TouchTracking.TouchActionType.Cancelled:
                    this.FadeTo(1, 250, Easing.CubicOut);
                    this.ScaleTo(1, 50, Easing.CubicOut);
                    break;
                case TouchTracking.TouchActionType.LongPress:
                    this.FadeTo(1, 250, Easing.CubicOut);
                    this.ScaleTo(1, 50, Easing.CubicOut);
                    // The visuals reset first, then LongPressed subscribers and the long-press
                    // command run.
                    ExcuteLongPressTap(this, args);
                    break;
            }
        }
        /// <summary>
        /// There is no try/catch, so an exception from a Tapped subscriber stops the command from
        /// running and propagates to the caller.
        /// </summary>
        void ExecuteTap(object sender,EventArgs args)
        {
            InvokeEvent(this.Tapped, sender, args); ;
            ExecuteCommand(this.TappedCommand, this.TappedCommandParameter);
        }
        void ExcuteLongPressTap(object sender, TouchTracking.TouchActionEventArgs args)
        {
            InvokeEvent(this.LongPressed, sender, args); ;
            ExecuteCommand(this.LongPressedCommand, this.LongPressedCommandParameter);
        }
        void InvokeEvent(Action<object, EventArgs> ev, object sender, EventArgs args)
        {
            // With `?.`, a null delegate is simply skipped.
            ev?.Invoke(sender, args);
        }
        /// <summary>
        /// The command runs with the given parameter after CanExecute passes, and does nothing
        /// when the command is null.
        /// </summary>
        void ExecuteCommand(Command command, object parameter)
        {
            if (command == null) return;
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

    }
}
