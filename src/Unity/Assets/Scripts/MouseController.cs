/*
 * Moves the camera smoothly toward a target point that the user pans with the right mouse button
 * and zooms with the scroll wheel along x. While a target object is set, the point follows that
 * object instead. When the menu is not open, a left click sends a ray into the scene and either
 * takes control of a passenger or triggers a button.
 */
using UnityEngine;

public class MouseController : MonoBehaviour {
    
    public LayerMask layerMask;
    public GameObject target;
    Vector3 targetPos;
    public Camera mainCam;
    public float maxZ;
    public float minZ;
    public float maxY;
    public float minY;
    public float maxX;
    public float minX;
    public bool menu;
    
	// Use this for initialization
	void Start () {
        targetPos = gameObject.transform.position;
        // These replace any zoom limits set in the Inspector.
        maxX = 50;
        minX = 3;
    }
	
	// Update is called once per frame
	void Update () {
        Cursor.lockState = CursorLockMode.Confined;

        if (Input.GetButton("Fire2")) {
            // Moves by 0.1 per frame at full axis input, kept within the inspector limits.
            targetPos.z = Mathf.Clamp(targetPos.z - Input.GetAxis("Horizontal")*.1f, minZ, maxZ);
            targetPos.y = Mathf.Clamp(targetPos.y + Input.GetAxis("Vertical")*.1f, minY, maxY);
        }
        
        // This overrides the pan input, and these values are not clamped.
        if (target != null) {
            targetPos.z = target.transform.position.z;
            targetPos.y = target.transform.position.y + 1.5f;
        }
        
        float scroll = Input.GetAxis("Mouse ScrollWheel") *10;
        // Scrolling forward lowers x, zooming in within 3..50.
        targetPos = new Vector3(targetPos.x - scroll, targetPos.y, targetPos.z);
        targetPos.x = Mathf.Clamp(targetPos.x, minX, maxX);
        // A factor of deltaTime*5 closes about a twelfth of the gap per frame at 60 fps, which
        // eases the camera in.
        gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, targetPos, Time.deltaTime*5);
        RaycastHit hit;
        if (!menu && Input.GetMouseButtonDown(0) && Physics.Raycast(mainCam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, layerMask)) {
            // These are separate checks, so a hit that matches both runs both handlers.
            if (hit.collider.name.Contains("Avatar")) {
                hit.collider.transform.parent.GetComponent<PassengerController>().Control(true);
            }
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Button")) {
                hit.collider.GetComponent<ClickHandler>().clicked();
            }
        }
	}

    
    
}
