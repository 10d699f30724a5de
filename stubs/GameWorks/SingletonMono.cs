// Stand-in for the GameWorks library's SingletonMono<T> (not its code): Instance finds the scene's T
// or creates it on a new object named after T.
using UnityEngine;

namespace com.norriria.gameworks
{
    public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance
        {
            get
            {
                T found = Object.FindObjectOfType<T>();
                return found != null ? found : new GameObject(typeof(T).Name).AddComponent<T>();
            }
        }
    }
}
