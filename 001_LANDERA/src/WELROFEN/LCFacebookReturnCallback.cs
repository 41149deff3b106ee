/*
 * Facebook result callbacks that pass a success flag and an FBResult, one of them also passing a
 * user list.
 */
using System.Collections.Generic;

namespace WELROFEN {

    public delegate void LCFacebookReturnCallback(bool isSuccess, FBResult fbResult);

    public delegate void LCFacebookReturnCallbackWithUserList(
        bool isSuccess, FBResult fbResult, List<LCFacebookUserInfo> userList
    );
}
