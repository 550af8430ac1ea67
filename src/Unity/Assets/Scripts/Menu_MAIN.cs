/*
 * Restores the randomize toggle and probability slider from PlayerPrefs, forwards their changes to
 * the XMLParser on the "TCPClient" object and saves them again, and greys out the start button.
 * Each frame the button is enabled only while the client is connected and the parser's simTime has
 * not passed zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu_MAIN : MonoBehaviour {

    public GameObject UI;
    public Button start;
    public Text startText;
    public Color active;
    public Color inactive;
    private TCPClient client;

    void Awake() {
        if (PlayerPrefs.HasKey("randomize")) {
            // The value is stored by bool.ToString, so only "True" and "False" are matched; any
            // other string leaves the toggle as it is.
            if(PlayerPrefs.GetString("randomize") == "True") {
                gameObject.GetComponentInChildren<Toggle>().isOn = true;
                GameObject.Find("TCPClient").GetComponent<XMLParser>().randomizePassangers = true;
            }
            if (PlayerPrefs.GetString("randomize") == "False") {
                gameObject.GetComponentInChildren<Toggle>().isOn = false;
                GameObject.Find("TCPClient").GetComponent<XMLParser>().randomizePassangers = false;
            }
        }
        if (PlayerPrefs.HasKey("probability")) {
            gameObject.GetComponentInChildren<Slider>().value = PlayerPrefs.GetInt("probability");
        }
        client = GameObject.Find("TCPClient").GetComponent<TCPClient>();
    }

    // Update is called once per frame
    void Update () {
		if (client.m_state == TCPClient.TCP_State.Connected) {
            start.interactable = true;
            startText.color = active;
        }
        // Runs after the enabling check, so a started simulation disables the button even while
        // connected.
        if ((client.m_state != TCPClient.TCP_State.Connected) || (client.m_xml_parser.simTime > 0)) {
            start.interactable = false;
            startText.color = inactive;
        }
	}

    public void randomizeChanged(bool check) {
        GameObject.Find("TCPClient").GetComponent<XMLParser>().randomizePassangers = check;
        PlayerPrefs.SetString("randomize", check.ToString());
        PlayerPrefs.Save();
    }

    

    public void probabilityChanged(float value) {
        // The slider's float is truncated, so 42.7 is passed on and saved as 42.
        GameObject.Find("TCPClient").GetComponent<XMLParser>().probability = (int) value;
        PlayerPrefs.SetInt("probability", (int) value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Passes the chosen quality index to the Stats component on the "Stats" object.
    /// </summary>
    public void RenderQualtiyChanged(int value) {
        GameObject.Find("Stats").GetComponent<Stats>().setQuality(value);
    }
    
}
