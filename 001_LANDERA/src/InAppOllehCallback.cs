/*
 * Keeps one persistent callback object that receives purchase results as strings and republishes
 * them through static events. Shared creates the object on first access, and Awake registers it
 * and renames its GameObject to the type name. OnDestroy clears the reference, so the next access
 * recreates it.
 */
using UnityEngine;

public class InAppOllehCallback : MonoBehaviour
{
    public delegate void ProductPurchaseEventHandler(string orderID, string tr_id);
    public delegate void ProductErrorEventHandler(string error);

    private static InAppOllehCallback _shared = null;

    private string orderID = null;
    private string transactionID = null;
    private string appID = null;
    private string errorCode = null;
    private string errorMsg = null;

    public static InAppOllehCallback Shared
    {
        get
        {
            if (_shared == null)
            {
                ForceAwake();
            }
            return _shared;
        }
    }

    public string AppID
    {
        get { return appID; }
        set { appID = value; }
    }

    public string ErrorCode
    {
        get { return errorCode; }
        set { errorCode = value; }
    }

    public static void ForceAwake()
    {
        if (_shared == null)
        {
            GameObject obj = new GameObject("InAppOllehCallback", new System.Type[] { typeof(InAppOllehCallback) });
            _shared = obj.GetComponent<InAppOllehCallback>();
        }
    }
    private void Awake()
    {
        _shared = this;
        gameObject.name = GetType().ToString();
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        _shared = null;
    }

    public void productPurchased(string receiptData)
    {        
        Debug.Log("productPurchased = " + receiptData);
        // Expects at least three fields separated by "|||", in the order transaction id, app id,
        // order id. Subscribers receive the order id first.
        string[] outParsed = receiptData.Split(new string[] { "|||" }, System.StringSplitOptions.None);

        transactionID = outParsed[0];
        appID = outParsed[1];
        orderID = outParsed[2];

        if (purchaseSuccessful != null)
            purchaseSuccessful(orderID, transactionID);
    }

    public void productFailed(string errorData)
    {        
        Debug.Log("productFailed  :  " + errorData);
        // Expects the code, then the message. Only the message reaches subscribers; the code stays
        // readable through ErrorCode.
        string[] outParsed = errorData.Split(new string[] { "|||" }, System.StringSplitOptions.None);

        errorCode = outParsed[0];
        errorMsg = outParsed[1];

        if (purchaseFail != null)
            purchaseFail(errorMsg);
    }

    /// <summary>
    /// These events are static, so subscriptions outlive any single instance.
    /// </summary>
    public static event ProductPurchaseEventHandler purchaseSuccessful;
    public static event ProductErrorEventHandler purchaseFail;
}
