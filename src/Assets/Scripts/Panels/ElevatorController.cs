/*
 * Holds a cabin's door controllers, audio and cables. Each frame, until crashed, it stretches the
 * cables from the cabin to the shaft top, as CounterWeightController does for the weight. Door
 * fractions arriving through updateDoorPosLeft and updateDoorPosRight go to DoorControllers that
 * Init must look up first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElevatorController : MonoBehaviour
{

    public int numberOfFloors;

    public GameObject doorLeft;
    public GameObject doorRight;
    public AudioSource cabinAudio;
    public List<AudioClip> cabinAudioClips;
    float doorOpenPercentageLeft;
    float doorOpenPercentageRight;
    public List<GameObject> cables;
    DoorController dcLeft;
    DoorController dcRight;
    public bool crashed = false;
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (crashed)
        {
            return;
        }
        foreach (GameObject cableRest in cables)
        {
            // With 5 floors and the cabin at 2, the cable is 6 long with a local y of 3.
            cableRest.transform.localPosition = new Vector3(cableRest.transform.localPosition.x, ((numberOfFloors - 1) * 2 - transform.position.y)/2f, cableRest.transform.localPosition.z);
            cableRest.transform.localScale=new Vector3(0.02f, 0.02f, (numberOfFloors - 1) * 2 - transform.position.y);
        }

    }

    /// <summary>
    /// dcLeft is null until Init runs with doorLeft assigned.
    /// </summary>
    public void updateDoorPosLeft(float OpenPercentage)
    {
        dcLeft.updatePos(OpenPercentage);   
    }

    /// <summary>
    /// dcRight is null until Init runs with doorRight assigned.
    /// </summary>
    public void updateDoorPosRight(float OpenPercentage)
    {
        dcRight.updatePos(OpenPercentage);
    }

    /// <summary>
    /// Start does no setup, so this must run before any door update.
    /// </summary>
    public void Init()
    {
        if (doorLeft!=null)
        {
            dcLeft = doorLeft.GetComponent<DoorController>();
        }
        if (doorRight!=null)
        {
            dcRight = doorRight.GetComponent<DoorController>();
        }
    }
}
