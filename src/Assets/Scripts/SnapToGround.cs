using UnityEngine;

/// <summary>
/// Keeps its object on the ground below it (e.g. a character's drop shadow): each frame a ray cast
/// straight down on the mask layers places it on the nearest hit, and turns it upright or onto the ground's slope.
/// </summary>
public class SnapToGround : MonoBehaviour {
  private static readonly float RAY_START_HEIGHT = 10f;
  private static readonly float RAY_LENGTH = 100f;

  /// <summary>Turn the object upright (world up) while keeping its heading.</summary>
  public bool snapRotation = true;
  /// <summary>Tilt the object onto the slope of the ground it stands on.</summary>
  public bool matchGroundRotation;
  /// <summary>The layers that count as ground.</summary>
  public LayerMask mask;

  private void LateUpdate() {
    var ray = new Ray(transform.position + Vector3.up * RAY_START_HEIGHT, Vector3.down);
    RaycastHit[] hits = Physics.RaycastAll(ray, RAY_LENGTH, mask);
    if (hits.Length == 0) {
      return;
    }

    RaycastHit ground = hits[0];
    foreach (RaycastHit hit in hits) {
      if (hit.distance < ground.distance) {
        ground = hit;
      }
    }

    transform.position = ground.point;
    if (matchGroundRotation || snapRotation) {
      Vector3 up = matchGroundRotation ? ground.normal : Vector3.up;
      transform.rotation = Quaternion.LookRotation(Vector3.Cross(transform.right, up), up);
    }
  }
}
