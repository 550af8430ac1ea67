/*
 * Alternates this object's renderer material between a lit and a dim material on a timed loop,
 * started by Start or activate and ended when deactivate clears the shared flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Blink : MonoBehaviour
{
    public Material litMat;
    public Material dimMat;
    public float onTime;
    public float offTime;
    public bool autostart;
    bool activ;

    void Start()
    {
        if (autostart)
        {
            activ = true;
            StartCoroutine("blink");
        }
    }



    public void activate()
    {
        activ = true;
        // Stopping first keeps repeated activate calls from running two blink loops at once.
        StopCoroutine("blink");
        StartCoroutine("blink");
    }

    public void deactivate()
    {
        activ = false;
    }

    IEnumerator blink()
    {
        // The flag is checked once per cycle, so after deactivate the loop finishes its current
        // cycle and stops on dimMat.
        while (activ)
        {
            GetComponent<Renderer>().material = litMat;
            yield return new WaitForSeconds(onTime);
            GetComponent<Renderer>().material = dimMat;
            yield return new WaitForSeconds(offTime);
        }
    }
}
