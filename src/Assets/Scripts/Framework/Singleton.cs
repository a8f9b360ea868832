using UnityEngine;

/// <summary>
/// Base of every MonoBehaviour singleton, so that a restart can find them all and Reset them.
/// </summary>
public abstract class Singleton : MonoBehaviour
{
	public abstract void Reset();
}

/// <summary>
/// Instance is the one already in the scene, or else one made from its prefab in Resources (named
/// after the class), or else a new one on its own GameObject; a made one survives scene loads.
/// </summary>
public class Singleton<T> : Singleton where T : Singleton<T>
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<T>();
				if (s_Instance == null)
				{
					GameObject prefab = Resources.Load<GameObject>(typeof(T).Name);
					GameObject go = prefab != null ? Instantiate(prefab) : new GameObject("(singleton) " + typeof(T).Name);
					s_Instance = go.GetComponent<T>();
					if (s_Instance == null)
					{
						s_Instance = go.AddComponent<T>();
					}
					DontDestroyOnLoad(go);
				}
			}
			return s_Instance;
		}
	}

	public override void Reset()
	{
		s_Instance = null;
	}
}

/// <summary>
/// A lazily created plain-object singleton.
/// </summary>
public class SingletonWithoutMonoBehaviour<T> where T : class, new()
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new T();
			}
			return s_Instance;
		}
	}
}
