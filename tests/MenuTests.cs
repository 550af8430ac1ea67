/*
 * Checks the menus and settings through Sim: which menu objects exist after each click or key,
 * what start and quit send, how the IP and port fields clamp and persist, and whether mute,
 * randomize, probability and quality survive a rebuilt scene. Tests without Accept run two frames
 * first, before clicking. Tests that rebuild call Scene.Build, run frames and then look the
 * components up again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTests {
    static GameObject Find(string name) => GameObject.Find(name);

    [Fact]
    public void StartSendsOneAndPOpensAndClosesTheMenu() {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup);
        sim.Do("click Button_START");
        // Start sends 1 0 0 and removes Menu_MAIN; P brings it back.
        Assert.Equal(new[] { "1 0 0" }, sim.Sent());
        Assert.Null(Find("Menu_MAIN"));
        sim.Do("key P");
        Assert.NotNull(Find("Menu_MAIN"));
        sim.Send(Sim.Update(100, 0));
        // After an update, a second Start click sends nothing more, since Sent still holds one
        // entry, and P closes the menu.
        sim.Do("click Button_START", "key P");
        Assert.Null(Find("Menu_MAIN"));
        Assert.Equal(new[] { "1 0 0" }, sim.Sent());
    }

    [Fact]
    public void SetupHelpBackAndCloseSwitchMenus() {
        using var sim = new Sim();
        sim.Frames(2);
        sim.Do("click Button_SETUP");
        // A tuple of presence flags checks both menus in one assertion: Menu_MAIN gone and the
        // other menu shown.
        Assert.Equal((false, true), (Find("Menu_MAIN") != null, Find("Menu_IPSetup") != null));
        sim.Do("click Button_BACK", "click Button_HELP");
        Assert.Equal((false, true), (Find("Menu_MAIN") != null, Find("Menu_HELP") != null));
        sim.Do("click Button_BACK");
        Assert.NotNull(Find("Menu_MAIN"));
        sim.Do("click Button_CLOSE");
        Assert.Null(Find("Canvas/Menu_MAIN"));
        // Closing must also clear MouseController.menu.
        Assert.False(sim.Find<MouseController>("Main Camera").menu);
    }

    [Theory]
    [InlineData("click Button_QUIT")]
    [InlineData("key Escape")]
    public void QuitSendsTwoAndEnds(string command) {
        using var sim = new Sim();
        sim.Accept();
        sim.Send(Sim.Setup);
        // The quit button and Escape are each expected to send 2 0 0 and set Host.HasQuit, while
        // Elevator_0 still exists.
        Commands.Apply(command);
        Thread.Sleep(100); // the read that the closed connection left pending has failed by the next frame
        sim.Frames(1);
        Assert.True(Host.HasQuit);
        Assert.Equal(new[] { "2 0 0" }, sim.Sent());
        Assert.NotNull(Find("Elevator_0"));
    }

    [Fact]
    public void IpAndPortAreCheckedAndKept() {
        using var sim = new Sim();
        sim.Frames(2);
        sim.Do("click Button_SETUP", "type InputField_IP 300.1.2.3");
        TCPClient client = sim.Find<TCPClient>("TCPClient");
        Assert.Equal(("127.0.0.1", "127.0.0.1"), (client.IP, sim.Find<InputField>("InputField_IP").text));
        sim.Do("type InputField_IP 127.0.0.2", "type InputField_PORT 99999");
        Assert.Equal(65000, client.Port);
        sim.Do("type InputField_PORT 80");
        Assert.Equal((1025, "1025"), (client.Port, sim.Find<InputField>("InputField_PORT").text));
        sim.Do("type InputField_PORT port");
        Assert.Equal(10815, client.Port);
        Scene.Build();
        sim.Frames(1);
        client = sim.Find<TCPClient>("TCPClient");
        Assert.Equal(("127.0.0.2", 10815), (client.IP, client.Port));
    }

    [Fact]
    public void CommandsThatMissTheirObjectOrValueAreRefusedAndTheHostGoesOn() {
        using var sim = new Sim();
        sim.Frames(2);
        // Each of the first six commands has a wrong object or a value that is not usable.
        // Button_START is neither a field nor a slider, "high", "soon" and "up" are not numbers,
        // and KeyCode has no plain Shift. All must be refused without stopping later commands, so
        // Setup still opens and probability stays 50.
        sim.Do("type Button_START 127.0.0.2", "set Button_START 3", "set Slider_PROBABILITY high", "key Shift", "key W soon", "scroll up", "click Button_SETUP");
        Assert.NotNull(Find("Menu_IPSetup"));
        Assert.Equal(50, sim.Find<XMLParser>("TCPClient").probability);
    }

    [Fact]
    public void ConnectionLogKeepsSixLines() {
        using var sim = new Sim();
        sim.Frames(2);
        Menu_IPSetup menu = sim.Find<TCPClient>("TCPClient").UI_ipsetup.GetComponent<Menu_IPSetup>();
        // Eight lines, 2 to 9, go in; only the last six, 4 to 9, remain.
        for (int i = 2; i <= 9; i++) menu.enterLog("line " + i + "\n");
        Assert.Equal("line 4\nline 5\nline 6\nline 7\nline 8\nline 9\n", menu.log.text);
    }

    [Theory]
    [InlineData(4, "Very High")]
    [InlineData(0, "Very Low")]
    public void MuteRandomizeProbabilityAndQualityAreKept(int level, string quality) {
        using var sim = new Sim();
        sim.Accept();
        // After two MUTE clicks the test expects the sound-off sprite and AudioListener.pause set
        // to true.
        sim.Do("click Button_MUTE", "click Button_MUTE", "click Toggle_RANDOMIZE", "set Slider_PROBABILITY 30", "set Dropdown_QUALITY " + level);
        XMLParser xml = sim.Find<XMLParser>("TCPClient");
        Assert.Equal((true, 30), (xml.randomizePassangers, xml.probability));
        Assert.Equal(("Sound Off", true), (sim.Find<Image>("Button_MUTE/Image").sprite.name, AudioListener.pause));
        Assert.Equal((level, quality), (QualitySettings.level, sim.Find<Text>("Stats/Quality").text));
        // Escape ends the run, then quality is reset to 2 and pause cleared. The asserts after
        // Scene.Build therefore pass only if the rebuilt scene restores the saved values.
        sim.Do("key Escape");
        QualitySettings.SetQualityLevel(2, true);
        AudioListener.pause = false;
        Scene.Build();
        sim.Frames(2);
        xml = sim.Find<XMLParser>("TCPClient");
        Assert.Equal((true, 30), (xml.randomizePassangers, xml.probability));
        Assert.True(sim.Find<Toggle>("Toggle_RANDOMIZE").isOn);
        Assert.Equal(("Sound Off", true), (sim.Find<Image>("Button_MUTE/Image").sprite.name, AudioListener.pause));
        Assert.Equal((level, level, quality), (QualitySettings.level, sim.Find<Dropdown>("Dropdown_QUALITY").value, sim.Find<Text>("Stats/Quality").text));
    }
}
