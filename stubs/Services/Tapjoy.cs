// Stand-in for the offer-wall SDK (TapjoyUnity): only the members the game's scripts call.
// Connecting is local (no network); a placement has content once requested, and showing it shows
// a blank offer wall (a log line) that uses the content up.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public delegate void OnConnectSuccessHandler();

        /// <summary>Raised by Connect once the local connection is made.</summary>
        public static event OnConnectSuccessHandler OnConnectSuccess;

        public static bool IsConnected { get; private set; }

        /// <summary>Connects locally.</summary>
        public static void Connect(string sdkKey)
        {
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
            Console.WriteLine("[Tapjoy stand-in] SetUserID: " + userId);
        }
    }

    /// <summary>An offer-wall placement.</summary>
    public class TJPlacement
    {
        private readonly string _name;
        private bool _isContentReady;

        private TJPlacement(string name)
        {
            _name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            return new TJPlacement(name);
        }

        /// <summary>True from RequestContent until ShowContent.</summary>
        public bool IsContentReady()
        {
            return _isContentReady;
        }

        public void RequestContent()
        {
            _isContentReady = true;
            Console.WriteLine("[Tapjoy stand-in] RequestContent(" + _name + "): content ready");
        }

        /// <summary>Shows the blank offer wall and uses the content up.</summary>
        public void ShowContent()
        {
            _isContentReady = false;
            Console.WriteLine("[Tapjoy stand-in] ShowContent(" + _name + "): a blank offer wall");
        }
    }
}
