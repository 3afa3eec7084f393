// Stand-in for XNA 3.1's gamer services (Microsoft.Xna.Framework.GamerServices), which MonoGame
// lacks: the sign-in, Guide and marketplace service of the console. Nobody is signed in, the game
// is unpaid (trial mode), the storage selector picks the one storage device at once, and a
// message box is written to standard output and closes with its focus button.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public enum MessageBoxIcon
    {
        Alert
    }

    public static class Guide
    {
        static readonly StorageDevice device = new StorageDevice();

        /// <summary>
        /// Every dialog of this stand-in closes as soon as it opens, so the Guide is never showing.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// True, as for a game that has not been bought. Nothing in the game turns it off; only a
        /// test sets it.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Complete(device, callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Complete(device, callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        /// <summary>
        /// There is no marketplace here, so nothing can be bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: not available");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(text);
            return Complete(focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Value;
        }

        static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(value, state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        class GuideResult : IAsyncResult
        {
            public readonly object Value;

            public GuideResult(object value, object state)
            {
                Value = value;
                AsyncState = state;
            }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }

    public class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    /// <summary>
    /// Nobody signs in here, so every index gives null.
    /// </summary>
    public class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }

    public class SignedInGamer
    {
        public string Gamertag { get; private set; }

        public bool IsSignedInToLive { get; private set; }

        public GamerPrivileges Privileges { get; private set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; private set; }
    }
}
