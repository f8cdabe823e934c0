// Stand-in for Unity's Java bridge and the game's Android activity (the device): the activity answers
// the calls the game makes, and GetRawObject hands the native channel SDK stand-in its way back into
// the game, UnitySendMessage, delivered to the named GameObject on the next frame.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>The version the stand-in device has installed.</summary>
        internal const string VersionName = "1.7.0";
        internal const int VersionCode = 170;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SendMessageFunction([MarshalAs(UnmanagedType.LPUTF8Str)] string gameObject, [MarshalAs(UnmanagedType.LPUTF8Str)] string method, [MarshalAs(UnmanagedType.LPUTF8Str)] string message);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PrintFunction([MarshalAs(UnmanagedType.LPUTF8Str)] string text);

        static readonly SendMessageFunction unitySendMessage = (gameObject, method, message) =>
            Engine.Post(() => GameObject.Find(gameObject)?.SendMessage(method, message));
        static readonly PrintFunction print = Engine.Print;
        static IntPtr rawObject;

        public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

        public T Call<T>(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "showEndGameDialog": Engine.Print("Activity: showEndGameDialog"); return default(T);
                case "getManifestVersionName": return (T)(object)VersionName;
                case "getManifestVersionCode": return (T)(object)VersionCode;
                case "refresh3rdPlatformLoginInfo": return (T)(object)("{\"platform\":" + args[0] + "}");
            }
            throw new MissingMethodException("Activity", methodName);
        }

        /// <summary>The native side's view of the activity: { UnitySendMessage, print }.</summary>
        public IntPtr GetRawObject()
        {
            if (rawObject == IntPtr.Zero)
            {
                IntPtr raw = Marshal.AllocHGlobal(2 * IntPtr.Size);
                Marshal.WriteIntPtr(raw, Marshal.GetFunctionPointerForDelegate(unitySendMessage));
                Marshal.WriteIntPtr(raw, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(print));
                rawObject = raw;
            }
            return rawObject;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }

        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject { return (T)new AndroidJavaObject(); }
    }
}
