/*
 * Connects to a simulation server over TCP, passes each line it receives to XMLParser and runs the
 * main, IP setup and help menus. Update starts an asynchronous connect whenever the client is
 * disconnected, outside test mode and not resetting. ConnectCallback runs on a thread-pool thread,
 * creates the reader and writer, then sets Connected. While connected, each frame polls one
 * pending line read, parses it, answers ARE_YOU_THERE and resets after 100 s without an UPDATE.
 * Send or read errors lead to resetClient, which destroys the built scene and returns to
 * Disconnected, so the next Update reconnects.
 */
using System.Collections.Generic;
using System.Threading;
using System;
using System.Net.Sockets;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.ComponentModel;

public class TCPClient : MonoBehaviour
{
    //public types
    public enum TCP_State
    {
        [Description("TCP Server is not connected")]
        Disconnected, [Description("TCP Server trying to establish connection")]
        Connecting, [Description("TCP Server has an active connection")]
        Connected,
    };

    //debug or data
    public bool TESTMODE;

    private static ManualResetEvent connectDone = new ManualResetEvent(false);


    public XMLParser m_xml_parser;

    private TcpClient client;
    public string IP = "127.0.0.1";
    public int Port = 10815;
    public GameObject UI_main;
    public GameObject UI_ipsetup;
    public GameObject UI_help;
    private Menu_IPSetup menu_ipsetup;
    private NetworkStream stream;
    private StreamWriter write;
    private StreamReader read;
    private System.Threading.Tasks.Task<string> readLine;
    private bool timer_running = false;
    private string received_tcpString;
    private Dictionary<string, string> xmlReturn;
    /// <summary>
    /// Written both on the main thread and from ConnectCallback on a thread-pool thread, and read
    /// in Update.
    /// </summary>
    public TCP_State m_state = TCP_State.Disconnected;

    public TCP_State state { get { return m_state; } }

    
    MouseController mc;
    bool soundsOn;
    public Sprite soundOn;
    public Sprite soundOff;

    /// <summary>
    /// Becomes true on the first UPDATE message and turns on the 100 s silence check. resetClient
    /// clears it.
    /// </summary>
    public bool running;

    /// <summary>
    /// While true, Update starts no connection attempts. resetClient clears it at its end, and Quit
    /// leaves it set.
    /// </summary>
    private bool resetting = false;

    string data;



    /// <summary>
    /// Updated only when an UPDATE message arrives; other messages do not keep the connection
    /// alive.
    /// </summary>
    float lastMessageTime;

    void Start()
    {
       // The XMLParser must sit on the same GameObject; without it, startup throws.
       m_xml_parser = gameObject.GetComponent<XMLParser>();
        if (m_xml_parser == null)
        { throw new Exception("Could not find XML Parser in TPCClient"); }

        client = new TcpClient();

        menu_ipsetup = UI_ipsetup.GetComponent<Menu_IPSetup>();

        UI_ipsetup.SetActive(false);
        UI_help.SetActive(false);
        // Turning the object off and back on makes its components' OnEnable run here whether or
        // not it started active.
        UI_main.SetActive(false);
        UI_main.SetActive(true);

        mc = Camera.main.GetComponent<MouseController>();
        mc.menu = true;

        
        // A stored 1 means muted. The code sets soundsOn to the opposite of the stored state, then
        // calls Mute, which flips it back, applies it and saves it again. Without the key, the
        // sound stays on and the icon is not touched.
        if (PlayerPrefs.HasKey("mute"))
        {
            if (PlayerPrefs.GetInt("mute") == 0)
            {
                soundsOn = false;
                Mute();
            }
            else
            {
                soundsOn = true;
                Mute();
            }
        }
    }

    void Update()
    {

        // Only one attempt can be in progress, because the state moves to Connecting until the
        // callback sets Connected or Disconnected.
        if (!TESTMODE && state == TCP_State.Disconnected && !resetting)
        {
            m_state = TCP_State.Connecting;
            menu_ipsetup.enterLog("Connecting to: " + IP + "\n");

            make_connection_attempt();
        }

        if (state == TCP_State.Connected)
        {
            // Does not block; it returns "" until a full line has arrived.
            received_tcpString = readString();
            if (received_tcpString != "")
            {
                Debug.Log(received_tcpString);
                xmlReturn = m_xml_parser.Parse(received_tcpString);
                m_xml_parser.interpret(xmlReturn);

                if (xmlReturn.ContainsKey("UPDATE"))
                {
                    running = true;
                    lastMessageTime = Time.time;
                }
                if (xmlReturn.ContainsKey("MESSAGE"))
                {
                    if (xmlReturn["MESSAGE"] == "ARE_YOU_THERE")
                    {
                        TCP_Send("<CLIENT><MESSAGE>YES_I_AM</MESSAGE></CLIENT>\n");
                    }
                }
            }
            // The check applies only after a first UPDATE, so a server that never sends one is not
            // dropped. Because resetting is set first, Update does not reconnect while the reset
            // runs.
            if (Time.time - lastMessageTime > 100f && running)
            {
                resetting = true;
                resetClient();
                menu_ipsetup.enterLog("Connection lost: " + IP + "\n");
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Quit();
        }


        // P hides any open menu, or else shows the main menu with a visible cursor.
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (UI_main.activeSelf || UI_ipsetup.activeSelf || UI_help.activeSelf)
            {
                Close();
            }
            else
            {
                Cursor.visible = true;
                mc.menu = true;
                UI_main.SetActive(true);
            }
        }

        // N does the same as the 0 key.
        if (Input.GetKeyDown(KeyCode.N) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(0);
        }

        // DEBUG: CREATE PASSENGERS
        //0: on level 0, 1-9: on levels 1-9 
        if (Input.GetKeyDown(KeyCode.Alpha0) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(0);
        }
        if (Input.GetKeyDown(KeyCode.Alpha1) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(1);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(2);
        }
        if (Input.GetKeyDown(KeyCode.Alpha3) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(3);
        }
        if (Input.GetKeyDown(KeyCode.Alpha4) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(4);
        }
        if (Input.GetKeyDown(KeyCode.Alpha5) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(5);
        }
        if (Input.GetKeyDown(KeyCode.Alpha6) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(6);
        }
        if (Input.GetKeyDown(KeyCode.Alpha7) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(7);
        }
        if (Input.GetKeyDown(KeyCode.Alpha8) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(8);
        }
        if (Input.GetKeyDown(KeyCode.Alpha9) && state == TCP_State.Connected)
        {
            m_xml_parser.createDummy(9);
        }
    }

    //Every doing call(in this execution order) to server should go through this method to avoid unexpected behaviour
    public void TCP_Send(string string_to_send)
    {
        // Sending while not Connected throws into this method's own catch. Both that case and
        // write errors end in resetClient, so callers never receive an exception.
        try
        {
            if (state == TCP_State.Connected)
            {
                write.Write(string_to_send);
                write.Flush();
            }
            else
            {
                throw new System.Exception("Not connected to a server! \n Can not send: " + string_to_send);
            }
        }
        catch (Exception)
        {
            resetting = true;
            resetClient();
        }
    }

    private void make_connection_attempt()
    {
        try
        {
            // Returns at once. The state stays Connecting until ConnectCallback runs.
            client.BeginConnect(IP, Port, new AsyncCallback(ConnectCallback), client);
        }
        catch (System.Exception)
        {
            m_state = TCP_State.Disconnected;
        }
    }

    /// <summary>
    /// Keeps at most one ReadLineAsync pending across frames. A null result, at end of stream, is
    /// also returned as "", so a closed stream looks like a frame with no data.
    /// </summary>
    public string readString()
    {
        try
        {
            if (state == TCP_State.Connected)
            {
                if (readLine == null)
                {
                    readLine = read.ReadLineAsync();
                }
                if (readLine.IsCompleted)
                {
                    // If the read task faulted, Result throws here, which leads to resetClient
                    // through the catch.
                    data = readLine.Result ?? "";
                    readLine = null;
                    return data;
                }
                else
                {
                    return "";
                }

            }
            else
            {
                return "";
            }
        }
        catch (Exception)
        {
            resetting = true;
            resetClient();
        }
        return "";
    }

    private void ConnectCallback(IAsyncResult ar)
    {
        try
        {

            // The TcpClient comes back through AsyncState because it was passed as the state
            // argument to BeginConnect.
            var client_ = (TcpClient)ar.AsyncState;
            client_.EndConnect(ar);
            // NoDelay turns off Nagle batching, so short messages such as the YES_I_AM reply are
            // sent at once.
            client_.NoDelay = true;

            stream = client_.GetStream();
            write = new StreamWriter(stream);
            read = new StreamReader(stream);
            // Set only after the reader and writer exist, because Update and TCP_Send use them as
            // soon as the state is Connected.
            m_state = TCP_State.Connected;

            connectDone.Set();
        }
        catch (System.Exception)
        {
            m_state = TCP_State.Disconnected;

        }
    }
 
    /// <summary>
    /// Swaps in a new TcpClient because a closed one cannot connect again. It then empties
    /// BUILDING, DECORATION and ELEVATORS, destroys all Player-tagged objects and shows the main
    /// menu. Those three objects must exist, and every Player-tagged object must have a
    /// PassengerController.
    /// </summary>
    public void resetClient()
    {
        running = false;
        readLine = null;
        client.Close();
        client = new TcpClient();
        m_xml_parser.numberOfElevators = 0;
        m_xml_parser.numberOfFloors = 0;

        GameObject g = GameObject.Find("BUILDING");
        // The children are copied into an array before destruction because DestroyImmediate
        // removes each one at once, which would shift GetChild indices during a direct loop.
        GameObject[] allChildren = new GameObject[g.transform.childCount];

        for (int i = 0; i < allChildren.Length; i++)
        {
            allChildren[i] = g.transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < allChildren.Length; i++)
        {
            DestroyImmediate(allChildren[i]);
        }

        GameObject o = GameObject.Find("DECORATION");
        allChildren = new GameObject[o.transform.childCount];

        for (int i = 0; i < allChildren.Length; i++)
        {
            allChildren[i] = o.transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < allChildren.Length; i++)
        {
            DestroyImmediate(allChildren[i]);
        }

        GameObject e = GameObject.Find("ELEVATORS");
        GameObject[] eChilds = new GameObject[e.transform.childCount];

        for (int i = 0; i < eChilds.Length; i++)
        {
            eChilds[i] = e.transform.GetChild(i).gameObject;
        }

        for (int i = 0; i < eChilds.Length; i++)
        {
            DestroyImmediate(eChilds[i]);
        }

        GameObject[] persons = GameObject.FindGameObjectsWithTag("Player");

        for (int i = 0; i < persons.Length; i++)
        {
            if (persons[i].GetComponent<PassengerController>().controlled)
            {
                persons[i].GetComponent<PassengerController>().Control(false);
            }
            DestroyImmediate(persons[i]);
        }
        m_state = TCP_State.Disconnected;
        m_xml_parser.simTime = 0;
        UI_help.SetActive(false);
        UI_ipsetup.SetActive(false);
        UI_main.SetActive(true);
        resetting = false;
    }


    /*
     * Following functions give additional access on buttons in ui
     */
 
    public void Start_()
    {
        // Sends ACTIONTYPE 1 with both info fields set to 0, then hides the menus through Close.
        TCP_Send("<CLIENT><ACTIONTYPE>1</ACTIONTYPE><INFO1>0</INFO1><INFO2>0</INFO2></CLIENT>\n");
        Close();
    }

    public void Setup()
    {
        UI_main.SetActive(false);
        UI_help.SetActive(false);
        UI_ipsetup.SetActive(true);
        mc.menu = true;
    }

    public void Help()
    {
        UI_main.SetActive(false);
        UI_ipsetup.SetActive(false);
        UI_help.SetActive(true);
        mc.menu = true;
    }

    public void Mute()
    {
        // Depends on the path Panel/Button_MUTE/Image under UI_main. Muting pauses all audio
        // through AudioListener and saves 1 under the mute key.
        GameObject g = UI_main.transform.Find("Panel").Find("Button_MUTE").Find("Image").gameObject;
        if (soundsOn)
        {
            g.GetComponent<Image>().sprite = soundOff;
            AudioListener.pause = true;
            soundsOn = false;
            PlayerPrefs.SetInt("mute", 1);
        }
        else
        {
            g.GetComponent<Image>().sprite = soundOn;
            AudioListener.pause = false;
            soundsOn = true;
            PlayerPrefs.SetInt("mute", 0);
        }
    }

    public void Back()
    {
        UI_help.SetActive(false);
        UI_ipsetup.SetActive(false);
        UI_main.SetActive(true);
        mc.menu = true;
    }

    /// <summary>
    /// Hides the cursor only if some passenger is controlled; otherwise the cursor stays as it was.
    /// It always leaves menu mode.
    /// </summary>
    public void Close()
    {
        UI_main.SetActive(false);
        UI_ipsetup.SetActive(false);
        UI_help.SetActive(false);

        GameObject[] persons = GameObject.FindGameObjectsWithTag("Player");
        foreach (var p in persons)
        {
            if (p.GetComponent<PassengerController>().controlled)
            {
                Cursor.visible = false;
                break;
            }
        }
        mc.menu = false;
    }

    /// <summary>
    /// Sends ACTIONTYPE 2, then blocks the main thread for 1 s before closing the socket. Setting
    /// resetting keeps Update from reconnecting if Application.Quit does not exit, as in the
    /// editor.
    /// </summary>
    public void Quit()
    {
        TCP_Send("<CLIENT><ACTIONTYPE>2</ACTIONTYPE><INFO1>0</INFO1><INFO2>0</INFO2></CLIENT>\n");
        System.Threading.Thread.Sleep(1000);
        client.Close();
        m_state = TCP_State.Disconnected;
        resetting = true;
        Application.Quit();
    }

    /// <summary>
    /// Takes effect on the next connection attempt, not on an open connection.
    /// </summary>
    public void setIP(string ip)
    {
        IP = ip;
    }

    public void setPort(int port)
    {
        Port = port;
    }

    private void OnApplicationQuit()
    {
        // Sends the same ACTIONTYPE 2 message and 1 s wait as Quit, but only if the socket is
        // still connected.
        if (!client.Connected) return;
        TCP_Send("<CLIENT><ACTIONTYPE>2</ACTIONTYPE><INFO1>0</INFO1><INFO2>0</INFO2></CLIENT>\n");
        System.Threading.Thread.Sleep(1000);
        client.Close();
    }
}
