namespace TapjoyUnity.Internal
{
    using UnityEngine;
    
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        void Awake()
        {
#if UNITY_ANDROID
            ApiBindingAndroid.Install();
#endif
        }
    }
}
