// Stand-in for the sign-in platform's (HSP) social services (Facebook and Twitter links, friends,
// profiles, rankings, achievements, mail, promotions, mates, address book). None of them is
// reachable here: what the game calls answers "not available" with empty lists.
using System.Collections.Generic;

public static class HSPFacebook
{
	public interface HSPFacebookQueryHSPMemberNosCB
	{
		void OnHSPMemberNosReceive(List<HSPFacebookProfile> fbFriendList, HSPResult result);
	}

	/// <summary>
	/// Empty here, unlike the SDK's callback interfaces, which each declare the method the SDK
	/// calls back with its result.
	/// </summary>
	public interface HSPFacebookLoginCB
	{
	}

	public interface HSPFacebookLogoutCB
	{
	}

	public interface HSPFacebookVerifyAuthenticationCB
	{
	}

	public interface HSPFacebookFeedCB
	{
	}

	public interface HSPFacebookFeedByUICB
	{
	}

	public interface HSPFacebookUploadScreenShotCB
	{
	}

	public interface HSPFacebookUploadScreenShotByUICB
	{
	}

	public interface HSPFacebookSendAppRequestCB
	{
	}

	public static void QueryHSPMemberNos(List<string> facebookIds, HSPFacebookQueryHSPMemberNosCB callback)
	{
		SdkCalls.Record("HSPFacebook.QueryHSPMemberNos(" + string.Join(",", facebookIds) + ")");
		SdkCalls.Answer(delegate() { callback.OnHSPMemberNosReceive(new List<HSPFacebookProfile>(), HSPResult.NotAvailable("Facebook")); });
	}
}

public class HSPFacebookProfile
{
	public long MemberNo;
	public string FacebookId;

	public long GetMemberNo()
	{
		return MemberNo;
	}

	public string GetFacebookId()
	{
		return FacebookId;
	}
}

public static class HSPTwitter
{
	public interface HSPTwitterLoginCB
	{
	}

	public interface HSPTwitterLogoutCB
	{
	}

	public interface HSPTwitterVerifyAuthenticationCB
	{
	}

	public interface HSPTwitterFeedCB
	{
	}

	public interface HSPTwitterFeedScreenShotCB
	{
	}

	public interface HSPTwitterFeedByUICB
	{
	}

	public interface HSPTwitterFeedScreenShotByUICB
	{
	}

	public interface HSPTwitterRequestFriendListCB
	{
	}
}

public class HSPGame
{
	public interface HSPLoadGamesCB
	{
	}

	public void Dispose()
	{
	}
}

public class HSPProfile
{
	public interface HSPLoadProfilesCB
	{
		void OnProfilesLoad(List<HSPProfile> profiles, HSPResult result);
	}

	public interface HSPQueryCurrentGameNosCB
	{
	}

	public static void LoadProfiles(List<long> memberNos, HSPLoadProfilesCB callback)
	{
		SdkCalls.Record("HSPProfile.LoadProfiles(" + memberNos.Count + ")");
		SdkCalls.Answer(delegate() { callback.OnProfilesLoad(new List<HSPProfile>(), HSPResult.NotAvailable("profiles")); });
	}

	public void Dispose()
	{
	}
}

public class HSPMyProfile
{
	public interface HSPLoadMyProfileCB
	{
	}

	public interface HSPUploadProfileImageCB
	{
		void OnUpload(HSPResult result);
	}

	public void UploadProfileImage(HSPUploadProfileImageCB callback)
	{
		SdkCalls.Record("HSPMyProfile.UploadProfileImage()");
		SdkCalls.Answer(delegate() { callback.OnUpload(HSPResult.NotAvailable("profile images")); });
	}

	public void Dispose()
	{
	}
}

public static class HSPSocial
{
	public interface HSPQueryFollowingMembersCB
	{
	}

	public interface HSPQueryBlockingMembersCB
	{
	}

	public interface HSPQueryHSPMemberNosCB
	{
	}

	public interface HSPQueryIdpIdsCB
	{
	}
}

public class HSPRanking
{
	public interface HSPReportRankingCB
	{
	}

	public interface HSPLoadRankingsCB
	{
	}

	public interface HSPLoadRankingCB
	{
	}

	public interface HSPQueryScoresByScopeCB
	{
		void OnScoresReceive(HSPScore myScore, List<HSPScore> scores, HSPResult result);
	}

	public enum HSPRankingScope
	{
		HSP_RANKINGSCOPE_ALL
	}

	public enum HSPRankingPeriod
	{
		HSP_RANKINGPERIOD_TOTAL
	}

	public void QueryScoresByScope(HSPRankingScope scope, HSPRankingPeriod period, int start, int count, HSPQueryScoresByScopeCB callback)
	{
		SdkCalls.Record("HSPRanking.QueryScoresByScope(" + scope + ", " + period + ", " + start + ", " + count + ")");
		AnswerNoScores(callback);
	}

	public void QueryScoresByScopeInMembers(List<long> memberNos, HSPRankingPeriod period, int start, int count, HSPQueryScoresByScopeCB callback)
	{
		SdkCalls.Record("HSPRanking.QueryScoresByScopeInMembers(" + memberNos.Count + ", " + period + ", " + start + ", " + count + ")");
		AnswerNoScores(callback);
	}

	static void AnswerNoScores(HSPQueryScoresByScopeCB callback)
	{
		SdkCalls.Answer(delegate() { callback.OnScoresReceive(new HSPScore(), new List<HSPScore>(), HSPResult.NotAvailable("rankings")); });
	}

	public void Dispose()
	{
	}
}

public class HSPScore
{
	public void Dispose()
	{
	}
}

public class HSPAchievement
{
	public interface HSPLoadAchievementsCB
	{
	}

	public void Dispose()
	{
	}
}

public class HSPGameMail
{
	public interface HSPLoadGameMailsForPageCB
	{
	}

	public void Dispose()
	{
	}
}

public static class HSPCGP
{
	public interface HSPCheckPromotionCB
	{
		void OnCheckPromotion(HSPPromotionState promotionState, HSPResult result);
	}

	public interface HSPCheckPromotionMapCB
	{
	}

	public interface HSPSendCustomDataCB
	{
	}

	public enum HSPPromotionState
	{
		HSP_PROMOTIONSTATE_NONE
	}

	public class HSPPromotionInfo
	{
	}

	/// <summary>Asks for the running promotion: there is none here.</summary>
	public static bool CheckPromotion(HSPCheckPromotionCB callback)
	{
		SdkCalls.Record("HSPCGP.CheckPromotion()");
		SdkCalls.Answer(delegate() { callback.OnCheckPromotion(HSPPromotionState.HSP_PROMOTIONSTATE_NONE, HSPResult.Success()); });
		return true;
	}

	public static HSPPromotionInfo GetPromotionInfo()
	{
		return null;
	}
}

public static class HSPAmigo
{
	public interface HSPAmigoCB
	{
	}

	public interface HSPAmigoMatesCB
	{
	}

	public interface HSPAmigoMatesCountCB
	{
	}

	public interface HSPAmigoQueryExtraDataCB
	{
	}

	public interface HSPAmigoQuerySocialPointCB
	{
	}

	public interface HSPAmigoRelationResultCB
	{
	}

	public interface HSPAmigoRelationsCB
	{
	}

	public class HSPAmigoRelationResult
	{
	}

	public class HSPAmigoRelationInfo
	{
	}
}

public class HSPAddressBookPersonalInfo
{
}
