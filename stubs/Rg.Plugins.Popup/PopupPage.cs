// Stand-in for Rg.Plugins.Popup, which no registry serves for this build: a popup page and the
// navigation calls that show and close it; each tells the platform through MessagingCenter, the
// way Forms asks the platform to show an alert.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public const string PushSignalName = "Rg.Plugins.Popup.Push";
        public const string PopSignalName = "Rg.Plugins.Popup.Pop";

        public bool IsAnimationEnabled { get; set; } = true;
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;

    public static class NavigationExtensions
    {
        private static readonly List<PopupPage> PopupStack = new List<PopupPage>();

        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current.MainPage;
            PopupStack.Add(page);
            MessagingCenter.Send(page, PopupPage.PushSignalName);
            return Task.CompletedTask;
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            var page = PopupStack.LastOrDefault();
            if (page != null)
            {
                PopupStack.Remove(page);
                MessagingCenter.Send(page, PopupPage.PopSignalName);
            }

            return Task.CompletedTask;
        }
    }
}
