// Stand-in for Rg.Plugins.Popup, which no registry serves: popup pages drawn over the current page.
// PopupNavigation keeps the stack of open popups; the host shows the top one and makes it appear.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The open popups, the top one last.</summary>
        public static IReadOnlyList<PopupPage> PopupStack => stack;

        internal static void Push(PopupPage page)
        {
            // Parented to the main page, so the popup's own Navigation reaches the app's stacks.
            page.Parent = Application.Current.MainPage;
            stack.Add(page);
        }

        public static Task PopAllAsync(bool animate = true)
        {
            foreach (PopupPage page in stack)
                page.Parent = null;
            stack.Clear();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            PopupNavigation.Push(page);
            return Task.CompletedTask;
        }

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.PopAllAsync(animate);
    }
}
