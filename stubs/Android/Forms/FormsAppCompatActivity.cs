// Stand-in for the Xamarin.Forms Android platform: the activity that hosts the Forms application,
// and what its renderers would do about pages: tell each page when it appears or disappears.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// The application the activity loaded, for the phone program.
        /// </summary>
        public static Application LoadedApplication { get; private set; }

        // The pages shown at the last look, outermost first.
        static List<Page> shown = new List<Page>();

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            LoadedApplication = application;
            // Android sends Start as the activity starts after its creation; its pages appear
            // after that, once the main thread is done with the launch.
            application.SendStart();
        }

        /// <summary>
        /// The pages on screen, outermost first: the top modal page or else the main page, then
        /// through navigation, tabbed and flyout pages down to the page whose content is shown.
        /// </summary>
        public static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            Page page = Application.Current?.MainPage;
            if (page == null)
                return pages;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0)
                page = modals[modals.Count - 1];
            while (page != null)
            {
                pages.Add(page);
                if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is MultiPage<Page> tabs)
                    page = tabs.CurrentPage;
                else if (page is FlyoutPage flyout)
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else
                    page = null;
            }
            return pages;
        }

        /// <summary>
        /// The innermost page shown, the one whose content is on screen.
        /// </summary>
        public static Page TopPage() => ShownPages().LastOrDefault();

        internal static void UpdateShownPages()
        {
            if (LoadedApplication == null)
                return;
            var now = ShownPages();
            if (now.SequenceEqual(shown))
                return;
            var before = shown;
            shown = now;
            // Innermost first for the pages that went, outermost first for those that came, as
            // the renderers do.
            foreach (var page in Enumerable.Reverse(before).Where(p => !now.Contains(p)))
                page.SendDisappearing();
            foreach (var page in now.Where(p => !before.Contains(p)))
            {
                EnablePlatform(page);
                page.SendAppearing();
            }
        }

        // What a renderer does for a page it shows and the pages it holds (tabs, stacked pages):
        // a page keeps its alerts and action sheets until then.
        static void EnablePlatform(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                EnablePlatform(child);
        }
    }
}
