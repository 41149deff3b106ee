using UnityEngine; public class AlphaTextStream : MonoBehaviour { }
