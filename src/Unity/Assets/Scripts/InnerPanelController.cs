/*
 * Builds and refreshes the inside control panel of one elevator and turns its button presses into
 * network messages. Setup must run first. It creates a floor button for each floor that has an
 * outer panel, fills floorButtons and lit in floor order, and caches the direction indicator
 * renderers. Each Update then repaints every button, the indicators and the floor display from the
 * public lit flags and elevatorPosition, which other code sets. Clicks reach clickedOn, which
 * sends a coded message through the shared TCPClient and plays a beep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InnerPanelController : MonoBehaviour {

    public GameObject FloorButton;
    public GameObject openButton;
    public GameObject closeButton;
    public GameObject highPrioButton;
    public GameObject overloadIndicator;
    public GameObject floorIndicator;
    public GameObject indicatorAscDescUP;
    public GameObject indicatorAscDescDOWN;
    public AudioSource ipAudio;
    public AudioClip beepbeep;    
    public int elevator;
    public int numberOfElevators;
    public int floors;
    public int elevatorPosition;
    public Color dimColor;
    public Color brightColor;
    public Color dimColorOL;
    public Color brightColorOL;
    public Material dimMaterialAscDescIndicator;
    public Material brightMaterialAscDescIndicator;
    /// <summary>
    /// Indexed by floor number; floors without an outer panel hold null so the indices stay aligned
    /// with lit.
    /// </summary>
    public List<GameObject> floorButtons;
    public List<bool> lit;
    public bool litOpen = false;
    public bool litClose = false;
    public bool litHighPrio = false;
    public bool litOverload = false;
    public bool litAscDescIndUP = false;
    public bool litAscDescIndDOWN = false;
    private Renderer upAscDescRenderer;
    private Renderer downAscDescRenderer;
    private TCPClient tcpClient;

    /// <summary>
    /// outerPanels needs at least floors entries; a null entry means that floor gets no button.
    /// </summary>
    public void Setup(List<GameObject> outerPanels) {
        tcpClient = GameObject.Find("TCPClient").GetComponent<TCPClient>();
        floorButtons = new List<GameObject>();
        lit = new List<bool>();
        // upshift counts rows and shifter cycles 1..4 as the column, giving four buttons per row:
        // floors 0-3 land in row 1, columns 1-4, and floor 4 starts row 2 at column 1.
        int upshift = 0;
        int shifter = 0;
        for (int floor = 0; floor < floors; ++floor) {
            if (shifter % 4 == 0) {
                upshift += 1;
            }
            shifter += 1;
            if (shifter > 4) {
                shifter = 1;
            }
            if (outerPanels[floor] != null) {
                // Each row rises 0.1 from a base of 0.325. The elevator term centres the panels
                // around zero: with three elevators, elevators 0, 1 and 2 sit at z = -10, 0 and 10
                // before the column offset is added.
                GameObject FBT = Instantiate(FloorButton, new Vector3(0, (upshift - 1) * 0.1f + 0.325f, elevator * 10 - (numberOfElevators - 1) * 5 + (shifter - 1) * 0.1f), Quaternion.identity); 
                FBT.transform.parent = gameObject.transform;
                FBT.name = floor.ToString();
                floorButtons.Add(FBT);
                lit.Add(false);
                // Floor 0 is labelled "EG" instead of its number, the same as both floor displays.
                if (floor == 0) {
                    FBT.GetComponentInChildren<Text>().text = "EG";
                } else {
                    FBT.GetComponentInChildren<Text>().text = floor.ToString();
                }
                FBT.GetComponentInChildren<Text>().color = dimColor;
                FBT.GetComponent<ClickHandler>().panel = gameObject;
                // The ID carries the floor number, which clickedOn forwards unchanged when it
                // matches no named button.
                FBT.GetComponent<ClickHandler>().ID = floor.ToString();
            } else {
                floorButtons.Add(null);
                lit.Add(false);
            }
        }
        upAscDescRenderer = indicatorAscDescUP.GetComponentInChildren<MeshRenderer>();
        downAscDescRenderer = indicatorAscDescDOWN.GetComponentInChildren<MeshRenderer>();
    }
	
	// Update is called once per frame
	void Update () {
        for (int i = 0; i < floorButtons.Count; ++i) {
            // Null slots stand for floors without a button and are skipped.
            if (floorButtons[i] != null ) {
                if (lit[i]) {
                    floorButtons[i].GetComponentInChildren<Text>().color = brightColor;
                } else {
                    floorButtons[i].GetComponentInChildren<Text>().color = dimColor;
                }
            }
            
        }
        
        if(litOpen) {
            openButton.GetComponentInChildren<Text>().color = brightColor;
        } else {
            openButton.GetComponentInChildren<Text>().color = dimColor;
        }

        if (litClose) {
            closeButton.GetComponentInChildren<Text>().color = brightColor;
        } else {
            closeButton.GetComponentInChildren<Text>().color = dimColor;
        }

        if (litHighPrio) {
            highPrioButton.GetComponentInChildren<Text>().color = brightColor;
        } else {
            highPrioButton.GetComponentInChildren<Text>().color = dimColor;
        }

        if (litOverload) {
            overloadIndicator.GetComponentInChildren<Text>().color = brightColorOL;
        } else {
            overloadIndicator.GetComponentInChildren<Text>().color = dimColorOL;
        }

        if(elevatorPosition == 0) {
            floorIndicator.GetComponentInChildren<Text>().text = "EG";
        } else {
            floorIndicator.GetComponentInChildren<Text>().text = elevatorPosition.ToString();
        }
        
        if(litAscDescIndUP) {
            upAscDescRenderer.material = brightMaterialAscDescIndicator;
        } else {
            upAscDescRenderer.material = dimMaterialAscDescIndicator;
        }
        if (litAscDescIndDOWN) {
            downAscDescRenderer.material = brightMaterialAscDescIndicator;
        } else {
            downAscDescRenderer.material = dimMaterialAscDescIndicator;
        }
		
	}

    

    /// <summary>
    /// Runs as a coroutine, so the message goes out 0.1 s after the click. INFO1 is always the
    /// elevator index.
    /// </summary>
    public IEnumerator clickedOn(string buttonID) {
        yield return new WaitForSeconds(.1f);
        // HIGHPRIO, OPEN and CLOSE send codes 201, 202 and 203 with INFO2 = 0. Any other ID is
        // taken as a floor and sent with code 200, so an unexpected ID is still transmitted. Every
        // branch plays the same beep.
        switch (buttonID) {
            case "HIGHPRIO":
                tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>201</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>0</INFO2></CLIENT>\n");
                ipAudio.clip = beepbeep;
                ipAudio.Play();
                break;
            case "OPEN":
                tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>202</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>0</INFO2></CLIENT>\n");
                ipAudio.clip = beepbeep;
                ipAudio.Play();
                break;
            case "CLOSE":
                tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>203</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>0</INFO2></CLIENT>\n");
                ipAudio.clip = beepbeep;
                ipAudio.Play();
                break;
            default:
                tcpClient.TCP_Send("<CLIENT><ACTIONTYPE>200</ACTIONTYPE><INFO1>" + elevator + "</INFO1><INFO2>" + buttonID + "</INFO2></CLIENT>\n");
                ipAudio.clip = beepbeep;
                ipAudio.Play();
                break;
        }
    }

}
