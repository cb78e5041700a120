// Stand-in for Rg.Plugins.Popup's navigation service: one popup stack, shared by the instance,
// the static forms and the INavigation extensions, shown over the application's main page.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        /// <summary>
        /// The open popups, bottom to top: a snapshot taken at each read.
        /// </summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            return Instance.PushAsync(page, animate);
        }

        public static Task PopAsync(bool animate = true)
        {
            return Instance.PopAsync(animate);
        }

        public static Task PopAllAsync(bool animate = true)
        {
            return Instance.PopAllAsync(animate);
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return Instance.RemovePageAsync(page, animate);
        }
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        private readonly object _lock = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();
        // Pages whose OnDisappearing is running: still on the stack, no longer the one to pop.
        private readonly HashSet<PopupPage> _closing = new HashSet<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_lock)
                    return _stack.ToArray();
            }
        }

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new System.ArgumentNullException(nameof(page));

            lock (_lock)
            {
                if (_stack.Contains(page))
                    return;
                _stack.Add(page);
            }

            // The popup is hosted by the page it covers.
            Application application = Application.Current;
            page.Parent = (Element)application?.MainPage ?? application;
            page.SendAppearing();
            page.SendAppearingAnimationEnd();
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_lock)
                top = _stack.LastOrDefault(page => !_closing.Contains(page));

            return top == null ? Task.CompletedTask : RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (PopupPage page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (_lock)
            {
                if (page == null || !_stack.Contains(page) || !_closing.Add(page))
                    return;
            }

            try
            {
                // Runs while the page is still on the stack.
                page.SendDisappearing();
            }
            finally
            {
                lock (_lock)
                {
                    _stack.Remove(page);
                    _closing.Remove(page);
                }
                page.Parent = null;
            }
        }
    }
}
