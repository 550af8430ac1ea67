/*
 * Drives the built scene through Sim with scripted clicks, keys and scrolls, then checks what
 * reached the listener and how scene objects moved or changed. Each test begins with Started,
 * which yields a scene holding three floors and one elevator before any input arrives. Sim.Do
 * applies each command and then runs two frames, and Seconds turns a time into a frame count using
 * Time.deltaTime. Sent reduces each received line to its action type and two info values, so
 * expected entries read like "911 0 1".
 */
using UnityEngine;
using UnityEngine.UI;

public class InputTests {
    /// <summary>
    /// GameObject.Find treats slashes as a parent/child path, so "OuterPanel_0_1/LeverHinge" finds
    /// the hinge under that panel.
    /// </summary>
    static GameObject Find(string name) => GameObject.Find(name);

    /// <summary>
    /// Accept has to come before Send, because Send writes through the writer that Accept creates.
    /// The update at 100 ms and height 0 follows the setup.
    /// </summary>
    static Sim Started() {
        var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, Sim.Update(100, 0));
        return sim;
    }

    [Fact]
    public void PanelButtonsClickedWithTheMouseSendTheirActionsOnceTheMenuIsClosed() {
        using var sim = Started();
        // This click happens while the menu is still open, so the empty Sent check after half a
        // second shows it reached no server.
        sim.Do("click OuterPanel_0_0/KeyIndicatorUP");
        sim.Seconds(0.5f);
        Assert.Empty(sim.Sent());
        // After Button_CLOSE, the six clicks map in order onto the six expected messages. The
        // outer panels' floor index (0 or 2) and the inner button 2 appear as the last value.
        sim.Do("click Button_CLOSE", "click OuterPanel_0_0/KeyIndicatorUP", "click OuterPanel_0_2/KeyIndicatorDOWN", "click Elevator_0/InnerPanel_0/2",
            "click Elevator_0/InnerPanel_0/HighPrioButton", "click Elevator_0/InnerPanel_0/OPEN", "click Elevator_0/InnerPanel_0/CLOSE");
        sim.Seconds(0.5f);
        Assert.Equal(new[] { "100 0 0", "101 0 2", "200 0 2", "201 0 0", "202 0 0", "203 0 0" }, sim.Sent());
    }

    [Fact]
    public void ClickPassesThroughObjectsOutsideTheLayerMask() {
        using var sim = Started();
        Vector3 key = Find("OuterPanel_0_1/FIRE").transform.position;
        // The glass box is put on layer 9 and placed halfway between the FIRE key and the camera.
        // The test expects the click's hit test to pass through it, so FIRE still sends its
        // message.
        GameObject glass = new GameObject("Glass") { layer = 9 };
        glass.AddComponent<BoxCollider>();
        glass.transform.position = Vector3.Lerp(key, Find("Main Camera").transform.position, 0.5f);
        sim.Do("click Button_CLOSE", "click OuterPanel_0_1/FIRE");
        Assert.Equal(new[] { "911 0 1" }, sim.Sent());
    }

    [Fact]
    public void FireSendsNineElevenAndPullsTheLever() {
        using var sim = Started();
        sim.Do("click Button_CLOSE", "click OuterPanel_0_1/FIRE");
        sim.Seconds(1.5f);
        Assert.Equal(new[] { "911 0 1" }, sim.Sent());
        // Only the clicked floor-1 panel's lever should have turned to about 90 degrees around z
        // after 1.5 s; floor 0's lever stays at 0.
        Assert.Equal(90, Find("OuterPanel_0_1/LeverHinge").transform.localEulerAngles.z, 1);
        Assert.Equal(0, Find("OuterPanel_0_0/LeverHinge").transform.localEulerAngles.z, 1);
    }

    [Fact]
    public void LockedServiceDoorShakesAndTheTopOneOpensAfterItsPushes() {
        using var sim = Started();
        Text message = sim.Find<Text>("Stats/Message");
        sim.Do("click Button_CLOSE", "click ShaftRight_0_1/ServiceDoor");
        sim.Seconds(0.2f);
        // The locked door on floor 1 must show one of its own lockedMessages. Three seconds later
        // the text is empty and the door faces forward again.
        Assert.Contains(message.text, sim.Find<ServiceDoorController>("ShaftRight_0_1/ServiceDoor").lockedMessages);
        sim.Seconds(3);
        Assert.Equal("", message.text);
        Assert.True(Vector3.Distance(Vector3.forward, Find("ShaftRight_0_1/ServiceDoor").transform.forward) < 0.01f);
        // Floor 2's door takes three clicks. The first two are 3 s apart; the third is checked
        // after 0.3 s for the open text. Two seconds later the door faces left, a 90-degree swing
        // from forward.
        for (int push = 1; push <= 3; push++) {
            sim.Do("click ShaftRight_0_2/ServiceDoor");
            sim.Seconds(push < 3 ? 3 : 0.3f);
        }
        Assert.Equal("Yesss, open!", message.text);
        sim.Seconds(2);
        Assert.True(Vector3.Distance(Vector3.left, Find("ShaftRight_0_2/ServiceDoor").transform.forward) < 0.01f);
    }

    [Fact]
    public void ClickedAvatarWalksPressesWhatItFacesAndGivesControlBack() {
        using var sim = Started();
        // After N, the test expects a passenger named Passenger(Clone). Clicking its Avatar sets
        // controlled and makes fpvCam the main camera.
        sim.Do("click Button_CLOSE", "key N");
        sim.Seconds(1);
        sim.Do("click Passenger(Clone)/Avatar");
        PassengerController passenger = sim.Find<PassengerController>("Passenger(Clone)");
        Assert.True(passenger.controlled);
        Assert.Equal("fpvCam", Camera.main.name);
        // W carries the value 1.6, and Space follows 2.6 s later. The expected messages are a 300
        // with INFO2 80 and then 200 0 1. Q afterwards hands control back to Main Camera.
        sim.Do("key W 1.6");
        sim.Seconds(2.6f);
        sim.Do("key Space");
        sim.Seconds(0.5f);
        Assert.Equal(new[] { "300 0 80", "200 0 1" }, sim.Sent());
        sim.Do("key Q");
        Assert.False(passenger.controlled);
        Assert.Equal("Main Camera", Camera.main.name);
    }

    [Fact]
    public void CameraPansZoomsAndFollowsWithinTheLimits() {
        using var sim = Started();
        Transform camera = Find("Main Camera").transform;
        // Mouse1, RightArrow and UpArrow each carry 8, then 9 s of frames run. The camera must end
        // at the limits z -5 and y 7, within ToleranceComparer's 0.05.
        sim.Do("key Mouse1 8", "key RightArrow 8", "key UpArrow 8");
        sim.Seconds(9);
        Assert.Equal((-5f, 7f), (camera.position.z, camera.position.y), new ToleranceComparer());
        // Scrolling in by 10 should stop x at 3, and scrolling out by 10 should stop it at 50.
        sim.Do("scroll 10");
        sim.Seconds(2);
        Assert.Equal(3, camera.position.x, 2);
        sim.Do("scroll -10");
        sim.Seconds(2);
        Assert.Equal(50, camera.position.x, 1);
        // With the elevator set as target, an update at height 2 should bring the camera to z 0
        // and y 3.5 within two seconds.
        sim.Find<MouseController>("Main Camera").target = Find("Elevator_0");
        sim.Send(Sim.Update(200, 2));
        sim.Seconds(2);
        Assert.Equal((0f, 3.5f), (camera.position.z, camera.position.y), new ToleranceComparer());
    }

    [Fact]
    public void ClickingTheEngineSilencesTheAlarm() {
        using var sim = Started();
        sim.Seconds(10);
        // After ten seconds, an update reports CABINDOOR_OPENING_0_L as 1 with the cabin at height
        // 0.5. The alarm image must then be on.
        sim.Send(Sim.Update(200, 0.5f, "<CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L>"));
        Assert.True(sim.Find<Image>("Stats/Alarm").enabled);
        // Within two frames of clicking Engine_0, the alarm image and Spot2 turn off and
        // AlarmLight's material is named "Alarm Off".
        sim.Do("click Engine_0");
        sim.Frames(2);
        Assert.False(sim.Find<Image>("Stats/Alarm").enabled);
        Assert.False(sim.Find<Light>("Engine_0/Spot2").enabled);
        Assert.Equal("Alarm Off", sim.Find<Renderer>("Engine_0/AlarmLight").material.name);
    }

    [Fact]
    public void BillboardBlinkAndDoorMoverAnimate() {
        using var sim = Started();
        sim.Do("key N", "click Passenger(Clone)/Avatar");
        Assert.Equal(90, Find("Passenger(Clone)/Avatar/Canvas").transform.eulerAngles.y, 1);
        Renderer sign = sim.Find<Renderer>("soltebex");
        Transform leaf = Find("ShaftLeft_0_0/BackDoor/Long").transform;
        var seen = new HashSet<string>();
        var places = new HashSet<float>();
        // Each of 150 frames adds the sign's material name and the leaf's x, rounded to one
        // decimal, to a set. Both sign names and both x values -1.3 and 0 must turn up. OrderBy
        // sorts "Sign Dim" before "Sign Lit".
        for (int i = 0; i < 150; i++) {
            sim.Frames(1);
            seen.Add(sign.material.name);
            places.Add(MathF.Round(leaf.localPosition.x, 1));
        }
        Assert.Equal(new[] { "Sign Dim", "Sign Lit" }, seen.OrderBy(n => n));
        Assert.Contains(-1.3f, places);
        Assert.Contains(0f, places);
    }

    /// <summary>
    /// Two pairs are equal when each item differs by less than 0.05. GetHashCode returns 0 for
    /// every pair, so Equals alone decides.
    /// </summary>
    class ToleranceComparer : IEqualityComparer<(float, float)> {
        public bool Equals((float, float) a, (float, float) b) => Math.Abs(a.Item1 - b.Item1) < 0.05f && Math.Abs(a.Item2 - b.Item2) < 0.05f;
        public int GetHashCode((float, float) v) => 0;
    }
}
