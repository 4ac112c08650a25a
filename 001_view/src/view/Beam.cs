/*
 * Stretches and rotates a beam sprite so it reaches from its own position to a target, then plays
 * the beam or lightning animation. Red beams reuse the blue animation with a hue shift. When a
 * sprite mask is present, the mask is lengthened instead of the transform being scaled. In test
 * mode, Update fires at the last target again every second.
 */
using UnityEngine;
using view;

namespace view {
  public class Beam : MonoBehaviour, utils.IResettable {
    private Animator animator;

    public float size;

    private bool isShooting;

    private float time;

    private Vector3 lastTarget;

    private _2dxFX_HSV hsv;

    private SpriteMask mask;
    public bool isTest;

    private static int counter = 0;

    public const string BEAM_TYPE_BLUE = "blue";
    public const string BEAM_TYPE_RED = "red";

    public const string BEAM_TYPE_LIGHTNING = "lightning";

    public float gizmoSize = 0.02f;

    public float maskWidthOffset = 2;

    void Awake () {
      animator = GetComponent<Animator>();
      animator.Rebind();
      hsv = GetComponentInChildren<_2dxFX_HSV>();
      mask = GetComponentInChildren<SpriteMask>();
      if ( mask != null ) {
        SpriteRenderer renderer = GetComponentInChildren<SpriteRenderer>();
        // Each masked beam takes the next value of the static counter, starting at 1000, so its
        // mask and its sprite share a sorting order of their own.
        mask.getRenderer().sortingOrder = counter + 1000;
        renderer.sortingOrder = counter + 1000;
        counter += 1;
      }
    }

    void Update () {
      if ( isTest && lastTarget != Vector3.zero ) {
        time += Time.deltaTime;
        if ( time > 1 ) {
          Shoot(BEAM_TYPE_RED, lastTarget, 2);
          time = 0;
        }
      }
    }

    void OnDrawGizmos () {
      Gizmos.color = Color.green;
      Gizmos.DrawSphere(transform.position, gizmoSize);

      Gizmos.color = Color.red;
      Gizmos.DrawSphere(transform.position + transform.rotation * Vector3.down * size * transform.localScale.x, gizmoSize);
    }

    public void ResetPrefab() {
      lastTarget = Vector3.zero;
      animator.Play(0);
    }

    public void Shoot(string type, Vector3 target, float scaleX = 2) {
      lastTarget = target;
      Vector3 pos = new Vector3(transform.position.x, transform.position.y);
      Vector3 tar = new Vector3(target.x, target.y);
      float distance = Vector3.Distance(pos,tar);
      // size is the beam's length at scale 1. For example, distance 4 and size 2 give scale 2, and
      // with scaleX 2 the local scale becomes (4, 2, 1).
      float scale = distance / size;
      transform.localScale = new Vector3(scale * scaleX, scale, 1);
      float direction = pos.y < tar.y ? -1 : 1;
      // Vector3.Angle is unsigned, so direction supplies the sign. A target straight to the right
      // gives 180 - 90 = 90, which turns local down toward the right.
      float angle = Vector3.Angle(Vector3.left, tar - pos ) * direction - 90;
      transform.rotation = Quaternion.Euler(0, 0, angle);

      animator.Rebind();
      animator.Play(type == BEAM_TYPE_BLUE || type == BEAM_TYPE_RED ? "BlueBeam" : "Lightning");
      if ( hsv != null ) {
        if ( type == BEAM_TYPE_RED ) {
          hsv._HueShift = 180;
          hsv._Saturation = 2;
        } else {
          hsv._HueShift = 0;
          hsv._Saturation = 1;
        }
      }

      if ( mask != null ) {
        mask.size = new Vector2(10, distance + maskWidthOffset);
        transform.localScale = Vector3.one;
      }
    }
  }
}
