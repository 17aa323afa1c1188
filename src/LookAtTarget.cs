using UnityEngine;

/// <summary>
/// A laser (or the cockpit's cone arrow) that turns to face its target each frame.
/// </summary>
public class LookAtTarget : LookAtTheTarget {
}
