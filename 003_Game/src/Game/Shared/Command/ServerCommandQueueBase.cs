/*
 * Holds a batch of serialized commands together with a session id, session index and sequence
 * number. JSON is the primary store, and the JSON constructor only copies the command objects.
 * Command instances are built lazily through the subclass's createCommand whenever the two lists
 * differ in length. Add forces that build and then appends to both lists, so they stay aligned by
 * index. UpdateJson rewrites the JSON from the objects after those objects have been changed.
 */
using System;
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    public abstract class ServerCommandQueueBase
    {
        protected const string SESSION_ID_KEY = "session";
        protected const string SESSION_INDEX_KEY = "sessIndex";
        protected const string SEQUENCE_KEY = "seq";
        protected const string COMMANDS_KEY = "commands";

        public string sessionId;
        public int sessionIndex;
        public int sequenceIndex;
        /// <summary>
        /// Neither buildJson nor the JSON constructor reads or writes this field.
        /// </summary>
        public long playerEndXp;

        protected List<JsonObject> commandsAsJson = new List<JsonObject>();
        protected List<ServerCommand> commandsAsObjects = new List<ServerCommand>();

        public ServerCommandQueueBase()
        {
            commandsAsJson = new List<JsonObject>();
            commandsAsObjects = new List<ServerCommand>();
        }

        public ServerCommandQueueBase(JsonObject json)
        {
            if (json.containsKey(SESSION_ID_KEY))
                sessionId = json.getString(SESSION_ID_KEY);
            if (json.containsKey(SESSION_INDEX_KEY))
                sessionIndex = json.getInt(SESSION_INDEX_KEY);
            if (json.containsKey(SEQUENCE_KEY))
                sequenceIndex = json.getInt(SEQUENCE_KEY);

            // The session fields are optional, but the commands array is read unconditionally.
            JsonArray commandArray = json.getJsonArray(COMMANDS_KEY);
            for (int i = 0; i < commandArray.size(); i++)
                commandsAsJson.Add(commandArray.getJsonObject(i));
        }

        public JsonObject toJson()
        {
            return buildJson().build();
        }

        protected abstract ServerCommand createCommand(JsonObject commandAsJson);

        public virtual JsonObjectBuilder buildJson()
        {
            JsonObjectBuilder builder = GameServerState.getJsonFactory().createObjectBuilder();

            JsonArrayBuilder commandJson = GameServerState.getJsonFactory().createArrayBuilder();
            foreach (JsonObject json in commandsAsJson)
                commandJson.add(json);
            if (sessionId != null)
                builder.add(SESSION_ID_KEY, sessionId);
            // Zero and null values are left out, so they read back as the defaults.
            if (sessionIndex != 0)
                builder.add(SESSION_INDEX_KEY, sessionIndex);
            if (sequenceIndex != 0)
                builder.add(SEQUENCE_KEY, sequenceIndex);
            builder.add(COMMANDS_KEY, commandJson.build());
            return builder;
        }

        public bool isEmpty()
        {
            // Counts JSON entries, which exist even before any command objects have been built.
            return commandsAsJson.Count == 0;
        }

        public int commandCount()
        {
            return commandsAsJson.Count;
        }

        public List<ServerCommand> commands()
        {
            ensureCommandsHaveBeenCreated();
            return commandsAsObjects;
        }

        public void Add(ServerCommand command)
        {
            ensureCommandsHaveBeenCreated();
            commandsAsJson.Add(command.toJson());
            commandsAsObjects.Add(command);
        }

        public void UpdateJson()
        {
            commandsAsJson.Clear();
            foreach (ServerCommand command in commandsAsObjects)
                commandsAsJson.Add(command.toJson());
        }

        private void ensureCommandsHaveBeenCreated()
        {
            // A rebuild happens only on a count mismatch. A null result is still added, so indexes
            // keep matching the JSON and the rebuild is not retried, which means callers of
            // commands can see null entries.
            if (commandsAsJson.Count != commandsAsObjects.Count)
            {
                commandsAsObjects.Clear();
                foreach (JsonObject json in commandsAsJson)
                {
                    ServerCommand command = createCommand(json);
                    commandsAsObjects.Add(command);
                    if (command == null)
                    {
                        GameServerState.debugPrintErrorCommand("INVALID_COMMAND: no constructor for command: {0}", json.toString());
                    }
                }
            }
        }
    }
}
