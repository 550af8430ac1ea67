// Stand-in for the Unity engine's physics, animator and camera: colliders are boxes around their
// object, rays hit the nearest one, triggers are found each fixed step; nothing falls or bounces.
// The animator runs a small controller that the prefab sets; its walking state moves the root.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider : Component {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody r) return r;
                return null;
            }
        }

        internal virtual Vector3 Size => Vector3.one;

        // The world-aligned box around the collider.
        internal (Vector3 min, Vector3 max) Bounds() {
            Vector3 h = Vector3.Scale(Size, transform.lossyScale) / 2;
            Quaternion q = transform.rotation;
            Vector3 a = q * new Vector3(h.x, 0, 0), b = q * new Vector3(0, h.y, 0), c = q * new Vector3(0, 0, h.z);
            Vector3 e = new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
            return (transform.position - e, transform.position + e);
        }
    }

    public class BoxCollider : Collider {
        public Vector3 size = Vector3.one;
        internal override Vector3 Size => size;
    }

    public class CapsuleCollider : Collider {
        public float radius = 0.5f;
        public float height = 2;
        /// <summary>
        /// A capsule is sized as its box, so a ray or overlap can touch the corners, where Unity's
        /// rounded capsule would miss.
        /// </summary>
        internal override Vector3 Size => new Vector3(radius * 2, height, radius * 2);
    }

    public class Rigidbody : Component {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        /// <summary>
        /// Does nothing in this stub, while in Unity it pushes a non-kinematic body.
        /// </summary>
        public void AddForce(Vector3 force) { }
    }

    public class Collision { }

    public struct RaycastHit {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct LayerMask {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(Host.layerNames, layerName);
    }

    public static class Physics {
        static HashSet<(Collider body, Collider trigger)> touching = new HashSet<(Collider, Collider)>();
        static GameObject hover, pressed;

        static List<Collider> Colliders() => Host.Active<Collider>().Where(c => c.enabled).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance);

        /// <summary>
        /// With no mask given, every layer is tested here, Ignore Raycast included, which Unity's
        /// default mask leaves out.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = ~0) {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (Collider c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0)) {
                var (min, max) = c.Bounds();
                float enter = 0, exit = float.PositiveInfinity;
                for (int i = 0; i < 3 && enter <= exit; i++) {
                    float o = Get(ray.origin, i), d = Get(ray.direction, i), lo = Get(min, i), hi = Get(max, i);
                    if (Math.Abs(d) < 1e-9f) {
                        if (o < lo || o > hi) exit = -1;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                bool startsInside = Enumerable.Range(0, 3).All(i => Get(ray.origin, i) > Get(min, i) && Get(ray.origin, i) < Get(max, i));
                if (enter <= exit && !startsInside && enter <= maxDistance && enter < best) {
                    best = enter;
                    hitInfo = new RaycastHit { collider = c, distance = enter, point = ray.origin + ray.direction * enter };
                }
            }
            return hitInfo.collider != null;
        }

        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        static bool Overlap(Collider a, Collider b) {
            var (amin, amax) = a.Bounds();
            var (bmin, bmax) = b.Bounds();
            return Enumerable.Range(0, 3).All(i => Get(amin, i) <= Get(bmax, i) && Get(bmin, i) <= Get(amax, i));
        }

        // OnTriggerEnter/Stay/Exit for colliders under a Rigidbody that touch a trigger.
        internal static void Step() {
            var bodies = Colliders().Select(c => (collider: c, rigidbody: c.attachedRigidbody)).ToList();
            var triggers = bodies.Where(t => t.collider.isTrigger).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var body in bodies.Where(b => b.rigidbody != null))
                foreach (var trigger in triggers.Where(t => t.collider != body.collider && t.rigidbody != body.rigidbody))
                    if (Overlap(body.collider, trigger.collider)) now.Add((body.collider, trigger.collider));
            foreach (var pair in now) Send(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && p.body && p.trigger)) Send(pair, "OnTriggerExit");
            touching = now;
        }

        static void Send((Collider body, Collider trigger) pair, string message) {
            Host.SendToObject(pair.body.attachedRigidbody.gameObject, message, pair.trigger);
            Host.SendToObject(pair.trigger.gameObject, message, pair.body);
        }

        // OnMouseEnter/Exit/Down/Up for the collider under the pointer of the main camera.
        internal static void SendMouseEvents() {
            GameObject target = null;
            if (Camera.main is Camera cam && Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity))
                target = hit.collider.attachedRigidbody != null ? hit.collider.attachedRigidbody.gameObject : hit.collider.gameObject;
            if (target != hover) {
                if (hover) Host.SendToObject(hover, "OnMouseExit");
                if (target) Host.SendToObject(target, "OnMouseEnter");
                hover = target;
            }
            if (Input.GetMouseButtonDown(0) && target) {
                pressed = target;
                Host.SendToObject(target, "OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0) && pressed) {
                Host.SendToObject(pressed, "OnMouseUp");
                pressed = null;
            }
        }

        internal static void Reset() {
            touching.Clear();
            hover = pressed = null;
        }
    }

    public class Camera : Behaviour {
        public float fieldOfView = 60;

        public static Camera main =>
            Host.All().Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float Focal => Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 pos) =>
            new Ray(transform.position, transform.rotation * new Vector3((pos.x - Screen.width / 2f) / Focal, (pos.y - Screen.height / 2f) / Focal, 1));

        public Vector3 WorldToScreenPoint(Vector3 p) {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(Screen.width / 2f + Focal * v.x / v.z, Screen.height / 2f + Focal * v.y / v.z, v.z);
        }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    // Stands in for the project's animator controller asset.
    public class RuntimeAnimatorController {
        public string entryState = "idle";
        public Dictionary<string, string> triggerStates = new Dictionary<string, string>();
        public string walkState;
        public string forwardParameter, strafeParameter;
        public float walkSpeed = 1.5f;
        public float transitionTime = 0.25f;
    }

    public class Animator : Behaviour {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state, next;
        float transitionLeft;

        public void SetTrigger(string name) => triggers.Add(name);
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
        /// <summary>
        /// The layer index is ignored because this stub has one layer, unlike Unity, which tracks
        /// transitions per layer.
        /// </summary>
        public bool IsInTransition(int layerIndex) => next != null;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state ?? runtimeAnimatorController.entryState };

        // The pose of a skeleton: there is none to bend here.
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 position) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { }

        // A trigger starts a transition into its state; the walking state moves the root at once.
        internal void Step() {
            RuntimeAnimatorController c = runtimeAnimatorController;
            state ??= c.entryState;
            if (next != null && (transitionLeft -= Time.deltaTime) <= 0) {
                state = next;
                next = null;
            }
            foreach (var t in c.triggerStates)
                if (triggers.Contains(t.Key) && t.Value != (next ?? state)) {
                    triggers.Remove(t.Key);
                    next = t.Value;
                    transitionLeft = c.transitionTime;
                }
            if ((next ?? state) == c.walkState) {
                Vector3 move = transform.forward * Mathf.Clamp(GetFloat(c.forwardParameter), -1, 1) + transform.right * Mathf.Clamp(GetFloat(c.strafeParameter), -1, 1);
                transform.position += move * c.walkSpeed * Time.deltaTime;
            }
        }
    }
}
