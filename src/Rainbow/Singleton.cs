using UnityEngine;

namespace Rainbow
{
    /// <summary>
    /// Keeps one instance of T for the whole run: it is made on first use, on its own object that
    /// survives scene loads. The object is activated only after the instance is stored, so an Awake
    /// that reads Instance gets itself.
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
                    DontDestroyOnLoad(singleton);
                    singleton.SetActive(true);
                }
                return mInstance;
            }
        }
    }
}
