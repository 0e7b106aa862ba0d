/*
 * String key–value store supplied by the platform; MainActivity assigns an implementation to
 * App.UserPreferences.
 */
namespace Q6AndroidXamarinClient.Common
{
    public interface IUserPreferences
    {
        void SetValueForKeyString(string key, string value);

        string GetValueForKeyString(string key);

        void DeleteValueForKeyString(string key);
    }
}
