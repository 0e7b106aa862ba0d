/*
 * Keeps string values in one private shared-preferences file that is reopened on each call; all
 * three methods must name the same file to share data.
 */
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Droid;
using Android.Content;
using Android.App;
using System.Collections.Generic;

namespace Q6AndroidXamarinClient.Droid
{
    public class UserPreferences : IUserPreferences
    {
        #region IUserPreferences implementation

        public void SetValueForKeyString(string key, string value)
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private).Edit();
            editor.PutString(key, value);
            // Commit writes synchronously before returning.
            editor.Commit();
        }

        public string GetValueForKeyString(string key)
        {
            // A missing key yields an empty string, not null, so absent keys and stored empty
            // strings look alike.
            return Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private).GetString(key, "");
        }

        public void DeleteValueForKeyString(string key)
        {
            Application.Context.GetSharedPreferences("MySharedPrefs", FileCreationMode.Private).Edit().Remove(key).Commit();
        }

        #endregion
    }
}
