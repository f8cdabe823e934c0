using System;
using UnityEngine;

namespace SimpleFramework.Manager
{
    public class ResourceManager : MonoBehaviour
    {
        /// <summary>
        /// The resources are plain files under Util.DataPath, usable once they are there; then func runs.
        /// </summary>
        public void initialize(Action func)
        {
            if (func != null) func();
        }
    }
}
