// Stand-in for Plugin.Toasts: nothing is drawn here, so each toast, a message that goes away by
// itself, is recorded in ToastNotificatorImplementation.Shown where a run can read it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IToastNotificator
    {
        Task Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = false);
    }

    public class ShownToast
    {
        public ToastNotificationType Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class ToastNotificatorImplementation : IToastNotificator
    {
        private static readonly List<ShownToast> shown = new List<ShownToast>();

        /// <summary>
        /// The platform head hands in its activity; nothing here needs it.
        /// </summary>
        public static void Init(object activity)
        {
        }

        /// <summary>
        /// Every toast shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<ShownToast> Shown
        {
            get
            {
                lock (shown)
                    return shown.ToArray();
            }
        }

        /// <summary>
        /// Completes once the toast is shown; it does not wait for it to go away.
        /// </summary>
        public Task Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = false)
        {
            lock (shown)
                shown.Add(new ShownToast { Type = type, Title = title, Description = description, Duration = duration });
            return Task.CompletedTask;
        }
    }
}

namespace Toasts.Forms.Plugin.Abstractions
{
    // The project only imports this namespace.
    internal static class NamespacePlaceholder
    {
    }
}
