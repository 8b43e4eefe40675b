/*
 * Shows a popup where the user picks an authentication option and returns the choice as the
 * popup's result. The constructor gets the view model from the app's service provider, passes on
 * the two option flags, and binds it. Whenever the view model raises SelectionMade, the popup
 * closes with that result.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#nullable enable

namespace RensaNor.App.UI.Views.Popups.SelectAuth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectAuthPopup : Popup<DataModels.SelectAuthenticationResult>
    {
        public SelectAuthPopup(bool includeOrganizationOptions = true, bool includePrivateOptions = true)
        {
            InitializeComponent();

            var theViewModel = Startup.ServiceProvider.GetService<SelectAuthViewModel>();

            theViewModel.IncludeOrganizationOptions = includeOrganizationOptions;
            theViewModel.IncludePrivateOptions = includePrivateOptions;

            this.BindingContext = theViewModel;

            theViewModel.SelectionMade += ViewModel_SelectionMade;

            // Resizing on every size change of the outer grid keeps the popup fitted to the
            // stack's current height.
            theOuterGrid.SizeChanged += TheOuterGrid_SizeChanged;
        }

        private void TheOuterGrid_SizeChanged(object sender, EventArgs e)
        {
            // The height adds a fixed 75 units to the stack's height.
            thePopup.Size = new Size(CalculateWidth(), theOuterStack.Height + 75);
        }

        private double CalculateWidth()
        {
            // Dividing pixels by density gives device-independent units. For example, 1080 px at
            // density 3 gives 360, which is at most 640, so the width is 320.
            double screenWidth = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);

            if (screenWidth <= 640)
            {
                return screenWidth - 40;
            }
            else if(Device.RuntimePlatform == Device.iOS)
            {
                return 0;
            }
            else
            {
                return 500;
            }
        }

        private void ViewModel_SelectionMade(object sender, DataModels.SelectAuthenticationResult e)
        {
            Dismiss(e);
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // A null result tells whoever awaits the popup that nothing was chosen.
            Dismiss(null);
        }
    }
}
