/*
 * Scrolls a cloud to the right at a random speed. Once its local x passes maxPosition, it wraps
 * back to minPosition with a fresh speed. Small clouds also get a random height of 40 to 260, and
 * large ones a fixed 53.
 */
using UnityEngine;

public class CloudAnimation : MonoBehaviour
{
    public float speed;
    public float maxPosition = 2500;
    public float minPosition = -2500;

    public bool isSmall = true;

    void Start()
    {
        // Speeds are in units per second: 10 to 20 for small clouds and 5 to 10 for large ones,
        // with the same ranges reused on every wrap.
        if (isSmall)
        {
            speed = Random.Range(10f, 20f);
        }
        else
        {
            speed = Random.Range(5f, 10f);
        }
    }

    void Update()
    {
        transform.Translate(speed * Time.deltaTime, 0, 0);

        if (transform.localPosition.x > maxPosition)
            ResetPosition();
    }

    public void ResetPosition()
    {
        transform.SetLocalX(minPosition);
        if (isSmall)
            transform.SetLocalY(Random.Range(40f, 260f));
        else
            transform.SetLocalY(53);

        // 스피드 생성
        if (isSmall)
        {
            speed = Random.Range(10f, 20f);
        }
        else
        {
            speed = Random.Range(5f, 10f);
        }
    }
}
