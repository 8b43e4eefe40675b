/*
 * Reads an application resource by key and gives default(T) when the key is missing; a value of
 * another type makes the cast throw.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.Utils
{
    public static class ResourceHelper
    {
        public static T GetResource<T>(string key)
        {
            if(Application.Current.Resources.TryGetValue(key, out var resource))
                return (T)resource;

            return default;
        }
    }
}
