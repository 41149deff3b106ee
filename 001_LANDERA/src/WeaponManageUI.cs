using UnityEngine; public class WeaponManageUI : Popup { public override void Init(){} }
