/*
 * A server response carrying a command attributes object and an optional list of command codes.
 * Both parts are optional in JSON. buildJson writes each one only when it is non-null, and
 * fromJson sets each to null when its key is absent, so a null list survives a round trip.
 * Processing only logs, and as a ServerCommandResponse it never validates as a normal command.
 */
using System;
using javax.json;
using System.Collections.Generic;

namespace Game.Shared.Command
{
    public class ResponseSettingsCommandAttributes : ServerCommandResponse
    {
        public const int commandCode = 9001;

        protected CommandAttributes attributes;
        protected List<int> commandList;

        public ResponseSettingsCommandAttributes(CommandAttributes attributes, List<int> commandList, ServerTime when)
            : base(when)
        {
            this.attributes = attributes;
            this.commandList = commandList;
        }

        public ResponseSettingsCommandAttributes()
        {
        }

        public override int commandType()
        {
            return commandCode;
        }

        public override string commandName()
        {
            return "response_command_attributes";
        }

        public override JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = base.buildJson();
            if (attributes != null)
                builder.add(DATA_KEY, attributes.toJson());

            if (commandList != null)
            {
                JsonArrayBuilder commandListJson = GameServerStateBase.getJsonFactory().createArrayBuilder();
                for (int i = 0; i < commandList.Count; i++)
                    commandListJson.add(commandList[i]);
                builder.add(COMMAND_LIST_KEY, commandListJson);
            }
            return builder;
        }

        public override void fromJson(JsonObject json)
        {
            base.fromJson(json);
            // The attributes are parsed against the client version held by the global state.
            if (json.containsKey(DATA_KEY))
                attributes = new CommandAttributes(GameServerState.Instance.getClientVersion(), json.getJsonObject(DATA_KEY));
            else
                attributes = null;

            if (json.containsKey(COMMAND_LIST_KEY))
            {
                // A present but empty array gives an empty list, which is distinct from null.
                commandList = new List<int>();
                JsonArray list = json.getJsonArray(COMMAND_LIST_KEY);
                for (int i = 0; i < list.size(); i++)
                {
                    commandList.Add(list.getInt(i));
                }
            }
            else
                commandList = null;
        }

        /// <summary>
        /// Only logs: a null list is reported as default attributes, and otherwise the number of
        /// listed command types is reported.
        /// </summary>
        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
        {
            if (commandList == null)
                GameServerState.debugPrintCommand("setting default command attributes from server at time: {0}", this.when.getLong());
            else
                GameServerState.debugPrintCommand("setting attributes for {0} command types from server at time: {1}", commandList.Count, this.when.getLong());

        }

    }
}
