/*
 * Provides an EventArgs type that carries a single value, and helpers that raise a handler only
 * when it has subscribers. Invoke wraps the value in a new EventArgs<T>. TryInvoke passes the
 * given args and reports whether a handler ran.
 */
namespace PosSmartDevices.Helper
{
    using System;

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        /// <summary>
        /// The value is set only by the constructor.
        /// </summary>
        public T Value { get; private set; }
    }

    public static class EventExtensions
    {
        public static void Invoke<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            var eventHandler = handler;

            if (eventHandler != null)
            {
                eventHandler(sender, new EventArgs<T>(value));
            }
        }

        /// <summary>
        /// Returns false, and calls nothing, when the handler is null.
        /// </summary>
        public static bool TryInvoke<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            var eventHandler = handler;

            if (eventHandler != null)
            {
                eventHandler(sender, args);
                return true;
            }

            return false;
        }
    }
}
