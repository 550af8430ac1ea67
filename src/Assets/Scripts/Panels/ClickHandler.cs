/*
 * Turns mouse clicks on a panel part into clickedOn coroutines on the panel's outer or inner
 * controller, keyed by ID. A press counts only if no menu is open and the release comes within
 * maxDelay seconds. clicked() starts the same coroutines directly and adds the fire and service
 * door actions.
 */
using UnityEngine;

public class ClickHandler : MonoBehaviour
{
    public GameObject panel;
    public GameObject leverHinge;
    public string ID;

    OuterPanelController opc;
    InnerPanelController ipc;

	float downTime;
    bool down;
    float maxDelay;
    MouseController mc;
    TCPClient tcpClient;
    // Start is called before the first frame update
    void Start()
    {
		tcpClient = GameObject.Find("TCPClient").GetComponent<TCPClient>();
		down = false;
        maxDelay = 0.4f;
        // Without a panel both controllers stay null, and clicks start no coroutine.
        if(panel!=null)
        {
            opc = panel.GetComponent<OuterPanelController>();
            ipc = panel.GetComponent<InnerPanelController>();
        }
        mc = Camera.main.GetComponent<MouseController>();
    }

    private void OnMouseDown()
    {
        if(!mc.menu)
        {
            down = true;
            downTime = Time.time;
        }
    }

    private void OnMouseUp()
    {
        if (down)
        {
            down = false;
            // The menu is checked again on release, so a menu opened mid-press cancels the click.
            // A press held 0.5 s exceeds 0.4 s and is ignored.
            if (!mc.menu && Time.time - downTime < maxDelay)
            {
                if (opc != null) { opc.StartCoroutine("clickedOn", ID); }
                if (ipc != null) { ipc.StartCoroutine("clickedOn", ID); }
            }
        }
    }

    public void clicked()
    {

		if (opc != null) { opc.StartCoroutine("clickedOn", ID); }
		if (ipc != null) { ipc.StartCoroutine("clickedOn", ID); }
		// FIRE sends action 911 with the outer panel's elevator and floor, then sets the lever
		// hinge's LeverController as activated.
		if (ID=="FIRE" && opc!=null)
        {
			tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>911</ACTIONTYPE><INFO1>" + opc.elevator + "</INFO1><INFO2>" + opc.floor + "</INFO2></CLIENT>\n");
			leverHinge.GetComponent<LeverController>().activated = true;
        }
        if (ID == "SERVICE_DOOR")
        {
            gameObject.GetComponent<ServiceDoorController>().StartCoroutine("clickedOn");
        }
    }
}
