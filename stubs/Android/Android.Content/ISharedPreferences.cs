// Stand-in for Mono.Android (not served here): ISharedPreferences and ISharedPreferencesEditor (string values).
namespace Android.Content
{
    /// <summary>
    /// Only string access; Android's interface has more members.
    /// </summary>
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }
}
