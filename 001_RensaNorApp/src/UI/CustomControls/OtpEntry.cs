/*
 * Adds nothing to Entry, so it acts as an Entry with a separate type.
 */
using Xamarin.Forms;

namespace RensaNor.App.UI.CustomControls
{
    public class OtpEntry : Entry
    {
    }
}
