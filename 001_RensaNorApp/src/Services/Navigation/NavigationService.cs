/*
 * A singleton wraps one Xamarin.Forms INavigation, so every page and popup in the app uses the
 * same stack. Init must run exactly once before any other member: until then _navigation is null,
 * and a second call throws. Page pushes and pop-to-root run without animation. Xamarin Community
 * Toolkit popups and Rg.Plugins PopupPage instances each have their own show and pop calls.
 * AllowIncomingSession looks at the top page to decide whether an incoming session may interrupt.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using RensaNor.App.UI.Session.Create;
using RensaNor.App.UI.Session.Send;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;

namespace RensaNor.App.Services.Navigation
{
    [Handyman.DependencyInjection.ServiceAttribute(typeof(INavigationService), ServiceLifetime.Singleton)]
    public class NavigationService : INavigationService
    {
        private INavigation _navigation;

        public void Init(INavigation navigation)
        {
            if (_navigation != null)
            {
                throw new System.Exception("Init of NavigationService can only be done once");
            }

            _navigation = navigation;
        }

        public async Task PopToReadyToUse()
        {
            await _navigation.PopToRootAsync(false);
        }

        public async Task PushAsync(Page page)
        {
            await _navigation.PushAsync(page, false);
        }

        public async Task PopAsync(bool animate = false)
        {
            await _navigation.PopAsync(animate);
        }

        public async Task<T> ShowPopupAsync<T>(Popup<T> popup)
        {
            return await _navigation.ShowPopupAsync(popup);
        }

        public async Task ShowPopupAsync(Popup popup)
        {
            await _navigation.ShowPopupAsync(popup);
        }

        public async Task ShowRgPopupAsync(PopupPage popup)
        {
            await _navigation.PushPopupAsync(popup);
        }

        public async Task PopRgPopupAsync()
        {
            await _navigation.PopPopupAsync();
        }

        /// <summary>
        /// The top of the stack is its last element. Last throws InvalidOperationException when the
        /// stack is empty.
        /// </summary>
        public Page CurrentPage { get { return _navigation.NavigationStack.Last(); } }

        public void RemovePage(Page page)
        {
            _navigation.RemovePage(page);
        }

        /// <summary>
        /// Only two cases block an incoming session: the top page is CreateSessionPage, or it is a
        /// SendSessionPage whose session was not opened from history. If no ISessionContext is
        /// resolved, the null-conditional yields null, which is not true, so a SendSessionPage also
        /// blocks in that case.
        /// </summary>
        public bool AllowIncomingSession()
        {
            bool allow;
            if (CurrentPage is CreateSessionPage)
            {
                //we are about to start a session ourself, don't respond to other sessions
                allow = false;
            }
            else if (CurrentPage is SendSessionPage && Startup.ServiceProvider.GetService<Services.Session.ISessionContext>()?.IsOpenedFromHistory != true)
            {
                //the user have a session open, don't open another one
                allow = false;
            }
            else
            {
                allow = true;
            }

            return allow;
        }
    }
}
