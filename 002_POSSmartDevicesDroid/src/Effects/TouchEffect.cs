/*
 * Android side of a Forms touch effect. It hooks the Touch event of the native view behind an
 * element and turns raw motion events into Pressed, Released, LongPress or Cancelled notifications
 * on the shared TouchEffect found in the element's Effects. One Stopwatch, started on a press and
 * stopped on a release, decides between Released and LongPress. OnAttached must find both the view
 * and the shared effect before any event is delivered.
 */
using PosSmartDevices.Effects.TouchTracking;
using System;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;

[assembly: ResolutionGroupName("Effects")]
[assembly: ExportEffect(typeof(PosSmartDevices.Droid.Effects.TouchEffect), "TouchEffect")]
namespace PosSmartDevices.Droid.Effects
{
    /// <summary>
    /// Reports Pressed on touch down, and on release either Released or, after a hold longer than
    /// 500 ms, LongPress.
    /// </summary>
    public class TouchEffect : PlatformEffect
    {
        /// <summary>
        /// Set by OnAttached. formsElement and pclTouchEffect are assigned only when the
        /// subscription succeeds, and FireEvent relies on both.
        /// </summary>
        Android.Views.View view;
        Element formsElement;
        PosSmartDevices.Effects.TouchEffect pclTouchEffect;
        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Hold time in milliseconds. A release must exceed it strictly, so a 500 ms hold gives
        /// Released and a 501 ms hold gives LongPress.
        /// </summary>
        private int longPressTime = 500;
        public TouchEffect()
        {
            stopWatch = new Stopwatch();
        }
        protected override void OnAttached()
        {
            try
            {
                // Get the Android View corresponding to the Element that the effect is attached to
                view = Control == null ? Container : Control;

                // Get access to the TouchEffect class in the PCL
                PosSmartDevices.Effects.TouchEffect touchEffect =
                    (PosSmartDevices.Effects.TouchEffect)Element.Effects.FirstOrDefault(e => e is PosSmartDevices.Effects.TouchEffect);

                if (touchEffect != null && view != null)
                {
                    formsElement = Element;
                    pclTouchEffect = touchEffect;
                    // Save the method to call on touch events
                    view.Touch += OnTouch;
                    view.LongClickable = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure during attach is swallowed and leaves the effect without a
                // subscription.
                String info = ex.InnerException?.Message;
            }
        }
        protected override void OnDetached()
        {
            try
            {
                if (view != null)
                {
                    // Remove the method to call on touch events
                    view.Touch -= OnTouch;
                }
            }
            catch (ObjectDisposedException ex)
            {

                // Unsubscribing from a view that Android has already disposed throws; the message
                // is logged and otherwise ignored.
                Console.WriteLine(ex.Message);
            }
        }
        void OnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            switch (args.Event.ActionMasked)
            {
                case MotionEventActions.Down:
                case MotionEventActions.PointerDown:
                    // Start resumes a running stopwatch rather than restarting it, so a second
                    // finger going down keeps timing from the first press.
                    stopWatch.Start();
                    PointerDown();
                    break;

                case MotionEventActions.Up:
                case MotionEventActions.PointerUp:
                    // Each lifting finger fires its own event. Because PointerUp resets the
                    // stopwatch, a later lift in the same gesture measures 0 ms and reports
                    // Released.
                    stopWatch.Stop();
                    PointerUp();
                    break;

                case MotionEventActions.Cancel:
                    stopWatch.Stop();
                    this.Cancel();
                    break;
                case MotionEventActions.Move:
                    break;
                default:
                    break;
            }
        }
        private void FireEvent(TouchEffect touchEffect, TouchActionType actionType)
        {
            // Only the action type is passed: the args carry no touch location, and the Forms
            // element is the sender.
            touchEffect.pclTouchEffect.OnTouchAction(touchEffect.formsElement, new TouchActionEventArgs(actionType));
        }

        private void PointerDown()
        {
            this.FireEvent(this, TouchActionType.Pressed);
        }

        private void PointerUp()
        {
            long ms = this.stopWatch.ElapsedMilliseconds;
            // The reset is needed because Start resumes; without it the next press would add to
            // this press's elapsed time.
            stopWatch.Reset();

            if (ms > this.longPressTime)
            {
                this.LongClick();
            }
            else
            {
                this.FireEvent(this, TouchActionType.Released);
            }
        }

        private void Cancel()
        {
            this.stopWatch.Reset();
            this.FireEvent(this, TouchActionType.Cancelled);
        }

        private void LongClick()
        {
            this.FireEvent(this, TouchActionType.LongPress);
        }
    }
}
