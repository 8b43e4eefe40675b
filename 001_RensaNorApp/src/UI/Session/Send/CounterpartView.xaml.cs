/*
 * Code-behind for a Xamarin.Forms view whose content comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Session.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CounterpartView : ContentView
    {
        public CounterpartView()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
