/*
 * Swings the object from startAngle to endAngle over animationTime seconds once activated is set.
 */
using UnityEngine;

public class LeverController : MonoBehaviour {

    public Quaternion startAngle;
    public Quaternion endAngle;
    public bool activated;
    public float animationTime;
    private float activationTime;

    void Start () {
        activationTime = 0;
    }

    void Update () {
		if (activated) {
            // Zero means not started. Lerp clamps elapsed values past 1, so the lever holds at
            // endAngle.
            if (activationTime == 0) {
                activationTime = Time.time;
            }
            transform.localRotation = Quaternion.Lerp(startAngle, endAngle, (Time.time - activationTime) * (1 / animationTime));
        }
	}
}
