/*
 * Each frame sets the object's world rotation to the fixed Euler angles in orientation.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    public Vector3 orientation;
    void Start()
    {

    }

    void Update()
    {
        gameObject.transform.rotation = Quaternion.Euler(orientation);
    }
}
