/*
 * Animates a door open and shut in an endless loop. pos rises or falls by elapsed seconds between
 * 0 and 1, and at each end the door waits a random 0 to 1 seconds before reversing. The panel
 * offsets use the same 0.65 and 1.3 scale as DoorController.
 */
using UnityEngine;

public class DoorMover : MonoBehaviour
{
    public GameObject goLong;
    public GameObject goShort;

    Vector3 shortInitPos;
    Vector3 longInitPos;

    float pauseTime;
    float pos;
    bool opening;
    bool pausing;
    float pauseStartTime;
    // Start is called before the first frame update
    void Start()
    {
        pos = 0f;
        opening = true;
        shortInitPos = goShort.transform.localPosition;
        longInitPos = goLong.transform.localPosition;
        pauseStartTime = Time.time;
        pauseTime = Random.value;
    }

    // Update is called once per frame
    void Update()
    {
        if (!pausing)
        {
            if (opening)
                pos += Time.deltaTime;
            else
                pos -= Time.deltaTime;
        }

        // pos can pass 1 or 0 by one frame's delta; it is not clamped, so the next leg starts from
        // that value.
        if (opening && pos >=1f && !pausing)
        {
            pausing = true;
            pauseStartTime = Time.time;
        }
        if (!opening && pos <=0f && !pausing)   
        {
            pausing = true;
            pauseStartTime = Time.time;
        }

        // Once pausing is set the panels are not moved, so the frame that crosses an end never
        // displays the overshoot.
        if (!pausing)
        {
            goShort.transform.localPosition = shortInitPos - Vector3.right*0.65f* pos;
            goLong.transform.localPosition = longInitPos - Vector3.right * 1.3f * pos;
        }
        else
        {
            // After the pause a new random length is drawn and the direction flips; pos starts
            // changing on the next frame.
            if (Time.time - pauseStartTime >= pauseTime)
            {
                pauseTime = Random.value;
                pausing = false;
                opening = !opening;
            }
        }
    }
}
