// Stand-in for the game server's rules: the game's own GameServerState, running as the server (not
// the front end) on the catalogue and content version the host ships, made the game's instance so
// the shared code finds it. It makes new players and applies command queues with the game's code
// only.
using System.IO;
using Game;
using Game.Shared;
using Game.Shared.Command;
using DLC;
using javax.json;
using UnityEngine;

namespace GameServerStandIn
{
    public class Rules : GameServerState
    {
        readonly int contentVersion;

        /// <summary>
        /// Reads the content version from the lookup data of the master bundle in dataFolder/DLC,
        /// and the catalogue in dataFolder as the client's start does (AllData from the static-data
        /// file, then gatherStaticData, which keeps what that content version holds); the offers
        /// are the catalogue's.
        /// </summary>
        public Rules(string dataFolder)
        {
            inst = this;
            isForFrontEnd = false;
            AssetBundle master = new WWW("file://" + Path.Combine(dataFolder, "DLC", "master.unity3d")).assetBundle;
            contentVersion = ((GlobalLookupData)master.LoadAsset(master.GetAllAssetNames()[0], typeof(GlobalLookupData))).version;
            JsonObject catalogue = JsonReader.createReader(File.ReadAllText(Path.Combine(dataFolder, AllData.DATA_FILE_NAME))).readObject();
            AllData allData = ScriptableObject.CreateInstance<AllData>();
            allData.fromJson(getDataFormatVersion(), catalogue);
            AllData.Instance = allData;
            gatherStaticData(contentVersion);
            couponList = new CouponList();
            couponList.setCoupons(1, new GameStaticState(getDataFormatVersion(), catalogue).offerList());
        }

        public CouponList Coupons
        {
            get { return couponList; }
        }

        public override int getStaticDataVersion()
        {
            return contentVersion;
        }

        /// <summary>
        /// A new player as the client's offline start makes one (setupServerStateForNewPlayer, then
        /// the achievements check), given the account's user id, friend code and creation time.
        /// </summary>
        public JsonObject NewPlayer(string userId, string friendCode, long created)
        {
            PlayerState player = new PlayerState();
            setupServerStateForNewPlayer(player);
            validateAchievements(player);
            return WithIdentity(player.toJson(), userId, friendCode, created);
        }

        /// <summary>
        /// The state with the account's identity in its player info (a preset holds another's).
        /// </summary>
        public JsonObject WithIdentity(JsonObject state, string userId, string friendCode, long created)
        {
            PlayerState player = new PlayerState(getClientVersion(), state);
            player.setUserId(userId);
            JsonObject json = player.toJson();
            JsonObject info = json.getJsonObject(PlayerStateBase.PLAYER_INFO_KEY);
            info.obj["friend_code"] = friendCode;
            info.obj["date_created"] = created;
            return json;
        }

        /// <summary>
        /// Runs the queue's commands on the state with the game's processCommandQueue, as the client
        /// folds an accepted queue and its answers into its saved snapshot: each command made again
        /// from its JSON, so an answer runs as the client's own class for it.
        /// </summary>
        public JsonObject Apply(JsonObject state, ServerCommandQueue queue)
        {
            PlayerState player = new PlayerState(getClientVersion(), state);
            setPlayer(player);
            updateFrameTime(internalNowCalanderTime());
            processCommandQueue(new SharedCommandQueue(queue.toJson()));
            setPlayer(null);
            return player.toJson();
        }

        /// <summary>
        /// The queue as the server runs it: a command the client sends in its own class (a
        /// ClientGame... command, such as the purchase that reads the device's store) runs as its
        /// shared class; answers keep the client's classes.
        /// </summary>
        class SharedCommandQueue : ServerCommandQueue
        {
            public SharedCommandQueue(JsonObject json) : base(json)
            {
            }

            protected override ServerCommand createCommand(JsonObject json)
            {
                ServerCommand command = base.createCommand(json);
                if (command != null && command.GetType().Name.StartsWith("ClientGame"))
                {
                    command = (ServerCommand)System.Activator.CreateInstance(command.GetType().BaseType);
                    command.fromJson(json);
                }
                return command;
            }
        }
    }
}
