/*
 * Maps numeric command codes to concrete ServerCommand types, found once by reflection, and builds
 * commands from JSON through that map. The static constructor fills the map, while createCommand
 * and internalCreateCommand read the command code and instantiate the matching type. The queue
 * itself also counts immediate commands.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;

using javax.json;



namespace Game
{
    public class ServerCommandQueue : ServerCommandQueueBase
    {
        private static Dictionary<int, Type> commandTypes = new Dictionary<int,Type>();
        /// <summary>
        /// Each concrete subclass is created with its parameterless constructor just to ask for its
        /// commandType. When two types report the same code, a subclass replaces its base whichever
        /// is found first, and of two unrelated types the one found first stays. Any exception
        /// while scanning an assembly skips the rest of that assembly.
        /// </summary>
        static ServerCommandQueue()
        {
            Type serverCommandType = typeof(ServerCommand);

            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (Type t in assembly.GetTypes())
                    {
                        if (t.IsSubclassOf(serverCommandType) && !t.IsAbstract)
                        {
                            var serverCommand = (ServerCommand)Activator.CreateInstance(t);
                            if (commandTypes.ContainsKey(serverCommand.commandType()))
                            {
                                if (t.IsSubclassOf(commandTypes[serverCommand.commandType()]))
                                {
                                    commandTypes[serverCommand.commandType()] = t;
                                }
                                else if (!commandTypes[serverCommand.commandType()].IsSubclassOf(t))
                                {
                                }
                            }
                            else
                            {
                                commandTypes[serverCommand.commandType()] = t;
                            }

                        }
                    }
                }
                catch
                {

                }
            }
        }

        private int immediateCommands = 0;

        public ServerCommandQueue()
        {

        }
        public ServerCommandQueue(JsonObject json)
            : base(json)
        {
            
        }

        public int containedImmediateCommands()
        {
            return immediateCommands;
        }

        /// <summary>
        /// The counter starts at 0 and grows by one per call.
        /// </summary>
        public void addImmediateCommand()
        {
            immediateCommands++;
        }

        public static ServerCommand internalCreateCommand(JsonObject json)
        {
            // Unknown codes return null. A new command fills itself from the same JSON object that
            // carried the code.
            int type = json.getInt("command");
            if (commandTypes.ContainsKey(type))
            {
                var cmd = (ServerCommand)Activator.CreateInstance(commandTypes[type]);

                cmd.fromJson(json);
                return cmd;
            }
            return null;
        }

        protected override ServerCommand createCommand(JsonObject json)
        {
            return internalCreateCommand(json);
        }

        public void commandErrorCechk(GameStaticState staticData, int dataFormat)
        {
        }

        public void fullErrorCheck(PlayerState currentState, PlayerState previousState)
        {
        }
    }
}
