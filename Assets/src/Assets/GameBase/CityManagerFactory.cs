/*
 * Converts a city to and from its save struct. Build flattens the rivals into parallel arrays
 * indexed by rival position: name, favour, prestige modifier, bank and campaign contributions.
 * Contributions are encoded as "guid_value" strings. AdjustFromSave walks those arrays by the same
 * index. It restores completed works from the game state's public works, re-adds each rival with
 * its bank, modifier and favour, and then applies the parsed campaign values.
 */
using System;
using System.Linq;
using Assets.Extensions;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes;

namespace Assets.GameBase
{
    public class CityManagerFactory : ISaveable<ICity, CityManagerStruct>
    {
        IGameLogicLogger _logger;
        IRules _rules;

        public CityManagerFactory(IGameLogicLogger logger, IRules rules)
        {
            _rules = rules;
            _logger = logger;

        }

        public ICity AdjustFromSave(ICity s, CityManagerStruct t, IGameState state)
        {
            // Clearing first keeps a reload into an existing city from duplicating works. Each
            // saved type is looked up in state.PublicWorks, so that dictionary must already hold
            // every one of them.
            s.CompletedWorks.Clear();
            foreach(var publicWork in t.CompletedWorks)
            {
                s.CompletedWorks.Add(publicWork.PublicWorkType, state.PublicWorks[publicWork.PublicWorkType]);
            }
            s.ResetPrestige(t.Prestige);
            // Index i reads Rivals, Banks, PrestigeModifiers, RivalFavour and
            // RivalCampaignContributions together, so all of them must have at least as many
            // entries as Rivals.
            for(int i = 0; i < t.Rivals.Length; i++)
            {
                var rival = Rival.GetRival(t.Rivals[i]);
                s.AddRival(rival, _rules, Bank.FromBankStruct(t.Banks[i], _logger,_rules,state), t.PrestigeModifiers[i], t.RivalFavour[i]);
                // Entry 0 is applied as the rival's neutral value, and only its number is used.
                // Entries from 1 onward are applied per player, so an empty contributions array
                // throws here.
                var neutralCampaignValueLine = ParseCampaignLine(t.RivalCampaignContributions[i][0]);
                s.AdjustNeutralCampaignValue(rival, neutralCampaignValueLine.Value);
                for(int z = 1; z < t.RivalCampaignContributions[i].Length; z++)
                {
                    var playerCampaignValueLine = ParseCampaignLine(t.RivalCampaignContributions[i][z]);
                    s.AdjustPlayerCampaignValue(rival, playerCampaignValueLine.PlayerGuid, playerCampaignValueLine.Value);
                }
            }
         

            return s;
        }

        /// <summary>
        /// Splits on '_', so "guid_12" yields the guid and 12. Default guid text uses hyphens, and
        /// "guid_-3" parses as -3. Malformed text throws from Guid.Parse or int.Parse.
        /// </summary>
        private (Guid PlayerGuid, int Value) ParseCampaignLine(string line)
        {
            var guidAndInt = line.Split('_');
            var guid = Guid.Parse(guidAndInt[0]);
            var number = int.Parse(guidAndInt[1]);
            return (guid, number);
        }

        public CityManagerStruct Build(ICity s)
        {
            CityManagerStruct city = new CityManagerStruct();
            // Only the work values are saved. AdjustFromSave recovers the keys from each struct's
            // PublicWorkType.
            city.CompletedWorks = s.CompletedWorks.Select(x => new PublicWorkFactory().Build(x.Value)).ToList();
            city.Prestige = s.Prestige;
            city.Rivals = new string[s.Rivals.Count];
            city.RivalFavour = new int[s.Rivals.Count];
            city.PrestigeModifiers = new int[s.Rivals.Count];
            city.Banks = new BankStruct[s.Rivals.Count];
            // Each rival's row is sized to its own contributions count inside the loop, so rows
            // can differ in length.
            city.RivalCampaignContributions = new string[city.Rivals.Length][];
            for(int i = 0; i < s.Rivals.Count; i++)
            {
                city.Rivals[i] = s.Rivals[i].Name;
                city.RivalFavour[i] = s.RivalFavour[s.Rivals[i]];
                city.PrestigeModifiers[i] = s.RivalPrestigeModifiers[s.Rivals[i]];
                city.Banks[i] = s.RivalTraders[s.Rivals[i]].ToBankStruct();
                var campaignValues = s.GetAllPlayerCampaignValues(s.Rivals[i]);
                city.RivalCampaignContributions[i] = new string[campaignValues.Count];
                for(int z = 0; z < campaignValues.Count; z++)
                {
                city.RivalCampaignContributions[i][z] = $"{campaignValues[z].PlayerGuid}_{campaignValues[z].Value}";

                }
            }
            return city;
        }
    }
}
