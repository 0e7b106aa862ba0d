// The start: does only Android's part. It launches the activity marked MainLauncher = true (SplashActivity)
// through the Android stand-in, so the real chain runs (SplashActivity -> MainActivity -> App -> LoginPage),
// and keeps running until its standard input closes.
//
//   dotnet run --project example [-- [--api <url>] [--photo <image file>]]
//
// --api (or Q6_API_URL): the Q6 web API the app talks to (default http://localhost:5080/).
// --photo (or Q6_PHOTO): the image file the camera takes / the gallery returns (none: the person cancels).
// Q6_ANDROID_DATA: the app's data folder (shared preferences, e.g. the stored passcode).
using System;
using Plugin.Media;
using Q6AndroidXamarinClient.Common;
using Q6AndroidXamarinClient.Droid;

string apiUrl = Environment.GetEnvironmentVariable("Q6_API_URL");
string photo = Environment.GetEnvironmentVariable("Q6_PHOTO");
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--api" && i + 1 < args.Length)
        apiUrl = args[++i];
    else if (args[i] == "--photo" && i + 1 < args.Length)
        photo = args[++i];
    else
    {
        Console.Error.WriteLine("usage: [--api <url>] [--photo <image file>]");
        return 2;
    }
}

if (!string.IsNullOrEmpty(apiUrl))
    UserInfo.APIurl = apiUrl.EndsWith("/") ? apiUrl : apiUrl + "/";
if (!string.IsNullOrEmpty(photo))
    CrossMedia.PhotoFile = photo;

Android.App.Launcher.Start(typeof(SplashActivity).Assembly);

while (Console.ReadLine() != null)
{
}
return 0;
