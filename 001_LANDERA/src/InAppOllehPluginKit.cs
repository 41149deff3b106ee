/*
 * Passes a product id to a static Java purchase method on the app's Android activity class through
 * Unity's JNI bridge.
 */
using System;

using UnityEngine;

public class InAppOllehPluginKit : IDisposable
{
	void IDisposable.Dispose()
	{

	}

	public static void BuyProduct(string productID)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.fenvora.ls.MainActivity");
		
		if (jc != null)
		{
			jc.CallStatic("purchaseItem_Olleh", new object[] { productID });
		}
	}
}
