/*
 * Drives one simulated elevator passenger avatar in Unity, either from the player's keys and mouse
 * in first person or from a state machine that runs once simulation time passes its activation
 * time. The state machine walks a route of waypoints in walkList. Each frame goToPos steers toward
 * the first waypoint, and the waypoint is removed once goToPos reports arrival. A state's setup
 * block runs only while stateEntry is true, so every transition that needs fresh waypoints sets it
 * back to true. Button presses set interacting, and OnAnimatorIK clears it one second later; the
 * state machine waits on that before it moves on. Cabin trigger callbacks report the passenger's
 * weight to the cabin, and delivery counts and times go to the shared Stats object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PassengerController : MonoBehaviour
{
	Animator anim;
	/// <summary>
	/// Recomputed every Update from height as round((y + 0.3) / 2). For example, y = 3.8 gives 4.1
	/// / 2 = 2.05, which rounds to floor 2.
	/// </summary>
	public int floor;
	float lastTurnTime = 0;
	/// <summary>
	/// Heading error in radians toward the current waypoint, set by goToPos.
	/// </summary>
	float turning;
	GUIStyle style;
	GameObject[] outerPanels;
	/// <summary>
	/// Scene objects resolved by name. The shafts are found in Start; the panels and doors are
	/// found lazily on entry to the states that need them.
	/// </summary>
	GameObject myOuterPanel, myInnerPanel, myStartingShaft, myDestinationShaft, myStartDoor, myDestinationDoor;


	public Transform fpvMount;
	public Transform fpvCam;
	public Transform lookHere;
	public Vector3 rightHandPos;
	public Quaternion rightHandRot;
	public Vector3 leftHandPos;
	public Quaternion leftHandRot;
	/// <summary>
	/// Added to rightHandPos to form the right-hand IK target.
	/// </summary>
	public Vector3 hitOffset;
	public Transform centerAnchor;
	/// <summary>
	/// Reference point whose horizontal position is measured against waypoints in goToPos.
	/// </summary>
	public Transform POS;
	public bool letsGo = false;
	public bool calledLift = false, calledDestination = false, pressedHighPrio = false;
	/// <summary>
	/// Each flag keeps its trigger handler from reporting weight twice in a row; entering sets load
	/// and clears unload, and exiting does the reverse.
	/// </summary>
	public bool load = false, unload = false;
	/// <summary>
	/// Time of the last cabin entry, or 0 while outside the cabin; AmILast compares these values to
	/// find the most recent entrant.
	/// </summary>
	public float loadTime = 0;
	public STATE myState = STATE.WAITFORACTIVATION;
	public enum DIRECTION { FORWARD = 0, REVERSE };
	/// <summary>
	/// True means the next Update runs the setup block of myState. A transition that sets it false
	/// reuses the waypoints it has just queued instead.
	/// </summary>
	bool stateEntry = true;
	public enum STATE { WAITFORACTIVATION, GOTOOUTERPANEL, GOINTOELEVATOR, GOTOINNERPANEL, LEAVEELEVATOR, WAITFORELEVATOR, WAITFORDESTINATION, GOTOEXIT, LEAVEATSTART, DUMMY };
	public bool controlled = false;
	/// <summary>
	/// Time.time when the current hand action began; the IK curve is sampled at the time elapsed
	/// since then.
	/// </summary>
	float actionTime = 0;
	bool interacting = false;
	bool overloading = false;
	/// <summary>
	/// ACTIVATIONTIME is in seconds and is compared with simParser.simTime divided by 1000.
	/// </summary>
	public float ACTIVATIONTIME;
	public int ELEVATORTOUSE;
	public int STARTINGFLOOR, DESTINATIONFLOOR;
	public float WEIGHT;
	public bool USEHIGHPRIO;
	public bool STARTINGLEFT, DESTINATIONLEFT;
	public int ID;
	/// <summary>
	/// Key-driven targets in the range -1 to 1; forward and strafe ease toward them and feed the
	/// animator.
	/// </summary>
	float forwardTarget = 0, strafeTarget = 0;
	float forward, strafe, lookAngle;
	public AnimationCurve ikWeight;
	Vector3 lastPos;
	float Speed, lastSpeed, acc;
	public GameObject fpvCamera, mainCamera;

	private List<Vector3> walkList;
	private GameObject stats, myStats;
	//Stats
	private float startTime;
	public Text id, plan, time, weight;
	/// <summary>
	/// True when the call lamp was already lit and the passenger did not press it. It decides
	/// whether the walk to the waiting spot is forward or backward.
	/// </summary>
	bool skipCall = false;
	public bool IAMDUMMY = false;
	XMLParser simParser;
	private MouseController mc;
	OVRCameraRig ovrCam;

	/// <summary>
	/// GameObject.Find returns null when no object has that name, so the GetComponent calls here
	/// throw if the camera or client object is absent.
	/// </summary>
	void Awake()
    {
		mainCamera = GameObject.Find("Main Camera");
		simParser = GameObject.Find("TCPClient").GetComponent<XMLParser>();
		mc = Camera.main.GetComponent<MouseController>();
		ovrCam = gameObject.GetComponentInChildren<OVRCameraRig>();
	}

	/// <summary>
	/// Shaft names join side, elevator and floor. For example, STARTINGLEFT with ELEVATORTOUSE = 1
	/// and STARTINGFLOOR = 3 gives "ShaftLeft_1_3".
	/// </summary>
	void Start()
	{
		stats = GameObject.Find("Stats");
		myStats = transform.Find("Avatar").Find("Canvas").gameObject;
		walkList = new List<Vector3>();

		anim = GetComponentInChildren<Animator>();
		style = new GUIStyle();
		style.fontStyle = FontStyle.Bold;
		style.normal.textColor = Color.red;

		interacting = false;
		overloading = false;

		myState = STATE.WAITFORACTIVATION;
		if (STARTINGLEFT)
			myStartingShaft = GameObject.Find("ShaftLeft_" + ELEVATORTOUSE + "_" + STARTINGFLOOR);
		else
			myStartingShaft = GameObject.Find("ShaftRight_" + ELEVATORTOUSE + "_" + STARTINGFLOOR);

		if (DESTINATIONLEFT)
			myDestinationShaft = GameObject.Find("ShaftLeft_" + ELEVATORTOUSE + "_" + DESTINATIONFLOOR);
		else
			myDestinationShaft = GameObject.Find("ShaftRight_" + ELEVATORTOUSE + "_" + DESTINATIONFLOOR);
	}



	void Update()
	{
		floor = Mathf.RoundToInt((transform.position.y + 0.3f) / 2);
		// Speed and acc are smoothed with Lerp. They rely on lastPos and lastSpeed, which are
		// stored at the end of Update, so those assignments must stay last.
		Speed = Mathf.Lerp(Speed, Vector3.Magnitude(this.transform.position - lastPos) / Time.deltaTime, Time.deltaTime * 5);
		acc = Mathf.Lerp(acc, (Speed - lastSpeed) / Time.deltaTime, Time.deltaTime);
		if (controlled)
		{
			// Reset every frame and set again only while a movement key is held; the idle check
			// below needs it false when all keys are released.
			letsGo = false;
			if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
			{
				// The go trigger fires only outside a transition and outside the walking blend
				// tree, so holding a key does not queue triggers every frame.
				if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
					anim.SetTrigger("go");

				letsGo = true;
				forwardTarget = 1;
			}
			if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
			{
				if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
					anim.SetTrigger("go");

				letsGo = true;
				forwardTarget = -1;
			}
			if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
			{
				if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
					anim.SetTrigger("go");

				letsGo = true;
				strafeTarget = -1;
			}
			if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
			{
				if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
					anim.SetTrigger("go");

				letsGo = true;
				strafeTarget = 1;
			}
			// When both keys of an axis are held, the later check wins: down beats up and right
			// beats left.
			if (!(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S)))
				forwardTarget = 0;
			if (!(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D)))
				strafeTarget = 0;

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				GetComponent<Rigidbody>().AddForce(transform.forward * 10000);
			}

			forward = Mathf.Lerp(forward, forwardTarget, Time.deltaTime * 8);
			anim.SetFloat("forward", forward);
			strafe = Mathf.Lerp(strafe, strafeTarget, Time.deltaTime * 8);
			anim.SetFloat("strafe", strafe);
			if (Mathf.Abs(forward) < 0.1f && Mathf.Abs(strafe) < 0.1f && !letsGo)
				if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("idle"))
					anim.SetTrigger("stop");

			transform.Rotate(Vector3.up, Input.GetAxis("Horizontal"), Space.Self);
			// Pitch is clamped to between -90 and 75 degrees and written to the camera mount's x
			// angle.
			lookAngle = Mathf.Clamp(lookAngle + Input.GetAxis("Vertical"), -90f, 75f);
			fpvMount.localEulerAngles = new Vector3(lookAngle, fpvMount.localEulerAngles.y, fpvMount.localEulerAngles.z);

			if (Input.GetKeyDown(KeyCode.Space) || (Input.GetMouseButtonDown(0) && !mc.menu))
			{
				RaycastHit hit;

				// A 1 unit ray from the camera; clicks are ignored while a hand action is still
				// running.
				if (Physics.Raycast(fpvCam.position, fpvCam.forward, out hit, 1) && !interacting)
				{
					ClickHandler ch = hit.collider.GetComponent<ClickHandler>();
					if (ch != null)
					{
						Debug.Log("Clicked!");
						anim.SetTrigger("grab");
						anim.SetTrigger("point");
						interacting = true;
						actionTime = Time.time;
						letsGo = false;
						ch.clicked();
						rightHandPos = hit.collider.transform.position;
						if (ch.ID != "SERVICE_DOOR")
						{
							rightHandRot = Quaternion.LookRotation(Vector3.left);
							// The hand aims at the local hit point, shifted along the collider's
							// right axis by 0.12 and its forward axis by 0.05.
							hitOffset = hit.collider.transform.InverseTransformPoint(hit.point) + hit.collider.transform.right * 0.12f + hit.collider.transform.forward * 0.05f;
						}
						else
						{
							rightHandRot = Quaternion.LookRotation(this.gameObject.transform.forward);
							hitOffset = Vector3.zero;
						}
					}
					if (hit.collider.tag == "Respawn")
					{
						// An object tagged Respawn that is hit gets a velocity of 20 along the
						// passenger's facing.
						hit.collider.gameObject.GetComponent<Rigidbody>().velocity = transform.forward * 20;
					}
				}
			}

			if (Input.GetKeyDown(KeyCode.Q))
			{
				Control(false);
			}

		}
		else
		{
			switch (myState)
			{
				case STATE.WAITFORACTIVATION:
					// Activate the character when it's the right time.
					if (simParser.simTime / 1000f > ACTIVATIONTIME)
					{
						CapsuleCollider[] cc = gameObject.GetComponentsInChildren<CapsuleCollider>();
						foreach (CapsuleCollider c in cc)
						{
							c.enabled = true;
						}
						gameObject.GetComponentInChildren<Rigidbody>().isKinematic = false;
						myState = STATE.GOTOOUTERPANEL;
						id.text = "#" + ID.ToString("D5");
						plan.text = STARTINGFLOOR.ToString() + " -> " + DESTINATIONFLOOR.ToString();
						weight.text = WEIGHT.ToString() + " kg";
						stats.GetComponent<Stats>().PassengersTotal++;
						if (IAMDUMMY)
						{
							myState = STATE.DUMMY;
						}
					}
					break;

				case STATE.WAITFORELEVATOR:

					if (stateEntry)
					{
						stateEntry = false;
						// startTime is reset on each entry to this state, including re-entry after
						// an overload, and GOTOEXIT measures delivery time from it.
						startTime = Time.time;
						//walk to current waiting position
						walkList.Add(myStartingShaft.transform.Find("POS_WAIT_ELEVATOR").position);
						int counter = 0;
						GameObject[] otherPlayers = GameObject.FindGameObjectsWithTag("Player");
						// Every other passenger already waiting at this floor for this elevator
						// pushes the spot 0.5 along z. For example, two waiting passengers give an
						// offset of 1.0, with left shafts shifting negatively and right shafts
						// positively.
						foreach (GameObject op in otherPlayers)
						{
							if (op != gameObject && op.GetComponent<PassengerController>().STARTINGFLOOR == STARTINGFLOOR && op.GetComponent<PassengerController>().ELEVATORTOUSE == ELEVATORTOUSE && op.GetComponent<PassengerController>().myState == STATE.WAITFORELEVATOR)
							{
								if (STARTINGLEFT)
									walkList[0] -= Vector3.forward * 0.5f;
								else
									walkList[0] += Vector3.forward * 0.5f;
								counter++;
							}
						}
						// With four or more already waiting, the passenger gives up and leaves
						// through the start shaft.
						if (counter >= 4)
						{
							stateEntry = true;
							myState = STATE.LEAVEATSTART;
							walkList.Clear();
							break;
						}

						if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
							anim.SetTrigger("go");

						if (myStartDoor == null)
							myStartDoor = GameObject.Find("OuterDoor_" + ELEVATORTOUSE + "_" + STARTINGFLOOR);
					}

					

					// Passengers who pressed the call themselves back away from the panel in
					// reverse; those who found the lamp lit walk forward.
					DIRECTION dir;
					if (skipCall)
						dir = DIRECTION.FORWARD;
					else
						dir = DIRECTION.REVERSE;

					// Boarding needs four things: arrival at the spot, the elevator at this floor,
					// the door more than 0.9 open, and no recent overload ejection.
					if (goToPos(walkList[0], dir, true) && myOuterPanel.GetComponent<OuterPanelController>().elevatorPosition == STARTINGFLOOR && myStartDoor.GetComponent<DoorController>().GetPos() > 0.9f && !overloading)
					{
						walkList.Clear();
						myState = STATE.GOTOINNERPANEL;
						stateEntry = true;
					}

					//if the elevator left without us and no call is pending, go back to the panel and call it again
					if (myOuterPanel.GetComponent<OuterPanelController>().elevatorPosition != STARTINGFLOOR)
					{
						// overloading is cleared only once the elevator leaves, so an ejected
						// passenger waits for the next visit instead of re-boarding at once.
						overloading = false;
						if (!myOuterPanel.GetComponent<OuterPanelController>().litDOWN && !myOuterPanel.GetComponent<OuterPanelController>().litUP)
						{
							walkList.Clear();
							calledLift = false;
							walkList.Add(myStartingShaft.transform.Find("POS_OUTER_PANEL_2").position);
							myState = STATE.GOTOOUTERPANEL;
							// stateEntry stays false so the full door route is not queued again;
							// the passenger only walks back to the panel and presses again.
							stateEntry = false;
						}
					}

					break;

				case STATE.WAITFORDESTINATION:
					if (stateEntry)
					{
						//go a bit back in the elevator to have room for other people
						walkList.Add(myStartingShaft.transform.Find("POS_INNER_PANEL_2").position + new Vector3(Random.value * 0.7f, 0, -Random.value * 1.2f));
						if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
							anim.SetTrigger("go");

						if (myDestinationDoor == null)
							myDestinationDoor = GameObject.Find("OuterDoor_" + ELEVATORTOUSE + "_" + DESTINATIONFLOOR);

						stateEntry = false;
					}
					if (walkList.Count > 0)
						if (goToPos(walkList[0], DIRECTION.FORWARD, true))
							walkList.Clear();

					// The elevator position is read from the start floor's outer panel, and the
					// door checked is the destination floor's outer door.
					if (myOuterPanel.GetComponent<OuterPanelController>().elevatorPosition == DESTINATIONFLOOR && myDestinationDoor.GetComponent<DoorController>().GetPos() > 0.9f)
					{
						walkList.Clear();
						myState = STATE.LEAVEELEVATOR;
						stateEntry = true;
					}
					break;

				case STATE.GOTOOUTERPANEL:
					if (stateEntry)
					{
						stateEntry = false;

						walkList.Add(myStartingShaft.transform.Find("POS_BEHIND_DOOR").position);
						walkList.Add(myStartingShaft.transform.Find("POS_INFRONT_DOOR").position);
						walkList.Add(myStartingShaft.transform.Find("POS_OUTER_PANEL_1").position);
						walkList.Add(myStartingShaft.transform.Find("POS_OUTER_PANEL_2").position);

						if (myOuterPanel == null)
							myOuterPanel = GameObject.Find("OuterPanel_" + ELEVATORTOUSE + "_" + floor);
					}
					goToOuterPanel();

					break;

				case STATE.GOTOINNERPANEL:
					if (stateEntry)
					{
						stateEntry = false;
						walkList.Clear();
						walkList.Add(myStartingShaft.transform.Find("POS_INNER_PANEL_1").position);
						walkList.Add(myStartingShaft.transform.Find("POS_INNER_PANEL_2").position);

						if (myInnerPanel == null)
							myInnerPanel = GameObject.Find("InnerPanel_" + ELEVATORTOUSE);
					}
					goToInnerPanel();
					break;

				case STATE.LEAVEELEVATOR:
					if (stateEntry)
					{
						stateEntry = false;
						walkList.Add(myDestinationShaft.transform.Find("POS_WAIT_ELEVATOR").position);

						if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
							anim.SetTrigger("go");
					}
					if (goToPos(walkList[0], DIRECTION.FORWARD, false))
					{
						walkList.Clear();
						myState = STATE.GOTOEXIT;
						stateEntry = true;
					}
					break;

				case STATE.GOTOEXIT:
					if (stateEntry)
					{
						stateEntry = false;
						// Delivery time runs from the first frame of the last WAITFORELEVATOR
						// entry to arrival at the destination wait spot.
						stats.GetComponent<Stats>().DeliveryTimeTotal += Time.time - startTime;
						stats.GetComponent<Stats>().PassengersDeliverd++;
						walkList.Clear();
						walkList.Add(myDestinationShaft.transform.Find("POS_INFRONT_DOOR").position);
						walkList.Add(myDestinationShaft.transform.Find("POS_BEHIND_DOOR").position);
						walkList.Add(myDestinationShaft.transform.Find("POS_EXIT").position);
					}
					goToExit();
					break;

				case STATE.LEAVEATSTART:

					if (stateEntry)
					{
						stateEntry = false;
						walkList.Clear();

						// Same exit route as GOTOEXIT, but in the start shaft and without
						// recording stats.
						walkList.Add(myStartingShaft.transform.Find("POS_INFRONT_DOOR").position);
						walkList.Add(myStartingShaft.transform.Find("POS_BEHIND_DOOR").position);
						walkList.Add(myStartingShaft.transform.Find("POS_EXIT").position);
					}
					goToExit();
					break;

				case STATE.DUMMY:
					break;
			}
		}

		lastPos = transform.position;
		lastSpeed = Speed;
	}

	/// <summary>
	/// Intermediate waypoints are walked without stopping, and the last one with a stop. When
	/// exactly two remain and the lamp for the needed direction is already lit, the passenger skips
	/// pressing and goes straight to waiting.
	/// </summary>
	void goToOuterPanel()
	{
		if (myOuterPanel != null && !calledLift && !anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
			anim.SetTrigger("go");
		if (myOuterPanel != null && walkList.Count == 2)
		{
			OuterPanelController op = myOuterPanel.GetComponent<OuterPanelController>();
			if ((DESTINATIONFLOOR > STARTINGFLOOR && op.litUP) || (DESTINATIONFLOOR < STARTINGFLOOR && op.litDOWN))
			{
				skipCall = true;
				calledLift = true;
				stateEntry = true;
				walkList.Clear();
				myState = STATE.WAITFORELEVATOR;
			}
		}
		if (walkList.Count > 1)
		{
			if (goToPos(walkList[0], DIRECTION.FORWARD, false))
				walkList.RemoveAt(0);
		}
		else if (walkList.Count > 0)
		{
			if (goToPos(walkList[0], DIRECTION.FORWARD, true))
				walkList.RemoveAt(0);
		}
		else
		{
			if (myOuterPanel != null && !calledLift)
			{
				anim.SetTrigger("grab");
				calledLift = true;
				interacting = true;
				actionTime = Time.time;


				OuterPanelController op = myOuterPanel.GetComponent<OuterPanelController>();

				// Direction comes from the destination compared with the current floor.
				if (DESTINATIONFLOOR > floor)
				{
					op.StartCoroutine("clickedOn", "UP");
					rightHandPos = myOuterPanel.transform.Find("KeyIndicatorUP").position;

				}
				if (DESTINATIONFLOOR < floor)
				{
					op.StartCoroutine("clickedOn", "DOWN");
					rightHandPos = myOuterPanel.transform.Find("KeyIndicatorDOWN").position;
				}
				rightHandRot = Quaternion.LookRotation(Vector3.left);
				hitOffset = Vector3.zero;
			}

			// Moves on only after OnAnimatorIK clears interacting, one second after the press.
			if (calledLift && !interacting)
			{
				stateEntry = true;
				myState = STATE.WAITFORELEVATOR;
			}
		}
	}

	/// <summary>
	/// Does nothing while any passenger of the same elevator is still leaving it, so passengers
	/// enter only after others have left.
	/// </summary>
	void goToInnerPanel()
	{
		//first enter, then press
		GameObject[] otherPlayers = GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject op in otherPlayers)
		{
			if (op != gameObject && op.GetComponent<PassengerController>().ELEVATORTOUSE == ELEVATORTOUSE && op.GetComponent<PassengerController>().myState == STATE.LEAVEELEVATOR)
			{
				return;
			}
		}
		//the case when we just enter we wait until the cabine is free. then skip this
		//get out if the elevator is, and we are the last one inside. otherwise we would block the elevator from leaving. 
		//this handles multiple opassengers deciding to leave at the same time

		if (myInnerPanel.GetComponent<InnerPanelController>().litOverload && AmILast())
		{
			anim.SetFloat("forward", 0);
			walkList.Clear();
			stateEntry = true;
			overloading = true;
			skipCall = false;
			myState = STATE.WAITFORELEVATOR;
			return;
		}











		if (myInnerPanel != null && !calledDestination && !anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
			anim.SetTrigger("go");

		if (walkList.Count > 1)
		{
			if (goToPos(walkList[0], DIRECTION.FORWARD, false))
				walkList.RemoveAt(0);
		}
		else if (walkList.Count > 0)
		{
			if (goToPos(walkList[0], DIRECTION.FORWARD, true))
				walkList.RemoveAt(0);
		}
		else
		{
			if (myInnerPanel != null)
			{
				// The high-priority press comes first. The destination press is gated on
				// !interacting, so it follows about one second later.
				if (USEHIGHPRIO && !pressedHighPrio)
				{
					anim.SetTrigger("grab");
					pressedHighPrio = true;
					interacting = true;
					actionTime = Time.time;

					InnerPanelController ip = myInnerPanel.GetComponent<InnerPanelController>();
					ip.StartCoroutine("clickedOn", "HIGHPRIO");
					rightHandPos = myInnerPanel.transform.Find("HighPrioButton").Find("Cube").position;
					rightHandRot = Quaternion.LookRotation(Vector3.left);
					hitOffset = Vector3.zero;
				}

				if (!calledDestination && !interacting)
				{
					anim.SetTrigger("grab");
					calledDestination = true;
					interacting = true;
					actionTime = Time.time;

					InnerPanelController ip = myInnerPanel.GetComponent<InnerPanelController>();
					ip.StartCoroutine("clickedOn", DESTINATIONFLOOR.ToString());
					// The button is the child named after the floor number, for example "3" then
					// "Cube".
					rightHandPos = myInnerPanel.transform.Find(DESTINATIONFLOOR.ToString()).Find("Cube").position;
					rightHandRot = Quaternion.LookRotation(Vector3.left);
					hitOffset = Vector3.zero;
				}
			}

			if (calledDestination && !interacting)
			{
				myState = STATE.WAITFORDESTINATION;
				stateEntry = true;
			}
		}
	}

	void goToExit()
	{
		if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("Blend Tree 0"))
			anim.SetTrigger("go");

		if (walkList.Count > 0)
		{
			if (goToPos(walkList[0], DIRECTION.FORWARD, false))
				walkList.RemoveAt(0);
		}
		else
		{
			// The object is destroyed one second after the last exit waypoint is reached.
			Destroy(this.gameObject, 1);
		}

	}

	bool goToPos(Vector3 pos, DIRECTION dir, bool final)
	{
		// The target's height is replaced by POS height, so only horizontal distance counts toward
		// the 0.1 arrival radius.
		pos = new Vector3(pos.x, POS.position.y, pos.z);
		if (Vector3.Distance(POS.position, pos) < .1f)
		{
			if (final)
				if (!anim.IsInTransition(0) && !anim.GetCurrentAnimatorStateInfo(0).IsName("idle"))
					anim.SetTrigger("stop");

			return true;
		}

		Vector3 v3 = POS.InverseTransformPoint(pos);

		float stopDelay;
		if (final)
			stopDelay = 0.5f;
		else
			stopDelay = 0.8f;

		if (dir == DIRECTION.FORWARD)
		{
			turning = Mathf.Atan2(v3.x, v3.z);
			// The blend speed never drops below stopDelay, so close targets are still reached. For
			// example, 0.3 left on a final waypoint gives 0.5.
			anim.SetFloat("forward", Mathf.Max(v3.magnitude, stopDelay));
			// The radian error times 20 is applied as degrees per frame. For example, a target 45
			// degrees to the right is 0.785 rad, giving a turn of about 15.7 degrees this frame.
			transform.Rotate(Vector3.up, turning * 20, Space.Self);
		}
		if (dir == DIRECTION.REVERSE)
		{
			// Reverse negates the local vector, so the back turns toward the target and forward
			// becomes negative.
			turning = Mathf.Atan2(-v3.x, -v3.z);
			anim.SetFloat("forward", -Mathf.Max(v3.magnitude, stopDelay));
			transform.Rotate(Vector3.up, turning * 20, Space.Self);
		}
		return false;
	}

	void OnTriggerStay(Collider other)
	{
		if (other.tag == "CabinFloor")
		{
			// Keeps the passenger's height at the cabin floor trigger's y minus 0.925, so it rides
			// with the cabin.
			transform.Translate(new Vector3(0, (other.transform.position.y - transform.position.y) - .925f, 0));
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "CabinFloor")
		{
			if (!load)
			{
				loadTime = Time.time;
				load = true;
				unload = false;
				// Hands WEIGHT to the cabin on entry; exit hands the negative weight.
				GameObject.Find("Elevator_" + ELEVATORTOUSE).GetComponent<CabinMover>().Load = WEIGHT;
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "CabinFloor")
		{
			if (!unload)
			{
				loadTime = 0; //means not in cabine
				unload = true;
				load = false;
				GameObject.Find("Elevator_" + ELEVATORTOUSE).GetComponent<CabinMover>().Load = -WEIGHT;
			}
		}
	}

	private void OnMouseEnter()
	{
		myStats.SetActive(true);
	}

	private void OnMouseExit()
	{
		myStats.SetActive(false);
	}

	void OnGUI()
	{
		if (controlled && !mc.menu)
			GUI.Label(new Rect(Screen.width / 2, Screen.height / 2, Screen.width / 10, Screen.height / 10), "o", style);
		if (myStats.activeSelf)
		{
			// Shows the seconds elapsed since activation.
			time.text = "T: " + ((simParser.simTime / 1000f) - ACTIVATIONTIME).ToString("F1");
		}
	}

	void OnAnimatorIK()
	{
		if (anim)
		{
			if (lookHere != null)
			{
				anim.SetLookAtWeight(1.0f);
				anim.SetLookAtPosition(lookHere.position);
			}
			// This timeout is the only place in this file that clears interacting, and the state
			// machine's button steps wait on it.
			if (interacting && Time.time - actionTime > 1)
				interacting = false;
			if (rightHandPos != null)
			{
				if (interacting)
				{
					// The curve sets position weight, the hand layer weight, and 60 percent of it
					// as rotation weight.
					anim.SetIKPositionWeight(AvatarIKGoal.RightHand, ikWeight.Evaluate(Time.time - actionTime));
					anim.SetIKRotationWeight(AvatarIKGoal.RightHand, ikWeight.Evaluate(Time.time - actionTime) * 0.6f);
					anim.SetLayerWeight(1, ikWeight.Evaluate(Time.time - actionTime));
					anim.SetIKPosition(AvatarIKGoal.RightHand, rightHandPos + hitOffset);
					anim.SetIKRotation(AvatarIKGoal.RightHand, rightHandRot);
				}
				else
				{
					anim.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
					anim.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
				}
			}
		}
	}

	public void Control(bool control)
	{
		// Swaps to the first-person camera and hides the cursor while controlling; passing false
		// restores both.
		controlled = control;
		fpvCamera.SetActive(control);
		mainCamera.SetActive(!control);
		Cursor.visible = !control;
	}

	/// <summary>
	/// True unless another passenger of the same elevator entered later. Passengers outside hold
	/// loadTime 0, so they never count as later, and equal times leave this passenger counted as
	/// last.
	/// </summary>
	bool AmILast()
	{
		GameObject[] otherPlayers = GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject op in otherPlayers)
		{
			if (op != gameObject && op.GetComponent<PassengerController>().ELEVATORTOUSE == ELEVATORTOUSE && op.GetComponent<PassengerController>().loadTime > loadTime)
			{
				return false;
			}
		}
		return true;
	}

	void OnCollisionEnter(Collision collision)
	{
		if (controlled)
		{
		}
	}
	void OnCollisionStay(Collision collision)
	{
		if (controlled)
		{
		}
	}
	void OnCollisionExit()
	{
		if (controlled)
		{
		}
	}
}
