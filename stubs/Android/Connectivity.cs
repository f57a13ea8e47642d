// Stand-in for Plugin.Connectivity: the device's network, on until airplane mode is switched on.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        public bool IsConnected => !Android.Device.Current.Offline;
    }
}
