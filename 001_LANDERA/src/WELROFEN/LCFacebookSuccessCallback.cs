/*
 * Callback that carries only a success flag for a Facebook call.
 */
namespace WELROFEN
{
    public delegate void LCFacebookSuccessCallback(bool isSuccess);
}
