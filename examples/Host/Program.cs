// The start of the app on this machine. It does Android's part and no more: creates the launcher
// activity, calls OnCreate and then OnResume as Android does, and prints the page the app shows.
using System;
using System.Linq;
using PosSmartDevices.Droid;
using Xamarin.Forms;

namespace Host
{
    public static class Launcher
    {
        private class LauncherActivity : MainActivity
        {
            public void Launch()
            {
                OnCreate(null);
                OnResume();
            }
        }

        /// <summary>
        /// Starts the app and returns its activity.
        /// </summary>
        public static MainActivity Start()
        {
            var activity = new LauncherActivity();
            activity.Launch();
            return activity;
        }

        /// <summary>
        /// The page on screen: the top modal page, or the main page, down to the detail of a
        /// master-detail page and the current page of a navigation page.
        /// </summary>
        public static Page ShownPage()
        {
            Page page = Application.Current?.MainPage;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page is MasterDetailPage || page is NavigationPage navigation && navigation.CurrentPage != null)
                page = page is MasterDetailPage master ? master.Detail : ((NavigationPage)page).CurrentPage;
            return page;
        }

        public static void Main()
        {
            Start();
            Page page = ShownPage();
            Console.WriteLine(page == null ? "no page" : page.GetType().FullName + ": " + page.Title);
        }
    }
}
