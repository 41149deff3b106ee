/*
 * Builds the shop catalogue in static tables from Hashtable records sent by the server, and
 * answers lookups against it. ShopCategoryDefinition.ParseRemote and
 * ShopCategorySpecialGoods.ParseRemote each parse one record into a ShopCategoryGoods and append
 * it to categoryGoodsTable under its Category. GetGoods later reads that table, but only for
 * categories whose definition is registered in LocalDatabase. Refresh empties the tables and the
 * parse counter, then sends four requests. OnFinished fires once three of them have succeeded,
 * while the fourth copies gacha reward types onto goods already in the table. The state is static,
 * so it lives until ClearDefinition or Refresh runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ShopCategoryDefinition : IKeyDefinitionData
{
	string	name;
	public string	Name {
		get { return name; }
		set { name = value; }
	}
	
	Category	categoryType;
	public Category	CategoryType {
		get { return categoryType; }
		set { categoryType = value; }
	}
	
	GoodsType	goodsType;
	public GoodsType	GoodsType {
		get { return goodsType; }
		set { goodsType = value; }
	}
	
	/// <summary>
	/// The key is the CategoryType name, which is the string GetGoods and GetSpecialCategory use to
	/// look the definition up in LocalDatabase.
	/// </summary>
	public	string	GetDefinitionKeyName()
	{
		return CategoryType.ToString();
	}
	/// <summary>
	/// Only the name is released; the category and goods type keep their values.
	/// </summary>
	public	void	DisposeDefinition() {
		name = null;
	}
	public	void	UpdateOutsideLink() {
	}
	
	
	/// <summary>
	/// Shared by every definition, with one list of goods per category. AddCategoryGoods fills it
	/// and ClearDefinition empties it.
	/// </summary>
	protected static	Dictionary<Category, List<ShopCategoryGoods>>	categoryGoodsTable = new Dictionary<Category, List<ShopCategoryGoods>>();
	/// <summary>
	/// ParsePurchaseableItems rebuilds this list in full on each call.
	/// </summary>
	public static List<string>  purchaseAbleJewelList = new List<string>();
	public static int num = 0;

	/// <summary>
	/// Does a linear search over a copy of the category's goods and returns the first one whose
	/// Keyname matches id. It returns null when the category has no registered definition, has no
	/// goods, or has no match.
	/// </summary>
	public static ShopCategoryGoods GetGoods(Category goods_type, string id)
	{
		ShopCategoryGoods[] records = GetGoods( goods_type );
		if( records == null ){
			return	null;
		}
		foreach( ShopCategoryGoods goods in records )
		{
			if( goods.Keyname == id ){
				return	goods;
			}
		}
		return	null;
	}
	
	public static	Dictionary<Category, List<ShopCategoryGoods>>	CategoryGoodsTable {
		get { return categoryGoodsTable; }
	}
	
	/// <summary>
	/// A category that has goods but no definition in LocalDatabase yields null. The result is a
	/// new array, but the goods objects in it are the ones held in the table.
	/// </summary>
	public static ShopCategoryGoods[] GetGoods(Category category_type)
	{
		ShopCategoryDefinition category = (ShopCategoryDefinition)LocalDatabase.Shared.GetDefinition<ShopCategoryDefinition>( category_type.ToString() );
		if( category == null ){
			return	null;
		}
		if( categoryGoodsTable.ContainsKey( category.CategoryType ) == false ){
			return	null;
		}
		return	categoryGoodsTable[category.CategoryType].ToArray();
	}
	
	public static	void	ClearDefinition() {
		
		// Each list is emptied before the dictionary is cleared, so a caller that still holds a
		// list from CategoryGoodsTable also sees it empty.
		foreach( List<ShopCategoryGoods> goodsTable in categoryGoodsTable.Values )
		{
			goodsTable.Clear();
		}
		
		categoryGoodsTable.Clear();
		// Limited-time goods are parsed together with the category goods, so they are dropped at
		// the same time.
		ShopCategoryGoods.LimitedGoodsTable.Clear();
	}

	#region remote

	/// <summary>
	/// Remote
	/// </summary>
	public static ShopCategoryDefinition ParseRemote(Hashtable h)
	{
		// One record holds both the category fields and the fields of a single goods entry, and
		// the same Hashtable goes on to ShopCategoryGoods.Parse. Enum.Parse throws on a category
		// or reward_type string that is not an enum member. A missing "category" key leaves
		// CategoryType at the enum's default value.
		ShopCategoryDefinition catDef = new ShopCategoryDefinition();

		ShopCategoryGoods goods = null;
		foreach (string s in h.Keys)
		{
			switch (s)
			{
				case "categoryname":
					catDef.Name = h[s] as string;
					break;

				case "category":
					catDef.CategoryType = (Category)Enum.Parse(typeof(Category), h[s] as string);
					break;

				case "reward_type":
					catDef.GoodsType = (GoodsType)Enum.Parse(typeof(GoodsType), h[s] as string);
					break;

				default:
					break;
			}
		}
		goods = ShopCategoryGoods.Parse(h, catDef);
		// Each call appends one entry, so several records with the same category build up that
		// category's list in the order they are parsed.
		AddCategoryGoods(catDef.CategoryType, goods);
		
		return catDef;
	}	

	/// <summary>
	/// The list is created the first time a category is seen. Duplicates are not checked, so goods
	/// added twice appear twice.
	/// </summary>
	public static void AddCategoryGoods(Category categoryType, ShopCategoryGoods goods)
	{
		if( categoryGoodsTable.ContainsKey( categoryType ) == false )
		{
			categoryGoodsTable.Add( categoryType, new List<ShopCategoryGoods>() );
		}
		categoryGoodsTable[categoryType].Add( goods );
	}


	/// <summary>
	/// Expects an ArrayList. For any other object list is null and reading Count throws. Entries
	/// that are not strings are added as null.
	/// </summary>
	public static	void	ParsePurchaseableItems( object o )
	{
		purchaseAbleJewelList.Clear();
		ArrayList	list = o as ArrayList;
		for( int i = 0; i < list.Count; i++ )
		{
			purchaseAbleJewelList.Add( list[ i ] as string );
		}
	}

	/// <summary>
	/// Counts the successful responses of the three shop requests in Refresh. It is reset there
	/// before any request is sent.
	/// </summary>
	static	int	responseCount = 0;
	public	static	void	Refresh( VoidDelegate OnFinished )
	{
		// local을 지우든 안지우든 mydata가 바뀌었으니 갱신한다.
		ClearDefinition();
		LocalDatabase.Shared.GetDefinitionTable<ShopCategoryEventDefinition>().Clear();
		// Restarts parseOrder numbering at 0 for the goods parsed from these responses.
		ShopCategoryGoods.resetParseCnt();
		responseCount = 0;

		// request
		NetCommunicator.Request	request = NetCommunicator.NewRequest("get_shop", NetHelper.PlayerIdParam, "get_shop", null, (NetCommunicator.Response res) => {
			// Only successes count. If any of the three requests fails, responseCount never
			// reaches 3 and OnFinished is never called.
			if (res.IsSucceed)
			{
				responseCount++;
				if (responseCount == 3)
				{
					if( OnFinished != null )
					{
						OnFinished();
					}
				}
			}
		});

		request.Call(true);

		//request 2
		request = NetCommunicator.NewRequest("get_specialshop", NetHelper.PlayerIdParam, "get_specialshop", null, (NetCommunicator.Response res) => {
			if (res.IsSucceed)
			{
				responseCount++;
				if (responseCount == 3)
				{
					if( OnFinished != null )
					{
						OnFinished();
					}
				}
			}
		});

		request.Call(false);

		//request 3
		request = NetCommunicator.NewRequest("get_specialshop_status", NetHelper.PlayerIdParam, "get_specialshop_status", null, (NetCommunicator.Response res) => {
			if (res.IsSucceed)
			{
				responseCount++;
				if (responseCount == 3)
				{
					if( OnFinished != null )
					{
						OnFinished();
					}
				}
			}
		});

		request.Call(false);

		// 특별뽑기 정보 요구
		NetCommunicator.Request reqSpecialGacha = NetCommunicator.NewRequest("get_special_gacha", NetHelper.PlayerIdParam, "get_special_gacha", null, (NetCommunicator.Response res) => {
			HandleResponse(res);
		});

		reqSpecialGacha.Call(false);
	}

	/// <summary>
	/// Maps each gacha id to the distinct reward types listed for it, then gives that list to every
	/// goods whose GachaKey matches. For example, entries (g1, X), (g1, X) and (g1, Y) give g1 the
	/// list [X, Y]. Only goods already in categoryGoodsTable at that moment receive a list.
	/// </summary>
	private static void HandleResponse( NetCommunicator.Response res )
	{
		if( res.IsSucceed == false ) { return; }

		Dictionary<string, List<GoodsType>>	tempDic = new Dictionary<string, List<GoodsType>>();

		//  특별 뽑기 정보 파싱
		ArrayList gachaArray = res.JsonHash["specialgacha"] as ArrayList;
		foreach( object o in gachaArray )
		{
			Hashtable	itemHt = o as Hashtable;
			string	keyName = itemHt [ "id" ] as string;
			string	rewardType = itemHt [ "reward_type" ] as string;
			// A missing or unknown reward_type becomes UNKNOWN rather than throwing, as Enum.Parse
			// does in the other parsers.
			GoodsType	type = GoodsType.UNKNOWN;
			if( rewardType != null && Enum.IsDefined( typeof(GoodsType), rewardType ) )
			{
				type = (GoodsType)Enum.Parse( typeof(GoodsType), rewardType );
			}

			// Entries without an id are skipped, because no goods could be matched to them.
			if( string.IsNullOrEmpty( keyName ) == false )
			{
				List<GoodsType> rewardList;
				if( tempDic.TryGetValue( keyName, out rewardList ) )
				{
					if( rewardList.Contains(type) == false ){
						rewardList.Add( type );
					}
				}
				else {
					rewardList = new List<GoodsType>();
					rewardList.Add( type );
					tempDic.Add( keyName, rewardList );
				}
			}
		}

		// 파싱 정보에 적용
		Dictionary<Category, List<ShopCategoryGoods>>	categoryTable = ShopCategoryDefinition.CategoryGoodsTable;
		if( categoryTable != null )
		{
			foreach( KeyValuePair<Category, List<ShopCategoryGoods>> pair in categoryTable )
			{
				List<ShopCategoryGoods>	list = pair.Value;
				foreach(ShopCategoryGoods goods in list )
				{
					if( string.IsNullOrEmpty( goods.GachaKey ) == false )
					{
						if( tempDic.ContainsKey( goods.GachaKey ) )
						{
							// Goods with the same GachaKey share one list instance, so a change to
							// it shows through all of them.
							goods.RewardTypeList = tempDic[goods.GachaKey];
						}
					}
				}
			}
		}
	}

	#endregion
	
	/// <summary>
	/// Returns the registered SHOP_CAT_SPECIAL definition. If there is none, it creates a default
	/// one and adds it to the LocalDatabase table, so later calls return that same instance. If the
	/// stored object is not a ShopCategoryDefinition, the cast yields null.
	/// </summary>
	public static	ShopCategoryDefinition	GetSpecialCategory()
	{
		Dictionary<string, IKeyDefinitionData> cateTable = LocalDatabase.Shared.GetDefinitionTable< ShopCategoryDefinition >();
		
		IKeyDefinitionData	category = null;
		if( cateTable.TryGetValue( Category.SHOP_CAT_SPECIAL.ToString(), out category ) == false ) {
			// 카테고리가 없는경우 임시로 만들어서 넣어준다.
			ShopCategoryDefinition addedCategory = new ShopCategoryDefinition();
			addedCategory.Name = "TEXT_SHOP_SPECIAL_TITLE";
			addedCategory.CategoryType = Category.SHOP_CAT_SPECIAL;
			addedCategory.GoodsType = GoodsType.RANDOMBOX;
			// The key matches GetDefinitionKeyName, so GetGoods can find this definition
			// afterwards.
			cateTable.Add( addedCategory.CategoryType.ToString(), addedCategory );
			
			return	addedCategory;
		}
		return category as ShopCategoryDefinition;
	}
}

//  판매 물품 정보
public class ShopCategoryGoods
{
	/// <summary>
	/// Keyname is the id that GetGoods searches on and that LimitedGoodsTable is keyed by.
	/// </summary>
	string	keyname;
	public	string	Keyname {
		get { return keyname; }
		protected set { keyname = value; }
	}

	string	name;
	public	string	Name {
		get { return name; }
		protected set { name = value; }
	}

	string	shopName;
	public	string	ShopName {
		get { return shopName; }
		protected set { shopName = value; }
	}
	
	string	description;
	public	string	Description {
		get { return description; }
		protected set { description = value; }
	}

	string	descriptionRepeat;
	public	string	DescriptionRepeat {
		get { return descriptionRepeat; }
		protected set { descriptionRepeat = value; }
	}

	string	image;
	public	string	Image {
		get { return image; }
		protected set { image = value; }
	}

	string	imageURL;
	public	string	ImageURL {
		get { return imageURL; }
		protected set { imageURL = value; }
	}

	GoodsType	costType;
	public GoodsType	CostType {
		get { return costType; }
		protected set { costType = value; }
	}

	int	costAmount;
	public int CostAmount {
		get { return costAmount; }
		protected set { costAmount = value; }
	}

	GoodsType	rewardType;
	public GoodsType	RewardType {
		get { return rewardType; }
		protected set { rewardType = value; }
	}

	IAPCurrencyType currencyType;
	public	IAPCurrencyType	CurrencyType {
		get { return currencyType; }
		protected set { currencyType = value; }
	}

	string	platform_item_id;
	public	string	Platform_item_id {
		get { return platform_item_id; }
		protected set { platform_item_id = value; }
	}

	string	iap_id;
	public	string	IAP_id {
		get { return iap_id; }
		protected set { iap_id = value; }
	}
	
	/// <summary>
	/// The field is public so that Parse can pass it straight to int.TryParse as an out argument,
	/// which a property cannot be.
	/// </summary>
	public int	rewardAmount;
	public	int	RewardAmount {
		get { return rewardAmount; }
	}

	string	rewardKey;
	public	string	RewardKey {
		get { return rewardKey; }
		protected set { rewardKey = value; }
	}

	ShopCategoryDefinition	category;
	public	ShopCategoryDefinition	Category {
		get { return category; }
		protected set { category = value; }
	}

	float	listingPriority;
	public	float	ListingPriority {
		get { return listingPriority; }
		protected set { listingPriority = value; }
	}

	float	backLightOpacity;
	public	float	BackLightOpacity {
		get { return backLightOpacity; }
		protected set { backLightOpacity = value; }
	}

	string	effectImage;
	public	string	EffectImage {
		get { return effectImage; }
		protected set { effectImage = value; }
	}

	//  이펙트
	string	particle;
	public	string	Particle {
		get { return particle; }
		set { particle = value; }
	}

	float	bonusJewelPercent;
	public	float	BonusJewelPercent {
		get { return bonusJewelPercent; }
		set { bonusJewelPercent = value; }
	}

	int		bonusHonor;
	public	int		BonusHonor {
		get { return bonusHonor; }
		set { bonusHonor = value; }
	}
	
	int		bonusGoldCnt;
	public	int		BonusGoldCnt {
		get { return bonusGoldCnt; }
	}
	/// <summary>
	/// Stays -1 unless a non-null reward_point is parsed.
	/// </summary>
	public int point = -1;
	/// <summary>
	/// Taken from parseCnt, which both Parse and ParseSpacial increment, so it records the parse
	/// order across both kinds of goods since the last resetParseCnt.
	/// </summary>
	public int parseOrder;

	RibbonType	_eRibbonType;
	public	RibbonType	eRibbonType {
		get { return _eRibbonType; }
		set { _eRibbonType = value; }
	}
	
	bool	displayinShop;
	public	bool	DisplayinShop {
		get { return displayinShop; }
		set { displayinShop = value; }
	}
	
	int		discountPrice;
	public	int		DiscountPrice {
		get { return discountPrice; }
		set { discountPrice = value; }
	}
	
	string	eventText;
	public	string	EventText {
		get { return eventText; }
		set { eventText = value; }
	}

	float	limitRemainSec;
	public	float	LimitRemainSec {
		get { return limitRemainSec; }
		set { limitRemainSec = value; }
	}

	bool	isLimit;
	public	bool	IsLimit {
		get { return isLimit; }
		set { isLimit = value; }
	}
	
	/// <summary>
	/// Stays -1 unless purchase_limit is present.
	/// </summary>
	public	int purchaseLimit = -1; 
	public	int buyCount;
	public	ShopSaleType resetPeriod;

	ShopSaleType	saleType;
	public	ShopSaleType	SaleType {
		get { return saleType; }
		set { saleType = value; }
	}

	int	saleValue;
	public	int	SaleValue {
		get { return saleValue; }
		set { saleValue = value; }
	}
	
	int	costValueRepurchase;
	public	int	CostValueRepurchase {
		get { return costValueRepurchase; }
		set { costValueRepurchase = value; }
	}
	
	string	gachaKey;
	public	string	GachaKey {
		get { return gachaKey; }
		set { gachaKey = value; }
	}

	List<GoodsType>	rewardTypeList;
	public	List<GoodsType>	RewardTypeList {
		get { return rewardTypeList; }
		set { rewardTypeList = value; }
	}
	
	/// <summary>
	/// Keyed by Keyname. A goods parsed again with the same id replaces the earlier entry.
	/// </summary>
	public static	Dictionary<string, ShopCategoryGoods>	LimitedGoodsTable = new Dictionary<string, ShopCategoryGoods>();
	
	static int parseCnt =0 ;

	public static void resetParseCnt()
	{
		parseCnt = 0;
	}
	public static ShopCategoryGoods Parse( Hashtable h, ShopCategoryDefinition difinition )
	{
		ShopCategoryGoods	def = Parse( h );
		def.Category = difinition;
		return def;
	}

	/// <summary>
	/// Keys it does not recognise are ignored, and fields with no key keep their defaults. The
	/// numeric values are unboxed as float before any int cast, so each must be boxed as a float or
	/// the unboxing throws. The int cast truncates, so 2.9 becomes 2.
	/// </summary>
	public static ShopCategoryGoods Parse(Hashtable h)
	{
		ShopCategoryGoods goods = new ShopCategoryGoods();
		
		// Post-increment, so the first goods after a reset gets 0.
		goods.parseOrder = parseCnt ++;

		#region > remote

		foreach (string s in h.Keys)
		{
			switch (s)
			{
				case "id":
					goods.Keyname = h[s] as string;
					break;

				case "name":
					goods.Name = h[s] as string;
					break;
				
				case "shopname":
					goods.ShopName = h[s] as string;
					break;

				case "desc":
					goods.Description = h[s] as string;
					break;

				#region cost
				case "cost_type":
					goods.CostType = (GoodsType)Enum.Parse(typeof(GoodsType), h[s] as string);
					break;

				case "cost_param":
					goods.CostAmount = (int)(float)h[s];
					break;

				#region reward
				case "reward_type":
					goods.RewardType = (GoodsType)Enum.Parse(typeof(GoodsType), h[s] as string);
					break;

				// Integer text goes into rewardAmount and leaves RewardKey empty. Any other text
				// is kept as RewardKey, and TryParse leaves rewardAmount at 0. For example, "500"
				// gives amount 500 and key "", while "12.5" gives amount 0 and key "12.5". A null
				// value makes ToString throw.
				case "reward_param":
					string rewardParam =  h[s].ToString();
					goods.RewardKey = string.Empty;
					goods.rewardAmount = 0;
					if( string.IsNullOrEmpty(rewardParam) == false ){
						if( int.TryParse( rewardParam,out goods.rewardAmount ) == false ){
							goods.RewardKey = rewardParam;
						}
					}
					break;
				#endregion
				#endregion

				case "priority":
					goods.ListingPriority = (float)h[s];
					break;

				case "image":
					goods.Image = h[s] as string;
					break;

				case "backlight_opacity":
					goods.BackLightOpacity = (float)h[s];
					break;

				case "iap_id":
					goods.IAP_id = h[s] as string;
					break;

				// A null code maps to UNKNOWN. Any other value must name an IAPCurrencyType member
				// or Enum.Parse throws.
				case "currencycode":
					if( h[s] != null ) {
						goods.CurrencyType = (IAPCurrencyType)Enum.Parse(typeof(IAPCurrencyType), h[s] as string);
					}					
					else	
					{// 사용하지 않는 값.
						goods.CurrencyType = IAPCurrencyType.UNKNOWN;
					}
					break;

				case "effect_image":
					goods.effectImage = h[s] as string;
					break;

				case "particle":
					goods.particle = h[s] as string;
					break;

				case "platform_item_id":
					goods.Platform_item_id = h[s] as string;
					break;

				case "bonuspercent":
					goods.bonusJewelPercent = (float)h[s];
					break;

				case "bonushonor":
					goods.bonusHonor = (int)(float)h[s];
					break;

				case "bonusgold":
					goods.bonusGoldCnt = (int)(float)h[s];
					break;
				
				case "displayinshop":
					goods.displayinShop = Convert.ToBoolean(h[s]);
					break;
				
				case "tagribon":
					// An empty or unknown ribbon name falls back to NONE instead of throwing.
					string ribbonType = (string)h[s];
					if (string.IsNullOrEmpty(ribbonType) || !Enum.IsDefined(typeof(RibbonType), ribbonType))
					{
						goods.eRibbonType = RibbonType.NONE;
					}
					else
					{
						goods.eRibbonType = (RibbonType)Enum.Parse(typeof(RibbonType), ribbonType);
					}
				break;
				
				case "discount_price":
					goods.discountPrice = (int)(int)(float)h[s];
					break;
				
				case "event_text":
					goods.eventText = h[s] as string;
					break;
				
				case "remain_time":
					// Zero or more marks the goods as limited, so it is registered in
					// LimitedGoodsTable after the loop. A value of -1 leaves IsLimit false.
					goods.LimitRemainSec = (float)h[s];
					goods.IsLimit = (goods.LimitRemainSec >= 0f);
					break;
				
				// 구매 가능 포인트 표시
				case "reward_point":
					if( h[s] != null ){
						goods.point = (int)(float)h[s];
					}
				break;
				
				case "reset_period":
					// Only the exact uppercase strings MONTH, WEEK and DAY are recognised.
					// Anything else, including lowercase text, gives NONE.
					string rp = (string)h[s];
					switch(rp)
					{
						case "MONTH":
						goods.resetPeriod = ShopSaleType.MONTH;
						break;
						case "WEEK":
						goods.resetPeriod = ShopSaleType.WEEK;
						break;
						case "DAY":
						goods.resetPeriod = ShopSaleType.DAY;
						break;
						default:
						goods.resetPeriod = ShopSaleType.NONE;
						break;
					}
				break;
				
				case "purchase_limit":
					goods.purchaseLimit = (int)(float)h[s];
					break;
				}//switch
		}//foreach
		#endregion

		//  특별세일 리스트에 담아두는것.
		if( goods.IsLimit )
		{
			AddLimitedGoods( goods );
		}

		// IAP goods are registered with CashItemManager by Platform_item_id, which is null if the
		// record had no platform_item_id.
		if( goods.CostType == GoodsType.IAP )
		{
			CashItemManager.AddItem( goods.Platform_item_id, CashItemManager.CashItemType.Shop );
		}
		return	goods;
	}
	
	/// <summary>
	/// Reads a different set of keys from Parse (title, image_url, costtype, costvalue and so on).
	/// It forces DisplayinShop to true and registers nothing in LimitedGoodsTable or
	/// CashItemManager. It does share the parseCnt sequence with Parse.
	/// </summary>
	public static	ShopCategoryGoods	ParseSpacial( Hashtable h, ShopCategoryDefinition difinition )
	{
		ShopCategoryGoods goods = new ShopCategoryGoods();
		goods.Category = difinition;
		goods.parseOrder = parseCnt++;
		goods.DisplayinShop = true;
		foreach (string s in h.Keys)
		{
			switch (s)
			{
				case "id":
					goods.Keyname = h[s] as string;
					break;

				case "title":
					// The title fills both Name and ShopName.
					goods.Name = h[s] as string;
					goods.ShopName = goods.Name;
					break;

				case "priority":
					goods.ListingPriority = (float)h[s];
					break;

				case "image_url":
					goods.ImageURL = h[s] as string;
					break;

				case "costtype":
					goods.CostType = (GoodsType)Enum.Parse(typeof(GoodsType), h[s] as string);
					break;

				case "costvalue":
					goods.CostAmount = (int)(float)h[s];
					break;

				case "saletype":
					string saletype = (string)h[s];
					// An empty or unknown sale type gives NONE instead of throwing.
					if (string.IsNullOrEmpty(saletype) || !Enum.IsDefined(typeof(ShopSaleType), saletype))
						goods.SaleType = ShopSaleType.NONE;
					else
						goods.SaleType = (ShopSaleType)Enum.Parse(typeof(ShopSaleType), saletype);
					break;

				case "salevalue":
					goods.SaleValue = (int)(float)h[s];
					break;

				case "info":
					goods.Description = h[s] as string;
					break;
				case "info_repeat":
					goods.DescriptionRepeat = h[s] as string;
					break;

				case "costvaluerepurchase":
					goods.CostValueRepurchase = (int)(float)h[s];
					break;

				case "gacha_id":
					goods.gachaKey = h[s] as string;
					break;
			}//switch
		}//foreach
		return	goods;
	}
	
	/// <summary>
	/// Inserts or replaces by keyname. A null keyname makes the dictionary throw.
	/// </summary>
	public static void AddLimitedGoods( ShopCategoryGoods def)
	{
		if( LimitedGoodsTable.ContainsKey( def.keyname ) )
		{
			LimitedGoodsTable[def.keyname] = def;
		}else
		{
			LimitedGoodsTable.Add( def.keyname, def );
		}
	}
}

public class ShopCategorySpecialGoods : IKeyDefinitionData
{
	#region	>	remote
	#region IKeyDefinitionData
	/// <summary>
	/// No key is given, so these objects are not meant to be looked up by name.
	/// </summary>
	public string GetDefinitionKeyName()
	{
		return null;
	}
	
	public	void	DisposeDefinition() {
	}
	public	void	UpdateOutsideLink() {
	}
	#endregion

	/// <summary>
	/// remote
	/// </summary>
	public static ShopCategorySpecialGoods	ParseRemote(Hashtable h)
	{
		string	categoryName = string.Empty;
		// Records without a "category" key go under SHOP_CAT_GACHA.
		Category	categoryType = Category.SHOP_CAT_GACHA;
		foreach (string s in h.Keys)
		{
			switch (s)
			{
				case "categoryname":
					categoryName = h[s] as string;
					break;

				case "category":
					categoryType = (Category)Enum.Parse(typeof(Category), h[s] as string);
					break;
				
				default:
					break;
			}
		}

		ShopCategoryDefinition catDef;
		// All SPECIAL goods share the single definition from GetSpecialCategory. Every other
		// category gets a new definition per record, and that definition is never registered in
		// LocalDatabase.
		if( categoryType == Category.SHOP_CAT_SPECIAL )
		{
			catDef = ShopCategoryDefinition.GetSpecialCategory();
		}
		else
		{
			catDef = new ShopCategoryDefinition();
			catDef.Name = categoryName;
			catDef.CategoryType = categoryType;
			catDef.GoodsType = GoodsType.RANDOMBOX;
		}
		
		ShopCategoryGoods goods = null;
		
		goods = ShopCategoryGoods.ParseSpacial(h, catDef);
		
		ShopCategoryDefinition.AddCategoryGoods(catDef.CategoryType, goods);
		TextureCache.Inst.LoadData( TextureCache.ECACHE_TYPE.ShopCategorySpecial );
		return null;
	}

	#endregion
}


// 특별 판매 상태
public	class	ShopCategorySpecialStatus : IKeyDefinitionData
{
	public	int	Count;
	public	string	ID;
	public	float	RemainSeconds;
	
	/// <summary>
	/// Keyed by item_id. A newer record for the same id replaces the older one.
	/// </summary>
	public static Dictionary< string, ShopCategorySpecialStatus >	StatusTable = new Dictionary< string, ShopCategorySpecialStatus >();
	public	string GetDefinitionKeyName()
	{
		return ID;
	}
	public	void	DisposeDefinition() {
	}
	
	public	void	UpdateOutsideLink() {
	}
	
	#region remote
	/// <summary>
	/// Stores the parsed status in StatusTable and returns null. A record without item_id leaves ID
	/// null, and the dictionary lookup then throws.
	/// </summary>
	public	static	ShopCategorySpecialStatus	ParseRemote( Hashtable h )
	{
		ShopCategorySpecialStatus	status = new ShopCategorySpecialStatus();
		foreach( string s in h.Keys )
		{
			switch( s )
			{
			case "item_id":
				status.ID = h[s] as string;
				break;
			
			case "count":
				status.Count = (int)(float)h[s];
				break;
			
			case "reset_datetime":
				// The value under reset_datetime is stored unchanged as a count of seconds.
				status.RemainSeconds = (float)h[s];
				break;
			}
		}

		ShopCategorySpecialStatus	temp = null;
		if( StatusTable.TryGetValue( status.ID, out temp ) )
		{
			StatusTable[status.ID] = status;
		}
		else {
			StatusTable.Add( status.ID, status );
		}

		return	null;
	}

	#endregion

	/// <summary>
	/// Returns null when no status has been parsed for key.
	/// </summary>
	public static ShopCategorySpecialStatus	GetStatus( string key )
	{
		ShopCategorySpecialStatus	status = null;
		StatusTable.TryGetValue(key, out status);
		return	status;
	}


}
