// Stand-in for the Oculus Integration's camera rig: an empty MonoBehaviour, since the scripts only look it up.
using UnityEngine;

public class OVRCameraRig : MonoBehaviour {
}
