using UnityEngine;

/// <summary>
/// Keeps this GameObject and its children alive across scene loads.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour {

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
