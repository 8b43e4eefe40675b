/*
 * Shared UI values: a vendor web URL and a 20-unit page margin, also without its top.
 */
using Xamarin.Forms;

namespace RensaNor.App.UI
{
    public static class Constants
    {
        public const string BrarotixWebUrl = "https://vendor-homepage.example";
        public static readonly Thickness DefaultPageMargin = new Thickness(20);
        public static readonly Thickness DefaultPageMarginZeroTop = new Thickness(20, 0, 20, 20);
    }
}
