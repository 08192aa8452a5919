/*
 * Holds a rival's rule text: favour, reward-condition, reward and raid-reward lines, plus one
 * strength string.
 */
using System.Collections.Generic;

namespace RulesLibrary.Contracts
{
    public class RivalRuleText
    {
        public  List<string> FavourConditions { get; set; }
        public  List<string> RewardConditions{ get; set; }
        public  List<string> Rewards  { get; set; }
        public  string Strength{ get; set; }
        public  List<string> RaidRewards  {get; set;}
    }
}
