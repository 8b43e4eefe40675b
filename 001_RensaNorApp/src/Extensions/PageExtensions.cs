/*
 * Alert helpers for pages that fill titles and button text from localized AppResources.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.Extensions
{
    public static class PageExtensions
    {
        /// <summary>
        /// With no network access the user sees the missing-network alert. Otherwise they see the
        /// generic error message through the one-argument error overload.
        /// </summary>
        public static Task DisplayErrorAlert(this Page page)
        {
            return Connectivity.NetworkAccess == NetworkAccess.None
                ? page.DisplayAlert(AppResources.ErrorNetworkMissingTitle, AppResources.ErrorNetworkMissingMessage, AppResources.Close)
                : page.DisplayErrorAlert(AppResources.ErrorGenericMessage);
        }

        public static Task DisplayErrorAlert(this Page page, string message)
        {
            return page.DisplayAlert(AppResources.ErrorAlertTitle, message, AppResources.Close);
        }

        public static Task DisplayInformationAlert(this Page page, string message)
        {
            return page.DisplayAlert(AppResources.InformationAlertTitle, message, AppResources.Close);
        }
        /// <summary>
        /// Passes null as the accept text, so the alert offers a single button labelled with
        /// AppResources.Ok.
        /// </summary>
        public static Task DisplayAlert(this Page page, string title, string message)
        {
            return page.DisplayAlert(title, message, null, AppResources.Ok);
        }

        /// <summary>
        /// Same as the titled form, but with no title.
        /// </summary>
        public static Task DisplayAlert(this Page page, string message)
        {
            return page.DisplayAlert(null, message, null, AppResources.Ok);
        }
    }
}
