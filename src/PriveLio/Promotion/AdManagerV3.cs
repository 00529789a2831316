/*
 * Reads the ad setup from a bundled JSON asset, creates one interstitial or video object per
 * configured order, and loads each through a shared status machine. Configuration also judges
 * freshness from a PlayerPrefs expiry stamp; when the stamp is stale it fetches the server copy in
 * a coroutine and caches it with a one-hour expiry. Interstitial and Video hand the network work
 * to subclass hooks and turn the string results into status changes. They report every show
 * chance, delay and close to DWATTHelper and Firebase Analytics, and clicks also to AppsFlyer.
 * AdManagerV3 drives all of this at Start and later shows the first loaded video.
 */
namespace PriveLio.Promotion {
	using System;using System.Collections;using System.Collections.Generic;using JsonFx.Json;using UnityEngine;using PriveLio.Diagnostics;using PriveLio;using Firebase.Analytics;

	/// <summary>
	/// Deserialized from JSON by JsonFx: order and the two test device hashes come from the
	/// document, while zoneList is skipped by the serializer and filled separately by
	/// UpdateZoneList.
	/// </summary>
	public class Configuration
	{
		const string CONFIGURATION_URL="https://api.privelio.example/api/ad_manager3.php";
		const int ADMANAGER_VERSION = 3;
		const int DEFAULT_INTERVAL=100;

		InterstitialZone defaultZone=new InterstitialZone();
		
		public Order[] order;
		[JsonIgnore]
		public List<InterstitialZone> zoneList;
		public string fbTestDeviceHash;
		public string admobTestDeviceHash;
        
		public Configuration()
		{
		}
			
		/// <summary>
		/// Fills zoneList from the InterstitialZone text asset, which holds a JSON array of zones.
		/// If the asset is missing, empty or unparsable, or the array is empty, zoneList keeps its
		/// earlier value. For a freshly deserialized config that value is null, so
		/// IsValidConfiguration then fails.
		/// </summary>
		public void UpdateZoneList()
		{
			var textAsset = Resources.Load("InterstitialZone") as TextAsset;
			if(textAsset==null||string.IsNullOrEmpty(textAsset.text))
			{
				Debugger.Assert(false, "Configuration.LoadZoneList zonelist is null or empty!!");
				return;
			}
			try{
				InterstitialZone[] zones = JsonReader.Deserialize<InterstitialZone[]>(textAsset.text);
				if(zones==null||zones.Length<=0)
				{
					Debugger.Assert(false, "Configuration.LoadZoneList zone is null or empty!!");
					return;
				}
				this.zoneList = new List<InterstitialZone>(zones);
			}catch(JsonDeserializationException e){
				// Converts the exception position into a line and column of the asset text for the
				// log message.
				int l,c;
				e.GetLineAndColumn(textAsset.text, out l, out c);
				Debugger.LogError("AdManager.LoadFromJson JsonDeserializationException : "+e.Message+" on Line:"+l+"  Col:"+c);
			}
		}

		/// <summary>
		/// True only while the stored expiry stamp lies strictly in the future; dummy-ad mode, a
		/// missing key and an unparsable stamp all count as stale. Example: a fetch at 14:00 stores
		/// 15:00, so the property is true at 14:59 and false from 15:00 on.
		/// </summary>
		public bool IsServerConfigurationUpToDate
		{
			get
			{
				if(Profile.IsDummyAD) return false;
			
				if(PlayerPrefs.HasKey("BMAdconfExpireDate"))
				{
					try
					{
						// The stamp is written by CoLoadFromRemote with DateTime.ToString and read
						// here with DateTime.Parse, both using the current culture; a string that
						// does not parse is logged below and the config counts as stale.
						var expireTime = DateTime.Parse(PlayerPrefs.GetString("BMAdconfExpireDate"));
						if(DateTime.Compare(DateTime.Now,expireTime)<0)
						{
							return true;
						}
						return false;
					}
					catch(Exception e)
					{
						Debugger.LogError("AdManager.IsServerConfigurationUpToDate DateTime Parse error" + PlayerPrefs.GetString("BMAdconfExpireDate") + ", error message : "+e.ToString());
					}
				}
				return false;
			}
		}
	
		/// <summary>
		/// Builds the configuration from the bundled adconfig asset in three steps: parse, fill
		/// zones, validate. It returns null at the first step that fails, so callers must treat
		/// null as having no ads.
		/// </summary>
		public static Configuration GetConfig() {
			Configuration config=null;
			string json=null;

			var textAsset = Resources.Load ("adconfig") as TextAsset;
			if (textAsset == null) {
				Debugger.Assert (textAsset != null, "Configuration.LoadFromLocal not find config file.");
			} else {
				json = textAsset.text;
			}

			if(string.IsNullOrEmpty(json)) {
				return null;
			}

			config = LoadFromJson( json );
			if(config==null) {
				return null;
			}

			// Zones must be loaded before validation, because IsValidConfiguration rejects a null
			// zoneList.
			config.UpdateZoneList();

			bool validConfig = config.IsValidConfiguration();
			Debugger.Assert(validConfig, "Configuration.LoadFromJson Configuration is not Valid");
			if(!validConfig) return null;

			return config;
		}

		/// <summary>
		/// Returns at once when there is no connection. Otherwise the fetch runs as a coroutine on
		/// Context.AdManager, so that object must exist and be active, and this call returns before
		/// the download ends.
		/// </summary>
		public void LoadFromRemote() {
			if(Application.internetReachability==NetworkReachability.NotReachable)
			{
				return; // can't load config,cuz not connected in internet
			}
			Context.AdManager.StartCoroutine(CoLoadFromRemote());
		}
				
		/// <summary>
		/// Rebuilt on every read from current platform values. Only the install time and install
		/// version are URL-escaped; the other values are appended as they are. The store type maps
		/// AppleStore, GoogleStore and AmazonStore to ap, go and az, and anything else to an empty
		/// platform value.
		/// </summary>
		public static string QUERY_PATH
		{
			get{
                // Dummy-ad mode replaces the whole query with a fixed test configuration address.
                if(Profile.IsDummyAD){
					Debug.Log("=============== DUMMYAD CONFIGURATION MODE ON ==================");
					return "https://ad.adtest.example/testconfig.json";
				}
				string appID = Context.BMPlatform.appID;
				string adID = Profile.ADID;
				string country = NativeInterface.GetCurrentLocaleID();
				string version = NativeInterface.GetBundleVersion();
				string store;
				if(Platform.Info.storeType==PlatformContext.StoreType.AppleStore)
				{
					store = "ap";
				}else if(Platform.Info.storeType==PlatformContext.StoreType.GoogleStore)
				{
					store = "go";
				}else if(Platform.Info.storeType==PlatformContext.StoreType.AmazonStore)
				{
					store = "az";
				}else
				{
					store = string.Empty;
				}
				string device = NativeInterface.IsTablet()?"tablet":"phone";
				string fbInstallTime = UnityEngine.WWW.EscapeURL(Profile.InstallTimeStr);
				string fbInstallVersion = UnityEngine.WWW.EscapeURL(Profile.InstallVersion);
                return CONFIGURATION_URL + "?appId=" + appID + "&aid=" + adID + "&it=" + fbInstallTime + "&iv=" + fbInstallVersion + "&cv=" + version + "&country=" + country + "&platform=" + store + "&device=" + device + "&av=" + ADMANAGER_VERSION;               
    		}
		}		

		/// <summary>
		/// On a network error nothing is stored. A body that parses as a Configuration is cached as
		/// raw text under BMAdconfig, with an expiry one hour from now that
		/// IsServerConfigurationUpToDate then reads.
		/// </summary>
		static IEnumerator CoLoadFromRemote() {
			Debugger.Log("Configuration.LoadFromRemote - "+QUERY_PATH);
			var www = new WWW(QUERY_PATH);
			yield return www;
			if(www.error!=null) {
				string isReachable = Application.internetReachability==NetworkReachability.NotReachable?"false":"true";
				Debugger.LogWarning("AdManager.CoLoadFromRemote : NetworkReachable - "+isReachable+", error - "+www.error);
			} else {
				Configuration config=LoadFromJson( www.text );
				// The response only has to parse; zones are not loaded for it and
				// IsValidConfiguration is not run on it.
				Debugger.Assert(config!=null, "Configuration.CoLoadFromRemote ret is null");
				if(config!=null) {
					PlayerPrefs.SetString( "BMAdconfig", www.text );
					PlayerPrefs.SetString( "BMAdconfExpireDate", DateTime.Now.AddHours(1).ToString());
					PlayerPrefs.Save();
				}
			}
		}
		
		/// <summary>
		/// Returns null when JsonFx throws a deserialization error, after logging its line and
		/// column; other exception types are not caught and reach the caller.
		/// </summary>
		static Configuration LoadFromJson(string json) {
			Configuration config=null;
			try{
				config = JsonReader.Deserialize<Configuration>(json);
			} catch(JsonDeserializationException e) {
				int l,c;
				e.GetLineAndColumn(json, out l,out c);
				Debugger.LogError("AdManager.LoadFromJson JsonDeserializationException : "+e.Message+" on Line:"+l+"  Col:"+c);
			}
			return config;
		}

		/// <summary>
		/// Looks in zoneList for a zone with exactly this name and with the IN or OUT trigger that
		/// isEnter selects. zoneList must be set, which GetConfig ensures for every config it
		/// returns; a null list throws NullReferenceException in the loop.
		/// </summary>
		public bool IsMatchCondition(string zoneName, bool isEnter)
		{
			var when = isEnter? InterstitialZone.WHEN.IN : InterstitialZone.WHEN.OUT;
			
			foreach(InterstitialZone zone in zoneList)
			{
				if(zone.IsStatusMatch(zoneName, when))
				{
					return true;
				}
			}			
			return false;
		}
		
		/// <summary>
		/// Same search as IsMatchCondition, but returns the first matching zone, or null when none
		/// matches. With duplicate entries only the earliest one in the asset is used.
		/// </summary>
		public InterstitialZone GetZoneByCondition(string zone, bool isEnter)
		{
			var when = isEnter? InterstitialZone.WHEN.IN : InterstitialZone.WHEN.OUT;
			foreach(InterstitialZone it in zoneList)
			{
				if(it.IsStatusMatch(zone, when))
				{
					return it;
				}
			}
			return null;
		}

		/// <summary>
		/// Keeps the config order, so earlier orders are created first and, for videos, tried first
		/// by ShowVideo. A null networkFilter matches every network. No match gives null instead of
		/// an empty list, which callers check for.
		/// </summary>
		public List<Order> GetOrdersByFilter(PriveLio.Promotion.AdManagerV3.AdType typeFilter, string networkFilter=null)
		{
			List<Order> list = new List<Order>();

			foreach(var it in order) {
				if(it.adType==typeFilter)
				{
					if(networkFilter==null||it.adNetwork==networkFilter)
					{
						list.Add(it);
					}
				}
			}
			if(list.Count==0) {
				return null;
			}
			return list;
		}

		/// <summary>
		/// Fails when zoneList or order is null, logging an analytics event as well as asserting;
		/// an empty order array still passes.
		/// </summary>
		public bool IsValidConfiguration() {
			bool ret = true;
			Debugger.Assert(zoneList!=null,  "Configuration.IsValidConfiguration zoneList is null");
			Debugger.Assert(order!=null, "Configuration.IsValidConfiguration order is null");
			if(zoneList==null||order==null) {
				DWATTHelper.logEvent("AdManager.Configuration.IsValidConfiguration fail", new object[]{string.Empty, string.Empty});
				ret = false;
			}
			return ret;
		}
	}

	/// <summary>
	/// Base for interstitial ads: the public Load and Show run the status machine and analytics,
	/// and subclasses supply the network work through _Init, _Load and _Show.
	/// </summary>
	public class Interstitial
	{
		/// <summary>
		/// Declaration order matters: IsLoadable relies on None and Init being the two lowest
		/// values.
		/// </summary>
		protected enum Status{
			None,
			Init,
			Loading,
			Loaded,
			Show,
			Failed,
		}

		public Interstitial ()
		{
		}

		private string zoneName=string.Empty;
		/// <summary>
		/// This adapter name is reported to analytics; null, a single space or an empty string is
		/// logged as admob.
		/// </summary>
		protected string networkAdapterName=string.Empty;
		protected string networkInConfig = string.Empty;
		private string adNetwork=string.Empty;
		public AdManagerV3.AdType AdType=AdManagerV3.AdType.INTERSTITIAL;

		public string AdNetwork
		{
			get{ return adNetwork;}
			set{ adNetwork=value;}
		}

		static bool enableImpressionLog=true;
		public static bool EnableImpressionLog{
			get{ return enableImpressionLog;}
			set{ enableImpressionLog=value;}
		}

		protected Status status = Status.None;
	
		/// <summary>
		/// Maps an order's network type to an implementation: admob also gets the placement ID, adx
		/// gets only key1. Any other type asserts and returns null, which AdManagerV3.Start skips.
		/// </summary>
		public static Interstitial Create(string stype, string key1, string pID) {
			Interstitial instance = null;
			switch(stype) {
			case "admob":
				instance = new AdMobInterstitialImpl(stype, key1, pID);
				break;
			case "adx":
				instance = new AdMobInterstitialImpl(stype, key1);
				break;
		
			}
			Debugger.Assert(instance!=null, "Interstitial.Create Fail : UnknownType "+stype);
			return instance;
		}

		public bool IsLoaded{ get{ return status==Status.Loaded;} }
		public bool IsFailed{ get{ return status==Status.Failed;} }
		/// <summary>
		/// True in None or Init, the only states from which Load starts a request.
		/// </summary>
		public bool IsLoadable{ get{ return status<=Status.Init;} }

		/// <summary>
		/// Initializes on first use, then moves from Init to Loading and hands off to _Load. From
		/// Loading, Loaded, Show or Failed no new request starts; onLoaded is still answered on the
		/// next frame with whether the ad is already loaded.
		/// </summary>
		public void Load(Action<bool> onLoaded){
			Debugger.Log(GetType().Name+"] Interstitial.Load");
			if(status==Status.None) {
				_Init();
				status=Status.Init;
			}
			if(status!=Status.Init) {
				Debugger.LogWarning(GetType().Name+"] Interstitial is not loadable. status :"+status);
				if(onLoaded!=null) {
					TaskManager.DoNextFrame(()=>onLoaded(status==Status.Loaded));
				}
				return;
			}

			status = Status.Loading;
			_Load((result) => {
				Debugger.Log(GetType().Name+"] Interstitial.LResult : "+result);
				// Only the exact string success counts; any other result, including null, is a
				// failure.
				var ret= ("success"==result);
				if(ret) {
					DWATTHelper.logEvent("impression_v3", new object[]{"loaded", string.Empty, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdManagerV3.AdType.INTERSTITIAL});
					status=Status.Loaded;
				} else {
					// A failure leaves the ad in Failed and returns it to Init only after
					// DoSecondsAfter with 30. Load calls made in between are refused and answered
					// false.
					status=Status.Failed;
					TaskManager.DoSecondsAfter(()=>{
						status=Status.Init;
					}, 30);
				}
				if(onLoaded!=null) {
					onLoaded(ret);
				}
			});
		}

		/// <summary>
		/// Expects Loaded, which is only asserted. It logs the chance before showing, remembers the
		/// audio pause state so the close can restore it, and measures the show delay from this
		/// call. Example: called at realtime 12.0 with the ad appearing at 13.5 gives a logged
		/// delay of 1.5.
		/// </summary>
		public void Show(string zone, Action onShown, Action<bool, string> onClosed)
		{
			DWATTHelper.logEvent("impression_v3", new object[]{"chance", zone, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdManagerV3.AdType.INTERSTITIAL});
			Debug.Log("name  = " + networkInConfig + ", NetworkAdapterName : " + networkAdapterName);
			FirebaseAnalytics.LogEvent("InterstitialShowChance", new Parameter[] {
				new Parameter("zone", zone),
				new Parameter("network", networkAdapterName == null || networkAdapterName == " " || networkAdapterName == string.Empty ? "admob" : networkAdapterName)				
			});
			Debugger.Log(GetType().Name+"] Interstitial.Show");
			Debugger.Assert(status==Status.Loaded, GetType().Name+"] Interstitial.Show status invalid : "+status);
			status = Status.Show;

			bool alBak = AudioListener.pause;
			float showInvokeTime = Time.realtimeSinceStartup;
			_Show (
				(adapterName) => 
				{
					TaskManager.ExecuteOnMainThread (() => {AudioListener.pause = true;});
					zoneName=zone;
					if(onShown!=null) {
						onShown();
					}

					DWATTHelper.logEvent("impression_v3", new object[]{"delay", zone, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdType, Time.realtimeSinceStartup-showInvokeTime});
					FirebaseAnalytics.LogEvent("ShowInterstitialAds", new Parameter[] {
						new Parameter("zone", zone),
						new Parameter("network", adapterName  == null || adapterName == " " || adapterName == string.Empty ? "admob" : adapterName),
						new Parameter("delay", Time.realtimeSinceStartup-showInvokeTime)
					});
				}
				,
				(clicked, adapterName) => 
				{
					Debugger.Log(GetType().Name+"] Interstitial.Close clicked : "+clicked);
					// Returning to Init makes the object loadable again; nothing in this handler
					// starts that load.
					status = Status.Init;
					AudioListener.pause = alBak;
					if(onClosed!=null) {
						onClosed(clicked, adapterName);
					}

					DWATTHelper.logEvent("impression_v3", new object[]{clicked?"success":"fail", zone, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdType});
					Firebase.Analytics.FirebaseAnalytics.LogEvent("CloseInterstitialAds", new Parameter[] {
						new Parameter("zone", zone),
						new Parameter("network", adapterName == null || adapterName == " " || adapterName == string.Empty ? "admob" : adapterName),
						new Parameter("clicked", clicked ? "success" : "fail")
					});

					// Clicks are counted across sessions in PlayerPrefs. adclick_5 fires only on
					// the click that brings the count to exactly 5. Example: with 4 stored, a
					// click makes 5 and logs it; the next click makes 6 and does not.
					var click_count = PlayerPrefs.GetInt("clickcount", 0);
					if(clicked){
						click_count ++;
						PlayerPrefs.SetInt("clickcount", click_count);
						PlayerPrefs.Save();
					
						if(click_count == 5){
							Firebase.Analytics.FirebaseAnalytics.LogEvent("adclick_5");
						}
						Firebase.Analytics.FirebaseAnalytics.LogEvent("adclick", new Parameter[] {
							new Parameter("count", clicked ? "success" : "fail")
						});
						// appsflyer
						var appsEventName = "af_ad_clicked";
						var appsEventValues = new Dictionary<string, string>();
						appsEventValues.Add("af_ad_type", "intersitial");
						// For AppsFlyer a blank adapter name falls back to adx, unlike the admob
						// fallback used for Firebase.
						appsEventValues.Add("af_ad_network", adapterName == null || adapterName == " " || adapterName == string.Empty ? "adx" : adapterName);
						AppsFlyer.trackRichEvent(appsEventName, appsEventValues);
					}
				}
			);
		}
		
		/// <summary>
		/// Subclasses must override these three hooks; the base versions only assert.
		/// </summary>
		protected virtual void _Init() {
			Debugger.Assert(false, "PriveLio.Promotion.Interstitial .Init called : "+GetType().FullName);
		}

		/// <summary>
		/// An override must call onLoaded once with success or another string; until it does, the
		/// object stays in Loading and every Load is refused.
		/// </summary>
		protected virtual void _Load(Action<string> onLoaded) {
			Debugger.Assert(false, "PriveLio.Promotion.Interstitial.Load called : "+GetType().FullName);
		}

		/// <summary>
		/// An override calls onShown when the ad appears, and onClosed with the click flag and
		/// adapter name when it closes; status stays Show until onClosed runs.
		/// </summary>
		protected virtual void _Show(Action<string> onShown, Action<bool, string> onClosed)
		{
			Debugger.Assert(false, "PriveLio.Promotion.Interstitial.Show called : "+GetType().FullName);
		}
	}

	/// <summary>
	/// One trigger rule from the InterstitialZone asset: a zone name plus whether it fires on
	/// entering or on leaving.
	/// </summary>
	public class InterstitialZone
	{
		public enum WHEN
		{
			NONE,IN,OUT
		};
		public InterstitialZone() {
		}
		
		public string Name{get;set;}
		public WHEN When{get;set;}
		public int Interval{get;set;}
		public int Delay{get;set;}
		
		/// <summary>
		/// Exact, case-sensitive name comparison. A zone whose When is NONE never matches, since
		/// callers pass only IN or OUT.
		/// </summary>
		public bool IsStatusMatch(string conditionZoneName, WHEN conditionWhen)
		{
			return (Name==conditionZoneName)
				&&(When==conditionWhen);
		}
		
		public override string ToString ()
		{
			return "Zone (" + Name + ") " +
				"When (" + When + ") " +
					"Interval (" + Interval + ") Delay (" + Delay + ")";
		}
	}

	/// <summary>
	/// One ad slot from the config JSON: adNetwork picks the implementation in Create, primaryKey
	/// becomes key1, and placementID is passed on only for admob.
	/// </summary>
	public class Order
	{
		public string adNetwork;
		public AdManagerV3.AdType adType;
		public string primaryKey;
		public string placementID;
	}

	/// <summary>
	/// Base for video ads, with the same status machine as Interstitial plus a static registry
	/// holding one Video per key.
	/// </summary>
	public class Video
	{
		protected enum Status{
			None,
			Init,
			Loading,
			Loaded,
			Show,
			Failed,
		}

		protected Status status = Status.None;
		protected string networkAdapterName=string.Empty;
		protected string networkInConfig=string.Empty;
		private string adNetwork=string.Empty;
		public string zoneId;
		public string zoneId2;
		public AdManagerV3.AdType AdType=AdManagerV3.AdType.VIDEO;
		public bool isReward=true;

		public string AdNetwork
		{
			get{ return adNetwork;}
			set{ adNetwork=value;}
		}

		public bool IsReward
		{
			get{ return isReward;}
			set{ isReward=value;}
		}

		/// <summary>
		/// key1 must be unique across every Video created: a repeat trips the assert, and
		/// Dictionary.Add would then throw. Only successfully created instances get zoneId set and
		/// are registered.
		/// </summary>
		public static Video Create(string stype, string key1, string pID) {
			Debugger.Assert(!videoInstance.ContainsKey(key1), "Video.Create Fail : Already exist instance. - "+key1);
			Video instance = null;
			switch(stype) {
			case "admob":
				instance = new AdMobVideoImpl(stype, key1, pID);
				break;
			case "adx":
				instance = new AdMobVideoImpl(stype, key1);
				break;
			}
			Debugger.Assert(instance!=null, "Video.Create Fail : UnknownType "+stype);
			if(instance!=null) {
				instance.zoneId = key1;
				videoInstance.Add(key1, instance);
				Debugger.Log(""+stype+":"+key1+"] Video.Create Done");
			}
			return instance;
		}

		public bool IsLoaded{ get{ return status==Status.Loaded;} }
		public bool IsFailed{ get{ return status==Status.Failed;} }
		public bool IsLoadable{ get{ return status<=Status.Init;} }

		/// <summary>
		/// Same flow as Interstitial.Load, without the loaded analytics event.
		/// </summary>
		public void Load(Action<bool> onLoaded){
			Debugger.Log(GetType().Name+"] Video.Load");
			if(status==Status.None) {
				OnInit();
				status=Status.Init;
			}
			if(status!=Status.Init) {
				Debugger.LogWarning(GetType().Name+"] Video is not loadable. status :"+status);
				if(onLoaded!=null) {
					TaskManager.DoNextFrame(()=>onLoaded(status==Status.Loaded));
				}
				return;
			}
			
			status = Status.Loading;
			OnLoad(result=>{
				Debugger.Log(GetType().Name+"] Video.LResult : "+result);
				var ret= ("success"==result);
				if(ret) {
					status=Status.Loaded;
				} else {
					status=Status.Failed;
					TaskManager.DoSecondsAfter(()=>{
						status=Status.Init;
					}, 30);
				}
				if(onLoaded!=null) {
					onLoaded(ret);
				}
			});
		}

		/// <summary>
		/// Unlike Interstitial.Show, this pauses audio at once rather than when the ad appears.
		/// onClosed receives the reward result rather than the click flag, and level goes only to
		/// the Firebase show event.
		/// </summary>
		public void Show(string zone, Action<bool> onClosed, int level=0)
		{
			DWATTHelper.logEvent("impression_v3", new object[]{"chance", zone, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdManagerV3.AdType.VIDEO});
			Debug.Log("name = " + networkInConfig + ", NetworkAdapterName : " + networkAdapterName);
			Firebase.Analytics.FirebaseAnalytics.LogEvent("RewardVideoShowChance", new Parameter[] {
				new Parameter("zone", zone),
				new Parameter("network", networkAdapterName == null || networkAdapterName == " " || networkAdapterName == string.Empty ? "admob" : networkAdapterName)
			});

			Debugger.Assert(status==Status.Loaded,GetType().Name+"] Video.Show status invalid : "+status);
			Debugger.Log(GetType().Name+"] Video.Show");
		
			bool alBak=AudioListener.pause;
			status = Status.Show;
			AudioListener.pause = true;
			float showInvokeTime = Time.realtimeSinceStartup;
			OnShow(
				(adapterName)=>{
					DWATTHelper.logEvent("impression_v3", new object[]{"delay", zone, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdType, Time.realtimeSinceStartup-showInvokeTime});
					Firebase.Analytics.FirebaseAnalytics.LogEvent("ShowRewardVideoAds", new Parameter[] {
						new Parameter("zone", zone),
						new Parameter("network", adapterName == null || adapterName == " " || adapterName == string.Empty ? "admob" : adapterName),
						new Parameter("delay", Time.realtimeSinceStartup-showInvokeTime),
						new Parameter("level", level)
					});
				},
				(success, clicked, adapterName)=>{
					Debugger.Log(GetType().Name+":"+zoneId+"] Video.Close");
					// Status returns to Init before onClosed runs, so a Load made from inside the
					// callback, as AdManagerV3.ShowVideo does, is accepted.
					status = Status.Init;
					AudioListener.pause = alBak;
					if(onClosed!=null) {
						onClosed(success);
					}
					DWATTHelper.logEvent("impression_v3", new object[]{clicked?"success":"fail", zone, networkAdapterName==null||networkAdapterName==" "||networkAdapterName==string.Empty?"admob":networkAdapterName, AdType});
					Firebase.Analytics.FirebaseAnalytics.LogEvent ("CloseRewardVideoAds", new Parameter[] 
					                                                	{
						new Parameter("zone", zone),
						new Parameter("network", adapterName == null || adapterName == " " || adapterName == string.Empty ? "admob" : adapterName),
						new Parameter("rewarded", success ? "success" : "fail"),
						new Parameter("clicked", clicked ? "success" : "fail")
					});

					if(clicked){
						// appsflyer
						var appsEventName = "af_ad_clicked";
						var appsEventValues = new Dictionary<string, string>();
						appsEventValues.Add("af_ad_type", "rewardvideo");
						appsEventValues.Add("af_ad_network", adapterName == null || adapterName == " " || adapterName == string.Empty ? "adx" : adapterName);
						AppsFlyer.trackRichEvent(appsEventName, appsEventValues);
					}
				}
			);
		}
		
		/// <summary>
		/// Reports anything only in Init: it first calls Load, which moves the video to Loading,
		/// then asks the subclass. In Loaded or any other state it returns false.
		/// </summary>
		public bool IsAvailable() {
			if(status!=Status.Init) {
				Debugger.Log("Video.IsAvailable "+GetType().Name+" status is not Init : "+status);
				return false;
			}
			Load(null);
			return IsAvailableImpl();
		}
		
		/// <summary>
		/// Shared by all Video instances for the whole run; no entry is removed in this code, so
		/// each key can be created only once.
		/// </summary>
		static Dictionary<string, Video> videoInstance = new Dictionary<string, Video>();

		/// <summary>
		/// Subclasses override this and the three hooks below; OnLoad follows the same
		/// success-string contract as Interstitial._Load.
		/// </summary>
		protected virtual bool IsAvailableImpl()
		{ Debugger.Assert(false, "PriveLio.Promotion.Video.IsAvaiableVideo called"); return false; }

		protected virtual void OnInit() {
			Debugger.Assert(false, "PriveLio.Promotion.Video.Init called : "+GetType().FullName);
		}

		protected virtual void OnLoad(Action<string> onLoaded = null) {
			Debugger.Assert(false, "PriveLio.Promotion.Video.Load called : "+GetType().FullName);
		}

		/// <summary>
		/// onClosed takes the reward success, the click flag and the adapter name, in that order.
		/// </summary>
		protected virtual void OnShow(Action<string> onShown, Action<bool,bool,string> onClosed)
		{
			Debugger.Assert(false, "PriveLio.Promotion.Video.Show called : "+GetType().FullName);
		}
	}

	/// <summary>
	/// Creates and loads every configured video and interstitial at start, and shows the videos.
	/// </summary>
	public class AdManagerV3 : MonoBehaviour
	{
		public enum AdType
		{
			INTERSTITIAL,
			VIDEO,
		}

		/// <summary>
		/// Videos in config order; ShowVideo takes the first one that is loaded.
		/// </summary>
		List<Video> videos = new List<Video>();

		/// <summary>
		/// If the bundled config fails, no ads are created. A stale server copy only starts a
		/// background fetch, and this run still uses the bundled config. Every video and
		/// interstitial starts loading at once, with no callback.
		/// </summary>
		void Start()
		{
			var config = Configuration.GetConfig();
			if(config==null) {
				return;
			}
			if(!config.IsServerConfigurationUpToDate) {
				config.LoadFromRemote();
			}
			var videoOrders = config.GetOrdersByFilter(AdType.VIDEO);
			if(videoOrders!=null) {
				foreach(var it in videoOrders) {
					var video = Video.Create(it.adNetwork, it.primaryKey, it.placementID);
					if(video!=null) {
						video.AdNetwork = it.adNetwork;
						videos.Add(video);
						video.Load(null);
					}
				}
			}
			var interstitialOrders = config.GetOrdersByFilter(AdType.INTERSTITIAL);
			if(interstitialOrders!=null) {
				foreach(var it in interstitialOrders) {
					var interstitial = Interstitial.Create(it.adNetwork, it.primaryKey, it.placementID);
					if(interstitial!=null) {
						interstitial.AdNetwork = it.adNetwork;
						interstitial.Load(null);
					}
				}
			}
		}

		public bool IsPossibleToShowVideo()
		{
			return videos.Exists(v => v.IsLoaded);
		}

		/// <summary>
		/// Shows a loaded video and loads again after it; onClosed gets whether it was watched to the
		/// reward, or false at once when none is loaded.
		/// </summary>
		public void ShowVideo(string zone, Action<bool> onClosed)
		{
			var video = videos.Find(v => v.IsLoaded);
			if(video==null) {
				Platform.SafeCallback(onClosed, false);
				return;
			}
			video.Show(zone, (success) => {
				Platform.SafeCallback(onClosed, success);
				video.Load(null);
			});
		}
	}
}
