/*
 * Holds one Facebook user's profile fields. The strings start empty rather than null, and the
 * parser leaves them empty when a value is missing.
 */
namespace WELROFEN {
public class LCFacebookUserInfo {

	//==============================
	//  Variables
	//==============================

	public bool isInstalled	    = false;
	public string id 		    = string.Empty;
	public string name 		    = string.Empty;
	public string firstName 	= string.Empty;
	public string lastName 	    = string.Empty;
	public string pictureURL 	= string.Empty;
	public string linkURL 	    = string.Empty;
}
}
