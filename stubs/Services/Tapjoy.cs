// Stand-in for the offer-wall SDK (TapjoyUnity): only the members the game's scripts call.
// Connecting is local (no network); the offer wall never has content, so the game stays in its
// "waiting" state for the offer-wall button.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public delegate void OnConnectSuccessHandler();

        /// <summary>Raised by Connect once the local connection is made.</summary>
        public static event OnConnectSuccessHandler OnConnectSuccess;

        private static string _userId;

        public static bool IsConnected { get; private set; }

        /// <summary>Connects locally. An empty key does not connect.</summary>
        public static void Connect(string sdkKey)
        {
            if (string.IsNullOrEmpty(sdkKey))
            {
                Console.WriteLine("[Tapjoy stand-in] Connect: no SDK key, not connected");
                return;
            }
            IsConnected = true;
            Console.WriteLine("[Tapjoy stand-in] Connect: connected locally (no offer-wall service)");
            OnConnectSuccessHandler handler = OnConnectSuccess;
            if (handler != null)
            {
                handler();
            }
        }

        public static void SetUserID(string userId)
        {
            _userId = userId;
            Console.WriteLine("[Tapjoy stand-in] SetUserID: " + _userId);
        }
    }

    /// <summary>An offer-wall placement. The stand-in never has content for it.</summary>
    public class TJPlacement
    {
        private readonly string _name;

        private TJPlacement(string name)
        {
            _name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            return new TJPlacement(name);
        }

        /// <summary>Always false: there is no offer-wall content in the stand-in.</summary>
        public bool IsContentReady()
        {
            return false;
        }

        public void RequestContent()
        {
            Console.WriteLine("[Tapjoy stand-in] RequestContent(" + _name + "): no offer-wall content available");
        }

        public void ShowContent()
        {
            Console.WriteLine("[Tapjoy stand-in] ShowContent(" + _name + "): nothing to show");
        }
    }
}
