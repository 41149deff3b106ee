using UnityEngine; public class StageHeroIcon : MonoBehaviour { }
