/*
 * Plain data that SmgParser fills from a rules file: the info strings and the states its callbacks
 * set for configs, scripts and script functions.
 */
namespace Stalkers_mod_glue
{
    struct SmgInfo
    {
        public string name;
        public string version;
        public string description;
        public string author;
        public string author_email;
        public string url;
    }

    enum LtxBlockType
    {
        include,
        section,
        value
    }

    enum FileState
    {
        none,
        join,
        replace
    }

    enum ScriptFunctionState
    {
        none,
        before,
        after,
        replace,
        keep
    }
}
