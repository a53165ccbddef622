using System.Collections.Concurrent;
using MelveRel.Engine.SchedulingEngine.DC;

namespace MelveRel.Engine.SchedulingEngine.LibAPI.Script.Service
{
    /// <summary>
    /// Gives parameters the names they carry inside generated script code. Model names may hold
    /// characters a script language does not accept, so each parameter gets a generated
    /// identifier: a letter or underscore followed by letters and digits, unique among the names
    /// handed out. A parameter (same id and scope) keeps its name for the whole session.
    /// </summary>
    public class DataConfuseManager
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string LettersAndDigits = Letters + "0123456789";
        private const int Length = 10;

        private readonly ConcurrentDictionary<string, string> _names = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, byte> _used = new ConcurrentDictionary<string, byte>();
        private readonly Random _random = new Random();

        public static DataConfuseManager Instance { get; } = new DataConfuseManager();

        private DataConfuseManager()
        {
        }

        public string GenerateRandomString(ContextParameter parameter)
        {
            var key = parameter == null ? Guid.NewGuid().ToString() : parameter.ActionScope + "@" + parameter.Id;
            return _names.GetOrAdd(key, _ => NewName());
        }

        private string NewName()
        {
            while (true)
            {
                var chars = new char[Length];
                lock (_random)
                {
                    chars[0] = Letters[_random.Next(Letters.Length)];
                    for (int i = 1; i < Length; i++)
                        chars[i] = LettersAndDigits[_random.Next(LettersAndDigits.Length)];
                }
                var name = "_" + new string(chars);
                if (_used.TryAdd(name, 0))
                    return name;
            }
        }
    }
}
