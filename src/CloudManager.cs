/*
 * Spawns cloud prefabs repeatedly at this object's x position with random height and size, and
 * gives each its Cloud component a reference to this manager.
 */
using UnityEngine;

public class CloudManager : MonoBehaviour
{
    public GameObject cloudPrefab;
    public float spawnInterval = 5f;
    public float minY = -3f;
    public float maxY = 3f;
    public float minScale = 0.5f;
    public float maxScale = 1.5f;

    void Start()
    {
        // The first spawn happens immediately, and spawnInterval is read only once here, so later
        // changes do not alter the rate.
        InvokeRepeating("SpawnCloud", 0f, spawnInterval);
    }

    void SpawnCloud()
    {
        float randomY = Random.Range(minY, maxY);
        GameObject cloud = Instantiate(cloudPrefab, new Vector3(transform.position.x, randomY, 0f), Quaternion.identity);
        // Рандомизируем размер облачка
        float randomScale = Random.Range(minScale, maxScale);
        cloud.transform.localScale = new Vector3(randomScale, randomScale, 1f);

        // Задаем облачку ссылку на менеджер облачков
        cloud.GetComponent<Cloud>().manager = this;
    }
}
