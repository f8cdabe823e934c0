using UnityEngine;

namespace SimpleFramework.Manager
{
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Closes the game server's connection; this build opens none (no game server is here).
        /// </summary>
        public void Unload()
        {
        }
    }
}
