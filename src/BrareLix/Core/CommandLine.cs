/*
 * Runs text commands typed into a debug console. RegisterCmd stores a help text, a god-mode flag
 * and a callback under a name. ResolveCmd takes the first word of a line as that name, asks the
 * GodModeChecker delegate when the command needs god mode, and calls the callback with the rest of
 * the line wrapped in CmdArgs. The command table is static and shared, and the static constructor
 * registers "man" and "list" before any other registration runs.
 */
using System;
using System.Collections.Generic;
using BrareLix.Core;
using System.Linq;

namespace BrareLix.Core
{

    public static class CommandLineManager
    {
        public delegate void CallbackCmd(CmdArgs pArgs);


        public struct Cmd
        {
            public string man;
            public bool requireGodMode;
            public CallbackCmd cmd;
        }

        /// <summary>
        /// Command table keyed by exact, case-sensitive command name.
        /// </summary>
        private static Dictionary<string, Cmd> commands = new Dictionary<string, Cmd>();

        public delegate bool GodModeCheckerDelegate();
        /// <summary>
        /// While this is null, every god-mode command is refused.
        /// </summary>
        public static GodModeCheckerDelegate GodModeChecker;

        static CommandLineManager()
        {
            RegisterCmd("man", "manual of the specified command\r\n    man <cmd_name>", false, OnManual);
            RegisterCmd("list", "list all command or just the cmds having a name containing the specified strings\r\n    list [<str1> [<str2>] ...]", false, onList);
        }

        private static void onList(CmdArgs pArgs)
        {
            if (pArgs.GetArgsCount() == 0)
                CustomDebug.Log(string.Join(" - ", commands.Keys.ToArray()));
            else
            {
                string str = "";
                for (int i = 0; i < pArgs.GetArgsCount(); ++i)
                {
                    // Each argument is a separate filter whose matches go on their own line; an
                    // empty filter matches every name, since Contains("") is true.
                    string lFilter = pArgs.GetArgAt(i);
                    str += string.Join(" - ", commands.Keys.Where(k => k.Contains(lFilter)).ToArray()) + "\n";
                }
                CustomDebug.Log(str);
            }
        }

        public static List<string> GetAllCommands()
        {
            return commands.Keys.ToList();
        }

        private static void OnManual(CmdArgs pArgs)
        {
            if (pArgs.GetArgsCount() != 1 || pArgs.GetArgAt(0) == "")
            {
                CustomDebug.LogError("'man' require exactly one parameter: man <cmd_name>");
                return;
            }

            Cmd lCmd;
            string lCmdName = pArgs.GetArgAt(0);
            if (commands.TryGetValue(lCmdName, out lCmd))
                CustomDebug.Log(lCmd.man);
            else
                CustomDebug.LogErrorFormat("'{0}' cmd not found", lCmdName);
        }

        public static void ResolveCmd(string cmdString)
        {
            cmdString = cmdString.Trim();
            if (string.IsNullOrEmpty(cmdString)) return;
            int i = 0;
            while (i < cmdString.Length && cmdString[i] != ' ') i++;
            string lCmdName = cmdString.Substring(0, i);
            if (commands.ContainsKey(lCmdName))
            {
                string lParams = cmdString.Substring(i);
                CustomDebug.LogFormat("Starting cmd '{0}' with params: {1}",cmdString,lParams);
                Cmd leCmd = commands[lCmdName];
                var isGod = GodModeChecker != null && GodModeChecker();
                // Commands without the god-mode flag always run; flagged ones run only when
                // GodModeChecker is set and returns true.
                if (!leCmd.requireGodMode  || isGod)
                    leCmd.cmd(new CmdArgs(lParams));
                else
                    CustomDebug.LogErrorFormat("The command {0} require the god mode to be activated, run 'iamgod' before using this command", lCmdName);
            }
            else
            {
                CustomDebug.LogErrorFormat("Cmd: the specified cmd '{0}' does not exist", lCmdName);
            }
        }

        public static void RegisterCmd(string pCmdName, string pHelpString, bool pRequireGodMode, CallbackCmd pCmdCallback)
        {
            if (pCmdCallback != null)
            {
                // Registering an existing name replaces its help text, flag and callback with a
                // warning rather than failing; a null callback throws instead.
                if (!commands.ContainsKey(pCmdName))
                {
                    commands.Add(pCmdName, new Cmd { man = pHelpString, cmd = pCmdCallback, requireGodMode = pRequireGodMode });
                }
                else
                {
                    CustomDebug.LogWarningFormat("the cmd '{0}' already exists, the callback will be updated", pCmdName);
                    commands[pCmdName] = new Cmd { man = pHelpString, cmd = pCmdCallback, requireGodMode = pRequireGodMode };
                }
            }
            else throw new Exception("[RegisterCmd] trying to execut null command.");
        }
    }

    public class CmdArgs
    {
        string[] cmd;

        public CmdArgs(string pArgSubstring)
        {
            pArgSubstring = pArgSubstring.Trim();

            // Replacing double spaces until none remain collapses any run of spaces to one, so "a
            // b" splits into ["a", "b"] with no empty entries. An empty or all-space string still
            // splits into one empty entry, so GetArgsCount returns 1 for it.
            while (pArgSubstring.Contains("  "))
                pArgSubstring = pArgSubstring.Replace("  ", " ");

            cmd = pArgSubstring.Split(' ');
        }

        public string GetArgAt(int pIndex)
        {
            // An index outside the argument count throws IndexOutOfRangeException.
            return cmd[pIndex];
        }

        public int GetArgsCount()
        {
            if (cmd == null)
                return 0;
            else
                return cmd.Length;
        }
    }
}
