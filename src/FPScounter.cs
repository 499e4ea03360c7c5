/*
 * Shows frames rendered since start divided by seconds since start, an average over the whole run
 * truncated to an int.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPScounter : MonoBehaviour
{
    [SerializeField] private Text counter;

    float fps = 0;
    void Update()
    {
        fps = Time.frameCount / Time.time;
        counter.text = ((int)fps).ToString()+"FPS";
    }
}
