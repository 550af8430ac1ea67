/*
 * Moves an elevator cabin toward target heights pushed in through PosUpdate and reports load
 * changes over TCP. PosUpdate records the target and the cabin's current height. FixedUpdate
 * interpolates between them, and when the target passes the top floor it marks the cabin, its
 * ElevatorController and its counterweight as crashed and hands the cabin to physics.
 */
using UnityEngine;

public class CabinMover : MonoBehaviour
{
    float pos;
    float oldPos;
    float lastUpdate;
    float vel;
    float oldVel;
    public int elevatorNumber;
    public int numberOfFloors;
    float oldLoad;
    float load;
    public float Load
    {
        get { return load; }
        // The setter adds to the stored load rather than replacing it, so assigning 70 and then
        // -70 returns load to where it was.
        set { load += value; }
    }

    GameObject[] passengers;
    ElevatorController ec;
    TCPClient tcp;
    public bool crashed=false;
    // Start is called before the first frame update
    void Start()
    {
        tcp = GameObject.Find("TCPClient").GetComponent<TCPClient>();
        ec = gameObject.GetComponent<ElevatorController>();
        vel = 0f;
        oldVel = 0f;

    }

    void FixedUpdate()
    {
        // Floors are 2 units apart, so with 5 floors the top is 8, and any target above 8.1 counts
        // as overshoot.
        if (pos>(numberOfFloors-1)*2 + 0.1f)
        {
            crashed = true;

            ec.crashed = true;
            GameObject.Find("CounterWeight_" + elevatorNumber.ToString()).GetComponent<CounterWeightController>().crashed = true;
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().useGravity = true;
        }
        if (crashed)
        {
            return;
        }
        // The factor reaches 1 about 0.05 s after the last PosUpdate. Lerp clamps beyond that, so
        // the cabin then holds at pos.
        transform.position = new Vector3(transform.position.x, Mathf.Lerp(oldPos, pos, (Time.fixedTime - lastUpdate) * 20f), transform.position.z);

        // An increase is sent as action 300 and a decrease as 301, each with the elevator number
        // and the absolute difference.
        if (load > oldLoad)
        {
            tcp.TCP_Send("<CLIENT><ACTIONTYPE>300</ACTIONTYPE><INFO1>" + elevatorNumber.ToString() + "</INFO1><INFO2>" + (load - oldLoad).ToString() + "</INFO2></CLIENT>\n");
        }
        if (load < oldLoad)
        {
            tcp.TCP_Send("<CLIENT><ACTIONTYPE>301</ACTIONTYPE><INFO1>" + elevatorNumber.ToString() + "</INFO1><INFO2>" + (oldLoad - load).ToString() + "</INFO2></CLIENT>\n");

        }
        oldLoad = load;
    }

    public void PosUpdate(float Pos)
    {
        // The velocity compares the new target with oldPos, which still holds the cabin height
        // taken at the previous call.
        vel = Pos - oldPos;
        oldPos = transform.position.y;
        lastUpdate = Time.time;
        pos = Pos;
        // When motion stops after moving, the clip for the nearest floor plays; a height of 4
        // selects clip 2.
        if (vel==0 && oldVel!=0)
        {
            ec.cabinAudio.clip = ec.cabinAudioClips[Mathf.RoundToInt(transform.position.y / 2f)];
            ec.cabinAudio.Play();
        }

        oldVel = vel;
    }

}
