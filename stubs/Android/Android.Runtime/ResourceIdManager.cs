// Stand-in for Mono.Android (not served here): Android.Runtime.ResourceIdManager, which Resource.designer.cs calls.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // On a device this copies the final resource ids into the app's Resource class; here the ids
        // written in Resource.designer.cs are already the ones used, so there is nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}
