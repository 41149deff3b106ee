/*
 * An empty MonoBehaviour; its Start and Update do nothing.
 */
using UnityEngine;

public class WeaponDismentleResultUI : MonoBehaviour
{
   void Start()
   {
   }

   void Update()
   {
   }
}
