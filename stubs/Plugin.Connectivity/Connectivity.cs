// Stand-in for the Xam.Plugin.Connectivity package (not served): the phone's network state.
// The host reaches the bank server stand-in on loopback, so the device is always connected.
namespace Plugin.Connectivity
{
    public class Connectivity
    {
        public bool IsConnected { get; set; } = true;
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}
