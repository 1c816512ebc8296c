/*
 * Instance returns the cached object, or else the first one found in the scene, or else a new game
 * object named after the type with the component added.
 */
using UnityEngine;

/// <summary>
/// シングルトン：シーンにあるものを使い、無ければ作る
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _Instance;

    public static T Instance
    {
        get
        {
            // Unity's null check also matches a destroyed object, so a stale instance is looked up
            // again.
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<T>();
                if (_Instance == null)
                {
                    _Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }

            return _Instance;
        }
    }

    /// <summary>
    /// 破棄されたら次のシーンで探し直す
    /// </summary>
    protected void Destroy()
    {
        // Only the cached instance clears the cache, so the next Instance call searches again.
        if (_Instance == this)
        {
            _Instance = null;
        }
    }
}
