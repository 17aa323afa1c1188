using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The tiger on the car: the events that happened to it (e.g. "cone_collected").
/// </summary>
public class Tiger : MonoBehaviour {

	public List<string> Events = new List<string>();
}
