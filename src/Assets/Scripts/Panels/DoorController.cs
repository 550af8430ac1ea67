/*
 * Slides a two-panel door from an open fraction pushed into updatePos, moving the long panel twice
 * as far as the short one. GetPos returns the last fraction received.
 */
using UnityEngine;

public class DoorController : MonoBehaviour
{
    public GameObject shortDoor;
    public GameObject longDoor;
    public AudioSource DoorAudio;

    float openPercentage, oldPercentage;
    float vel, oldVel;
    float shortInitPos, longInitPos;

    void Start()
    {
        shortInitPos = shortDoor.transform.localPosition.x;
        longInitPos = longDoor.transform.localPosition.x;
        vel = 0f;
        oldVel = 0f;
    }

    void Update()
    {
    }

    public void updatePos (float OpenPercentage)
    {
        openPercentage = OpenPercentage;
        vel = OpenPercentage - oldPercentage;
        // At fraction 1 the short panel sits 0.65 left of its start along local x, and the long
        // panel sits 1.3 left.
        shortDoor.transform.localPosition = new Vector3(shortInitPos - 0.65f * openPercentage, shortDoor.transform.localPosition.y, shortDoor.transform.localPosition.z);
        longDoor.transform.localPosition = new Vector3(longInitPos - 1.3f * openPercentage, longDoor.transform.localPosition.y, longDoor.transform.localPosition.z);
        // The sound plays only when motion starts from rest at fully closed or fully open, and
        // only on objects whose name contains Inner.
        if (vel!=0 && oldVel==0)
        {
            if (oldPercentage == 0 || oldPercentage == 1)
            {
                if (gameObject.name.Contains("Inner"))
                {
                    DoorAudio.Play();
                }
            }
        }

        // Both previous values update on every call, so repeating the same fraction sets vel to 0
        // and re-arms the start check.
        oldPercentage = OpenPercentage;
        oldVel = vel;
    }

    public float GetPos()
    {
        return openPercentage;
    }
}
