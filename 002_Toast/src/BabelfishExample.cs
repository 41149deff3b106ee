/*
 * Example component whose Start hook does nothing.
 */
using UnityEngine;

public class BabelfishExample : MonoBehaviour
{
	void Start ()
	{
	}
}
