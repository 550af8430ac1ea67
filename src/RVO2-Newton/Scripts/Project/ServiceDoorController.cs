/*
 * Animates a clickable door and shows short messages for each click. clickedOn is a coroutine
 * that, after a 0.1 s delay, either rattles a locked door or counts an unlocked door's pushes
 * down, swinging it to -90 degrees when the count reaches zero. Update only eases the rotation
 * toward targetAngle, so the coroutine changes nothing but the target. Messages go into the Stats
 * message text and are cleared later only if that text is unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServiceDoorController : MonoBehaviour
{
    public bool locked = false;
    public int pushes = 0;

    private float targetAngle;

    private Stats stats;

    public List<string> lockedMessages;
    public List<string> unlockedMessages;

    // Start is called before the first frame update
    void Start()
    {
        // Needs a scene object named Stats that has a Stats component; the door writes all its
        // messages into that component's message field.
        stats = GameObject.Find("Stats").GetComponent<Stats>();
    }

    // Update is called once per frame
    void Update()
    {
        // A lerp factor of deltaTime*5 covers a fixed share of the remaining angle each frame, so
        // the door slows as it nears the target instead of snapping to it.
        gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, Quaternion.AngleAxis(targetAngle, Vector3.up), Time.deltaTime * 5f);
    }

    public IEnumerator clickedOn()
    {
        yield return new WaitForSeconds(0.1f);


        int rand;
        if (!locked)
        {
            if (pushes > 0)
            {
                float randAngle = Random.value * 3f;
                pushes--;
                if (pushes == 0)
                {
                    stats.message.text = "Yesss, open!";
                    targetAngle = -90f;
                    yield return new WaitForSeconds(1.5f);
                    stats.message.text = "";
                }
                else
                {
                    // Rounds Random.value*(Count-1) to get an index from 0 to Count-1; with 4
                    // messages, 0.5*3=1.5 gives 2. An empty list gives -1, which throws when
                    // indexed.
                    rand = Mathf.RoundToInt(Random.value * (unlockedMessages.Count - 1));
                    if (stats.message.text == "")
                    {
                        stats.message.text = unlockedMessages[rand];
                    }
                    // Nudges the door open by up to 3 degrees, then takes back half, so each push
                    // leaves the door randAngle/2 further open.
                    targetAngle -= randAngle;
                    yield return new WaitForSeconds(0.5f);
                    targetAngle += randAngle / 2f;
                    // Clears the text only if it is still this door's line, so a message shown by
                    // anything else in the meantime stays.
                    if (stats.message.text == unlockedMessages[rand])
                    {
                        yield return new WaitForSeconds(1.5f);
                        stats.message.text = "";
                    }
                }
            }
        }
        if (locked)
        {
            rand = Mathf.RoundToInt(Random.value * (lockedMessages.Count-1));
            if (stats.message.text == "")
            {
                stats.message.text = lockedMessages[rand];
            }
            // Rattles the target by 1 degree twice in 0.1 s steps and ends at the starting angle.
            targetAngle -= 1f;
            yield return new WaitForSeconds(0.1f);
            targetAngle += 1f;
            yield return new WaitForSeconds(0.1f);
            targetAngle -= 1f;
            yield return new WaitForSeconds(0.1f);
            targetAngle += 1f;
            if (stats.message.text == lockedMessages[rand])
            {
                yield return new WaitForSeconds(1.7f);
                stats.message.text = "";
            }
        }
    }
}
