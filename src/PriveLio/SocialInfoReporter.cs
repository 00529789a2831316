/*
 * Reports leaderboard scores and achievement progress through Unity's Social API and keeps each
 * value it could not send in PlayerPrefs, under sync_lb_ or sync_ac_ plus the id. A value is
 * stored when the user is not signed in or the report fails, and it is removed when a report
 * succeeds. The two Sync methods assert a signed-in user and resend every stored value for the ids
 * listed on Context.SocialPlatformBase.
 */
using UnityEngine;

namespace PriveLio {
	public class SocialInfoReporter {
		/// <summary>
		/// Scores are stored as strings so a long survives the round trip. Only the latest unsent
		/// score per key is kept, overwriting any earlier one. When the user is not signed in, the
		/// callback gets false on the next frame.
		/// </summary>
		public static void ReportScore(long score, string key, System.Action<bool> callback=null) {
			Diagnostics.Debugger.Assert(!string.IsNullOrEmpty(key), "SocialInfoReporter.ReportScore key not set");
			string prefixKey = "sync_lb_"+key;
			if(Social.localUser.authenticated==false)
			{
				PlayerPrefs.SetString(prefixKey, score.ToString());
				PlayerPrefs.Save();
				TaskManager.DoNextFrame(()=>Platform.SafeCallback(callback, false));
				return;
			}
			Social.ReportScore(score, key,(success) => {
				if (success) {
					if(PlayerPrefs.HasKey(prefixKey)) {
						PlayerPrefs.DeleteKey(prefixKey);
					}
				}
				if(!success)
				{
					PlayerPrefs.SetString(prefixKey, score.ToString());
					PlayerPrefs.Save();
				} 
				Platform.SafeCallback(callback, success);
			});
		}
		
		/// <summary>
		/// Each resend goes through ReportScore, so a failure stores the value again and a success
		/// deletes it.
		/// </summary>
		public static void SyncLeaderBoard() {
			Diagnostics.Debugger.Assert(Social.localUser.authenticated, "SocialInfoReporter.SyncLeaderBoard fail : not authenticated");
			for(int i=0;i<Context.SocialPlatformBase.leaderboards.Length;++i) {
				string key = Context.SocialPlatformBase.leaderboards[i].id;
				string prefixKey = "sync_lb_"+key;
				if(PlayerPrefs.HasKey(prefixKey)) {
					// A score left pending by an earlier version is still stored as float.
					long score;
					if(!long.TryParse(PlayerPrefs.GetString(prefixKey), out score))
						score = (long)PlayerPrefs.GetFloat(prefixKey);
					ReportScore(score, key, (success) => {
						if(success)
							Debug.Log("LeaderBoard Report "+prefixKey+" Success.");
						else
							Debug.Log("LeaderBoard Report "+prefixKey+" Fail.");
					});
				}
			}
		}
		
		/// <summary>
		/// Same flow as ReportScore, except that progress is stored with SetFloat, which matches
		/// its float type.
		/// </summary>
		public static void ReportProgress(float progress, string id, System.Action<bool> callback=null) {
			Diagnostics.Debugger.Assert(!string.IsNullOrEmpty(id), "SocialInfoReporter.ReportProgress id not set");
			string prefixKey = "sync_ac_"+id;
			if(Social.localUser.authenticated==false)
			{
				PlayerPrefs.SetFloat(prefixKey, progress);
				PlayerPrefs.Save();
				TaskManager.DoNextFrame(()=>Platform.SafeCallback(callback, false));
				return;
			}
			Social.ReportProgress(id, progress, (success) => {
				if (success) {
					if(PlayerPrefs.HasKey(prefixKey)) {
						PlayerPrefs.DeleteKey(prefixKey);
					}
				}
				if(!success)
				{
					PlayerPrefs.SetFloat(prefixKey, progress);
					PlayerPrefs.Save();
				} 
				Platform.SafeCallback(callback, success);				
			});
		}
		
		/// <summary>
		/// Resends through ReportProgress, so stored progress stays pending until a report
		/// succeeds.
		/// </summary>
		public static void SyncAchievements() {
			Diagnostics.Debugger.Assert(Social.localUser.authenticated, "SocialInfoReporter.SyncAchievements fail : not authenticated");
			for(int i=0;i<Context.SocialPlatformBase.achievements.Length;++i) {
				string key = Context.SocialPlatformBase.achievements[i].id;
				string prefixKey = "sync_ac_"+key;
				if(PlayerPrefs.HasKey(prefixKey)) {
					float score = PlayerPrefs.GetFloat(prefixKey);
					ReportProgress(score, key, (success) => {
						if(success)
							Debug.Log("Achievement Progress "+prefixKey+" Success.");
						else
							Debug.Log("Achievement Progress "+prefixKey+" Fail.");
					});	
				}
			}
		}
	}
}
