/*
 * Gathers simulation counters and shows them in UI text, and chooses a graphics quality level. If
 * no level is saved, Update puts the TCP client into test mode and builds a test scene. It then
 * raises the quality level at most once per second while the measured framerate is above 50. It
 * stops at level 5 and only does this in the first 8 s. After 8 s it removes the test scene, saves
 * the level and leaves test mode. OnGUI recomputes the delivered percentage and mean delivery time
 * on each GUI event.
 */
using UnityEngine;
using UnityEngine.UI;

public class Stats : MonoBehaviour
{
    //Holds all relevant Data from PassengerController and Spawner
    //Passenger nr. and Simtime are given by Spawner via UpdatePassenger()
    //PassengersDelivered and MeanDeliveryTime by each Passenger via clickOn()

    public float SimTime = 0;
    public int PassengersTotal = 0;
    public int PassengersDeliverd = 0;
    public float DeliveryTimeTotal = 0;
    public float MeanDeliveryTime = 0;
    public Image alarmImg;
    /// <summary>
    /// The length, in seconds, of the window over which frames are counted for the FPS display.
    /// </summary>
    public float m_refreshTime = 0.5f;

    int Percentage = 0;

    //Widgets
    public Text time;
    public Text passengers;
    public Text delivered;
    public Text percentage;
    public Text meanDeliveryTime;
    public Text fps;
    public Text quality;
    public Text message;
    public Dropdown DropDownQuality;

    //FPS
    int m_frameCounter = 0;
    float m_timeCounter = 0.0f;
    float m_lastFramerate = 0.0f;

    public bool alarm = false;

    int performance;

    public XMLParser xml;
    public TCPClient tcp;
    float lastPerformanceChage;

    // Start is called before the first frame update
    void Start()
    {
        // -1 means no level has been saved yet. Update treats that as a first run and calibrates
        // starting from level 1.
        performance = PlayerPrefs.GetInt("Performance", -1);
        if (performance >= 0)
        {
            tcp.TESTMODE = false;
            QualitySettings.SetQualityLevel(performance, true);
            quality.text = QualitySettings.names[performance];
            DropDownQuality.value = performance;
        }
    }

    void Update()
    {
        // Runs only once, because performance is set to 1 right after it.
        if (performance == -1)
        {
            tcp.TESTMODE = true;
            xml.buildTestEnv();
            performance = 1;
        }

        // The first step needs Time.time > 1 and a framerate reading. At a steady 60 fps the level
        // goes 1→2 after 1 s and reaches 5 after about 4 s.
        if (Time.time - lastPerformanceChage > 1f && performance < 5 && m_lastFramerate > 50 && Time.time < 8 && tcp.TESTMODE == true)
        {
            performance++;
            QualitySettings.SetQualityLevel(performance, true);
            quality.text = QualitySettings.names[performance];
            lastPerformanceChage = Time.time;
        }

        // Saving the level makes later launches take the branch in Start, which switches test mode
        // off, so this calibration does not run again.
        if (Time.time > 8 && tcp.TESTMODE == true)
        {
            tcp.TESTMODE = false;
            xml.destroyTestEnv();
            PlayerPrefs.SetInt("Performance", performance);
            DropDownQuality.value = performance;
        }

        //FPS
        if (m_timeCounter < m_refreshTime)
        {
            m_timeCounter += Time.deltaTime;
            m_frameCounter++;
        }
        else
        {
            //This code will break if you set your m_refreshTime to 0, which makes no sense.
            m_lastFramerate = m_frameCounter / m_timeCounter;
            m_frameCounter = 0;
            m_timeCounter = 0.0f;
        }
    }

    private void OnGUI()
    {
        if (alarm)
        {
            alarmImg.enabled = true;
        }
        else
        {
            alarmImg.enabled = false;
        }
        //Update from Spawner
        time.text = (SimTime / 1000f).ToString("F1") + " sec";
        passengers.text = PassengersTotal.ToString();

        //Update from Passenger
        delivered.text = PassengersDeliverd.ToString();
        if (PassengersTotal > 0)
        {
            // The float cast stops integer division from giving 0. For example, 3 of 8 delivered
            // is 37.5, which truncates to 37%.
            Percentage = (int) (((float)PassengersDeliverd / PassengersTotal) * 100f);
        }
        else
        {
            Percentage = 0;
        }
        percentage.text = Percentage.ToString() + "%";

        // Avoids dividing by zero; with no deliveries the mean is shown as "/".
        if (PassengersDeliverd > 0)
        {
            MeanDeliveryTime = DeliveryTimeTotal / PassengersDeliverd;
            meanDeliveryTime.text = MeanDeliveryTime.ToString("F1") + " sec";
        }
        else
        {
            MeanDeliveryTime = 0;
            meanDeliveryTime.text = "/";
        }

        fps.text = m_lastFramerate.ToString("F0");
    }

    /// <summary>
    /// Zeroes every counter, so the next OnGUI shows 0% and "/" for the mean.
    /// </summary>
    public void Reset()
    {
        SimTime = 0;
        PassengersTotal = 0;
        PassengersDeliverd = 0;
        DeliveryTimeTotal = 0;
        MeanDeliveryTime = 0;
        Percentage = 0;
    }

    /// <summary>
    /// Applies a level picked in the UI, saves it for the next launch's Start and keeps the
    /// dropdown in step. The value must be a valid index into QualitySettings.names.
    /// </summary>
    public void setQuality(int value)
    {
        performance = value;
        QualitySettings.SetQualityLevel(performance, true);
        quality.text = QualitySettings.names[performance];
        PlayerPrefs.SetInt("Performance", performance);
        DropDownQuality.value = performance;
    }
}
