/*
 * After Activate, casts a 2-unit ray along the object's local right axis every 0.1 s. It reports
 * to the server when the beam becomes blocked or clear again, tagging each message with elevator
 * and side.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightBarrierController : MonoBehaviour {

    public int side;
    public int elevator;
    private Ray ray;
    private RaycastHit hit;
    private TCPClient tcpClient;
    bool blocked;

	// Use this for initialization
	void Start () {
        tcpClient = GameObject.Find("TCPClient").GetComponent<TCPClient>();
        ray = new Ray(transform.position, transform.right);
    }

    public void Activate() {
        StartCoroutine("Run");
    }

    IEnumerator Run() {
        while (true) {
            // Rebuilt on each pass so the ray follows the object if it moves.
            ray = new Ray(transform.position, transform.right);
            if (Physics.Raycast(ray, out hit, 2)) {
                // blocked makes each change send once: 400 when something other than the target is
                // first hit, 401 when the target is seen again. A miss changes nothing.
                if (hit.collider.name != "lightBarrierTarget" && !blocked) {
                    tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>400</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>" + side + "</INFO2></CLIENT>\n");
                    blocked = true;
                }
                if (hit.collider.name == "lightBarrierTarget" && blocked) {
                    tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>401</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>" + side + "</INFO2></CLIENT>\n");
                    blocked = false;
                }
            }
            yield return new WaitForSeconds(.1f);
        }
    }
}
