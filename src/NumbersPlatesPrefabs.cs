/*
 * Gives a car its number plate: the plate component found on the car or its children gets the
 * area, code and number passed in.
 */
using UnityEngine;

// Puts number plates on cars.
public class NumbersPlatesPrefabs : MonoBehaviour
{
    public void LinkToCar(GameObject car, string area, string code, string number)
    {
        NumberPlateSetter plate = car.GetComponentInChildren<NumberPlateSetter>();
        // A car whose plate component can't be found gets a new one on its root object, so the
        // three values always land somewhere.
        if (plate == null)
            plate = car.AddComponent<NumberPlateSetter>();
        plate.area = area;
        plate.code = code;
        plate.number = number;
    }
}
