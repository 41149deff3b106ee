using UnityEngine;

/// <summary>
/// Plays the star particles and the "opendoor" clip once at start.
/// </summary>
public class TestVFX : MonoBehaviour {
	public Animation horse;
	
	public ParticleSystem star;
	
	// Use this for initialization
	void Start () {
		star.Play();
		horse.Play("opendoor");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
