/*
 * Spins two rollers in step with the cabin's height and drives an alarm made of a lamp material,
 * two spotlights, a sound and a rotating light. Alarm changes are requested through actAlarm or
 * disAlarm, set by enableAlarm, disableAlarm or a mouse click. The next Update applies each
 * request once and then clears it.
 */
using UnityEngine;

public class EngineController : MonoBehaviour {

    public GameObject cabin;
    public GameObject rollOne;
    public GameObject rollTwo;
    public GameObject alarmLight;
    public Light spot1;
    public Light spot2;
    public Material alarmLight_off;
    public Material alarmLight_on;
    public float rollOneRadius;
    public float rollTwoRadius;
    bool alarm = false;
    public bool actAlarm = false;
    public bool disAlarm = false;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Height divided by circumference gives turns, and times 360 gives degrees: with radius
        // 0.5 and y = 3.1416, y/(2π·0.5) = 1, a full 360° turn.
        rollOne.transform.localRotation = Quaternion.Euler(0, 0, cabin.transform.position.y/(2*Mathf.PI*rollOneRadius)*360);
        rollTwo.transform.localRotation = Quaternion.Euler(0, 0, cabin.transform.position.y / (2 * Mathf.PI * rollTwoRadius) * 360);
        
        if (actAlarm) {
            alarmLight.GetComponent<MeshRenderer>().material = alarmLight_on;
            spot1.enabled = true;
            spot2.enabled = true;
            alarmLight.GetComponent<AudioSource>().Play();
            alarm = true;
            actAlarm = false;
        }
        // This check runs after activation, so if both requests are set in one frame the alarm
        // ends off and the Stats flag is cleared too.
        if (disAlarm) {
            alarmLight.GetComponent<MeshRenderer>().material = alarmLight_off;
            spot1.enabled = false;
            spot2.enabled = false;
            alarmLight.GetComponent<AudioSource>().Stop();
            alarm = false;
            disAlarm = false;
            GameObject.Find("Stats").GetComponent<Stats>().alarm = false;
        }
        
        if (alarm) {
            alarmLight.transform.Rotate(Vector3.up, 5, Space.Self);
        }
	}

    void OnMouseDown() {
        disAlarm = true;
    }

    public void enableAlarm() {
        actAlarm = true;
    }
    public void disableAlarm() {
        disAlarm = true;
    }
    
}
