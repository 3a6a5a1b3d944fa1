using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    /// <summary>
    /// Marks this component so it survives scene loads, from Awake onward.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad( this );
    }
}
