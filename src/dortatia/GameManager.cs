using UnityEngine;
using DarkTonic.PoolBoss;

namespace dortatia
{
    /// <summary>
    /// Singleton base class; the empty Awake here hides any Awake on the base type, so setup that
    /// relies on it will not run.
    /// </summary>
    public class GameManager : Singleton<GameManager>
    {
        // Use this for initialization
        private void Awake()
        {

        }

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
