// Stand-in for Mono.Android (not served here): Android.OS.Bundle, the saved state handed to OnCreate (nothing is ever saved here).
namespace Android.OS
{
    public sealed class Bundle
    {
    }
}
