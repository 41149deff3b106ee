/*
 * Pauses the game at startup and draws an on-screen slider that sets Unity's global time scale
 * anywhere from 0 to 1.
 */
using UnityEngine;

public class TimeScaleSlider : MonoBehaviour
{
    public TimeScaleSlider()
    {
    }

    private void Awake()
    {
    }

    private void Start()
    {
        // Starts fully paused; nothing time-scaled moves until the slider is dragged above 0.
        Time.timeScale = (float)0.0;
    }

    private void OnGUI()
    {
        Rect position = new Rect((float)50.0, (float)100.0, (float)300.0, (float)80.0);
        // OnGUI runs for every GUI event, so the slider's value is written back to Time.timeScale
        // on each one.
        float timeScale = GUI.HorizontalSlider(position, Time.timeScale, (float)0.0, (float)1.0);
        Time.timeScale = timeScale;
    }
}
