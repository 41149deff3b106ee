using UnityEngine; public class SimpleMessageScrollBoxPopup : Popup { public override void Init(){} }
