using UnityEngine;

/// <summary>
/// Copies of a vector with one component replaced.
/// </summary>
public static class VectorExtensions
{
    public static Vector2 SetX(this Vector2 vector, float x)
    {
        return new Vector2(x, vector.y);
    }

    public static Vector3 SetX(this Vector3 vector, float x)
    {
        return new Vector3(x, vector.y, vector.z);
    }
}
