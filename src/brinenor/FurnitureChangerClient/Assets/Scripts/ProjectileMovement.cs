/*
 * Flies the object along a cubic Bezier arc from startPoint to endPoint, then destroys it
 * destroyDelay seconds after it gets within 2 units of endPoint.
 */
using UnityEngine;

public class ProjectileMovement : MonoBehaviour
{
    public Vector3 startPoint;
    public Vector3 endPoint;
    public float height = 5f;
    public float speed = 0.7f;
    public float destroyDelay = 3f;

    float startTime;
    bool isStopped;
    float stopTime;

    void Start()
    {
        startTime = Time.time;
    }

    void Update()
    {
        if (!isStopped)
        {
            float timeSinceStart = Time.time - startTime;

            Vector3 position = CalculateBezierPoint(startPoint, endPoint, height, speed, timeSinceStart);
            transform.position = position;

            // Within 2 units counts as arrived; stopTime starts the destroy countdown.
            if (Vector3.Distance(transform.position, endPoint) < 2f)
            {
                isStopped = true;
                stopTime = Time.time;
            }
        }
        else
        {
            if (Time.time - stopTime >= destroyDelay)
            {
                Destroy(gameObject);
            }
        }
    }

    Vector3 CalculateBezierPoint(Vector3 start, Vector3 end, float height, float speed, float time)
    {
        // With speed 0.7, t reaches 1, landing on endPoint, about 1.43 seconds after Start.
        float t = time * speed;
        float u = 1f - t;

        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        // Both inner control points sit height units above the endpoints, raising the arc.
        return (uuu * start) + (3 * uu * t * (start + Vector3.up * height))
               + (3 * u * tt * (end + Vector3.up * height)) + (ttt * end);
    }
}
