/*
 * String keys for currency and resources, plus display names for two of them; a key with no entry
 * in ResourceNames has no display name here.
 */
using System.Collections.Generic;

namespace Game
{
    public class SessionDataKeys
    {
        public const string Energy = "energy";
        public const string EnergyHoney = "resource_honey";
        public const string Salt = "salt";
        public const string Limestone = "limestone";
        public const string Water = "water";
        public const string Soda = "resource_soda";

        public static Dictionary<string, string> ResourceNames = new Dictionary<string, string>()
        {
            {Soda, "Сода" },
            {EnergyHoney, "Энергомёд" }
        };
    }
}
