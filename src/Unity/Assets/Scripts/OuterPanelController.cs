/*
 * Drives one floor's outside call panel for an elevator. It lights the UP and DOWN call buttons
 * and the direction arrows from public flags that other code sets, shows the elevator's floor, and
 * sends call messages when a button is clicked. Start caches the shared TCPClient and the
 * indicator renderers, and Update repaints everything each frame from the flags. Panels built
 * without an up or down button skip that button through hasUpIndicator and hasDownIndicator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OuterPanelController : MonoBehaviour {

    public int elevator;
    public int elevatorPosition;
    public int floor;
    public Material dimMaterialAscDescIndicator;
    public Material brightMaterialAscDescIndicator;
    public Material dimMaterial;
    public Material brightMaterial;
    public GameObject indicatorUP;
    public GameObject indicatorDOWN;
    public GameObject indicatorAscDescUP;
    public GameObject indicatorAscDescDOWN;
    public GameObject floorIndicator;
    public bool litUP;
    public bool litDOWN;
    public bool litAscDescIndUP;
    public bool litAscDescIndDOWN;
    public bool hasUpIndicator = true;
    public bool hasDownIndicator = true;
    public AudioSource opAudio;
    public AudioClip klickKlack;
    private Renderer upRenderer;
    private Renderer downRenderer;
    private Renderer upAscDescRenderer;
    private Renderer downAscDescRenderer;
    private Material[] upMats;
    private Material[] downMats;
    private TCPClient tcpClient;

    private void Start() {
        tcpClient = GameObject.Find("TCPClient").GetComponent<TCPClient>();
        litUP = false;
        litDOWN = false;
        litAscDescIndUP = false;
        litAscDescIndDOWN = false;
        // All four indicator objects are read even when a has-flag is false, so each of them must
        // still be assigned.
        upRenderer = indicatorUP.GetComponentInChildren<MeshRenderer>();
        downRenderer = indicatorDOWN.GetComponentInChildren<MeshRenderer>();
        upAscDescRenderer = indicatorAscDescUP.GetComponentInChildren<MeshRenderer>();
        downAscDescRenderer = indicatorAscDescDOWN.GetComponentInChildren<MeshRenderer>();
        if (hasUpIndicator) {
            upMats = upRenderer.materials;
        }
        if (hasDownIndicator) {
            downMats = downRenderer.materials;
        }
    }

    void Update () {
        if(hasUpIndicator) {
            if (litUP) {
                // Only material slot 1 is switched, so the button mesh needs at least two
                // materials. The array is assigned back so the renderer picks up the change.
                upMats[1] = brightMaterial;
            } else {
                upMats[1] = dimMaterial;
            }
            upRenderer.materials = upMats;
        }

        // The direction arrows are updated whatever the has-flags say.
        if (litAscDescIndUP) {
            upAscDescRenderer.material = brightMaterialAscDescIndicator;
        } else {
            upAscDescRenderer.material = dimMaterialAscDescIndicator;
        }

        if(hasDownIndicator) {
            if (litDOWN) {
                downMats[1] = brightMaterial;
            } else {
                downMats[1] = dimMaterial;
            }
            downRenderer.materials = downMats;
        }
        

        if (litAscDescIndDOWN) {
            downAscDescRenderer.material = brightMaterialAscDescIndicator;
        } else {
            downAscDescRenderer.material = dimMaterialAscDescIndicator;
        }

        // Floor 0 shows "EG", matching the inside panel.
        if (elevatorPosition == 0) {
            floorIndicator.GetComponentInChildren<Text>().text = "EG";
        } else {
            floorIndicator.GetComponentInChildren<Text>().text = elevatorPosition.ToString();
        }
	}

    public IEnumerator clickedOn(string buttonID) {
        yield return new WaitForSeconds(.1f);
        // UP sends code 100 and DOWN sends code 101, each with the elevator and this floor. Any
        // other ID sends nothing but still plays the click sound.
        if (buttonID == "UP") { 
            tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>100</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>" + floor + "</INFO2></CLIENT>\n");
        }
        if (buttonID == "DOWN") {
            tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>101</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>" + floor + "</INFO2></CLIENT>\n");
        }
        opAudio.clip = klickKlack;
        opAudio.Play();
    }
}
