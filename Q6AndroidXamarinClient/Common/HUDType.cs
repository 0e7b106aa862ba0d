/*
 * Four styles a HUD message can take: plain, success, error or warning.
 */
namespace Q6AndroidXamarinClient.Common
{
    public enum HUDType
    {
        Default,
        Success,
        Error,
        Warning
    }
}
