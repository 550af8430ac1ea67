using UnityEngine;
using UnityEngine.UI;

public class ClientTests {
    static GameObject Find(string name) => GameObject.Find(name);
    static string Materials(string name) => string.Join(",", Find(name).GetComponent<Renderer>().materials.Select(m => m.name));

    [Fact]
    public void ConnectsAnswersAndReconnectsAfterHundredSecondsWithoutUpdate() {
        using var sim = new Sim();
        sim.Accept();
        TCPClient client = sim.Find<TCPClient>("TCPClient");
        Text log = client.UI_ipsetup.GetComponent<Menu_IPSetup>().log;
        Assert.Equal("Connecting to: 127.0.0.1\n", log.text);
        sim.Send("<SERVER><MESSAGE>ARE_YOU_THERE</MESSAGE></SERVER>", Sim.Setup, Sim.Update(100, 2));
        Assert.Contains("<CLIENT><MESSAGE>YES_I_AM</MESSAGE></CLIENT>", sim.Sent());
        // After 99 seconds with no update the building still stands. Two more seconds cross the
        // hundred-second limit, which clears it and logs the lost connection.
        sim.Seconds(99);
        Assert.NotNull(Find("Elevator_0"));
        sim.Seconds(2);
        Assert.Null(Find("Elevator_0"));
        Assert.Null(Find("ShaftLeft_0_0"));
        Assert.Contains("Connection lost: 127.0.0.1\n", log.text);
        sim.Accept();
        Assert.Equal(TCPClient.TCP_State.Connected, client.state);
        Assert.EndsWith("Connecting to: 127.0.0.1\n", log.text);
        // An open cabin door in the first update after reconnecting must not light the alarm.
        sim.Send(Sim.Setup, Sim.Update(100, 0, "<CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L>"));
        Assert.False(sim.Find<Image>("Stats/Alarm").enabled);
    }

    [Fact]
    public void AStoredPortOutOfRangeIsRetriedOnceThePortIsSetUp() {
        using var sim = new Sim();
        // 70000 is above 65535, the highest TCP port, so the stored port cannot connect until a
        // valid one is typed in.
        File.WriteAllText("playerprefs.txt", "int\tport\t70000\nint\tPerformance\t1");
        Scene.Build();
        sim.Frames(2);
        sim.Do("click Button_SETUP", "type InputField_PORT " + sim.Port);
        TCPClient client = sim.Find<TCPClient>("TCPClient");
        // The connection completes outside the frame step, so frames are stepped with short
        // sleeps: at most 50 rounds, about a quarter second of sleeping.
        for (int i = 0; i < 50 && client.state != TCPClient.TCP_State.Connected; i++) {
            sim.Frames(1);
            Thread.Sleep(5);
        }
        Assert.Equal(TCPClient.TCP_State.Connected, client.state);
    }

    [Fact]
    public void SetupBuildsTheBuilding() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send("<SERVER><SETUP/><NUMFLOORS>4</NUMFLOORS><NUMELEVATORS>2</NUMELEVATORS><DOORLEFT_0>1</DOORLEFT_0><DOORRIGHT_0>1</DOORRIGHT_0>"
            + "<ENTRANCE_0_0/><SIDE_0_0>0</SIDE_0_0><ENTRANCE_0_1/><SIDE_0_1>1</SIDE_0_1><ENTRANCE_0_3/><SIDE_0_3>0</SIDE_0_3>"
            + "<DOORLEFT_1>0</DOORLEFT_1><DOORRIGHT_1>1</DOORRIGHT_1><ENTRANCE_1_1/><SIDE_1_1>1</SIDE_1_1><ENTRANCE_1_2/><SIDE_1_2>1</SIDE_1_2></SERVER>");
        // Elevator 0 has entrances on floors 0, 1 and 3 only, so floor 2 gets no outer door.
        Assert.NotNull(Find("OuterDoor_0_3"));
        Assert.Null(Find("OuterDoor_0_2"));
        // SIDE_0_1 is 1, which puts floor 1's back door in the right shaft. Floor 2 has no
        // entrance and gets none.
        Assert.NotNull(Find("ShaftRight_0_1/BackDoor"));
        Assert.Null(Find("ShaftRight_0_2/BackDoor"));
        Assert.NotNull(Find("StairsLeft_1_2"));
        Assert.Null(Find("StairsLeft_1_3"));
        Assert.Equal("EG", Find("ShaftLeft_0_0/FloorNumber").GetComponent<Text>().text);
        Assert.Equal("B", Find("Elevator_1/Letter").GetComponent<Text>().text);
        // DOORLEFT_1 is 0, so elevator 1's left door is the NULLDoorLeft prefab.
        Assert.NotNull(Find("Elevator_1/NULLDoorLeft(Clone)"));
        // Inner keys exist only for floors with an entrance, and floor 0 is labelled EG.
        Assert.Equal(new[] { "EG", "1", "3" }, new[] { "0", "1", "3" }.Select(f => Find("Elevator_0/InnerPanel_0/" + f + "/Text").GetComponent<Text>().text));
        Assert.Null(Find("Elevator_0/InnerPanel_0/2"));
        Assert.NotNull(Find("CounterWeight_1"));
        Assert.Equal(new Vector3(0, 8, 5), Find("Engine_1").transform.position);
        // The bottom floor has no down key and the top floor has no up key.
        Assert.Null(Find("OuterPanel_0_0/KeyIndicatorDOWN"));
        Assert.Null(Find("OuterPanel_0_3/KeyIndicatorUP"));
        Assert.True(Find("OuterPanel_0_0/KeyIndicatorUP") && Find("OuterPanel_0_1/KeyIndicatorDOWN") && Find("OuterPanel_0_1/KeyIndicatorUP"));
        Assert.Null(Find("OuterPanel_1_2/KeyIndicatorUP"));
        // Only the top floor's service door is unlocked.
        Assert.False(sim.Find<ServiceDoorController>("ShaftRight_0_3/ServiceDoor").locked);
        Assert.True(sim.Find<ServiceDoorController>("ShaftRight_0_2/ServiceDoor").locked);
        MouseController camera = sim.Find<MouseController>("Main Camera");
        Assert.Equal((-10f, 10f, 0.8f, 9f), (camera.minZ, camera.maxZ, camera.minY, camera.maxY));
    }

    [Fact]
    public void UpdateMovesCabinDoorsAndIndicators() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, Sim.Update(1000, 2, "<FLOOR_INDICATION_0>1</FLOOR_INDICATION_0><ASC_INDICATION_0>1</ASC_INDICATION_0><KEY_UP_0_0>1</KEY_UP_0_0><KEY_FLOOR_0_2>1</KEY_FLOOR_0_2>"),
            Sim.Update(1500, 2, "<CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L><ENTRANCEDOOR_OPENING_0_1>0.5</ENTRANCEDOOR_OPENING_0_1><EP_FLOOR_INDICATION_0_0>1</EP_FLOOR_INDICATION_0_0>"));
        sim.Frames(5);
        // TIMESTAMP_MS 1500 is shown as seconds.
        Assert.Equal("1.5 sec", sim.Find<Text>("Stats/Time").text);
        Assert.Equal(2, Find("Elevator_0").transform.position.y, 3);
        Assert.Equal(2, Find("CounterWeight_0").transform.position.y, 3);
        // 2 m of travel over the roll's circumference, 2π·0.3 ≈ 1.885 m, is about 382°. Euler
        // angles wrap, so it reads back as about 22°.
        Assert.Equal(2 / (2 * Mathf.PI * 0.3f) * 360 - 360, Find("Engine_0/RollOne").transform.localEulerAngles.z, 1);
        // A fully opened left cabin door moves the short leaf 0.65 from its closed place at 0.35.
        Assert.Equal(0.35f - 0.65f, Find("Elevator_0/InnerDoorLeft(Clone)/ShortDoor").transform.localPosition.x, 3);
        // Opening 0.5 moves the long leaf 0.65, half the 1.3 it travels when fully open in the
        // next test.
        Assert.Equal(1.05f - 0.65f, Find("OuterDoor_0_1/LongDoor").transform.localPosition.x, 3);
        // Floor 2's entrance got no opening value, so its leaf stays closed.
        Assert.Equal(0.35f, Find("OuterDoor_0_2/ShortDoor").transform.localPosition.x, 3);
        Assert.Equal("1", Find("Elevator_0/InnerPanel_0/FloorIndicator/Text").GetComponent<Text>().text);
        Assert.Equal("1", Find("OuterPanel_0_0/FloorIndicator/Text").GetComponent<Text>().text);
        Assert.Equal("EG", Find("OuterPanel_0_1/FloorIndicator/Text").GetComponent<Text>().text);
        Assert.Equal("Panel Frame,Arrow Lit", Materials("OuterPanel_0_0/KeyIndicatorUP"));
        Assert.Equal("Panel Frame,Arrow Dim", Materials("OuterPanel_0_1/KeyIndicatorUP"));
        Assert.Equal("Direction Lit", Materials("OuterPanel_0_2/AscDescUP"));
        Assert.Equal("Direction Lit", Materials("Elevator_0/InnerPanel_0/AscDescUP"));
        Assert.Equal(Color.white, Find("Elevator_0/InnerPanel_0/2/Text").GetComponent<Text>().color);
        Assert.Equal(Color.gray, Find("Elevator_0/InnerPanel_0/1/Text").GetComponent<Text>().color);
        Assert.False(sim.Find<Image>("Stats/Alarm").enabled);
    }

    [Fact]
    public void UpdateReachesEachElevatorsOwnPanelWhenAnotherHasNone() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send("<SERVER><SETUP/><NUMFLOORS>3</NUMFLOORS><NUMELEVATORS>2</NUMELEVATORS><ENTRANCE_0_0/><SIDE_0_0>0</SIDE_0_0>"
            + "<DOORLEFT_1>1</DOORLEFT_1><DOORRIGHT_1>0</DOORRIGHT_1><ENTRANCE_1_0/><SIDE_1_0>0</SIDE_1_0><ENTRANCE_1_1/><SIDE_1_1>0</SIDE_1_1></SERVER>",
            "<SERVER><UPDATE/><TIMESTAMP_MS>100</TIMESTAMP_MS><HEIGHT_0>0</HEIGHT_0><HEIGHT_1>2</HEIGHT_1><FLOOR_INDICATION_0>0</FLOOR_INDICATION_0>"
            + "<FLOOR_INDICATION_1>1</FLOOR_INDICATION_1><ENTRANCEDOOR_OPENING_1_1>1</ENTRANCEDOOR_OPENING_1_1></SERVER>");
        // Elevator 0 is set up without an inner panel, yet elevator 1's update must still reach
        // InnerPanel_1.
        Assert.Null(Find("Elevator_0/InnerPanel_0"));
        Assert.Equal("1", Find("Elevator_1/InnerPanel_1/FloorIndicator/Text").GetComponent<Text>().text);
        Assert.Equal(1.05f - 1.3f, Find("OuterDoor_1_1/LongDoor").transform.localPosition.x, 3);
    }

    [Fact]
    public void LinesThatArriveTogetherAreEachRead() {
        using var sim = new Sim();
        sim.Accept();
        // Both messages arrive in one read, split only by the newline.
        sim.Send(Sim.Setup + "\n" + Sim.Update(1500, 2));
        Assert.Equal("1.5 sec", sim.Find<Text>("Stats/Time").text);
    }

    [Theory]
    [InlineData("<CABINDOOR_OPENING_0_L>0.5</CABINDOOR_OPENING_0_L>", 1, "Cabin was moving while left cabin door was NOT fully closed!")]
    [InlineData("<ENTRANCEDOOR_OPENING_0_2>1</ENTRANCEDOOR_OPENING_0_2>", 0, "Entrance door on floor 2 was NOT fully closed!")]
    [InlineData("<ENTRANCEDOOR_OPENING_0_0>1</ENTRANCEDOOR_OPENING_0_0>", 2, "Entrance door on floor 0 was NOT fully closed!")]
    public void SafetyAlarmLightsTheEngineAndStatsAndIsLogged(string door, float height, string logged) {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, Sim.Update(100, 0));
        // The first ten seconds raise no alarm, so the faulty update is sent after them.
        sim.Seconds(10);
        sim.Send(Sim.Update(200, height, door));
        Assert.Equal("Alarm On", Materials("Engine_0/AlarmLight"));
        Assert.True(sim.Find<Light>("Engine_0/Spot1").enabled);
        Assert.True(sim.Find<Image>("Stats/Alarm").enabled);
        Assert.Contains("ELEVATOR 0 SAFETY ALARM: " + logged, File.ReadAllText("errorLog.txt"));
    }

    [Fact]
    public void NoAlarmInTheFirstTenSecondsNorForADoorOpenAtTheCabin() {
        using var sim = new Sim();
        sim.Accept();
        // The open door at height 0.5 falls inside the first ten seconds and must stay silent.
        sim.Send(Sim.Setup, Sim.Update(100, 0), Sim.Update(200, 0.5f, "<CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L>"));
        sim.Seconds(10);
        // Height 2 is the floor whose entrance is open, with the cabin door open too. That is a
        // stop, not a fault.
        sim.Send(Sim.Update(300, 2), Sim.Update(400, 2, "<ENTRANCEDOOR_OPENING_0_1>1</ENTRANCEDOOR_OPENING_0_1><CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L>"));
        Assert.Equal("Alarm Off", Materials("Engine_0/AlarmLight"));
        Assert.DoesNotContain("SAFETY ALARM", File.ReadAllText("errorLog.txt"));
    }

    [Fact]
    public void CabinAboveTheTopFloorCrashesAndStopsFollowing() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, Sim.Update(100, 4), Sim.Update(200, 4.5f));
        Assert.True(sim.Find<CabinMover>("Elevator_0").crashed);
        Assert.True(sim.Find<CounterWeightController>("CounterWeight_0").crashed);
        float cabin = Find("Elevator_0").transform.position.y, weight = Find("CounterWeight_0").transform.position.y;
        // Once crashed, neither cabin nor weight follows later heights.
        sim.Send(Sim.Update(300, 1));
        Assert.Equal(cabin, Find("Elevator_0").transform.position.y);
        Assert.Equal(weight, Find("CounterWeight_0").transform.position.y);
    }

    [Fact]
    public void KeysNAndDigitsAddStandingDummies() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, Sim.Update(100, 0));
        sim.Do("key N", "key Alpha2", "key Alpha9");
        sim.Seconds(2);
        var dummies = GameObject.FindGameObjectsWithTag("Player");
        var places = dummies.Select(d => d.transform.position).ToArray();
        sim.Seconds(2);
        Assert.Equal(places, dummies.Select(d => d.transform.position));
        // N adds a dummy at floor 0 (y −0.925) and Alpha2 one at floor 2, two floors of 2 higher
        // (3.075). Alpha9 adds none, since only two exist.
        Assert.Equal(new[] { -0.925f, 3.075f }, dummies.Select(d => d.transform.position.y).OrderBy(y => y));
        Assert.All(dummies, d => Assert.Equal(PassengerController.STATE.DUMMY, d.GetComponent<PassengerController>().myState));
        Assert.Equal("2", sim.Find<Text>("Stats/Passengers").text);
    }

    [Fact]
    public void FirstStartRunsTheQualityTestThenConnects() {
        using var sim = new Sim(firstStart: true);
        sim.Frames(5);
        Assert.NotNull(Find("Elevator_1"));
        Assert.Equal(8, Find("TCPClient").GetComponent<XMLParser>().numberOfFloors);
        // The eight-floor test building is gone after eight seconds, before any connection is
        // accepted.
        sim.Seconds(8);
        Assert.Null(Find("Elevator_1"));
        Assert.Null(Find("ShaftLeft_0_0"));
        sim.Accept();
        int level = QualitySettings.level;
        Assert.Equal(QualitySettings.names[level], sim.Find<Text>("Stats/Quality").text);
        sim.Do("key Escape");
        // Escape stores the level the test chose.
        Assert.Contains("int\tPerformance\t" + level, File.ReadAllLines("playerprefs.txt"));
    }
}
