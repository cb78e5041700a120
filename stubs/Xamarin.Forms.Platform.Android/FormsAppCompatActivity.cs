// Stand-in for Xamarin.Forms' Android activity: LoadApplication shows the app. Its pages, and
// each page added later, are attached to the platform (so their dialogs reach PageDialogs), and
// the lifecycle reaches the app: the first OnResume starts it, later ones resume it. As the
// platform does, a page that comes on screen (main page, navigation push or pop, modal page)
// appears, and the one it covers disappears; a flyout page's appearing and disappearing reach its
// flyout and its detail, so the detail's page disappears under a modal page and appears again when
// the modal page closes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content.PM;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private static readonly BindableProperty ShownProperty = BindableProperty.CreateAttached("Shown", typeof(bool), typeof(FormsAppCompatActivity), false);

        private Application application;
        private bool started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            this.application = application;
            Application.Current = application;
            application.DescendantAdded += (sender, e) => Attach(e.Element);
            application.ModalPushed += (sender, e) =>
            {
                // As on Android, the modal page appears as it is attached, then the page it covers disappears.
                Attach(e.Modal);
                e.Modal.SendAppearing();
                Below(e.Modal)?.SendDisappearing();
            };
            application.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Top()?.SendAppearing();
            };
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && started)
                    application.MainPage?.SendDisappearing();
            };
            application.PropertyChanged += (sender, e) =>
            {
                // A new main page is not added as a descendant: its navigation is attached here.
                if (e.PropertyName == nameof(Application.MainPage))
                    Attach(application.MainPage);
                if (e.PropertyName == nameof(Application.MainPage) && started)
                    application.MainPage?.SendAppearing();
            };
            Attach(application.MainPage);
        }

        private Page Top()
        {
            Page page = application.MainPage;
            return page?.Navigation.ModalStack.LastOrDefault() ?? page;
        }

        private Page Below(Page modal)
        {
            var stack = application.MainPage?.Navigation.ModalStack.ToList() ?? new List<Page>();
            int index = stack.IndexOf(modal);
            return index > 0 ? stack[index - 1] : application.MainPage;
        }

        private static void Attach(Element element)
        {
            if (element == null)
                return;
            if (element is VisualElement visualElement)
                visualElement.IsPlatformEnabled = true;
            if (element is NavigationPage navigation && !navigation.IsSet(ShownProperty))
            {
                navigation.SetValue(ShownProperty, true);
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    (e as PoppedToRootEventArgs)?.PoppedPages.LastOrDefault()?.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
            }
            // A flyout page hands its appearing and disappearing on to its flyout and its detail.
            if (element is FlyoutPage flyout && !flyout.IsSet(ShownProperty))
            {
                flyout.SetValue(ShownProperty, true);
                flyout.Appearing += (sender, e) =>
                {
                    flyout.Flyout?.SendAppearing();
                    flyout.Detail?.SendAppearing();
                };
                flyout.Disappearing += (sender, e) =>
                {
                    flyout.Flyout?.SendDisappearing();
                    flyout.Detail?.SendDisappearing();
                };
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application == null)
                return;
            if (started)
                application.SendResume();
            else
            {
                application.SendStart();
                Top()?.SendAppearing();
            }
            started = true;
        }

        /// <summary>
        /// The page on top handles back first: a modal page that doesn't is closed, and the
        /// activity finishes when no page is left to go back from.
        /// </summary>
        public override void OnBackPressed()
        {
            Page page = application?.MainPage;
            if (page != null)
            {
                Page modal = page.Navigation.ModalStack.LastOrDefault();
                if ((modal ?? page).SendBackButtonPressed())
                    return;
                if (modal != null)
                {
                    page.Navigation.PopModalAsync();
                    return;
                }
            }
            base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
