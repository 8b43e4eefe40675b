using Xamarin.Forms;

namespace RensaNor.App.UI
{
    public static class Constants
    {
        public const string BrarotixWebUrl = "https://www.brarotix.se";
        public static readonly Thickness DefaultPageMargin = new Thickness(20);
        public static readonly Thickness DefaultPageMarginZeroTop = new Thickness(20, 0, 20, 20);
    }
}
