/*
 * Session-wide count of opened gifts; being static, scene reloads keep it.
 */
using UnityEngine;

public static class GiftsReceived
{
    static float count;

    public static float Count
    {
        get { return count;}
        set { count = value; }
    }
}
