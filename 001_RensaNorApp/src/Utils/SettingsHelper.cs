using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RensaNor.App.Utils
{
    public static class SettingsHelper
    {
        /// <summary>
        /// Guid.Parse throws if the stored text is not a Guid.
        /// </summary>
        public static Guid? GetNullableGuid(string key)
        {
            if (Preferences.ContainsKey(key))
                return Guid.Parse(Preferences.Get(key, string.Empty));

            return null;
        }

        public static void SetNullableGuid(string key, Guid? value)
        {
            // Guid.ToString writes the standard hyphenated form, which Guid.Parse reads back.
            if (value != null)
                Preferences.Set(key, value.ToString());
            else
                Preferences.Remove(key);
        }

        /// <summary>
        /// SecureStorage.GetAsync returns null for an absent key. The empty string here is returned
        /// only after a read failure.
        /// </summary>
        public static async Task<string> GetSecureValue(string key)
        {
            try
            {
                return await SecureStorage.GetAsync(key);
            }
            catch (Exception)
            {
                // On some older iOS devices there can be an issue retrieving data from the secure storage.
                // If there is an error, the key in the secure storage
                // should be cleared and an empty string should be returned.
                SecureStorage.Remove(key);
                return string.Empty;
            }
        }

        /// <summary>
        /// Failures are never rethrown. If the retry also fails, the value is not stored and the
        /// caller is not told.
        /// </summary>
        public static async Task SetSecureValue(string key, string value)
        {
            try
            {
                await SecureStorage.SetAsync(key, value);
            }
            catch (Exception)
            {
                // On some older iOS devices there can be an issue retrieving data from the secure storage.
                // If there is an error, the key in the secure storage should be cleared and set again.
                SecureStorage.Remove(key);
                try
                {
                    await SecureStorage.SetAsync(key, value);
                }
                catch(Exception)
                {
                    // If we got here, we are unable to set the key in the secure storage again,
                    // and we can't use the PreferencesHelper.
                }
            }
        }
    }
}
