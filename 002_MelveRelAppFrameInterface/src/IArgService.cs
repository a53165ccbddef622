/*
 * Handles command-line arguments. Parsing takes the raw args, and the indexer and ContainsKey look
 * values up by command name. The Processing overloads run the processing for all commands, a set
 * of them or one, through the two delegate properties.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface IArgService
    {
        Action<string> ActionUnKownProcessing { get; set; }
        Action<string, string> ActionPairProcessing { get; set; }
        void Parsing(string[] args);
        void Processing();
        void Processing(string[] cmdNames);
        void Processing(string cmdName);
        string[] this[string cmdName] { get; }
        bool ContainsKey(string cmdName);
        string[] UnKownArgs { get; }
        void Clear();
        void ClearAction();
    }
}
