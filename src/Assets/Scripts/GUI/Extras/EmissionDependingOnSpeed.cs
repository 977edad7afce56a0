/*
 * Each frame, sets emission to the starting rate times a speed. The speed comes from the Speed
 * delegate when assigned, otherwise from the player's speed magnitude, so a speed of 0 stops
 * emission.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class EmissionDependingOnSpeed : MonoBehaviour {
	public delegate float GetSpeed();
	public GetSpeed Speed;
	private float standardEmission;
	private ParticleSystem ps;

	void Start() {
		ps = GetComponent<ParticleSystem>();
		standardEmission = ps.GetEmissionRate();
	}

	void Update() {
		float speed = 0;
		if (Speed != null) {
			speed = Speed();
		} else {
			speed = Player.instance.Speed.magnitude;
		}
		ps.SetEmissionRate(standardEmission * speed);
	}
}
