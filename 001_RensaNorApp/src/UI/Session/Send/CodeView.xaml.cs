/*
 * Code-behind for a XAML view, compiled at build time rather than parsed at runtime.
 */
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Session.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeView
    {
        public CodeView()
        {
		InitializeComponent();
        }
    }
}
