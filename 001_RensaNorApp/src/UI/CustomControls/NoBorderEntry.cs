/*
 * Entry subclass with no added members; only its type differs from Entry.
 */
using Xamarin.Forms;

namespace RensaNor.App.UI.CustomControls
{
    public class NoBorderEntry : Entry
    {
    }
}
