/*
 * Defines one enum of symbolic keys, grouped by name prefix into runs for results, configuration,
 * environment, files, launching, authentication, session, profile, billing, ranking, notification,
 * UI, sockets, HTTP and several data formats. Only EMPTY gets an explicit value. Every later
 * member takes the previous value plus one, so the declaration order is the numbering. Inserting,
 * removing or reordering any member shifts the integer value of every member below it.
 */
namespace Toast.Chameleon
{
	public enum Consts
	{
		/// <summary>
		/// EMPTY is pinned to zero, which is also the default of any uninitialized Consts variable
		/// or field, so an unset value reads as EMPTY.
		/// </summary>
		EMPTY = 0,

		/// <summary>
		/// Counting on from EMPTY, RESULT_CODE is 1, RESULT_MESSAGE 2, REQUEST 3, RESPONSE 4 and
		/// CFG_VERSION 5.
		/// </summary>
		RESULT_CODE										,
		RESULT_MESSAGE									,

		REQUEST											,
		RESPONSE										,

		CFG_VERSION										,

		CFG_LOG_LEVEL									,

		CFG_GAME_NO										,
		CFG_GAME_ID										,
		CFG_GAME_VERSION								,

		CFG_MARKET_CODE									,
		CFG_LAUNCHING_ZONES								,

		INFO_CONFIG										,
		INFO_LAUNCHING									,
		INFO_AUTHENTICATION								,
		INFO_SESSION									,
		INFO_PROFILE									,
		INFO_PURCHASE									,
		INFO_RANKING									,

		/// <summary>
		/// SCHEME_ members only carry scheme names as identifiers; as enum members they hold
		/// integers, not scheme text.
		/// </summary>
		SCHEME_HTTP										,
		SCHEME_HTTPS									,
		SCHEME_WS										,
		SCHEME_WSS										,
		SCHEME_FILE										,
		SCHEME_JARFILE									,

		ENV_OS_TYPE										,
		ENV_OS_VERSION									,

		ENV_RAND_UUID									,
		ENV_PERM_UUID									,

		ENV_DEVICE_ID									,
		ENV_DEVICE_MODEL								,

		ENV_NETWORK_STATUS								,
		ENV_NETWORK_OFFLINE								,
		ENV_NETWORK_CARRIER								,
		ENV_NETWORK_OTHER								,
		ENV_NETWORK_WIRED								,
		ENV_NETWORK_WIFI								,
		ENV_NETWORK_IP									,

		ENV_LANGUAGE									,

		ENV_LOCALE										,
		ENV_COUNTRY										,

		ENV_MOBILE_CARRIER								,
		ENV_MOBILE_COUNTRY								,

		ENV_TIME_ZONE									,

		ENV_DIR_RESOURCE								,
		ENV_DIR_CACHE									,

		ENV_PREFERENCES									,

		ENV_EXEC_ARGS									,

		ENV_BUNDLE_ID									,
		ENV_BUNDLE_VERSION								,

		DIR_ASSETS										,

		FILE_ERRORS										,

		FILE_CONFIG										,

		FILE_PROTOCOLS									,

		FILE_PREFERENCES								,

		FILE_LAST_AUTH									,
		FILE_LAST_PURCHASE								,

		PREF_MAC_ADDRESS								,
		PREF_PUSH_TOKEN									,

		DOM_HANGAME										,
		DOM_TOASTGAME									,

		LNC_ZONE										,
		LNC_ZONE_URL									,
		LNC_ZONE_REAL									,

		LNC_STATE										,

		LNC_SERVICE_DOMAIN								,

		LNC_BRAND_TYPE									,

		LNC_SERVER_INFO									,
		LNC_SERVER_GAME									,
		LNC_SERVER_GAMEPLUS								,
		LNC_SERVER_LCS									,
		LNC_SERVER_LIGHTHOUSE							,
		LNC_SERVER_PHOTO								,
		LNC_SERVER_LOGIN								,
		LNC_LOGIN_URLS									,

		LNC_AUTH_PROVIDER								,
		LNC_AUTH_INFO									,
		LNC_AUTH_CLIENT_ID								,
		LNC_AUTH_CONSUMER_KEY							,
		LNC_AUTH_CONSUMER_SECRET						,

		/// <summary>
		/// AUTH_GUEST through AUTH_TOAST form one run and AUTH_VERSION onward another, separated by
		/// blank lines; both share the AUTH_ prefix, so the prefix alone does not tell the runs
		/// apart.
		/// </summary>
		AUTH_GUEST										,
		AUTH_APPLE										,
		AUTH_GOOGLE										,
		AUTH_TWITTER									,
		AUTH_FACEBOOK									,
		AUTH_HANGAME									,
		AUTH_HANGAMEJP									,
		AUTH_HANGAMEJP_EMAIL							,
		AUTH_KAKAO										,
		AUTH_TOAST										,

		AUTH_VERSION									,

		AUTH_VERIFIER									,
		AUTH_CONSUMER_KEY								,
		AUTH_CONSUMER_SECRET							,
		AUTH_NONCE										,
		AUTH_SIGNATURE_METHOD							,
		AUTH_SIGNATURE									,
		AUTH_ACCESS_TOKEN								,
		AUTH_ACCESS_TOKEN_SECRET						,
		AUTH_TIME_STAMP									,

		AUTH_REFRESH_TOKEN								,
		AUTH_TOKEN_EXPIRE_TIME							,
		AUTH_PUBLIC_KEY_URL								,
		AUTH_EXTRA										,

		SESS_TICKET										,
		SESS_STATE										,
		SESS_REAUTH_MODE								,

		PROF_MEMBER_NO									,
		PROF_USER_ID									,
		PROF_NICKNAME									,
		PROF_PHOTO_URL									,
		PROF_THUMBNAIL_URL								,
		PROF_LAST_LOGIN_TIME							,
		PROF_ONLINE										,
		PROF_VALID										,
		PROF_AGE										,
		PROF_GENDER										,
		PROF_TODAY_WORDS								,
		PROF_ADMINISTRATOR								,
		PROF_NICKNAME_CHANGED							,
		PROF_ONLINE_PUBLIC								,
		PROF_AGE_PUBLIC									,
		PROF_GENDER_PUBLIC								,
		PROF_ATTR_CHANGED								,
		PROF_FLAGS										,

		/// <summary>
		/// BILL_ members come right after PROF_FLAGS in sequence, so adding a profile member
		/// renumbers every billing, ranking and later member.
		/// </summary>
		BILL_PRODUCT_ID									,
		BILL_RECIPIENT_NO								,
		BILL_TRANSACTION_ID								,
		BILL_PRICE										,
		BILL_PRICE_LOCALE								,
		BILL_RECEIPT									,

		RANK_FACTOR										,
		RANK_PERIOD										,
		RANK_SCORE										,
		RANK_INDEX										,
		RANK_COUNT										,
		RANK_CHANGED									,
		RANK_EXTRA										,
		RANK_NAME										,
		RANK_UNIT										,

		NOTI_PUSH_STATE									,
		NOTI_PUSH_TOKEN									,

		TRAN_FILE										,

		UI_VIEW_NO										,
		UI_LAYER										,
		UI_BOUNDS										,
		UI_HIDDEN										,
		UI_UNLOADING									,
		UI_FOCUSED										,
		UI_POPUP										,
		UI_URL											,
		UI_BROWSING										,

		REC_QUERY_SYMBOLS								,
		REC_QUERY_BEGIN									,
		REC_QUERY_END									,

		/// <summary>
		/// UDP through XDR are bare names; HTTP, JSON, XML, YAML and XDR also begin the prefixes of
		/// the runs that follow them.
		/// </summary>
		UDP												,
		TCP												,
		HTTP											,
		JSON											,
		XML												,
		YAML											,
		XDR												,
		
		SOCK_CONNECT_TIMEOUT							,
		SOCK_HEARTBEAT_INTERVAL							,
		SOCK_WEB_OPTIONS								,
		SOCK_HANDSHAKE_KEYS								,
		SOCK_HANDSHAKE_RES								,
		SOCK_OP_MODE									,

		HTTP_GET										,
		HTTP_POST										,
		HTTP_BODY										,
		HTTP_TRANSFER_ENCODING							,
		HTTP_CONTENT_ENCODING							,
		HTTP_CONTENT_LENGTH								,
		HTTP_CHUNKED									,
		HTTP_GZIP										,

		/// <summary>
		/// JSON_DELIMETERS and XDR_BDELIMETERS are spelled as they stand, and any code naming them
		/// must match that spelling.
		/// </summary>
		JSON_DELIMETERS									,

		XML_RECORD										,
		XML_NS_DATATYPE									,
		XML_DT_KEY										,
		XML_DT_I4										,
		XML_DT_I8										,

		YAML_QUOTATIONS									,
		YAML_VALUE_END									,
		YAML_KEY_END									,

		/// <summary>
		/// The XDR_B run is the last group before CONSTS_MAX, so each member added here raises
		/// CONSTS_MAX by one.
		/// </summary>
		XDR_BDELIMETERS									,
		XDR_BCOMMENTS									,
		XDR_BCOMMENT_END								,
		XDR_BFIELDS										,
		XDR_BCLASS										,
		XDR_BBOOL										,
		XDR_BCHAR										,
		XDR_BINT8										,
		XDR_BINT16										,
		XDR_BINT32										,
		XDR_BINT64										,
		XDR_BFLOAT										,
		XDR_BDOUBLE										,
		XDR_BSTRING										,
		XDR_BVECTOR										,
		XDR_BLIST										,
		XDR_BMAP										,
		XDR_BDESCRIPTION								,

		/// <summary>
		/// CONSTS_MAX is declared last, so it is one more than any other member and equals the
		/// count of members above it, EMPTY included; new members must go above it to keep that
		/// true.
		/// </summary>
		CONSTS_MAX
	}
}
