/*
 * Code-behind for a compiled Xamarin.Forms XAML content view, with no behaviour here beyond
 * loading its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RensaNor.App.UI.Session.Send
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:Avoid uninstantiated internal classes", Justification="Default Xamarin constructor")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiverView : ContentView 
    {
    
        public ReceiverView()
        {
            // Builds the elements declared in the XAML, so named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
