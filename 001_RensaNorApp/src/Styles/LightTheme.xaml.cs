/*
 * A Xamarin.Forms resource dictionary whose XAML-declared resources are compiled and loaded on
 * construction.
 */
namespace RensaNor.App.Styles {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LightTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public LightTheme() {
            // Without this call the dictionary holds none of its XAML-declared resources.
            this.InitializeComponent();
        }
    }

}
