/*
 * Each frame, unless crashed, places the counterweight opposite the cabin in the shaft and
 * stretches its cables to match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CounterWeightController : MonoBehaviour
{

    public List<GameObject> cables;

    public GameObject cabin;
    public int numberOfFloors;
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
        // The height mirrors the cabin about the shaft top. With 5 floors the top is 8, so a cabin
        // at 2 puts the weight at 6.
        transform.position = new Vector3(transform.position.x, (numberOfFloors-1) * 2  - cabin.transform.position.y, transform.position.z);
        foreach (GameObject cableRest in cables)
        {
            // The local y is half the gap to the top and the z scale equals the gap; for a weight
            // at 6 that gives 1 and 2.
            cableRest.transform.localPosition = new Vector3(cableRest.transform.localPosition.x, ((numberOfFloors-1)*2 - transform.position.y) / 2f, cableRest.transform.localPosition.z);
            cableRest.transform.localScale = new Vector3(0.02f, 0.02f, (numberOfFloors - 1) * 2 - transform.position.y);
        }

    }
}
