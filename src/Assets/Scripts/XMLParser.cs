/*
 * Builds and drives a 3D elevator simulation from flat XML messages. Parse turns a message into a
 * tag-to-text dictionary, and interpret hands it to setup, update or addPassenger depending on
 * which marker keys it contains. setup must run before update or addPassenger, because it creates
 * the cabins, doors, panels and engines and fills the per-elevator lists that the other two index
 * by elevator and floor number. update then pushes heights, door openings and lamp states into
 * those objects and raises throttled safety alarms, which go to an append-only error log opened in
 * Start. Random passengers come from FixedUpdate once simulation time has started, and
 * buildTestEnv and destroyTestEnv build and tear down a fixed layout outside the message flow.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System;
using System.Globalization;
using Debug = UnityEngine.Debug;

/// <summary>
/// Most built objects are parented under BUILDING, DECORATION, ELEVATORS or a cabin, and
/// destroyTestEnv relies on this to remove them. Passengers are not parented; they are found by tag
/// instead.
/// </summary>
public class XMLParser : MonoBehaviour {
    //Virtual model building and elevator:

    public Transform BUILDING;
    /// <summary>
    /// DECORATION collects the randomly placed plants and pictures. ELEVATORS collects cabins and
    /// counterweights. Shafts, outer doors, panels, stairs, walls and engines go under BUILDING.
    /// </summary>
    public Transform DECORATION;
    public Transform ELEVATORS;

    /// <summary>
    /// The ...ShaftDoor prefabs are used on a side that has an entrance at that floor. The plain
    /// shaft prefabs are used where that side has none.
    /// </summary>
    public GameObject leftShaftDoor;
    public GameObject rightShaftDoor;

    /// <summary>
    /// Both right shaft prefabs need a ServiceDoorController in their children, because setup reads
    /// it on every right-side piece.
    /// </summary>
    public GameObject leftShaft;
    public GameObject rightShaft;

    public GameObject leftStairs;
    public GameObject rightStairs;

    /// <summary>
    /// The cabin prefab must carry CabinMover, ElevatorController, a UI Text child and at least two
    /// LightBarrierController children, since setup uses all of them without checks.
    /// </summary>
    public GameObject cabin;
    public GameObject innerPanel;
    public GameObject counterWeight;
    public GameObject Engine;

    /// <summary>
    /// basePlates is placed once per elevator at ground level. soltebex is placed once, at roof
    /// height over the last elevator.
    /// </summary>
    public GameObject basePlates;
    public GameObject soltebex;

    public GameObject outerDoorRight;
    public GameObject outerDoorLeft;

    /// <summary>
    /// An inner door prefab is attached to the cabin when the elevator has a door on that side. The
    /// NULLDoor prefab is attached instead when it has none, so each cabin gets one left and one
    /// right door child.
    /// </summary>
    public GameObject innerDoorRight;
    public GameObject innerDoorLeft;

    public GameObject NULLDoorRight;
    public GameObject NULLDoorLeft;

    /// <summary>
    /// Outer panel prefabs need an OuterPanelController with indicatorUP and indicatorDOWN objects,
    /// which setup disables at the end entrances.
    /// </summary>
    public GameObject outerPanelRight;
    public GameObject outerPanelLeft;

    public GameObject LeftWall;
    public GameObject RightWall;

    /// <summary>
    /// pictures must hold at least one material, and the picture prefab's renderer needs at least
    /// two material slots, because slot 1 is overwritten.
    /// </summary>
    public GameObject plant;
    public GameObject picture;
    public List<Material> pictures;
    /// <summary>
    /// The passenger prefab needs a PassengerController. addPassenger, createDummy and
    /// destroyTestEnv all fetch it.
    /// </summary>
    public GameObject passenger;

    //simulation variables
    private List<GameObject> elevators;
    /// <summary>
    /// These lists are indexed by elevator number and rebuilt by setup. elevators[e] is the cabin
    /// object that update moves.
    /// </summary>
    private List<GameObject> counterWeights;
    private List<GameObject> innerPanels;
    /// <summary>
    /// outerPanels[e][f] and outerDoors[e][f] have one slot per floor. A slot is null where
    /// elevator e has no entrance at floor f, so every read checks for null first.
    /// </summary>
    private List<List<GameObject>> outerPanels;
    private List<List<GameObject>> outerDoors;
    /// <summary>
    /// Holds each elevator's height from the previous update, used to decide whether the cabin
    /// moved. Entries start at 0.
    /// </summary>
    private List<float> lastElevatorPositions;

    /// <summary>
    /// Both counts are overwritten by setup and buildTestEnv. update, randomizePassanger and
    /// createDummy read them as the current layout size.
    /// </summary>
    public Int32 numberOfFloors;
    public Int32 numberOfElevators;
    /// <summary>
    /// hasDoorLeft[e] and hasDoorRight[e] say whether the cabin of elevator e has a real door on
    /// that side. They decide which door prefab is attached and whether door positions from update
    /// are applied.
    /// </summary>
    private List<Boolean> hasDoorLeft;
    private List<Boolean> hasDoorRight;

    /// <summary>
    /// Numbers are parsed with the invariant culture so that a value like "1.5" reads with a dot
    /// decimal separator regardless of the system locale.
    /// </summary>
    private CultureInfo ivc = CultureInfo.InvariantCulture;
    /// <summary>
    /// Parse empties, refills and returns this one instance. A dictionary returned earlier
    /// therefore changes on the next Parse call. buildTestEnv also reads door and entrance keys
    /// from it.
    /// </summary>
    private Dictionary<String, String> dict = new Dictionary<String, String>();

    /// <summary>
    /// Milliseconds taken from TIMESTAMP_MS. It stays 0 until an update supplies a value, and that
    /// keeps random passengers switched off.
    /// </summary>
    public Int32 simTime;
    /// <summary>
    /// ipcs[e] is the inner panel controller of elevator e, or null when setup built no panel for
    /// it. The null keeps indices aligned with elevator numbers.
    /// </summary>
    private List<InnerPanelController> ipcs;
    /// <summary>
    /// EntranceLeftAtFloor[e] lists the floors where elevator e has a left entrance, in ascending
    /// order because the floor loop adds them upward. EntranceRightAtFloor does the same for the
    /// right side.
    /// </summary>
    private List<List<Int32>> EntranceLeftAtFloor;
    private List<List<Int32>> EntranceRightAtFloor;

    /// <summary>
    /// When randomizePassangers is set, probability is turned into a per-FixedUpdate chance in
    /// randomizePassanger.
    /// </summary>
    public Boolean randomizePassangers;
    public Int32 probability;

    private Stats stats;

    private StreamWriter errorLog;
    private String errorLogFile = "errorLog.txt";
    /// <summary>
    /// Each field holds the Time.time of the last alarm of its kind. There is one field per kind,
    /// shared by all elevators and floors, so each kind is logged at most once per 10 seconds in
    /// total. Because they start at 0, no alarm can fire before Time.time passes 10.
    /// </summary>
    private float errorTimeRightDoor = 0;
    private float errorTimeLeftDoor = 0;
    private float errorTimeMovingOnOpenDoor = 0;
    private float errorTimeEntranceDoor = 0;

    // Use this for initialization
    void Start() {
        // A scene object named Stats carrying a Stats component is required. GameObject.Find
        // returns null otherwise, and GetComponent would then throw.
        stats = GameObject.Find("Stats").GetComponent<Stats>();

        // The lists are created here rather than at declaration, so setup, update and the other
        // methods need Start to have run first.
        elevators = new List<GameObject>();
        counterWeights = new List<GameObject>();
        innerPanels = new List<GameObject>();
        outerPanels = new List<List<GameObject>>();
        outerDoors = new List<List<GameObject>>();
        hasDoorLeft = new List<bool>();
        hasDoorRight = new List<bool>();
        ipcs = new List<InnerPanelController>();
        EntranceLeftAtFloor = new List<List<Int32>>();
        EntranceRightAtFloor = new List<List<Int32>>();
        lastElevatorPositions = new List<float>();

        // Kept null until a file is opened, so OnDestroy can tell whether there is anything to
        // close.
        errorLog = null;
        // The log goes into an html folder beside the data folder when that folder exists, and
        // otherwise directly beside the data folder.
        String errorLogPath = Application.dataPath + "/../html/" + errorLogFile;
        String errorLogPath2 = Application.dataPath + "/../" + errorLogFile;
        if((Directory.Exists(Application.dataPath + "/../html/"))){
            // AppendText creates the file if it is absent and otherwise appends, so entries from
            // earlier runs are kept.
            errorLog = File.AppendText(errorLogPath);
        } else {
            errorLog = File.AppendText(errorLogPath2);
        }

        // Each session begins with a header line of local date, time and device identifier. It is
        // flushed at once so it reaches the file even if the run ends abruptly.
        errorLog.WriteLine(System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString() + " " + SystemInfo.deviceUniqueIdentifier);
        errorLog.Flush();
    }

    /// <summary>
    /// The null check covers the component being destroyed before Start opened the writer.
    /// </summary>
    void OnDestroy() {
        if (errorLog != null) {
            errorLog.Close();
        }
    }

    /// <summary>
    /// Flattens an XML message into element name → text. Each element start adds its name with an
    /// empty value, and a following text node overwrites the value of the most recently opened
    /// element. Example: &lt;UPDATE&gt;&lt;HEIGHT_0&gt;4.0&lt;/HEIGHT_0&gt;&lt;/UPDATE&gt; yields
    /// UPDATE → "" and HEIGHT_0 → "4.0". Attributes and nesting are discarded, and an element name
    /// that appears twice makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public Dictionary<String, String> Parse(string xml) {
        using (XmlReader reader = XmlReader.Create(new StringReader(xml))) {
            // Cleared first because the same field instance serves every call.
            dict.Clear();
            String key = "";
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element: // The node is an element.
                        key = reader.Name;
                        dict.Add(key, "");
                        break;
                    case XmlNodeType.Text: //Store the text of the element.
                        dict[key] = reader.Value;
                        break;
                }
            }
            reader.Close();
        }
        return dict;
    }

    /// <summary>
    /// Dispatch is by the presence of marker keys, and the three checks are independent. One
    /// message carrying several markers runs each handler in the order setup, update, addPassenger.
    /// </summary>
    public void interpret(Dictionary<String, String> d) {
        if (d.ContainsKey("SETUP")) {
            setup(d);
        }

        if (d.ContainsKey("UPDATE")) {
            update(d);
        }

        if (d.ContainsKey("ADDPASSENGER")) {
            // Adds a random ID from 1 to 9999 (integer Random.Range excludes the upper bound) to
            // the caller's dictionary. If the message already carries an ID key, Add throws
            // ArgumentException before any passenger is made.
            d.Add("ID", UnityEngine.Random.Range(1, 10000).ToString());
            addPassenger(d);
        }
    }

    /// <summary>
    /// Rebuilds the simulation from a SETUP message in two passes. The first pass reads door flags
    /// and entrance sides for every elevator; the second instantiates geometry for each elevator
    /// and floor using them. Objects from an earlier build stay in the scene; destroyTestEnv is
    /// what removes them.
    /// </summary>
    private void setup(Dictionary<String, String> dict) {
        stats.Reset();
        elevators.Clear();
        counterWeights.Clear();
        innerPanels.Clear();
        outerPanels.Clear();
        outerDoors.Clear();
        hasDoorLeft.Clear();
        hasDoorRight.Clear();
        ipcs.Clear();
        EntranceLeftAtFloor.Clear();
        EntranceRightAtFloor.Clear();
        lastElevatorPositions.Clear();

        // NUMFLOORS and NUMELEVATORS are required. A missing key throws KeyNotFoundException and a
        // non-integer throws FormatException, by which point the lists above are already empty.
        numberOfFloors = Int32.Parse(dict["NUMFLOORS"], ivc);
        numberOfElevators = Int32.Parse(dict["NUMELEVATORS"], ivc);
        Boolean hasDoorLeft_bool;
        Boolean hasDoorRight_bool;

        for (Int32 Elevat = 0; Elevat < numberOfElevators; Elevat++) {
            // One zero height, one empty panel list, one empty door list and two empty entrance
            // lists are added per elevator, so later code can index every list by elevator number.
            lastElevatorPositions.Add(0);

            outerPanels.Add(new List<GameObject>());
            outerDoors.Add(new List<GameObject>());

            EntranceLeftAtFloor.Add(new List<Int32>());
            EntranceRightAtFloor.Add(new List<Int32>());
            // Door flags are read only when both DOORLEFT_e and DOORRIGHT_e are present; any
            // non-zero value means a door on that side. Example: DOORLEFT_1=0 with DOORRIGHT_1=2
            // gives no left door and a right door. If only DOORLEFT_1 is sent, both flags are
            // false.
            if (dict.ContainsKey("DOORLEFT_" + Elevat) && dict.ContainsKey("DOORRIGHT_" + Elevat)) {
                Int32 doorleft = Int32.Parse(dict["DOORLEFT_" + Elevat], ivc);
                Int32 doorright = Int32.Parse(dict["DOORRIGHT_" + Elevat], ivc);
                if (doorleft == 0) {
                    hasDoorLeft_bool = false;
                } else {
                    hasDoorLeft_bool = true;
                }
                if (doorright == 0) {
                    hasDoorRight_bool = false;
                } else {
                    hasDoorRight_bool = true;
                }
                hasDoorLeft.Add(hasDoorLeft_bool);
                hasDoorRight.Add(hasDoorRight_bool);
            } else {
                hasDoorLeft.Add(false);
                hasDoorRight.Add(false);
            }

            for (Int32 floor = 0; floor < numberOfFloors; floor++) {
                // An entrance at floor f needs both ENTRANCE_e_f, whose value is not read, and
                // SIDE_e_f, which must exist or the indexer throws. Side 0 records a left
                // entrance, 1 a right one, and any other or unparsable value records none. One
                // SIDE value is read per floor, so a floor lands in at most one of the two lists.
                if (dict.ContainsKey("ENTRANCE_" + Elevat + "_" + floor)) {
                    int side = -1;
                    if (Int32.TryParse(dict["SIDE_" + Elevat + "_" + floor], out side)) {
                        if (side == 0) {
                            EntranceLeftAtFloor[Elevat].Add(floor);
                        }
                        if (side == 1) {
                            EntranceRightAtFloor[Elevat].Add(floor);
                        }
                    }
                }
            }
        }
        //First Entrance activate ArrowUP
        for (Int32 Elevat = 0; Elevat < numberOfElevators; Elevat++) {
            // These track the lowest and highest floors with an entrance. Both stay 0 when the
            // elevator has no entrance at all.
            Boolean firstEntrance = true;
            Int32 ArrowDOWN = 0;
            Int32 ArrowUP = 0;
            // z = e*10 - (n-1)*5 centres the elevators on z = 0, spaced 10 apart: with 3 elevators
            // they sit at -10, 0 and 10. Every object of elevator e uses this z, and each floor is
            // 2 units above the previous one.
            GameObject basePlatesObject = Instantiate(basePlates, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            basePlatesObject.name = "Base_Plates_" + Elevat.ToString();
            basePlatesObject.transform.parent = BUILDING;
            for (Int32 floor = 0; floor < numberOfFloors; floor++) {
                // A null slot is appended for every floor first, so index f in outerPanels[e] and
                // outerDoors[e] always means floor f. The entrance branches below overwrite that
                // slot.
                outerPanels[Elevat].Add(null);
                outerDoors[Elevat].Add(null);

                //GameObjects
                GameObject shaftPrefab;
                GameObject newPanel;
                GameObject stairsLeftPrefab;
                GameObject stairsRightPrefab;
                GameObject miscPrefab;
                GameObject newDoor;
                // Stairs lead from a floor to the next one up, so the top floor gets none.
                if (floor < numberOfFloors - 1) {
                    stairsLeftPrefab = Instantiate(leftStairs, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    stairsRightPrefab = Instantiate(rightStairs, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    stairsLeftPrefab.name = "StairsLeft_" + Elevat.ToString() + "_" + floor.ToString();
                    stairsLeftPrefab.transform.parent = BUILDING;
                    stairsRightPrefab.name = "StairsRight_" + Elevat.ToString() + "_" + floor.ToString();
                    stairsRightPrefab.transform.parent = BUILDING;
                }

                //Left part of the floor
                if (!EntranceLeftAtFloor[Elevat].Contains(floor)) {
                    // With no left entrance, only a closed shaft piece is placed. With one, the
                    // door shaft piece, an outer door and an outer panel are added.
                    shaftPrefab = Instantiate(leftShaft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                } else {
                    shaftPrefab = Instantiate(leftShaftDoor, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor = Instantiate(outerDoorLeft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor.name = "OuterDoor_" + Elevat.ToString() + "_" + floor.ToString();
                    newDoor.transform.parent = BUILDING;

                    newPanel = Instantiate(outerPanelLeft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newPanel.name = "OuterPanel_" + Elevat.ToString() + "_" + floor.ToString();
                    newPanel.transform.parent = BUILDING;
                    // The panel is told its elevator and floor, so its controller knows which call
                    // it represents.
                    newPanel.GetComponent<OuterPanelController>().elevator = Elevat;
                    newPanel.GetComponent<OuterPanelController>().floor = floor;

                    // Count - 1 is the slot appended for this floor at the top of the loop.
                    outerPanels[Elevat][outerPanels[Elevat].Count - 1] = newPanel;
                    outerDoors[Elevat][outerDoors[Elevat].Count - 1] = newDoor;
                    // The first entrance met in ascending floor order fixes ArrowDOWN. ArrowUP is
                    // overwritten at every entrance and ends on the highest one. Example:
                    // entrances at 0, 3 and 5 give ArrowDOWN 0 and ArrowUP 5.
                    if (firstEntrance) {
                        firstEntrance = false;
                        ArrowDOWN = floor;
                    }
                    ArrowUP = floor;
                }
                shaftPrefab.name = "ShaftLeft_" + Elevat.ToString() + "_" + floor.ToString();
                shaftPrefab.transform.parent = BUILDING;
                // Only the left shaft piece carries the floor label. Floor 0 gets a fixed text
                // instead of its number.
                shaftPrefab.GetComponentInChildren<UnityEngine.UI.Text>().text = floor.ToString();
                if (floor == 0) {
                    shaftPrefab.GetComponentInChildren<UnityEngine.UI.Text>().text = "EG";
                }

                //Right part of hte floor
                if (!EntranceRightAtFloor[Elevat].Contains(floor)) {
                    shaftPrefab = Instantiate(rightShaft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    ServiceDoorController scriptShaftDoor = shaftPrefab.GetComponentInChildren<ServiceDoorController>();
                    // Only the top floor's right-side service door is unlocked. The entrance
                    // branch below repeats the same step, so this holds whether or not that floor
                    // has a right entrance.
                    if (floor == numberOfFloors - 1) {
                        scriptShaftDoor.locked = false;
                    }
                } else {
                    shaftPrefab = Instantiate(rightShaftDoor, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor = Instantiate(outerDoorRight, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor.name = "OuterDoor_" + Elevat.ToString() + "_" + floor.ToString();
                    newDoor.transform.parent = BUILDING;

                    newPanel = Instantiate(outerPanelRight, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newPanel.name = "OuterPanel_" + Elevat.ToString() + "_" + floor.ToString();
                    newPanel.transform.parent = BUILDING;
                    newPanel.GetComponent<OuterPanelController>().elevator = Elevat;
                    newPanel.GetComponent<OuterPanelController>().floor = floor;

                    outerPanels[Elevat][outerPanels[Elevat].Count - 1] = newPanel;
                    outerDoors[Elevat][outerDoors[Elevat].Count - 1] = newDoor;
                    if (firstEntrance) {
                        firstEntrance = false;
                        ArrowDOWN = floor;
                    }
                    ArrowUP = floor;

                    ServiceDoorController scriptShaftDoor = shaftPrefab.GetComponentInChildren<ServiceDoorController>();
                    if (floor == numberOfFloors - 1) {
                        scriptShaftDoor.locked = false;
                    }
                }

                // shaftPrefab now refers to the right piece; the left one was already named and
                // parented above.
                shaftPrefab.name = "ShaftRight_" + Elevat.ToString() + "_" + floor.ToString();
                shaftPrefab.transform.parent = BUILDING;

                //WALLS
                if (Elevat == 0) {
                    miscPrefab = Instantiate(LeftWall, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    miscPrefab.transform.parent = BUILDING;
                }
                if (Elevat == numberOfElevators - 1) {
                    miscPrefab = Instantiate(RightWall, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    miscPrefab.transform.parent = BUILDING;
                }

                // About 30% of floors per elevator get a plant. rand is redrawn into [-0.5, 0.5]
                // and reused for x jitter, side and rotation. For n = 1, e = 0 and rand = 0.25: x
                // = 2.25, z = -(0 + 4 + 0.25) = -4.25, and the plant turns 45 degrees. A negative
                // rand moves it to the positive z side.
                float rand = UnityEngine.Random.value;
                if (rand > 0.7) {
                    rand = (UnityEngine.Random.value - 0.5f);
                    miscPrefab = Instantiate(plant,
                        new Vector3(2.3f - rand * 0.2f, floor * 2, Elevat * 10 - ((numberOfElevators - 1) * 5 + Mathf.Sign(rand) * 4 + rand)),
                        Quaternion.identity);
                    miscPrefab.transform.Rotate(Vector3.up, rand * 180, Space.World);
                    miscPrefab.transform.parent = DECORATION;
                }

                rand = UnityEngine.Random.value;
                // With a 25% chance a picture is hung at z offset +2, but only when this floor has
                // no right entrance, so it never covers a doorway.
                if (rand > 0.75 && !EntranceRightAtFloor[Elevat].Contains(floor)) {

                    // RoundToInt over [0, Count-1] picks a material index, and the two end indices
                    // get half the chance of the inner ones. Example: with 4 pictures a draw of
                    // 2.6 rounds to 3.
                    rand = UnityEngine.Random.value * (pictures.Count - 1);
                    Int32 mat = Mathf.RoundToInt(rand);
                    Debug.Log(rand + " " + mat);
                    GameObject _picture = Instantiate(picture,
                        new Vector3(-0.875f, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5 + 2),
                        Quaternion.identity);
                    Material[] materials = _picture.GetComponent<Renderer>().materials;
                    // Slot 1 of the picture's material array is replaced. The array is assigned
                    // back because changing the array returned by Renderer.materials does not
                    // update the renderer by itself.
                    materials[1] = pictures[mat];
                    _picture.GetComponent<Renderer>().materials = materials;
                    _picture.transform.Rotate(Vector3.up, 90, Space.World);
                    _picture.transform.parent = DECORATION;
                }
                rand = UnityEngine.Random.value;
                // Same as above for the left side at z offset -4.5, with its own independent
                // draws.
                if (rand > 0.75 && !EntranceLeftAtFloor[Elevat].Contains(floor)) {

                    rand = UnityEngine.Random.value * (pictures.Count - 1);
                    Int32 mat = Mathf.RoundToInt(rand);
                    Debug.Log(rand + " " + mat);
                    GameObject _picture = Instantiate(picture,
                        new Vector3(-0.875f, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5 - 4.5f),
                        Quaternion.identity);
                    Material[] materials = _picture.GetComponent<Renderer>().materials;
                    materials[1] = pictures[mat];
                    _picture.GetComponent<Renderer>().materials = materials;
                    _picture.transform.Rotate(Vector3.up, 90, Space.World);
                    _picture.transform.parent = DECORATION;
                }
            }

            // Cabin, counterweight and engine are built after all floors, so the inner panel can
            // receive the complete outerPanels[e] list.
            GameObject cabinPrefab = Instantiate(cabin, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            // CabinMover needs its elevator number and the floor count; update later drives it
            // through PosUpdate.
            cabinPrefab.GetComponent<CabinMover>().elevatorNumber = Elevat;
            cabinPrefab.GetComponent<CabinMover>().numberOfFloors = numberOfFloors;
            cabinPrefab.name = "Elevator_" + Elevat.ToString();
            cabinPrefab.transform.parent = ELEVATORS;
            // The cabin label is Convert.ToChar(65 + e): elevator 0 shows A, elevator 1 shows B,
            // and so on.
            cabinPrefab.GetComponentInChildren<UnityEngine.UI.Text>().text = Convert.ToChar(65 + Elevat).ToString();
            cabinPrefab.GetComponent<ElevatorController>().numberOfFloors = numberOfFloors;
            GameObject counterWeightPrefab = Instantiate(counterWeight, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            counterWeightPrefab.name = "CounterWeight_" + Elevat.ToString();
            counterWeightPrefab.transform.parent = ELEVATORS;
            counterWeightPrefab.GetComponent<CounterWeightController>().numberOfFloors = numberOfFloors;
            // The counterweight gets a reference to its cabin, so each counterweight is tied to
            // its own elevator.
            counterWeightPrefab.GetComponent<CounterWeightController>().cabin = cabinPrefab;

            // Both barriers are told their elevator. Each one is activated only if its side value
            // matches a side where this elevator has a real door.
            LightBarrierController[] lightBarrierController = cabinPrefab.GetComponentsInChildren<LightBarrierController>(); // side = 0 = links, side = 1 = rechts
            lightBarrierController[0].elevator = Elevat;
            lightBarrierController[1].elevator = Elevat;
            GameObject cabinDoor;
            if (hasDoorLeft[Elevat]) {
                cabinDoor = Instantiate(innerDoorLeft, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                cabinPrefab.GetComponent<ElevatorController>().doorLeft = cabinDoor;
                if (lightBarrierController[0].side == 0) lightBarrierController[0].Activate();
                if (lightBarrierController[1].side == 0) lightBarrierController[1].Activate();
            } else {
                cabinDoor = Instantiate(NULLDoorLeft, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            }
            // Whichever prefab was chosen, exactly one left and one right door object become
            // children of the cabin and follow it.
            cabinDoor.transform.parent = cabinPrefab.transform;
            if (hasDoorRight[Elevat]) {
                cabinDoor = Instantiate(innerDoorRight, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                cabinPrefab.GetComponent<ElevatorController>().doorRight = cabinDoor;

                if (lightBarrierController[0].side == 1) lightBarrierController[0].Activate();
                if (lightBarrierController[1].side == 1) lightBarrierController[1].Activate();
            } else {
                cabinDoor = Instantiate(NULLDoorRight, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            }
            cabinDoor.transform.parent = cabinPrefab.transform;
            // Init is called only after both door objects are created and, where real, assigned to
            // ElevatorController.
            cabinPrefab.GetComponent<ElevatorController>().Init();

            // An inner panel is built when either door key is present, even if the flags above
            // came out false because only one key was sent. The null added otherwise keeps ipcs
            // aligned with elevator numbers. innerPanels gets no such entry, so its index can
            // differ from the elevator number.
            if (dict.ContainsKey("DOORLEFT_" + Elevat) || dict.ContainsKey("DOORRIGHT_" + Elevat)) {
                GameObject panelPrefab = Instantiate(innerPanel, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                panelPrefab.transform.parent = cabinPrefab.transform;
                panelPrefab.name = "InnerPanel_" + Elevat.ToString();
                InnerPanelController ipc = panelPrefab.GetComponent<InnerPanelController>();
                ipc.elevator = Elevat;
                ipc.numberOfElevators = numberOfElevators;
                ipc.floors = numberOfFloors;
                // Setup receives the elevator's per-floor outer panel list, nulls included, after
                // all floors are filled in.
                ipc.Setup(outerPanels[Elevat]);
                ipcs.Add(ipc);
                innerPanels.Add(panelPrefab);
            } else {
                ipcs.Add(null);
            }

            elevators.Add(cabinPrefab);
            counterWeights.Add(counterWeightPrefab);

            // The engine sits one floor spacing above the top floor. It must keep the name
            // Engine_e, because update finds it by that name to raise alarms.
            GameObject engine = Instantiate(Engine, new Vector3(0, numberOfFloors * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            engine.name = "Engine_" + Elevat.ToString();
            engine.transform.parent = BUILDING;
            engine.GetComponent<EngineController>().cabin = cabinPrefab;
            if (Elevat == numberOfElevators - 1) {
                GameObject _soltebex = Instantiate(soltebex, new Vector3(0, numberOfFloors * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                _soltebex.name = "soltebex";
                _soltebex.transform.parent = BUILDING;
            }

            //Deactivate ArrowDOWN at the first and ArrowUP at the last entrance
            if (outerPanels[Elevat][ArrowDOWN] != null) {
                outerPanels[Elevat][ArrowDOWN].GetComponent<OuterPanelController>().indicatorDOWN.SetActive(false);
                outerPanels[Elevat][ArrowDOWN].GetComponent<OuterPanelController>().hasDownIndicator = false;
            }
            if (outerPanels[Elevat][ArrowUP] != null) {
                outerPanels[Elevat][ArrowUP].GetComponent<OuterPanelController>().indicatorUP.SetActive(false);
                outerPanels[Elevat][ArrowUP].GetComponent<OuterPanelController>().hasUpIndicator = false;
            }
        }

        // The camera limits follow the building size. With 3 elevators z is bounded to ±15; with 8
        // floors y runs from 0.8 to 17.
        MouseController mc = Camera.main.GetComponent<MouseController>();
        if (mc != null) {
            mc.maxZ = numberOfElevators / 2f * 10;
            mc.minZ = -mc.maxZ;
            mc.maxY = (numberOfFloors + 1) * 2 - 1;
            mc.minY = 0.8F;
        }
    }

    /// <summary>
    /// Random passengers start only after an UPDATE has set a positive simTime.
    /// </summary>
    void FixedUpdate() {
        if (randomizePassangers && simTime > 0) {
            randomizePassanger(probability);
        }
    }

    /// <summary>
    /// Applies one UPDATE message to the scene and must follow setup, because it indexes the lists
    /// setup filled. HEIGHT_e is required for every elevator; other keys are optional. For on/off
    /// lamps only the strings "1" and "0" change state, and any other value leaves the lamp as it
    /// was.
    /// </summary>
    private void update(Dictionary<String, String> dict) {
        //simTime
        if (dict.ContainsKey("TIMESTAMP_MS")) {
            // Read without the invariant culture, as an integer count of milliseconds, then copied
            // to stats.
            simTime = Int32.Parse(dict["TIMESTAMP_MS"]);
            stats.SimTime = simTime;
        }

        float positionCabinDoor;

        //Elevatorchecks
        for (int Elevat = 0; Elevat < numberOfElevators; Elevat++) {
            //height    
            float height = float.Parse(dict["HEIGHT_" + Elevat], ivc);
            bool isMoving;
            // Motion is detected by exact comparison with the previous message's height. A cabin
            // counts as moving only in messages where its height changed, and the first message
            // compares against the initial 0.
            if (height == lastElevatorPositions[Elevat]) {
                isMoving = false;
            } else {
                isMoving = true;
            }
            elevators[Elevat].GetComponent<CabinMover>().PosUpdate(height);

            lastElevatorPositions[Elevat] = height;
            //Indicator Floor of Control Panel
            InnerPanelController ipc = null;
            // The Count check skips panel updates if ipcs holds fewer entries than there are
            // elevators.
            if (ipcs.Count > Elevat) {
                ipc = ipcs[Elevat];
            }
            if (ipc != null && dict.ContainsKey("FLOOR_INDICATION_" + Elevat)) {
                ipc.elevatorPosition = Int32.Parse(dict["FLOOR_INDICATION_" + Elevat], ivc);
            }
            //ActiveInnerIND    "ASC_INDICATION_x" "DESC_INDICATION_x"
            if (ipc != null && dict.ContainsKey("ASC_INDICATION_" + Elevat)) {
                // Per-elevator direction lamps on the inner panel: "1" lights, "0" clears.
                if (dict["ASC_INDICATION_" + Elevat] == "1") {
                    ipc.litAscDescIndUP = true;
                }
                if (dict["ASC_INDICATION_" + Elevat] == "0") {
                    ipc.litAscDescIndUP = false;
                }
            }
            if (ipc != null && dict.ContainsKey("DESC_INDICATION_" + Elevat)) {
                if (dict["DESC_INDICATION_" + Elevat] == "1") {
                    ipc.litAscDescIndDOWN = true;
                }
                if (dict["DESC_INDICATION_" + Elevat] == "0") {
                    ipc.litAscDescIndDOWN = false;
                }
            }

            //CABINDOOR_OPENING      "_x_L"  "_x_R"
            if (dict.ContainsKey("CABINDOOR_OPENING_" + Elevat + "_L")) {
                positionCabinDoor = float.Parse(dict["CABINDOOR_OPENING_" + Elevat + "_L"], ivc);
                if (hasDoorLeft[Elevat]) elevators[Elevat].GetComponent<ElevatorController>().updateDoorPosLeft(positionCabinDoor);
                // Left cabin door alarm: any opening above 0 while the cabin moved since the last
                // message. Door visuals update only if that door exists, but the alarm check runs
                // regardless. Example: an alarm logged at Time.time 100 suppresses further
                // left-door alarms for every elevator until after 110.
                if (isMoving && positionCabinDoor > 0 && Time.time - errorTimeLeftDoor > 10) {
                    GameObject.Find("Engine_" + Elevat).GetComponent<EngineController>().enableAlarm();
                    stats.alarm = true;
                    errorLog.WriteLine("ELEVATOR " + Elevat + " SAFETY ALARM: Cabin was moving while left cabin door was NOT fully closed!");
                    errorLog.Flush();
                    errorTimeLeftDoor = Time.time;
                }
            }
            // The right cabin door follows the same rules, with its own shared 10-second throttle.
            if (dict.ContainsKey("CABINDOOR_OPENING_" + Elevat + "_R")) {
                positionCabinDoor = float.Parse(dict["CABINDOOR_OPENING_" + Elevat + "_R"], ivc);
                if (hasDoorRight[Elevat]) elevators[Elevat].GetComponent<ElevatorController>().updateDoorPosRight(positionCabinDoor);
                if (isMoving && positionCabinDoor > 0 && Time.time - errorTimeRightDoor > 10) {
                    
                    GameObject.Find("Engine_" + Elevat).GetComponent<EngineController>().enableAlarm();
                    stats.alarm = true;
                    errorLog.WriteLine("ELEVATOR " + Elevat + " SAFETY ALARM: Cabin was moving while right cabin door was NOT fully closed!");
                    errorLog.Flush();
                    errorTimeRightDoor = Time.time;
                }
            }

            //Update outerpanel idicators and doors
            for (Int32 floor = 0; floor < numberOfFloors; floor++) {
                // Floors without an entrance have no outer panel, so their door and lamp keys are
                // skipped entirely.
                if (outerPanels[Elevat][floor] != null) {
                    OuterPanelController opc = outerPanels[Elevat][floor].GetComponent<OuterPanelController>();

                    if (dict.ContainsKey("EP_FLOOR_INDICATION_" + Elevat + "_" + floor)) {
                        opc.elevatorPosition = Int32.Parse(dict["EP_FLOOR_INDICATION_" + Elevat + "_" + floor], ivc);
                    }

                    if (dict.ContainsKey("ENTRANCEDOOR_OPENING_" + Elevat + "_" + floor)) {
                        positionCabinDoor = float.Parse(dict["ENTRANCEDOOR_OPENING_" + Elevat + "_" + floor], ivc);
                        // The outer door is null-checked separately, though a floor with a panel
                        // also has a door in setup.
                        if (outerDoors[Elevat][floor] != null) outerDoors[Elevat][floor].GetComponent<DoorController>().updatePos(positionCabinDoor); 
                        // First check: the entrance door is open while the cabin moved. This uses
                        // its own throttle, shared across floors and elevators.
                        if (isMoving && positionCabinDoor > 0 && Time.time - errorTimeMovingOnOpenDoor > 10) {
                            GameObject.Find("Engine_" + Elevat).GetComponent<EngineController>().enableAlarm();
                            stats.alarm = true;
                            errorLog.WriteLine("ELEVATOR " + Elevat + " SAFETY ALARM: Cabin was moving while entrance door on floor " + floor + " was NOT fully closed!");
                            errorLog.Flush();
                            errorTimeMovingOnOpenDoor = Time.time;
                        }
                        // Second check: the entrance door is open while the cabin is not level
                        // with that floor, meaning its height differs from floor * 2 by more than
                        // 0.01. Example: floor 3 expects height 6; a door at 0.3 with the cabin at
                        // 5.5 raises the alarm, but not with the cabin at 6.005. This fires even
                        // when the cabin is stationary.
                        if (positionCabinDoor > 0 && Mathf.Abs(floor * 2 - height) > 0.01 && Time.time - errorTimeEntranceDoor > 10) {
                            GameObject.Find("Engine_" + Elevat).GetComponent<EngineController>().enableAlarm();
                            stats.alarm = true;
                            errorLog.WriteLine("ELEVATOR " + Elevat + " SAFETY ALARM: Entrance door on floor " + floor + " was NOT fully closed!");
                            errorLog.Flush();
                            errorTimeEntranceDoor = Time.time;
                        }
                    }

                    //KEY_UP_x_x   KEY_DOWN_x_x
                    if (dict.ContainsKey("KEY_UP_" + Elevat + "_" + floor)) {
                        if (dict["KEY_UP_" + Elevat + "_" + floor] == "1") {
                            opc.litUP = true;
                        }
                        if (dict["KEY_UP_" + Elevat + "_" + floor] == "0") {
                            opc.litUP = false;
                        }
                    }
                    if (dict.ContainsKey("KEY_DOWN_" + Elevat + "_" + floor)) {
                        if (dict["KEY_DOWN_" + Elevat + "_" + floor] == "1") {
                            opc.litDOWN = true;
                        }
                        if (dict["KEY_DOWN_" + Elevat + "_" + floor] == "0") {
                            opc.litDOWN = false;
                        }
                    }
                    //Active ot Inactive Stuff on EP display
                    if (dict.ContainsKey("ASC_INDICATION_" + Elevat)) {
                        if (dict["ASC_INDICATION_" + Elevat] == "1") {
                            opc.litAscDescIndUP = true;
                        }
                        if (dict["ASC_INDICATION_" + Elevat] == "0") {
                            opc.litAscDescIndUP = false;
                        }
                    }
                    if (dict.ContainsKey("DESC_INDICATION_" + Elevat)) {
                        if (dict["DESC_INDICATION_" + Elevat] == "1") {
                            opc.litAscDescIndDOWN = true;
                        }
                        if (dict["DESC_INDICATION_" + Elevat] == "0") {
                            opc.litAscDescIndDOWN = false;
                        }
                    }
                }
                //ActiveFloorButtons
                if (ipc != null && dict.ContainsKey("KEY_FLOOR_" + Elevat + "_" + floor)) {
                    if (dict["KEY_FLOOR_" + Elevat + "_" + floor] == "1" && ipc.lit.Count > floor) {
                        ipc.lit[floor] = true;
                    }
                    if (dict["KEY_FLOOR_" + Elevat + "_" + floor] == "0" && ipc.lit.Count > floor) {
                        ipc.lit[floor] = false;
                    }
                }
                //KEY_OPEN_DOORS_x KEY_CLOSE_DOORS_x
                if (ipc != null && dict.ContainsKey("KEY_OPEN_DOORS_" + Elevat)) {
                    if (dict["KEY_OPEN_DOORS_" + Elevat] == "1") {
                        ipc.litOpen = true;
                    }
                    if (dict["KEY_OPEN_DOORS_" + Elevat] == "0") {
                        ipc.litOpen = false;
                    }
                }
                if (ipc != null && dict.ContainsKey("KEY_OPEN_DOORS_" + Elevat)) {
                    if (dict["KEY_OPEN_DOORS_" + Elevat] == "1") {
                        ipc.litOpen = true;
                    }
                    if (dict["KEY_OPEN_DOORS_" + Elevat] == "0") {
                        ipc.litOpen = false;
                    }
                }
                if (ipc != null && dict.ContainsKey("KEY_CLOSE_DOORS_" + Elevat)) {
                    if (dict["KEY_CLOSE_DOORS_" + Elevat] == "1") {
                        ipc.litClose = true;
                    }
                    if (dict["KEY_CLOSE_DOORS_" + Elevat] == "0") {
                        ipc.litClose = false;
                    }
                }
                if (ipc != null && dict.ContainsKey("KEY_HIGH_PRIORITY_" + Elevat)) {
                    if (dict["KEY_HIGH_PRIORITY_" + Elevat] == "1") {
                        ipc.litHighPrio = true;
                    }
                    if (dict["KEY_HIGH_PRIORITY_" + Elevat] == "0") {
                        ipc.litHighPrio = false;
                    }
                }
                if (ipc != null && dict.ContainsKey("OVERLOAD_INDICATION_" + Elevat)) {
                    if (dict["OVERLOAD_INDICATION_" + Elevat] == "1") {
                        ipc.litOverload = true;
                    }
                    if (dict["OVERLOAD_INDICATION_" + Elevat] == "0") {
                        ipc.litOverload = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns one passenger for an elevator at its starting floor. Missing keys default to 0 or
    /// false. USESHIGHPRIO goes through Boolean.Parse, so it must read "True" or "False" in any
    /// letter case. ELEVATOR must be below the number of elevators from setup, or the list index
    /// throws.
    /// </summary>
    private void addPassenger(Dictionary<String, String> dict) {
        int startingFloor = 0;
        int destinationFloor = 0;
        int elevatorNumber = 0;
        float activationTime = 0;
        float weight = 0;
        bool usesHighPrio = false;
        int id=0;

        if (dict.ContainsKey("STARTINGFLOOR")) {
            startingFloor = Int32.Parse(dict["STARTINGFLOOR"], ivc);
        }
        if (dict.ContainsKey("DESTINATIONFLOOR")) {
            destinationFloor = Int32.Parse(dict["DESTINATIONFLOOR"], ivc);
        }
        if (dict.ContainsKey("ELEVATOR")) {
            elevatorNumber = Int32.Parse(dict["ELEVATOR"], ivc);
        }
        if (dict.ContainsKey("ACTIVATIONTIME")) {
            activationTime = float.Parse(dict["ACTIVATIONTIME"], ivc);
        }
        if (dict.ContainsKey("WEIGHT")) {
            weight = float.Parse(dict["WEIGHT"], ivc);
        }
        if (dict.ContainsKey("USESHIGHPRIO")) {
            usesHighPrio = Boolean.Parse(dict["USESHIGHPRIO"]);
        }
        if (dict.ContainsKey("ID")) {
            id = Int32.Parse(dict["ID"], ivc);
        }

        //on which side does the passenger enter?
        if (EntranceLeftAtFloor[elevatorNumber].Contains(startingFloor)) {
            GameObject _passenger = Instantiate(passenger,
                new Vector3(-1.5f, startingFloor * 2 - 0.925f, elevatorNumber * 10 - (numberOfElevators - 1) * 5 - 1.5f),
                Quaternion.identity);

            // Size scales with weight clamped to 70–100. Weight 80 gives 1 + (80 − 100)/200 = 0.9,
            // 70 gives 0.85, and 100 or more keeps the prefab's scale.
            _passenger.transform.localScale *= (1 + (Mathf.Clamp(weight, 70, 100) - 100) / 200);

            PassengerController controller = _passenger.GetComponent<PassengerController>();
            controller.ACTIVATIONTIME = activationTime;
            controller.ELEVATORTOUSE = elevatorNumber;
            controller.STARTINGFLOOR = startingFloor;
            controller.DESTINATIONFLOOR = destinationFloor;
            controller.WEIGHT = weight;
            controller.USEHIGHPRIO = usesHighPrio;
            controller.STARTINGLEFT = true;

            //on which side does the passenger leave the elevator?
            if (EntranceLeftAtFloor[elevatorNumber].Contains(destinationFloor)) {
                controller.DESTINATIONLEFT = true;
            }
            if (EntranceRightAtFloor[elevatorNumber].Contains(destinationFloor)) {
                controller.DESTINATIONLEFT = false;
            }
            controller.ID = id;
        }

        if (EntranceRightAtFloor[elevatorNumber].Contains(startingFloor)) {

            GameObject _passenger = Instantiate(passenger,
                new Vector3(-1.5f, startingFloor * 2 - 0.925f, elevatorNumber * 10 - (numberOfElevators - 1) * 5 + 1.5f),
                Quaternion.identity);


            // Right-side passengers use a 70–90 clamp measured against 90. Weight 80 gives 1 + (80
            // − 90)/200 = 0.95, 70 gives 0.9, and 90 or more keeps scale 1.
            float scaleWeight = Mathf.Clamp(weight, 70, 90);
            _passenger.transform.localScale *= (1 + (scaleWeight - 90) / 200);

            PassengerController controller = _passenger.GetComponent<PassengerController>();
            controller.ACTIVATIONTIME = activationTime;
            controller.ELEVATORTOUSE = elevatorNumber;
            controller.STARTINGFLOOR = startingFloor;
            controller.DESTINATIONFLOOR = destinationFloor;
            controller.WEIGHT = weight;
            controller.USEHIGHPRIO = usesHighPrio;
            controller.STARTINGLEFT = false;

            //on which side does the passenger leave the elevator?
            if (EntranceLeftAtFloor[elevatorNumber].Contains(destinationFloor)) {
                controller.DESTINATIONLEFT = true;
            }
            if (EntranceRightAtFloor[elevatorNumber].Contains(destinationFloor)) {
                controller.DESTINATIONLEFT = false;
            }
            controller.ID = id;
        }
    }

    /// <summary>
    /// The chance to fire is a draw in [0, 1000] at or below probability/100. probability = 50
    /// gives 0.5 in 1000, about once every 2000 calls. The elevator is picked uniformly, and start
    /// and destination are redrawn until both are entrance floors and differ.
    /// </summary>
    void randomizePassanger(Int32 probability) {
        if (UnityEngine.Random.Range(0.0f, 1000.0f) <= (probability / 100.0f)) {
            int Elevat = UnityEngine.Random.Range(0, numberOfElevators);
            // At least two floors and two entrance entries are needed, so that a destination
            // different from the start can exist.
            if (numberOfFloors < 2 || EntranceLeftAtFloor[Elevat].Count + EntranceRightAtFloor[Elevat].Count < 2) { return; }
            int startFloor;
            do {
                startFloor = UnityEngine.Random.Range(0, numberOfFloors);
            }
            while (!(EntranceLeftAtFloor[Elevat].Contains(startFloor) || EntranceRightAtFloor[Elevat].Contains(startFloor)));

            int destFloor;
            do {
                destFloor = UnityEngine.Random.Range(0, numberOfFloors);
            }
            while (destFloor == startFloor || !(EntranceLeftAtFloor[Elevat].Contains(destFloor) || EntranceRightAtFloor[Elevat].Contains(destFloor)));


            // Activation falls 1 to 11 seconds after now. Weight is an integer from 70 to 89,
            // because integer Random.Range excludes the top. High priority is a draw of 0 or 1.
            float activationTime = UnityEngine.Random.Range(Time.time + 1, Time.time + 11);
            int weight = UnityEngine.Random.Range(70, 90);
            bool usesHighPrio = Convert.ToBoolean(UnityEngine.Random.Range(0, 2));
            // The values are packed as strings and sent through addPassenger, so random passengers
            // take the same parsing path as ADDPASSENGER messages. ACTIVATIONTIME is written in
            // invariant culture to match how it is parsed.
            Dictionary<String, String> passengerToAdd = new Dictionary<String, String>();
            passengerToAdd.Add("STARTINGFLOOR", startFloor.ToString());
            passengerToAdd.Add("DESTINATIONFLOOR", destFloor.ToString());
            passengerToAdd.Add("ELEVATOR", Elevat.ToString());
            passengerToAdd.Add("ACTIVATIONTIME", activationTime.ToString(ivc));
            passengerToAdd.Add("WEIGHT", weight.ToString());
            passengerToAdd.Add("USESHIGHPRIO", usesHighPrio.ToString());
            passengerToAdd.Add("ID", UnityEngine.Random.Range(1, 10000).ToString());
            addPassenger(passengerToAdd);
        }
    }

    /// <summary>
    /// Places a dummy passenger on the given floor at x = 0, z offset -2.5 from elevator 0; floors
    /// above the top are ignored. Its route is fixed at elevator 0, floor 0 to floor 0, and
    /// IAMDUMMY marks it for PassengerController.
    /// </summary>
    public void createDummy(Int32 floor) {
        if (numberOfFloors - 1 < floor) {
            return;
        }

        GameObject _passenger = Instantiate(passenger,
            new Vector3(0, -0.925f + floor * 2, 0 - (numberOfElevators - 1) * 5 - 2.5f),
            Quaternion.identity);

        // Multiplying by 1 leaves the prefab's scale unchanged.
        _passenger.transform.localScale *= (1);

        PassengerController controller = _passenger.GetComponent<PassengerController>();
        controller.ACTIVATIONTIME = 0;
        controller.ELEVATORTOUSE = 0;
        controller.STARTINGFLOOR = 0;
        controller.DESTINATIONFLOOR = 0;
        controller.WEIGHT = 80;
        controller.USEHIGHPRIO = false;
        controller.ID = 0;
        controller.IAMDUMMY = true;
    }

    /// <summary>
    /// Builds a fixed 8-floor, 2-elevator layout with the same steps as setup, but reads door and
    /// entrance keys from the shared dict, which holds whatever the last Parse call left. Pictures,
    /// base plates, the soltebex object, service door unlocking and camera limits are left out, and
    /// ipcs gets entries only for elevators that receive an inner panel.
    /// </summary>
    public void buildTestEnv() {
        stats.Reset();
        elevators.Clear();
        counterWeights.Clear();
        innerPanels.Clear();
        outerPanels.Clear();
        outerDoors.Clear();
        hasDoorLeft.Clear();
        hasDoorRight.Clear();
        ipcs.Clear();
        EntranceLeftAtFloor.Clear();
        EntranceRightAtFloor.Clear();

        numberOfFloors = 8;
        numberOfElevators = 2;

        Boolean hasDoorLeft_bool;
        Boolean hasDoorRight_bool;

        // The first pass reads door flags and entrance sides exactly as setup does. With no
        // matching keys in dict, both elevators end up with no doors and no entrances.
        for (Int32 Elevat = 0; Elevat < numberOfElevators; Elevat++) {
            lastElevatorPositions.Add(0);

            outerPanels.Add(new List<GameObject>());
            outerDoors.Add(new List<GameObject>());

            EntranceLeftAtFloor.Add(new List<Int32>());
            EntranceRightAtFloor.Add(new List<Int32>());
            if (dict.ContainsKey("DOORLEFT_" + Elevat) && dict.ContainsKey("DOORRIGHT_" + Elevat)) {
                Int32 doorleft = Int32.Parse(dict["DOORLEFT_" + Elevat], ivc);
                Int32 doorright = Int32.Parse(dict["DOORRIGHT_" + Elevat], ivc);
                if (doorleft == 0) {
                    hasDoorLeft_bool = false;
                } else {
                    hasDoorLeft_bool = true;
                }
                if (doorright == 0) {
                    hasDoorRight_bool = false;
                } else {
                    hasDoorRight_bool = true;
                }
                hasDoorLeft.Add(hasDoorLeft_bool);
                hasDoorRight.Add(hasDoorRight_bool);
            } else {
                hasDoorLeft.Add(false);
                hasDoorRight.Add(false);
            }

            for (Int32 floor = 0; floor < numberOfFloors; floor++) {
                if (dict.ContainsKey("ENTRANCE_" + Elevat + "_" + floor)) {
                    int side = -1;
                    if (Int32.TryParse(dict["SIDE_" + Elevat + "_" + floor], out side)) {
                        if (side == 0) {
                            EntranceLeftAtFloor[Elevat].Add(floor);
                        }
                        if (side == 1) {
                            EntranceRightAtFloor[Elevat].Add(floor);
                        }
                    }
                }
            }
        }
        //First Entrance activate ArrowUP
        for (Int32 Elevat = 0; Elevat < numberOfElevators; Elevat++) {
            Boolean firstEntrance = true;
            Int32 ArrowDOWN = 0;
            Int32 ArrowUP = 0;
            for (Int32 floor = 0; floor < numberOfFloors; floor++) {
                outerPanels[Elevat].Add(null);
                outerDoors[Elevat].Add(null);

                //GameObjects
                GameObject shaftPrefab;
                GameObject newPanel;
                GameObject stairsLeftPrefab;
                GameObject stairsRightPrefab;
                GameObject miscPrefab;
                GameObject newDoor;
                // The floor loop places stairs, shafts, outer doors, panels, walls and plants the
                // same way setup does.
                if (floor < numberOfFloors - 1) {
                    stairsLeftPrefab = Instantiate(leftStairs, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    stairsRightPrefab = Instantiate(rightStairs, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    stairsLeftPrefab.name = "StairsLeft_" + Elevat.ToString() + "_" + floor.ToString();
                    stairsLeftPrefab.transform.parent = BUILDING;
                    stairsRightPrefab.name = "StairsRight_" + Elevat.ToString() + "_" + floor.ToString();
                    stairsRightPrefab.transform.parent = BUILDING;
                }

                //Left part of the floor
                if (!EntranceLeftAtFloor[Elevat].Contains(floor)) {
                    shaftPrefab = Instantiate(leftShaft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                } else {
                    shaftPrefab = Instantiate(leftShaftDoor, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor = Instantiate(outerDoorLeft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor.name = "OuterDoor_" + Elevat.ToString() + "_" + floor.ToString();
                    newDoor.transform.parent = BUILDING;

                    newPanel = Instantiate(outerPanelLeft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newPanel.name = "OuterPanel_" + Elevat.ToString() + "_" + floor.ToString();
                    newPanel.transform.parent = BUILDING;
                    newPanel.GetComponent<OuterPanelController>().elevator = Elevat;
                    newPanel.GetComponent<OuterPanelController>().floor = floor;

                    outerPanels[Elevat][outerPanels[Elevat].Count - 1] = newPanel;
                    outerDoors[Elevat][outerDoors[Elevat].Count - 1] = newDoor;
                    if (firstEntrance) {
                        firstEntrance = false;
                        ArrowDOWN = floor;
                    }
                    ArrowUP = floor;
                }
                shaftPrefab.name = "ShaftLeft_" + Elevat.ToString() + "_" + floor.ToString();
                shaftPrefab.transform.parent = BUILDING;
                shaftPrefab.GetComponentInChildren<UnityEngine.UI.Text>().text = floor.ToString();
                if (floor == 0) {
                    shaftPrefab.GetComponentInChildren<UnityEngine.UI.Text>().text = "EG";
                }

                //Right part of hte floor
                if (!EntranceRightAtFloor[Elevat].Contains(floor)) {
                    shaftPrefab = Instantiate(rightShaft, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                } else {
                    shaftPrefab = Instantiate(rightShaftDoor, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor = Instantiate(outerDoorRight, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newDoor.name = "OuterDoor_" + Elevat.ToString() + "_" + floor.ToString();
                    newDoor.transform.parent = BUILDING;

                    newPanel = Instantiate(outerPanelRight, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    newPanel.name = "OuterPanel_" + Elevat.ToString() + "_" + floor.ToString();
                    newPanel.transform.parent = BUILDING;
                    newPanel.GetComponent<OuterPanelController>().elevator = Elevat;
                    newPanel.GetComponent<OuterPanelController>().floor = floor;

                    outerPanels[Elevat][outerPanels[Elevat].Count - 1] = newPanel;
                    outerDoors[Elevat][outerDoors[Elevat].Count - 1] = newDoor;
                    if (firstEntrance) {
                        firstEntrance = false;
                        ArrowDOWN = floor;
                    }
                    ArrowUP = floor;
                }

                shaftPrefab.name = "ShaftRight_" + Elevat.ToString() + "_" + floor.ToString();
                shaftPrefab.transform.parent = BUILDING;

                //WALLS
                if (Elevat == 0) {
                    miscPrefab = Instantiate(LeftWall, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    miscPrefab.transform.parent = BUILDING;
                }
                if (Elevat == numberOfElevators - 1) {
                    miscPrefab = Instantiate(RightWall, new Vector3(0, floor * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                    miscPrefab.transform.parent = BUILDING;
                }

                float rand = UnityEngine.Random.value;
                if (rand > 0.7) {
                    rand = (UnityEngine.Random.value - 0.5f);
                    miscPrefab = Instantiate(plant,
                        new Vector3(2.3f - rand * 0.2f, floor * 2, Elevat * 10 - ((numberOfElevators - 1) * 5 + Mathf.Sign(rand) * 4 + rand)),
                        Quaternion.identity);
                    miscPrefab.transform.Rotate(Vector3.up, rand * 180, Space.World);
                    miscPrefab.transform.parent = DECORATION;
                }
            }

            GameObject cabinPrefab = Instantiate(cabin, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            cabinPrefab.GetComponent<CabinMover>().elevatorNumber = Elevat;
            cabinPrefab.GetComponent<CabinMover>().numberOfFloors = numberOfFloors;
            cabinPrefab.name = "Elevator_" + Elevat.ToString();
            cabinPrefab.transform.parent = ELEVATORS;
            cabinPrefab.GetComponentInChildren<UnityEngine.UI.Text>().text = Convert.ToChar(65 + Elevat).ToString();
            cabinPrefab.GetComponent<ElevatorController>().numberOfFloors = numberOfFloors;
            GameObject counterWeightPrefab = Instantiate(counterWeight, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            counterWeightPrefab.name = "CounterWeight_" + Elevat.ToString();
            counterWeightPrefab.transform.parent = ELEVATORS;
            counterWeightPrefab.GetComponent<CounterWeightController>().numberOfFloors = numberOfFloors;
            counterWeightPrefab.GetComponent<CounterWeightController>().cabin = cabinPrefab;

            LightBarrierController[] lightBarrierController = cabinPrefab.GetComponentsInChildren<LightBarrierController>(); // side = 0 = links, side = 1 = rechts
            lightBarrierController[0].elevator = Elevat;
            lightBarrierController[1].elevator = Elevat;
            GameObject cabinDoor;
            if (hasDoorLeft[Elevat]) {
                cabinDoor = Instantiate(innerDoorLeft, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                cabinPrefab.GetComponent<ElevatorController>().doorLeft = cabinDoor;
                if (lightBarrierController[0].side == 0) lightBarrierController[0].Activate();
                if (lightBarrierController[1].side == 0) lightBarrierController[1].Activate();
            } else {
                cabinDoor = Instantiate(NULLDoorLeft, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            }
            cabinDoor.transform.parent = cabinPrefab.transform;
            if (hasDoorRight[Elevat]) {
                cabinDoor = Instantiate(innerDoorRight, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                cabinPrefab.GetComponent<ElevatorController>().doorRight = cabinDoor;

                if (lightBarrierController[0].side == 1) lightBarrierController[0].Activate();
                if (lightBarrierController[1].side == 1) lightBarrierController[1].Activate();
            } else {
                cabinDoor = Instantiate(NULLDoorRight, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            }
            cabinDoor.transform.parent = cabinPrefab.transform;
            cabinPrefab.GetComponent<ElevatorController>().Init();

            // Without door keys for this elevator, no inner panel is built and nothing is added to
            // ipcs.
            if (dict.ContainsKey("DOORLEFT_" + Elevat) || dict.ContainsKey("DOORRIGHT_" + Elevat)) {
                GameObject panelPrefab = Instantiate(innerPanel, new Vector3(0, 0, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
                panelPrefab.transform.parent = cabinPrefab.transform;
                panelPrefab.name = "InnerPanel_" + Elevat.ToString();
                InnerPanelController ipc = panelPrefab.GetComponent<InnerPanelController>();
                ipc.elevator = Elevat;
                ipc.numberOfElevators = numberOfElevators;
                ipc.floors = numberOfFloors;
                ipc.Setup(outerPanels[Elevat]);
                ipcs.Add(ipc);
                innerPanels.Add(panelPrefab);
            }

            elevators.Add(cabinPrefab);
            counterWeights.Add(counterWeightPrefab);

            // The engine keeps the name Engine_e, which update uses to find it.
            GameObject engine = Instantiate(Engine, new Vector3(0, numberOfFloors * 2, Elevat * 10 - (numberOfElevators - 1) * 5), Quaternion.identity);
            engine.name = "Engine_" + Elevat.ToString();
            engine.transform.parent = BUILDING;
            engine.GetComponent<EngineController>().cabin = cabinPrefab;

            //Deactivate ArrowDOWN at the first and ArrowUP at the last entrance
            if (outerPanels[Elevat][ArrowDOWN] != null) {
                outerPanels[Elevat][ArrowDOWN].GetComponent<OuterPanelController>().indicatorDOWN.SetActive(false);
                outerPanels[Elevat][ArrowDOWN].GetComponent<OuterPanelController>().hasDownIndicator = false;
            }
            if (outerPanels[Elevat][ArrowUP] != null) {
                outerPanels[Elevat][ArrowUP].GetComponent<OuterPanelController>().indicatorUP.SetActive(false);
                outerPanels[Elevat][ArrowUP].GetComponent<OuterPanelController>().hasUpIndicator = false;
            }
        }
    }

    /// <summary>
    /// Removes everything setup or buildTestEnv built by emptying the three parent objects found by
    /// name, then destroys every object tagged Player. Children are copied into an array first
    /// because DestroyImmediate removes them at once, which would shift GetChild indices in the
    /// middle of the loop.
    /// </summary>
    public void destroyTestEnv() {
        GameObject _building = GameObject.Find("BUILDING");
        GameObject[] objectsB = new GameObject[_building.transform.childCount];
        for (int i = 0; i < objectsB.Length; i++) {
            objectsB[i] = _building.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < objectsB.Length; i++) {
            DestroyImmediate(objectsB[i]);
        }

        // DECORATION holds the plants and pictures and is emptied the same way.
        GameObject _decoration = GameObject.Find("DECORATION");
        GameObject[] objectsDe = new GameObject[_decoration.transform.childCount];
        for (int i = 0; i < objectsDe.Length; i++) {
            objectsDe[i] = _decoration.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < objectsDe.Length; i++) {
            DestroyImmediate(objectsDe[i]);
        }

        // ELEVATORS holds cabins and counterweights; doors and inner panels go with them as cabin
        // children.
        GameObject _elevators = GameObject.Find("ELEVATORS");
        GameObject[] objectsE = new GameObject[_elevators.transform.childCount];
        for (int i = 0; i < objectsE.Length; i++) {
            objectsE[i] = _elevators.transform.GetChild(i).gameObject;
        }
        for (int i = 0; i < objectsE.Length; i++) {
            DestroyImmediate(objectsE[i]);
        }

        // Every Player-tagged object is expected to carry a PassengerController. A controlled one
        // is released with Control(false) before it is destroyed.
        GameObject[] objectsP = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < objectsP.Length; i++) {
            if (objectsP[i].GetComponent<PassengerController>().controlled) {
                objectsP[i].GetComponent<PassengerController>().Control(false);
            }
            DestroyImmediate(objectsP[i]);
        }
    }
}
