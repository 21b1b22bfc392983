using UnityEngine;

namespace dortatia
{
    /// <summary>
    /// Keeps one instance of T across scene loads. An instance placed in a scene registers itself in
    /// Awake, so its Inspector-wired fields are the ones kept; a later copy from another scene
    /// destroys itself. Without one in the scene, the instance is made on first use.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject singleton = new GameObject("(singleton) " + typeof(T).Name);
                    singleton.SetActive(false);
                    mInstance = singleton.AddComponent<T>();
                    singleton.SetActive(true);
                }
                return mInstance;
            }
        }

        protected void Awake()
        {
            if (mInstance == null || mInstance == this)
            {
                mInstance = this as T;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
