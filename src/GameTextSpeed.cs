/*
 * Keeps a table of seconds per character on an object that survives scene loads; GetSpeed clamps
 * the level into the table, so -1 gives 0.05 and 7 gives 0.01.
 */
using UnityEngine;

public class GameTextSpeed : MonoBehaviour
{
    public static GameTextSpeed Instance;

    [Tooltip("Seconds per character, by text-speed setting.")]
    public float[] Speeds = { 0.05f, 0.03f, 0.01f };

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public float GetSpeed(int level)
    {
        return Speeds[Mathf.Clamp(level, 0, Speeds.Length - 1)];
    }
}
