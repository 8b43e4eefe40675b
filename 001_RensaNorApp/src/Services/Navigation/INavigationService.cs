/*
 * Puts page navigation and two kinds of popups, Community Toolkit popups and Rg.Plugins popup
 * pages, behind one contract. Init receives the Xamarin.Forms INavigation object.
 */
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace RensaNor.App.Services.Navigation
{
    public interface INavigationService
    {
        void Init(INavigation navigation);
        Task PopAsync(bool animate = false);
        Task PopToReadyToUse();
        Task PushAsync(Page page);
        /// <summary>
        /// The generic form returns the popup's result as type T.
        /// </summary>
        Task<T> ShowPopupAsync<T>(Popup<T> popup);
        Task ShowPopupAsync(Popup popup);
        Task ShowRgPopupAsync(PopupPage popup);
        Task PopRgPopupAsync();
        void RemovePage(Page page);

        bool AllowIncomingSession();

        Page CurrentPage { get; }
    }
}
