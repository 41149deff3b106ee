using UnityEngine; public class AlphaText : MonoBehaviour { }
