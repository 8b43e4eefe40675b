/*
 * Backs a resource dictionary whose entries are declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateResource : ResourceDictionary
    {
        public TemplateResource()
        {
            // Loads the XAML-declared resources; without this call the dictionary stays empty.
            InitializeComponent();
        }

    }
}
