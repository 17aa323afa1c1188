using UnityEngine;

/// <summary>
/// The cars the player can drive (slot 0 is the player's car) and the game's pause and slow
/// motion state.
/// </summary>
public class CarMain : MonoBehaviour {

	public CarControl[] Cars = new CarControl[1];
	public CarControl selectedCar;
	public bool isSlowMo;
	public bool gamePaused;

	public void DisableCar(CarControl car) {
		car.enabled = false;
	}

	public void SelectCar(CarControl car) {
		car.enabled = true;
		selectedCar = car;
	}
}
