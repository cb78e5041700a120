/*
 * Turns an Image into a tappable control: in its constructor it attaches a TouchEffect, whose
 * touch actions it handles with a short press animation. A release raises Tapped and then runs
 * TappedCommand. A long press raises LongPressed and then runs LongPressedCommand. Each command
 * receives its matching parameter property. The commands and parameters are read when the touch
 * happens, so rebinding them later affects the next touch.
 */
using PosSmartDevices.Effects;
using System;
using Xamarin.Forms;
using TouchTracking = PosSmartDevices.Effects.TouchTracking;

namespace PosSmartDevices.Controls
{
    public class FancyImage : Image
    {
        /// <summary>
        /// Bindings to this property default to TwoWay, so a value set on the control flows back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
               BindableProperty.Create(nameof(TappedCommand), typeof(Command), typeof(FancyImage), null,
                   BindingMode.TwoWay);


        /// <summary>
        /// This one object is handed both to CanExecute and to Execute of TappedCommand.
        /// </summary>
        public static readonly BindableProperty TappedCommandParameterProperty =
               BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(FancyImage), null,
                   BindingMode.TwoWay);

        public Command TappedCommand
        {
            get { return (Command)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }


        public static readonly BindableProperty LongPressedCommandProperty =
               BindableProperty.Create(nameof(LongPressedCommand), typeof(Command), typeof(FancyImage), null,
                   BindingMode.TwoWay);


        public static readonly BindableProperty LongPressedCommandParameterProperty =
               BindableProperty.Create(nameof(LongPressedCommandParameter), typeof(object), typeof(FancyImage), null,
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
            var button = (FancyImage)bindable;
            if (button != null)
                button.TappedCommand = newValue;
        }

        private static void OnLongPressedCommandChanged(BindableObject bindable, Command oldValue, Command newValue)
        {
            var button = (FancyImage)bindable;
            if (button != null)
                button.LongPressedCommand = newValue;
        }

        /// <summary>
        /// Each event starts with an empty delegate, so it is non-null even before anyone
        /// subscribes.
        /// </summary>
        public event Action<object, EventArgs> Tapped = (s, a) => { };
        public event Action<object, EventArgs> LongPressed = (s, a) => { };
        /// <summary>
        /// The effect is attached once, at construction, so every instance reacts to touch without
        /// extra setup.
        /// </summary>
        public FancyImage()
        {
            AddTouchEffect();
        }
        void AddTouchEffect()
        {
            // The handler is subscribed before the effect is added, so no touch action raised
            // after attachment is missed.
            var touchEffect = new TouchEffect();
            touchEffect.TouchAction += OnTouchEffectAction;
            Effects.Add(touchEffect);
        }
        void OnTouchEffectAction(object sender, TouchTracking.TouchActionEventArgs args)
        {
            // Pressed fades to 50% opacity over 250 ms and shrinks to 95% over 50 ms. The other
            // three cases restore opacity 1 and scale 1. The animations are not awaited, so they
            // run together while the handler returns at once.
            switch (args.Type)
            {
                case TouchTracking.TouchActionType.Pressed:
                    this.FadeTo(0.5, 250, Easing.CubicOut);
                    this.ScaleTo(0.95, 50, Easing.CubicOut);
                    break;
                case TouchTracking.TouchActionType.Released:
                    this.FadeTo(1, 250, Easing.CubicOut);
                    this.ScaleTo(1, 50, Easing.CubicOut);
                    // Only Released counts as a tap. Cancelled restores the look without raising
                    // anything.
                    ExecuteTap(this, args);
                    break;
                case TouchTracking.TouchActionType.Cancelled:
                    this.FadeTo(1, 250, Easing.CubicOut);
                    this.ScaleTo(1, 50, Easing.CubicOut);
                    break;
                case TouchTracking.TouchActionType.LongPress:
                    this.FadeTo(1, 250, Easing.CubicOut);
                    this.ScaleTo(1, 50, Easing.CubicOut);
                    // The look is restored before the long-press actions run.
                    ExcuteLongPressTap(this, args);
                    break;
            }
        }
        /// <summary>
        /// Tapped subscribers run first, then the command. If a subscriber throws, the catch skips
        /// the command and the exception is discarded instead of reaching the touch effect.
        /// </summary>
        void ExecuteTap(object sender, EventArgs args)
        {
            try
            {
                InvokeEvent(this.Tapped, sender, args); ;
                ExecuteCommand(this.TappedCommand, this.TappedCommandParameter);
            }
            catch (Exception e)
            { var innerMessage = e.InnerException?.Message; }

        }
        /// <summary>
        /// Unlike the tap path, there is no try/catch here, so an exception from a LongPressed
        /// subscriber or the command leaves this method.
        /// </summary>
        void ExcuteLongPressTap(object sender, TouchTracking.TouchActionEventArgs args)
        {
            InvokeEvent(this.LongPressed, sender, args); ;
            ExecuteCommand(this.LongPressedCommand, this.LongPressedCommandParameter);
        }
        void InvokeEvent(Action<object, EventArgs> ev, object sender, EventArgs args)
        {
            // The null-conditional call guards against a null delegate, so invoking an event with
            // no handler is a no-op.
            ev?.Invoke(sender, args);
        }
        /// <summary>
        /// The command is called with the given parameter; a null command or CanExecute
        /// returning false makes this a no-op.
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
