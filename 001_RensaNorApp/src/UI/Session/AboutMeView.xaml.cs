/*
 * Wraps an expander so its open or closed state is exposed as a bindable IsCollapsed flag, and
 * opens or closes it from taps and swipes. When bound to a SendSessionPageModel, it resizes the
 * expander each time that model reports changed properties.
 */
using System;
using RensaNor.App.UI.Session.Send;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutMeView : Expander
    {
        public bool IsCollapsed { get; set; } = true;
        
        public AboutMeView()
        {
            InitializeComponent();
            theExpander.PropertyChanged += TheExpander_PropertyChanged;
        }

        private void TheExpander_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; Collapsing counts as collapsed, so bindings flip
            // as soon as closing starts.
            if (e.PropertyName == "State")
            {
                IsCollapsed = State == ExpandState.Collapsing || State == ExpandState.Collapsed;
                // IsCollapsed is a plain auto-property, so bindings only see its new value through
                // this explicit notification.
                OnPropertyChanged("IsCollapsed");
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is SendSessionPageModel context)
            {
                context.PropertiesChanged += AboutMeView_PropertiesChanged;
            }
        }

        private void AboutMeView_PropertiesChanged(object sender, EventArgs e)
        {
            // Re-measures the expander so its height follows content changed by the model.
            theExpander.ForceUpdateSize();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            theExpander.IsExpanded = false;
        }

        private void SwipedDown(object sender, SwipedEventArgs e)
        {
            if (theExpander.IsExpanded)
            { 
                theExpander.IsExpanded = false;
            }
        }

        private void SwipedUp(object sender, SwipedEventArgs e)
        {
            if (!theExpander.IsExpanded)
            {
                theExpander.IsExpanded = true;
            }
        }
    }
}
