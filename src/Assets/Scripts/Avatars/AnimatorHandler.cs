/*
 * Holds a PassengerController reference; its Start and OnAnimatorIK callbacks are empty.
 */
using UnityEngine;

public class AnimatorHandler : MonoBehaviour
{
    public PassengerController pc;

    void Start()
    {
    }


    void OnAnimatorIK()
    {
    }

}
