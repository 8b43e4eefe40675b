/*
 * Code-behind for a Xamarin.Forms resource dictionary whose XAML markup is compiled at build time.
 */
namespace RensaNor.App.Styles {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DarkTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public DarkTheme() {
            // Loads the resources declared in the paired XAML into this dictionary.
            this.InitializeComponent();
        }
    }
}
