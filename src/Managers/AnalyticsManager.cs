/*
 * Sends gameplay, purchase and ad events to Firebase Analytics through a lazily created singleton.
 * Most methods return without sending when GameManager.Instance.isFirebaseAvailable is false;
 * otherwise they build a Parameter array and call FirebaseAnalytics.LogEvent. Booleans are sent as
 * the strings "t" and "f", and most events add fb_login from FacebookManager. The one piece of
 * state, latestPurchaseSku, links an in-app purchase to the first save-me, refill or booster spend
 * that follows it. Log_iap_succeeded sets it, and the screen loggers pass their spend through
 * Log_first_spend_after_purchase, which sends one event and clears it.
 */
using Firebase.Analytics;
using Titan.Managers;
using UnityEngine;

namespace Titan.Managers
{
	public class AnalyticsManager
	{
		/// <summary>
		/// Sent as its member name via ToString, so renaming a member changes the spend_type value
		/// recorded.
		/// </summary>
		public enum SpendType { saveme, refill, booster }

		private static AnalyticsManager instance = null;

		/// <summary>
		/// Empty means no purchase is waiting to be attributed; a non-empty sku means the next
		/// reported spend will be logged against it.
		/// </summary>
		private string latestPurchaseSku = string.Empty;

		public static AnalyticsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AnalyticsManager();
				}

				return instance;
			}
		}

		public AnalyticsManager()
		{

		}

		// Firebase
		// References
		// https://firebase.google.com/docs/analytics/android/events#recommended_events
		// https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Event
		// https://firebase.google.com/docs/reference/android/com/google/firebase/analytics/FirebaseAnalytics.Param
		// https://firebase.google.com/docs/reference/unity/namespace/firebase/analytics/parameter
		public void Log_level_started_unique(int level_id)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// Sent on every call; this method itself keeps no record of which levels were already
			// reported.
			Parameter[] parameters = new Parameter[]
			{
				new Parameter("level_id", level_id),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("level_started_unique", parameters);
		}

		/// <summary>
		/// The count is sent as given; this class keeps no tally of replays.
		/// </summary>
		public void Log_level_replays_until_first_victory(int level_id, int count)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("level_id", level_id),
				new Parameter("count", count),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("level_replays_until_first_victory", parameters);
		}

		public void Log_level_lost(int level_id,
			long score,
			string booster_name,
			int saveme_count,
			bool already_cleared,
			bool death_line,
			double time_left,
			int bricks_left)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("level_id", level_id),
				new Parameter("score", score),
				new Parameter("booster_name", booster_name),
				new Parameter("saveme_count", saveme_count),
				new Parameter("already_cleared", already_cleared ? "t" : "f"),
				new Parameter("death_line", death_line ? "t" : "f"),
				new Parameter("time_left", time_left),
				new Parameter("bricks_left", bricks_left),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("level_lost", parameters);
		}

		public void Log_level_won(int level_id,
			int stars,
			long coins_collected,
			long score,
			long coins_balance,
			long gems_balance,
			double time_left,
			string booster_name,
			int saveme_count,
			bool first_win)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("level_id", level_id),
				new Parameter("stars", stars),
				new Parameter("coins_collected", coins_collected),
				new Parameter("score", score),
				new Parameter("coins_balance", coins_balance),
				new Parameter("gems_balance", gems_balance),
				new Parameter("time_left", time_left),
				new Parameter("booster_name", booster_name),
				new Parameter("saveme_count", saveme_count),
				new Parameter("first_win", first_win ? "t" : "f"),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f"),
			};

			FirebaseAnalytics.LogEvent("level_won", parameters);
		}

		public void Log_screen_buy_booster_dialog(string booster_name,
			long coins_balance,
			bool purchased,
			int level_id)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// When purchased is true, the first-spend event is sent before
			// screen_buy_booster_dialog. A dialog closed without buying leaves any pending sku for
			// a later spend.
			if(purchased)
			{
				Log_first_spend_after_purchase(SpendType.booster);
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("booster_name", booster_name),
				new Parameter("coins_balance", coins_balance),
				new Parameter("purchased", purchased ? "t" : "f"),
				new Parameter("level_id", level_id),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f"),
			};

			FirebaseAnalytics.LogEvent("screen_buy_booster_dialog", parameters);
		}

		public void Log_screen_out_of_lives(
			string source,
			long gems_balance,
			int current_lives,
			bool refilled,
			int level_id)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// A refill counts as a spend of type refill; when refilled is false, the pending sku
			// stays in place.
			if(refilled)
			{
				Log_first_spend_after_purchase(SpendType.refill);
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("source", source),
				new Parameter("gems_balance", gems_balance),
				new Parameter("current_lives", current_lives),
				new Parameter("refilled", refilled ? "t" : "f"),
				new Parameter("level_id", level_id),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("screen_out_of_lives", parameters);
		}

		public void Log_screen_saveme(
			long gems_balance,
			int saveme_count,
			bool clicked,
			int level_id,
			int actual_price,
			bool add_time)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// A clicked save-me is a spend and consumes any pending sku under type saveme.
			if(clicked)
			{
				Log_first_spend_after_purchase(SpendType.saveme);
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("gems_balance", gems_balance),
				new Parameter("saveme_count", saveme_count),
				new Parameter("clicked", clicked ? "t" : "f"),
				new Parameter("level_id", level_id),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f"),
				new Parameter("actual_price", actual_price),
				new Parameter("add_time", add_time ? "t" : "f"),

			};

			FirebaseAnalytics.LogEvent("screen_saveme", parameters);
		}

		/// <summary>
		/// Sends a bare event with no parameters, not even fb_login.
		/// </summary>
		public void Log_signin_google()
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			FirebaseAnalytics.LogEvent("signin_google");
		}

		public void Log_iap_succeeded(
			string sku,
			float price_ammount,
			string currency_code,
			int max_level_id)
		{
			// This check comes before the sku is stored, so a purchase made while Firebase is
			// unavailable is never attributed to a later spend. A second purchase before any spend
			// replaces the stored sku.
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// Store the sku in order to track down purchases
			// When a specific functionality is accessed
			// That way we can track which purchases are the most valuable
			latestPurchaseSku = sku;

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("sku", sku),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f"),
				new Parameter("max_level_id", max_level_id)
			};

			FirebaseAnalytics.LogEvent("iap_succeeded", parameters);
		}

		public void Log_first_spend_after_purchase(SpendType spendType)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// Send the event only if we have to
			// If such spend type had happened already
			// That means we already logged it
			// Otherwise there will be a lot of duplicates
			if(latestPurchaseSku == string.Empty)
			{
				return;
			}

			// After Log_iap_succeeded with sku X, a clicked save-me sends sku X with spend_type
			// saveme and clears the field. A refill right after that sends nothing until another
			// purchase succeeds.
			Parameter[] parameters = new Parameter[]
			{
				new Parameter("sku", latestPurchaseSku),
				new Parameter("spend_type", spendType.ToString())
			};

			FirebaseAnalytics.LogEvent("first_spend_after_purchase", parameters);

			latestPurchaseSku = string.Empty;
		}

		public void Log_iap_failed(string reason)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("reason", reason),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("iap_failed", parameters);
		}

		public void Log_video_watched(AdsManager.VideoRequestSource requestSource)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// level_id here is the player's highest completed level, not the level being played
			// when the video was requested.
			int maxLevelCompleted = PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted;

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("level_id", maxLevelCompleted),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f"),
				new Parameter("save_me",
					requestSource == AdsManager.VideoRequestSource.saveMe ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("video_watched", parameters);
		}

		public void Log_pressed_rate_this_app()
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// Reads the level that GlobalSettings stored when the rate prompt was last shown, not
			// the current level.
			int level_id = GlobalSettings.Instance.LastLevelIdWhenRateThisAppWasShown;

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("level_id", level_id),
				new Parameter("fb_login", FacebookManager.Instance.IsUserLoggedInWithFacebook() ? "t" : "f")
			};

			FirebaseAnalytics.LogEvent("pressed_rate_this_app", parameters);
		}

		public void Log_signin_facebook()
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			FirebaseAnalytics.LogEvent("signin_facebook");
		}

		public void MarkUserAsCheater()
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// This is a user property rather than an event, so Firebase attaches it to the user
			// and it carries over to that user's later events.
			FirebaseAnalytics.SetUserProperty("user_notes", "cheater");
		}

		public void LogStarterPackDialogOpened(char capsVariant)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			// The variant character is appended to the event name, so each variant is a separate
			// event: 'A' gives starter_pack_opened_A.
			FirebaseAnalytics.LogEvent("starter_pack_opened_"+capsVariant);
		}

		public void LogStarterPackPurchased(int max_level_id, int time_left_sec, char capsVariant)
		{
			if(!GameManager.Instance.isFirebaseAvailable)
			{
				return;
			}

			Parameter[] parameters = new Parameter[]
			{
				new Parameter("max_level_id", max_level_id),
				new Parameter("time_left_min", time_left_sec / 60),
			};

			// Uses the same naming scheme as LogStarterPackDialogOpened, with purchased in place
			// of opened.
			FirebaseAnalytics.LogEvent("starter_pack_purchased_"+capsVariant, parameters);
		}

		public void LogBreakoutCompleted(int round,
			long score,
			bool saveme_video,
			int saveme_count)
		{
			// Sends directly, with no isFirebaseAvailable check and no fb_login parameter;
			// LogQuestCompleted does the same.
			Parameter[] parameters = new Parameter[]
			{
				new Parameter("round", round),
				new Parameter("score", score),
				new Parameter("saveme_video", saveme_video ? "t" : "f"),
				new Parameter("saveme_count", saveme_count)
			};

			FirebaseAnalytics.LogEvent("breakout_completed", parameters);
		}

		public void LogQuestCompleted(int difficulty)
		{
			// The difficulty argument is sent under the parameter name qid.
			Parameter[] parameters = new Parameter[]
			{
				new Parameter("qid", difficulty),
			};

			FirebaseAnalytics.LogEvent("quest_completed", parameters);
		}
	}
}
