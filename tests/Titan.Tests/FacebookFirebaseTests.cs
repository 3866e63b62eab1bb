/*
 * Facebook and Firebase as the game uses them: connecting from Settings gives the gems once and makes
 * the player's database record; a life sent by a friend is accepted from the inbox, and accept-and-send-all
 * answers a mixed inbox; a friend's max level goes through the database and back; a remote config value
 * changes the game after the fetch.
 */
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Titan.Managers;
using Xunit;

namespace Titan.Tests
{
	public class FacebookFirebaseTests
	{
		static readonly string[] Intro = { "wait 3", "tap btn_introNext1", "tap btn_introNext2", "tap btn_introNext3", "wait 1" };

		/* A phone past its first session, connected to Facebook, with a request to its user from each sender
		   (a friend of the user or not; data "1" sends a life, "0" asks for one) written to the graph. */
		static Phone ConnectedWithRequests(out string me, params (string id, string name, bool friend, string data)[] senders)
		{
			Phone phone = new Phone();
			phone.Run(Intro);
			phone.Run("wait 3", "tap options", "tap btn_FacebookConnect", "wait 1");
			string graphFile = Path.Combine(phone.SaveFolder, "facebook_graph.json");
			JsonNode graph = JsonNode.Parse(File.ReadAllText(graphFile));
			me = graph["device_user"].GetValue<string>();
			foreach ((string id, string name, bool friend, string data) in senders)
			{
				graph["users"][id] = new JsonObject { ["first_name"] = name, ["friends"] = friend ? new JsonArray(me) : new JsonArray() };
				graph["requests"].AsArray().Add(new JsonObject { ["id"] = id + "_" + me, ["from"] = id, ["to"] = me, ["data"] = data });
			}
			File.WriteAllText(graphFile, graph.ToJsonString());
			return phone;
		}

		[Fact]
		public void ConnectingFacebookGivesTenGemsOnceAndMakesTheDatabaseRecord()
		{
			Phone phone = new Phone();
			phone.Run(Intro);
			string output = phone.Run("wait 3", "tap options", "tap btn_FacebookConnect", "wait 1", "screen",
				"tap btn_continue", "tap btn_FacebookConnect", "wait 1", "tap btn_FacebookConnect", "wait 1", "screen");
			string[] screens = output.Split("state: ");
			Assert.Contains("dialog: DialogState_FacebookConnectSuccessful", screens[1]);
			Assert.Contains("txt_secondaryCurrency \"30\"", screens[1]);
			Assert.Contains("txt_secondaryCurrency \"30\"", screens[2]);
			Assert.Contains("event signin_facebook", phone.File("firebase_analytics.log"));

			string me = JsonNode.Parse(phone.File("facebook_graph.json"))["device_user"].GetValue<string>();
			JsonNode record = JsonNode.Parse(phone.File("firebase_database.json"))["users"][me];
			Assert.False(string.IsNullOrEmpty(record["firebase_id"].GetValue<string>()));
			Assert.Equal(0, record["level_max"].GetValue<int>());
		}

		[Fact]
		public void ALifeSentByAFriendIsAcceptedFromTheInbox()
		{
			/* Two players write to the graph: a friend sends a life, a stranger too. */
			Phone phone = ConnectedWithRequests(out _, ("300001", "Ann", true, "1"), ("300002", "Bob", false, "1"));

			string output = phone.Run("wait 3", "tap debugMenuButton", "tap GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)#3", "wait 1", "screen",
				"tap inbox", "wait 1", "screen", "tap btn_Action", "wait 1", "screen");
			string[] screens = output.Split("state: ");
			Assert.Contains("inboxBadgeText \"1\"", screens[1]);
			Assert.Contains("energyText \"0 / 5\"", screens[1]);
			Assert.Contains("txt_name \"Ann\"", screens[2]);
			Assert.DoesNotContain("Bob", screens[2]);
			Assert.Contains("energyText \"1 / 5\"", screens[3]);
			Assert.Empty(JsonNode.Parse(phone.File("facebook_graph.json"))["requests"].AsArray());
		}

		[Fact]
		public void AcceptAndSendAllOnAMixedInboxAnswersEveryRequest()
		{
			/* Four friends write to the graph: Ann and Bea send lives, Cyd and Dan ask for one. */
			Phone phone = ConnectedWithRequests(out string me, ("300001", "Ann", true, "1"), ("300003", "Cyd", true, "0"), ("300002", "Bea", true, "1"), ("300004", "Dan", true, "0"));

			string output = phone.Run("wait 3", "tap debugMenuButton", "tap GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)#3", "wait 1",
				"tap inbox", "wait 1", "screen", "tap btn_acceptSendAll", "wait 2", "screen");
			string[] screens = output.Split("state: ");
			Assert.Contains("txt_name \"Dan\"", screens[1]);
			Assert.Contains("energyText \"2 / 5\"", screens[2]);
			Assert.DoesNotContain("txt_name \"", screens[2]);
			JsonArray requests = JsonNode.Parse(phone.File("facebook_graph.json"))["requests"].AsArray();
			Assert.DoesNotContain(requests, r => r["to"].GetValue<string>() == me);
			Assert.Contains(requests, r => r["to"].GetValue<string>() == "300003");
			Assert.Contains(requests, r => r["to"].GetValue<string>() == "300004");
		}

		[Fact]
		public void RemoteConfigValuesChangeTheGameAfterTheFetch()
		{
			Phone phone = new Phone();
			Directory.CreateDirectory(phone.SaveFolder);
			File.WriteAllText(Path.Combine(phone.SaveFolder, "remote_config.json"), "{\"max_lives\":8}");
			phone.Run(Intro);
			Assert.Contains("energyText \"8 / 8\"", phone.Run("wait 3", "screen"));
		}
	}

	[Collection("engine")]
	public class FirebaseDatabaseTests
	{
		[Fact]
		public async Task AFriendsMaxLevelIsStoredAndReadBackAsTheGameReadsIt()
		{
			Assert.NotNull(Scene.Game);
			FirebaseRealtimeDatabaseManager database = FirebaseRealtimeDatabaseManager.Instance;
			string friend = "test-" + Path.GetRandomFileName();
			int level = 0, missing = 0;
			using (CountdownEvent read = new CountdownEvent(2))
			{
				database.SetUserMaxLevel(friend, 7);
				database.GetUserMaxLevel(friend, value => { level = value; read.Signal(); });
				database.GetUserStars(friend, value => { missing = value; read.Signal(); });
				Assert.True(read.Wait(5000));
			}
			Assert.Equal(7, level);
			Assert.Equal(-1, missing);
			await Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(friend).SetValueAsync(null);
		}
	}
}
