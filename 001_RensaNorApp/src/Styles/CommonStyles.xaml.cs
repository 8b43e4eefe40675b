/*
 * Backs a XAML resource dictionary compiled at build time; constructing it loads its
 * markup-defined entries.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonStyles : ResourceDictionary
    {
        public CommonStyles()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
