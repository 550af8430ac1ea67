/*
 * Keeps the TCP client's server address and port in step with two input fields and saved
 * PlayerPrefs, and shows a short rolling text log. Awake restores the saved values and hands them
 * to the component on the object named "TCPClient". The two change handlers check the typed text,
 * save it, pass it on, and write the corrected value back into the field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Net;

public class Menu_IPSetup : MonoBehaviour {

    public GameObject UI;
    public InputField ip;
    public InputField port;
    public Text log;
    public int logLines;

    void Awake() {
        if (PlayerPrefs.HasKey("ip")) {
            ip.text = PlayerPrefs.GetString("ip");
            // A saved address that no longer parses falls back to loopback; with no "ip" key at
            // all, the client is not told any address here.
            if(!IPAddress.TryParse(ip.text, out _)) {
                ip.text = "127.0.0.1";
            }
            GameObject.Find("TCPClient").GetComponent<TCPClient>().setIP(ip.text);
        }
        if (PlayerPrefs.HasKey("port")) {
            port.text = PlayerPrefs.GetInt("port").ToString();
            GameObject.Find("TCPClient").GetComponent<TCPClient>().setPort(PlayerPrefs.GetInt("port"));
        } else {
            port.text = "10815";
            GameObject.Find("TCPClient").GetComponent<TCPClient>().setPort(10815);
        }
    }

    // Update is called once per frame
    void Update () {
		
	}

    public void ipChanged(string IP) {
        if (!IPAddress.TryParse(IP, out _)) {
            IP = "127.0.0.1";
        }
        PlayerPrefs.SetString("ip", IP);
        PlayerPrefs.Save();
        GameObject.Find("TCPClient").GetComponent<TCPClient>().setIP(IP);
        ip.text = IP;
    }

    public void portChanged(string p_port){
        int portNumber;
        // Text that is not a number, including one too large for an int, falls back to 10815.
        if (!(int.TryParse(p_port, out _))) {
            portNumber = 10815;
        } else {
            portNumber = int.Parse(p_port);
        }
        // Clamped to 1025..65000, so "80" becomes 1025 and "70000" becomes 65000.
        if (portNumber < 1025) {
            portNumber = 1025;
        }
        if (portNumber > 65000) {
            portNumber = 65000;
        }
        PlayerPrefs.SetInt("port", portNumber);
        PlayerPrefs.Save();
        GameObject.Find("TCPClient").GetComponent<TCPClient>().setPort(portNumber);
        port.text = portNumber.ToString();
    }

    /// <summary>
    /// Lines are appended as given, so each should end with its own newline.
    /// </summary>
    public void enterLog(string line) {
        // Keeps six entries: on the seventh call the count drops to five, the oldest line is cut,
        // and the count returns to six. With no newline in the text, nothing is removed.
        if(logLines > 5) {
            logLines--;
            int index = log.text.IndexOf("\n");
            log.text = log.text.Remove(0, index + 1);
        }
        log.text += line;
        logLines += 1;
    }
    
}
