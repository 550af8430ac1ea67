/*
 * Feeds passenger and update lines to the client and follows the passengers it spawns, found by
 * the Player tag, through their states. Each test then checks the messages sent back and the stats
 * texts. AddPassenger builds one passenger for elevator 0 weighing 80. Indication puts one floor
 * value into all three indicators, and OpenAtGround reports both cabin doors and floor 0's
 * entrance as opening.
 */
using UnityEngine;
using UnityEngine.UI;

public class PassengerTests {
    const string OpenAtGround = "<CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L><CABINDOOR_OPENING_0_R>1</CABINDOOR_OPENING_0_R><ENTRANCEDOOR_OPENING_0_0>1</ENTRANCEDOOR_OPENING_0_0>";

    /// <summary>
    /// The bool is written through its ToString, so USESHIGHPRIO holds True or False.
    /// </summary>
    static string AddPassenger(int from, int to, float activation, bool highPriority = false) =>
        $"<SERVER><ADDPASSENGER/><STARTINGFLOOR>{from}</STARTINGFLOOR><DESTINATIONFLOOR>{to}</DESTINATIONFLOOR><ELEVATOR>0</ELEVATOR>"
        + $"<ACTIVATIONTIME>{activation}</ACTIVATIONTIME><WEIGHT>80</WEIGHT><USESHIGHPRIO>{highPriority}</USESHIGHPRIO></SERVER>";

    /// <summary>
    /// For floor 1 this yields EP_FLOOR_INDICATION_0_0, _0_1 and _0_2, each holding 1.
    /// </summary>
    static string Indication(int floor) => string.Concat(Enumerable.Range(0, 3).Select(f => $"<EP_FLOOR_INDICATION_0_{f}>{floor}</EP_FLOOR_INDICATION_0_{f}>"));

    static PassengerController[] Passengers() => GameObject.FindGameObjectsWithTag("Player").Select(p => p.GetComponent<PassengerController>()).ToArray();

    [Theory]
    [InlineData(false, "100 0 0,300 0 80,200 0 2,301 0 80")]
    [InlineData(true, "100 0 0,300 0 80,201 0 0,200 0 2,301 0 80")]
    public void PassengerCallsEntersPressesRidesAndLeaves(bool highPriority, string expected) {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, AddPassenger(0, 2, 1, highPriority), Sim.Update(2000, 0, OpenAtGround));
        sim.Seconds(14);
        Assert.Equal(PassengerController.STATE.WAITFORDESTINATION, Passengers().Single().myState);
        sim.Send(Sim.Update(2100, 0));
        // Twenty updates raise the height from 0.2 to 4 in steps of 0.2 every 100 ms. Because i /
        // 10 is integer division, the indicators show 0 for i 1–9, 1 for 10–19, and 2 at 20.
        for (int i = 1; i <= 20; i++) sim.Send(Sim.Update(2100 + i * 100, i * 0.2f, Indication(i / 10)));
        sim.Frames(5);
        Assert.Equal(3.075f, Passengers().Single().transform.position.y, 2);
        sim.Send(Sim.Update(4300, 4, "<CABINDOOR_OPENING_0_L>1</CABINDOOR_OPENING_0_L><ENTRANCEDOOR_OPENING_0_2>1</ENTRANCEDOOR_OPENING_0_2>"));
        sim.Seconds(8);
        Assert.Empty(Passengers());
        // Messages starting with "40" are dropped before joining, so the expected list holds only
        // the other actions.
        Assert.Equal(expected, string.Join(",", sim.Sent().Where(m => !m.StartsWith("40"))));
        // One passenger added and one delivered should give 100%.
        Assert.Equal(("1", "1", "100%"), (sim.Find<Text>("Stats/Passengers").text, sim.Find<Text>("Stats/Delivered").text, sim.Find<Text>("Stats/Percentage").text));
        Assert.EndsWith(" sec", sim.Find<Text>("Stats/MeanDeliveryTime").text);
    }

    [Fact]
    public void PassengerArrivingBeforeItReachedItsPlaceInTheCabinLeavesByTheWaitingPlace() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup, AddPassenger(0, 1, 1), Sim.Update(2000, 0, OpenAtGround + "<ENTRANCEDOOR_OPENING_0_1>1</ENTRANCEDOOR_OPENING_0_1>"));
        PassengerController passenger = null;
        // SingleOrDefault stays null until the passenger spawns. A null passenger compares unequal
        // to WAITFORDESTINATION, so the loop keeps stepping, for up to 1000 frames.
        for (int i = 0; i < 1000 && passenger?.myState != PassengerController.STATE.WAITFORDESTINATION; i++) {
            sim.Frames(1);
            passenger = Passengers().SingleOrDefault();
        }
        // Ten updates bring the height to 2; the indicators show 1 only at i = 10.
        for (int i = 1; i <= 10; i++) sim.Send(Sim.Update(2000 + i * 100, i * 0.2f, Indication(i / 10)));
        for (int i = 0; i < 1000 && passenger.myState != PassengerController.STATE.GOTOEXIT; i++) sim.Frames(1);
        // The exit point must lie at floor 1's waiting place: y within 0.2 and horizontal distance
        // within 0.15.
        Vector3 wait = GameObject.Find("ShaftLeft_0_1/POS_WAIT_ELEVATOR").transform.position, at = passenger.POS.position;
        Assert.Equal(wait.y, at.y, 0.2f);
        Assert.InRange(Vector3.Distance(new Vector3(wait.x, 0, wait.z), new Vector3(at.x, 0, at.z)), 0, 0.15f);
    }

    [Fact]
    public void PassengerCrossingTheRightCabinDoorBlocksAndClearsItsLightBarrierAndLoadsItsWeight() {
        using var sim = new Sim();
        sim.Accept();
        // The setup is edited to set DOORRIGHT_0 and SIDE_0_0 to 1, and the weight is raised to
        // 120. The expected result is 400 0 1 then 401 0 1, plus a 300 carrying 120.
        sim.Send(Sim.Setup.Replace("<DOORRIGHT_0>0", "<DOORRIGHT_0>1").Replace("<SIDE_0_0>0", "<SIDE_0_0>1"), AddPassenger(0, 2, 1).Replace("<WEIGHT>80", "<WEIGHT>120"), Sim.Update(2000, 0, OpenAtGround));
        sim.Seconds(12);
        Assert.Equal(new[] { "400 0 1", "401 0 1" }, sim.Sent().Where(m => m.StartsWith("40")));
        Assert.Contains("300 0 120", sim.Sent());
    }

    [Fact]
    public void RandomizerAddsWalkingPassengers() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup);
        // At probability 100 with randomize on, 60 s after a 100000 ms update should leave
        // passengers that are past WAITFORACTIVATION and include at least one high-priority user.
        sim.Do("set Slider_PROBABILITY 100", "click Toggle_RANDOMIZE");
        sim.Send(Sim.Update(100000, 0));
        sim.Seconds(60);
        Assert.NotEmpty(Passengers());
        Assert.All(Passengers(), p => Assert.NotEqual(PassengerController.STATE.WAITFORACTIVATION, p.myState));
        Assert.Equal(Passengers().Length.ToString(), sim.Find<Text>("Stats/Passengers").text);
        Assert.Contains(Passengers(), p => p.USEHIGHPRIO);
    }

    [Fact]
    public void FifthPassengerWaitingAtAFullFloorLeaves() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup);
        // Five passengers get activation times 1.5 s apart. Only four remain, all waiting, yet the
        // Passengers text counts all 5 added.
        for (int i = 1; i <= 5; i++) sim.Send(AddPassenger(0, 2, i * 1.5f));
        sim.Send(Sim.Update(100, 0));
        for (int i = 1; i <= 15; i++) sim.Send(Sim.Update(i * 1000, 0));
        sim.Seconds(10);
        Assert.Equal(4, Passengers().Count(p => p.myState == PassengerController.STATE.WAITFORELEVATOR));
        Assert.Equal(4, Passengers().Length);
        Assert.Equal("5", sim.Find<Text>("Stats/Passengers").text);
    }
}
