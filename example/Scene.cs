// The host's scene: what Unity would load from the project's scene and prefabs. Every object has
// the names, components, children and inspector values that the scripts use; the art is blank
// (no meshes; materials are named for what they show). Prefabs sit under an inactive root.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Scene {
    /// <summary>
    /// Layer given to the clickable colliders of the service door, the FIRE keys and the inner
    /// buttons. The camera's layer mask at 149 includes it.
    /// </summary>
    public const int ButtonLayer = 8;
    /// <summary>
    /// One Material per name, filled by Mat, so every lookup of the same name returns the same
    /// instance. Blink's dim material and the engine's alarm-off material are therefore the very
    /// objects already on their renderers.
    /// </summary>
    static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
    /// <summary>
    /// Root of the inactive PREFABS tree. Art and the prefab builders put an object here when no
    /// parent is given.
    /// </summary>
    static Transform prefabs;

    /// <summary>
    /// Clears the host and the held keys first, so a rebuild starts from an empty scene. The
    /// PREFABS root must exist before FillPrefabs, because Art and Obj parent prefabs to it.
    /// </summary>
    public static void Build() {
        Host.Clear();
        Commands.Clear();
        Host.layerNames[0] = "Default";
        Host.layerNames[ButtonLayer] = "Button";
        GameObject root = new GameObject("PREFABS");
        // The root is inactive, so nothing under it is returned by GameObject.Find or
        // FindGameObjectsWithTag, which both check activeInHierarchy.
        root.SetActive(false);
        prefabs = root.transform;

        GameObject camera = Obj("Main Camera", null, new Vector3(12, 2.5f, 0));
        camera.tag = "MainCamera";
        // The camera sits at x 12 and is turned by -90 degrees of yaw.
        camera.transform.rotation = Quaternion.Euler(0, -90, 0);
        MouseController mouse = camera.AddComponent<MouseController>();
        mouse.mainCam = camera.AddComponent<Camera>();
        // Shift binds tighter than |, so this is 1 | 256 = 257: the Default layer and the Button
        // layer.
        mouse.layerMask = 1 | 1 << ButtonLayer;
        mouse.minY = 0.8f;
        mouse.maxY = 5;
        mouse.minZ = -5;
        mouse.maxZ = 5;

        GameObject tcp = Obj("TCPClient");
        TCPClient client = tcp.AddComponent<TCPClient>();
        XMLParser xml = tcp.AddComponent<XMLParser>();
        client.TESTMODE = true;
        client.soundOn = new Sprite { name = "Sound On" };
        client.soundOff = new Sprite { name = "Sound Off" };
        xml.BUILDING = Obj("BUILDING").transform;
        xml.DECORATION = Obj("DECORATION").transform;
        xml.ELEVATORS = Obj("ELEVATORS").transform;
        // Also the slider's starting value at 199, so both start at 50.
        xml.probability = 50;
        // Runs after the parser exists, because FillPrefabs stores every prefab into the parser's
        // fields.
        FillPrefabs(xml);

        Stats stats = Obj("Stats").AddComponent<Stats>();
        stats.xml = xml;
        stats.tcp = client;
        // Every stats label starts with empty text.
        stats.time = Label(stats.transform, "Time", "");
        stats.passengers = Label(stats.transform, "Passengers", "");
        stats.delivered = Label(stats.transform, "Delivered", "");
        stats.percentage = Label(stats.transform, "Percentage", "");
        stats.meanDeliveryTime = Label(stats.transform, "MeanDeliveryTime", "");
        stats.fps = Label(stats.transform, "FPS", "");
        stats.quality = Label(stats.transform, "Quality", "");
        stats.message = Label(stats.transform, "Message", "");
        stats.alarmImg = Obj("Alarm", stats.transform).AddComponent<Image>();
        // The alarm image starts disabled.
        stats.alarmImg.enabled = false;

        Transform canvas = Obj("Canvas").transform;
        GameObject main = Obj("Menu_MAIN", canvas);
        Transform panel = Obj("Panel", main.transform).transform;
        Menu_MAIN menuMain = main.AddComponent<Menu_MAIN>();
        menuMain.UI = main;
        menuMain.start = UIButton(panel, "Button_START", "Start", client.Start_);
        // Finds the Text child that UIButton creates under the button.
        menuMain.startText = menuMain.start.GetComponentInChildren<Text>();
        menuMain.active = Color.white;
        menuMain.inactive = Color.gray;
        UIButton(panel, "Button_SETUP", "Setup", client.Setup);
        UIButton(panel, "Button_HELP", "Help", client.Help);
        UIButton(panel, "Button_MUTE", "", client.Mute);
        // The mute button's label is empty and it gets an Image child with no sprite. This makes
        // the button's children the Text and then the Image.
        Obj("Image", panel.Find("Button_MUTE")).AddComponent<Image>();
        UIButton(panel, "Button_CLOSE", "Close", client.Close);
        UIButton(panel, "Button_QUIT", "Quit", client.Quit);
        // The toggle starts off, since nothing sets isOn here.
        Obj("Toggle_RANDOMIZE", panel).AddComponent<Toggle>().onValueChanged.AddListener(menuMain.randomizeChanged);
        Slider slider = Obj("Slider_PROBABILITY", panel).AddComponent<Slider>();
        // The maximum is 100, so the probability of 50 sits at the middle if the minimum stays 0.
        slider.maxValue = 100;
        slider.value = xml.probability;
        slider.onValueChanged.AddListener(menuMain.probabilityChanged);
        stats.DropDownQuality = Obj("Dropdown_QUALITY", panel).AddComponent<Dropdown>();
        stats.DropDownQuality.onValueChanged.AddListener(menuMain.RenderQualtiyChanged);

        GameObject setup = Obj("Menu_IPSetup", canvas);
        panel = Obj("Panel", setup.transform).transform;
        Menu_IPSetup menuSetup = setup.AddComponent<Menu_IPSetup>();
        menuSetup.UI = setup;
        menuSetup.ip = Obj("InputField_IP", panel).AddComponent<InputField>();
        // The IP field starts with a loopback address, and the port field starts empty.
        menuSetup.ip.text = "127.0.0.1";
        menuSetup.ip.onEndEdit.AddListener(menuSetup.ipChanged);
        menuSetup.port = Obj("InputField_PORT", panel).AddComponent<InputField>();
        menuSetup.port.onEndEdit.AddListener(menuSetup.portChanged);
        // The setup panel's log label starts empty.
        menuSetup.log = Label(panel, "Log", "");
        UIButton(panel, "Button_BACK", "Back", client.Back);

        GameObject help = Obj("Menu_HELP", canvas);
        panel = Obj("Panel", help.transform).transform;
        // The help panel holds one fixed text label and a back button.
        Label(panel, "Text", "Right mouse button and arrow keys pan, the wheel zooms, click a passenger to walk it (WASD, Space, Q), P opens the menu.");
        UIButton(panel, "Button_BACK", "Back", client.Back);

        // The client gets the three menu roots. Each UIButton wired to one of its methods above
        // then acts on these.
        client.UI_main = main;
        client.UI_ipsetup = setup;
        client.UI_help = help;
    }

    /// <summary>
    /// Every prefab built here is a child of the inactive PREFABS root, either through Art with no
    /// parent or through Obj with prefabs given explicitly. Their own parts are parented to the
    /// prefab object.
    /// </summary>
    static void FillPrefabs(XMLParser xml) {
        xml.leftShaft = Shaft("ShaftLeft", -1, false);
        xml.leftShaftDoor = Shaft("ShaftLeftDoor", -1, true);
        xml.rightShaft = Shaft("ShaftRight", 1, false);
        xml.rightShaftDoor = Shaft("ShaftRightDoor", 1, true);
        xml.leftStairs = Art("StairsLeft", Vector3.zero, "Stairs");
        xml.rightStairs = Art("StairsRight", Vector3.zero, "Stairs");
        xml.LeftWall = Art("LeftWall", Vector3.zero, "Wall");
        xml.RightWall = Art("RightWall", Vector3.zero, "Wall");
        xml.basePlates = Art("BasePlates", Vector3.zero, "Concrete");
        xml.plant = Art("Plant", Vector3.zero, "Leaves", "Pot");
        xml.picture = Art("Picture", Vector3.zero, "Frame", "Canvas");
        // The three picture materials come from the cache, like every other material.
        xml.pictures = new List<Material> { Mat("Picture Harbour"), Mat("Picture Mountains"), Mat("Picture Portrait") };
        xml.NULLDoorLeft = Art("NULLDoorLeft", Vector3.zero, "Cabin Wall");
        xml.NULLDoorRight = Art("NULLDoorRight", Vector3.zero, "Cabin Wall");
        xml.outerDoorLeft = Door("OuterDoorLeft", -1.2f);
        xml.outerDoorRight = Door("OuterDoorRight", 1.2f);
        xml.innerDoorLeft = Door("InnerDoorLeft", -1.1f);
        xml.innerDoorRight = Door("InnerDoorRight", 1.1f);
        xml.outerPanelLeft = OuterPanel("OuterPanelLeft", -1);
        xml.outerPanelRight = OuterPanel("OuterPanelRight", 1);
        xml.innerPanel = InnerPanel();
        xml.cabin = Cabin();
        xml.counterWeight = CounterWeight();
        xml.Engine = Engine();
        xml.passenger = Passenger();

        // The sign starts with the dim material on its renderer. Blink gets that same instance as
        // dimMat, plus a separate lit one, with times of 1 and 0.5 and autostart on.
        GameObject sign = Art("soltebex", Vector3.zero, "Sign Dim");
        Blink blink = sign.AddComponent<Blink>();
        blink.litMat = Mat("Sign Lit");
        blink.dimMat = Mat("Sign Dim");
        blink.onTime = 1;
        blink.offTime = 0.5f;
        blink.autostart = true;
        xml.soltebex = sign;
    }

    // side: -1 for the left part of a floor, 1 for the right part.
    static GameObject Shaft(string name, int side, bool entrance) {
        GameObject shaft = Art(name, Vector3.zero, entrance ? "Shaft Door Frame" : "Shaft Wall");
        // Only left parts carry the FloorNumber label.
        if (side < 0) Label(shaft.transform, "FloorNumber", "", new Vector3(-0.85f, 0.9f, -4));
        // Every marker in a shaft part shares this height.
        float y = -0.925f;
        // The markers are empty transforms. Their z is mirrored by side: on the left the door
        // markers sit at -1.5, and on the right at 1.5.
        Obj("POS_BEHIND_DOOR", shaft.transform, new Vector3(-1.5f, y, side * 1.5f));
        Obj("POS_INFRONT_DOOR", shaft.transform, new Vector3(-0.3f, y, side * 1.5f));
        Obj("POS_OUTER_PANEL_1", shaft.transform, new Vector3(0, y, side * 2.3f));
        Obj("POS_OUTER_PANEL_2", shaft.transform, new Vector3(-0.5f, y, side * 2.3f));
        Obj("POS_WAIT_ELEVATOR", shaft.transform, new Vector3(0.7f, y, side * 2f));
        // The inner panel markers are not mirrored, so both sides use the same z values, 0.95 and
        // 0.6.
        Obj("POS_INNER_PANEL_1", shaft.transform, new Vector3(0.35f, y, 0.95f));
        Obj("POS_INNER_PANEL_2", shaft.transform, new Vector3(0.35f, y, 0.6f));
        Obj("POS_EXIT", shaft.transform, new Vector3(-2.5f, y, side * 1.5f));
        // Only the entrance variants get a back door, with a short and a long leaf 0.4 apart in z.
        if (entrance) {
            GameObject backDoor = Obj("BackDoor", shaft.transform, new Vector3(-0.875f, 0, side * 1.5f));
            DoorMover mover = backDoor.AddComponent<DoorMover>();
            mover.goShort = Art("Short", new Vector3(0, 0, -0.2f), "Door", backDoor.transform);
            mover.goLong = Art("Long", new Vector3(0, 0, 0.2f), "Door", backDoor.transform);
        }
        // Only right parts get a service door. Its thin box sits on ButtonLayer so it can be
        // clicked, and its handler ID is SERVICE_DOOR.
        if (side > 0) {
            GameObject door = Art("ServiceDoor", new Vector3(-0.85f, 0, 3.5f), "Service Door", shaft.transform);
            Box(door, new Vector3(0.1f, 1.8f, 0.8f), ButtonLayer);
            ClickHandler handler = door.AddComponent<ClickHandler>();
            handler.ID = "SERVICE_DOOR";
            ServiceDoorController controller = door.AddComponent<ServiceDoorController>();
            // The door starts locked, with three pushes and three messages for each state.
            controller.locked = true;
            controller.pushes = 3;
            controller.lockedMessages = new List<string> { "Locked.", "Staff only!", "It won't open." };
            controller.unlockedMessages = new List<string> { "It moves a bit...", "Push harder!", "Almost..." };
        }
        return shaft;
    }

    static GameObject Door(string name, float z) {
        // The door root is a prefab under PREFABS at the origin. Its two leaves sit at x 0.35 and
        // 1.05, both at the z passed in, such as -1.2 for the outer left door.
        GameObject door = Obj(name, prefabs, Vector3.zero);
        DoorController controller = door.AddComponent<DoorController>();
        controller.shortDoor = Art("ShortDoor", new Vector3(0.35f, 0, z), "Door", door.transform);
        controller.longDoor = Art("LongDoor", new Vector3(1.05f, 0, z), "Door", door.transform);
        controller.DoorAudio = door.AddComponent<AudioSource>();
        return door;
    }

    static GameObject OuterPanel(string name, int side) {
        GameObject panel = Obj(name, prefabs);
        // Base point of the panel parts. The frame, keys, direction lights, floor indicator, FIRE
        // key and lever are all offset from it, with z mirrored by side.
        Vector3 at = new Vector3(-0.85f, 0.2f, side * 2.3f);
        Art("Frame", at, "Panel Frame", panel.transform);
        OuterPanelController opc = panel.AddComponent<OuterPanelController>();
        opc.dimMaterial = Mat("Arrow Dim");
        opc.brightMaterial = Mat("Arrow Lit");
        opc.dimMaterialAscDescIndicator = Mat("Direction Dim");
        opc.brightMaterialAscDescIndicator = Mat("Direction Lit");
        // The arrow keys are put on layer 0, not ButtonLayer. Both layers are in the camera mask
        // of 257.
        opc.indicatorUP = PanelKey("KeyIndicatorUP", panel, at + new Vector3(0, 0.05f, 0), "UP", 0);
        opc.indicatorDOWN = PanelKey("KeyIndicatorDOWN", panel, at + new Vector3(0, -0.05f, 0), "DOWN", 0);
        opc.indicatorAscDescUP = Art("AscDescUP", at + new Vector3(0, 0.3f, -0.05f), "Direction Dim", panel.transform);
        opc.indicatorAscDescDOWN = Art("AscDescDOWN", at + new Vector3(0, 0.3f, 0.05f), "Direction Dim", panel.transform);
        opc.floorIndicator = Obj("FloorIndicator", panel.transform, at + new Vector3(0, 0.4f, 0));
        Label(opc.floorIndicator.transform, "Text", "");
        opc.opAudio = panel.AddComponent<AudioSource>();
        opc.klickKlack = new AudioClip { name = "klick klack" };
        // The FIRE key goes on ButtonLayer. Its handler is then given the lever at 328, which
        // turns from identity to 90 degrees about z over one second.
        GameObject fire = PanelKey("FIRE", panel, at + new Vector3(0, -0.25f, side * 0.3f), "FIRE", ButtonLayer);
        GameObject lever = Art("LeverHinge", at + new Vector3(0, -0.25f, side * 0.45f), "Lever", panel.transform);
        LeverController leverController = lever.AddComponent<LeverController>();
        leverController.startAngle = Quaternion.identity;
        leverController.endAngle = Quaternion.Euler(0, 0, 90);
        leverController.animationTime = 1;
        fire.GetComponent<ClickHandler>().leverHinge = lever;
        return panel;
    }

    static GameObject PanelKey(string name, GameObject panel, Vector3 position, string id, int layer) {
        GameObject key = Art(name, position, "Panel Frame", panel.transform);
        // Replaces the single material that Art set with two: the frame, then Fire Glass for the
        // FIRE key or Arrow Dim for every other key.
        key.GetComponent<MeshRenderer>().sharedMaterials = new[] { Mat("Panel Frame"), Mat(id == "FIRE" ? "Fire Glass" : "Arrow Dim") };
        Box(key, new Vector3(0.02f, 0.08f, 0.08f), layer);
        ClickHandler handler = key.AddComponent<ClickHandler>();
        // The handler gets the panel root and the given ID, such as UP or DOWN.
        handler.panel = panel;
        handler.ID = id;
        return key;
    }

    static GameObject InnerPanel() {
        GameObject panel = Obj("InnerPanel", prefabs, Vector3.zero);
        InnerPanelController ipc = panel.AddComponent<InnerPanelController>();
        // FloorButton is its own prefab under PREFABS. It has no panel, an empty label and a Cube
        // child, unlike the other buttons, which are children of the panel.
        GameObject floorButton = InnerButton("FloorButton", prefabs, Vector3.zero, null, "");
        Art("Cube", Vector3.zero, "Button", floorButton.transform);
        ipc.FloorButton = floorButton;
        // Open, close and high-priority buttons sit 0.1 apart in z at the same height.
        ipc.openButton = InnerButton("OPEN", panel.transform, new Vector3(0, 0.225f, 0), panel, "<|>");
        ipc.closeButton = InnerButton("CLOSE", panel.transform, new Vector3(0, 0.225f, 0.1f), panel, ">|<");
        ipc.highPrioButton = InnerButton("HighPrioButton", panel.transform, new Vector3(0, 0.225f, 0.2f), panel, "!");
        // Replaces the ID that InnerButton set from the name, HighPrioButton, with HIGHPRIO. OPEN,
        // CLOSE and FloorButton keep their names as IDs.
        ipc.highPrioButton.GetComponent<ClickHandler>().ID = "HIGHPRIO";
        Art("Cube", Vector3.zero, "Button", ipc.highPrioButton.transform);
        ipc.overloadIndicator = Obj("Overload", panel.transform, new Vector3(0, 0.9f, 0.3f));
        Label(ipc.overloadIndicator.transform, "Text", "OVERLOAD");
        ipc.floorIndicator = Obj("FloorIndicator", panel.transform, new Vector3(0, 0.9f, 0));
        Label(ipc.floorIndicator.transform, "Text", "");
        ipc.indicatorAscDescUP = Art("AscDescUP", new Vector3(0, 0.9f, 0.1f), "Direction Dim", panel.transform);
        ipc.indicatorAscDescDOWN = Art("AscDescDOWN", new Vector3(0, 0.9f, 0.2f), "Direction Dim", panel.transform);
        ipc.ipAudio = panel.AddComponent<AudioSource>();
        ipc.beepbeep = new AudioClip { name = "beep beep" };
        ipc.dimColor = Color.gray;
        ipc.brightColor = Color.white;
        // The overload text dims to dark red and brightens to pure red.
        ipc.dimColorOL = new Color(0.3f, 0, 0);
        ipc.brightColorOL = Color.red;
        ipc.dimMaterialAscDescIndicator = Mat("Direction Dim");
        ipc.brightMaterialAscDescIndicator = Mat("Direction Lit");
        return panel;
    }

    static GameObject InnerButton(string name, Transform parent, Vector3 position, GameObject panel, string text) {
        GameObject button = Obj(name, parent, position);
        // Every inner button gets the same small box on ButtonLayer and a Text child holding its
        // label.
        Box(button, new Vector3(0.02f, 0.08f, 0.08f), ButtonLayer);
        Label(button.transform, "Text", text);
        ClickHandler handler = button.AddComponent<ClickHandler>();
        handler.panel = panel;
        handler.ID = name;
        return button;
    }

    static GameObject Cabin() {
        // The cabin's renderer shows two materials, the floor and then the wall.
        GameObject cabin = Art("Cabin", Vector3.zero, "Cabin Floor", "Cabin Wall");
        cabin.AddComponent<CabinMover>();
        ElevatorController ec = cabin.AddComponent<ElevatorController>();
        // The rigidbody is kinematic, so it takes part in collisions without being moved by
        // physics.
        cabin.AddComponent<Rigidbody>().isKinematic = true;
        Label(cabin.transform, "Letter", "", new Vector3(0.7f, 1, 0));
        ec.cabinAudio = cabin.AddComponent<AudioSource>();
        ec.cabinAudioClips = new List<AudioClip>();
        // Twenty clips named floor 0 to floor 19, in floor order.
        for (int floor = 0; floor < 20; floor++) ec.cabinAudioClips.Add(new AudioClip { name = "floor " + floor });
        ec.cables = new List<GameObject> { Art("Cable", new Vector3(0.7f, 1, 0), "Steel", cabin.transform) };
        // Pass 0 builds the left barrier at z -1.1 and pass 1 the right one at 1.1. Each barrier
        // gets its side index and a small target box 1.4 ahead in x, on layer 0. Both targets
        // share one name.
        for (int side = 0; side < 2; side++) {
            float z = side == 0 ? -1.1f : 1.1f;
            LightBarrierController barrier = Obj(side == 0 ? "LightBarrierLeft" : "LightBarrierRight", cabin.transform, new Vector3(0, -0.3f, z)).AddComponent<LightBarrierController>();
            barrier.side = side;
            Box(Obj("lightBarrierTarget", cabin.transform, new Vector3(1.4f, -0.3f, z)), new Vector3(0.05f, 0.05f, 0.05f), 0);
        }
        GameObject floorTrigger = Obj("CabinFloor", cabin.transform, new Vector3(0.7f, 0, 0));
        floorTrigger.tag = "CabinFloor";
        // A trigger box over the cabin floor, tagged CabinFloor.
        Box(floorTrigger, new Vector3(1.3f, 0.2f, 2.2f), 0).isTrigger = true;
        return cabin;
    }

    static GameObject CounterWeight() {
        GameObject weight = Art("CounterWeight", Vector3.zero, "Steel");
        // The counterweight's single cable hangs 1 above its origin.
        weight.AddComponent<CounterWeightController>().cables = new List<GameObject> { Art("Cable", new Vector3(0, 1, 0), "Steel", weight.transform) };
        return weight;
    }

    static GameObject Engine() {
        GameObject engine = Art("Engine", Vector3.zero, "Engine");
        // The engine box is on layer 0. The two rolls, at z -0.3 and 0.3, are given radii of 0.3
        // and 0.2.
        Box(engine, new Vector3(1.2f, 0.8f, 1.2f), 0);
        EngineController controller = engine.AddComponent<EngineController>();
        controller.rollOne = Art("RollOne", new Vector3(0, 0.2f, -0.3f), "Steel", engine.transform);
        controller.rollTwo = Art("RollTwo", new Vector3(0, 0.2f, 0.3f), "Steel", engine.transform);
        controller.rollOneRadius = 0.3f;
        controller.rollTwoRadius = 0.2f;
        controller.alarmLight_off = Mat("Alarm Off");
        controller.alarmLight_on = Mat("Alarm On");
        // The alarm light starts with the same cached Alarm Off material as alarmLight_off.
        controller.alarmLight = Art("AlarmLight", new Vector3(0, 0.6f, 0), "Alarm Off", engine.transform);
        controller.alarmLight.AddComponent<AudioSource>();
        controller.spot1 = Obj("Spot1", engine.transform, new Vector3(0, 0.6f, -0.1f)).AddComponent<Light>();
        controller.spot2 = Obj("Spot2", engine.transform, new Vector3(0, 0.6f, 0.1f)).AddComponent<Light>();
        // Both spots start disabled.
        controller.spot1.enabled = controller.spot2.enabled = false;
        return engine;
    }

    static GameObject Passenger() {
        GameObject passenger = Obj("Passenger", prefabs, Vector3.zero);
        // The passenger prefab is tagged Player and carries a kinematic rigidbody.
        passenger.tag = "Player";
        PassengerController pc = passenger.AddComponent<PassengerController>();
        passenger.AddComponent<Rigidbody>().isKinematic = true;
        // The go and stop triggers lead to the walking blend tree and to idle, with a 0.1
        // transition.
        passenger.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController {
            triggerStates = { ["go"] = "Blend Tree 0", ["stop"] = "idle" },
            walkState = "Blend Tree 0",
            forwardParameter = "forward",
            strafeParameter = "strafe",
            transitionTime = 0.1f,
        };
        // The curve rises from 0 at time 0 to 1 at 0.5, then falls back to 0 at time 1.
        pc.ikWeight = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
        GameObject avatar = Art("Avatar", new Vector3(0, 0.9f, 0), "Skin", "Clothes", passenger.transform);
        CapsuleCollider body = avatar.AddComponent<CapsuleCollider>();
        body.radius = 0.25f;
        body.height = 1.8f;
        // The body capsule is 0.25 in radius and 1.8 tall, and starts disabled.
        body.enabled = false;
        GameObject canvas = Obj("Canvas", avatar.transform, new Vector3(0, 1.2f, 0));
        canvas.AddComponent<Billboard>().orientation = new Vector3(0, 90, 0);
        pc.id = Label(canvas.transform, "ID", "");
        pc.plan = Label(canvas.transform, "Plan", "");
        pc.time = Label(canvas.transform, "Time", "");
        pc.weight = Label(canvas.transform, "Weight", "");
        // The canvas holding the ID, plan, time and weight labels starts hidden. Its Billboard is
        // given an orientation of 90 degrees of yaw.
        canvas.SetActive(false);
        pc.POS = Obj("POS", passenger.transform, Vector3.zero).transform;
        pc.fpvMount = Obj("fpvMount", passenger.transform, new Vector3(0, 1.6f, 0.1f)).transform;
        GameObject cam = Obj("fpvCam", pc.fpvMount, Vector3.zero);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<OVRCameraRig>();
        // The first-person camera is tagged MainCamera like the scene camera, but starts inactive
        // under the fpvMount, which is 1.6 up.
        cam.SetActive(false);
        pc.fpvCam = cam.transform;
        pc.fpvCamera = cam;
        return passenger;
    }

    static GameObject Obj(string name, Transform parent = null, Vector3 position = default) {
        GameObject g = new GameObject(name);
        // The parent is set first, so the position is local to the parent, or world when the
        // parent is null.
        g.transform.parent = parent;
        g.transform.localPosition = position;
        return g;
    }

    // A blank piece of art: an object whose renderer shows the named materials (a prefab when no parent is given).
    static GameObject Art(string name, Vector3 position, string material, Transform parent = null) => Art(name, position, material, null, parent);

    static GameObject Art(string name, Vector3 position, string material, string second, Transform parent = null) {
        // No parent means the PREFABS root. A null second material gives a one-material renderer.
        GameObject g = Obj(name, parent ?? prefabs, position);
        g.AddComponent<MeshRenderer>().sharedMaterials = second == null ? new[] { Mat(material) } : new[] { Mat(material), Mat(second) };
        return g;
    }

    static Material Mat(string name) {
        // Creates the material only on the first request for a name.
        if (!materials.TryGetValue(name, out Material m)) materials[name] = m = new Material(name);
        return m;
    }

    static BoxCollider Box(GameObject g, Vector3 size, int layer) {
        // Sets the layer of the object itself. Its children keep their own layers.
        g.layer = layer;
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    static Text Label(Transform parent, string name, string text, Vector3 position = default) {
        Text label = Obj(name, parent, position).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button UIButton(Transform parent, string name, string text, System.Action handler) {
        Button button = Obj(name, parent).AddComponent<Button>();
        // The button's label is a child named Text, which is what 187 finds.
        Label(button.transform, "Text", text);
        button.onClick.AddListener(handler);
        return button;
    }
}
