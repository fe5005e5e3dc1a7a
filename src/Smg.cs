/*
 * Holds merge settings: per-kind defaults in SmgDefault and per-script function settings in
 * LuaScripts, keyed by name. GetLuaScript resolves a script's setting against those defaults.
 */
using System.Collections.Generic;

namespace Stalkers_mod_glue
{
    class Smg
    {
        public const string EXT_SCRIPT = ".script";
        public const string EXT_CONFIG = ".ltx";

        public SmgInfo Info;
        public SmgDefault Default = new SmgDefault();
        public Dictionary<string, SmgLuaScript> LuaScripts = new Dictionary<string, SmgLuaScript>();

        /// <summary>
        /// A script with no stored entry, or one whose Default is none, gets the global
        /// script_functions default.
        /// </summary>
        public SmgLuaScript GetLuaScript(string name)
        {
            SmgLuaScript script;
            if (LuaScripts.ContainsKey(name))
            {
                script = LuaScripts[name];
                // A stored script keeps the filled-in default afterwards, because the dictionary
                // entry itself is changed.
                if (script.Default == ScriptFunctionState.none)
                    script.Default = Default.script_functions;
            }
            else
            {
                // A new script is returned without being added to LuaScripts, so each call for an
                // unknown name builds a fresh one.
                script = new SmgLuaScript();
                script.Default = Default.script_functions;
            }

            return script;
        }
    }

    class SmgDefault
    {
        /// <summary>
        /// Configs and scripts default to join, and script functions default to replace.
        /// </summary>
        public FileState configs = FileState.join;
        public FileState scripts = FileState.join;
        public ScriptFunctionState script_functions = ScriptFunctionState.replace;
    }

    class SmgLuaScript
    {
        public List<SmgScriptFunction> Main = new List<SmgScriptFunction>();
        public ScriptFunctionState Default;
        public Dictionary<string, List<SmgScriptFunction>> Functions = new Dictionary<string, List<SmgScriptFunction>>();
    }

    class SmgScriptFunction
    {
        public ScriptFunctionState state;
        public List<string> line;
        public List<string> body;
    }
}
