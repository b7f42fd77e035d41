using UnityEngine;

public class Cloud : MonoBehaviour
{

    public float speed = 2f;

    public CloudManager manager;

    void Update()
    {
        // Двигаем облачко вправо
        transform.position += new Vector3(speed * Time.deltaTime, 0f, 0f);

        // Уничтожаем облачко, когда оно уже не видно на экране
        if (transform.position.x > 100f)
        {
            Destroy(gameObject);
        }
    }

}
