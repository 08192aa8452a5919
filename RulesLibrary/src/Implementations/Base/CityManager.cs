/*
 * Keeps city-level state: the city's own prestige, the completed public works and per-rival data,
 * namely trader bank, prestige modifier, favour and campaign contributions. A rival's effective
 * prestige is the rules' base RivalInfo.Prestige plus its stored modifier, so most prestige
 * queries take an IRules. Campaign values sit in one dictionary per rival keyed by player Guid,
 * and the entry keyed by Guid.Empty is the one the Neutral methods read and adjust. AddRival must
 * run before any per-rival method, because those methods index the dictionaries directly and throw
 * KeyNotFoundException for an unknown rival. Copy builds a separate CityManager whose dictionaries
 * can change without touching this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class CityManager : ICity
    {
        public Dictionary<PublicWorkType, PublicWork> CompletedWorks { get; set; }
        public List<Rival> Rivals { get; set; }
        public Dictionary<Rival, Bank> RivalTraders { get; set; }
        public Dictionary<Rival, int> RivalPrestigeModifiers { get; set; }
        public Dictionary<Rival, int> RivalFavour { get; set; }
        private Dictionary<Rival, Dictionary<Guid, int>> RivalCampaignValues { get; set; }

        /// <summary>
        /// Int32.MinValue is returned for a rival with no favour entry, instead of throwing.
        /// </summary>
        public int GetFavour(Rival rival)
        {
            if (RivalFavour.ContainsKey(rival))
                return RivalFavour[rival];
            return Int32.MinValue;
        }

        #pragma warning disable

        /// <summary>
        /// Raised by SetPrestige on every call, including a zero increment.
        /// </summary>
        public event EventHandler<PrestigeArgs> PrestigeUpdated;
        /// <summary>
        /// Raised only from AddRival, when a newly added rival outranks the previous maximum;
        /// IncrementPrestige does not raise it.
        /// </summary>
        public event EventHandler<PrestigeArgs> RivalPrestigeUpdated;

        #pragma warning restore

        /// <summary>
        /// The city's own prestige: SetPrestige changes it and then notifies and logs, while
        /// ResetPrestige changes it with neither.
        /// </summary>
        private int _prestige;
        public int Prestige => _prestige;

        public CityManager()
        {
            CompletedWorks = new Dictionary<PublicWorkType, PublicWork>();
            Rivals = new List<Rival>();
            RivalTraders = new Dictionary<Rival, Bank>();
            RivalPrestigeModifiers = new Dictionary<Rival, int>();
            RivalFavour = new Dictionary<Rival, int>();
            
            RivalCampaignValues = new Dictionary<Rival, Dictionary<Guid, int>>();
        }
        /// <summary>
        /// Same as the default constructor but seeds the city's prestige; Copy uses it.
        /// </summary>
        public CityManager(int prestige)
        {
            _prestige = prestige;
            CompletedWorks = new Dictionary<PublicWorkType, PublicWork>();
            Rivals = new List<Rival>();
            RivalTraders = new Dictionary<Rival, Bank>();
            RivalPrestigeModifiers = new Dictionary<Rival, int>();
            RivalFavour = new Dictionary<Rival, int>();

            RivalCampaignValues = new Dictionary<Rival, Dictionary<Guid, int>>();
        }

        /// <summary>
        /// Existing dictionary entries are kept, so adding a rival again leaves its bank, modifier,
        /// favour and campaign values as they were, while Rivals gains another entry.
        /// </summary>
        public void AddRival(Rival rival, IRules rules, Bank bank, int prestige = 0, int favour = 0)
        {
            var info = rules.GetRivalInfo(rival);
            // Taken before the Add, and only when rivals exist, because Max over an empty list
            // throws.
            int? previousMax = Rivals.Count > 0 ? MaxPrestige(rules) : (int?)null;
            Rivals.Add(rival);
            if (!RivalTraders.ContainsKey(rival)) RivalTraders.Add(rival, bank);
            if (!RivalPrestigeModifiers.ContainsKey(rival)) RivalPrestigeModifiers.Add(rival, prestige);
            if (!RivalFavour.ContainsKey(rival)) RivalFavour.Add(rival, favour);
            if (!RivalCampaignValues.ContainsKey(rival))
            {
                RivalCampaignValues.Add(rival, new Dictionary<Guid, int>());
                // Seeds the neutral entry at 0, so the Neutral getters and adjusters can index it
                // directly.
                RivalCampaignValues[rival].Add(Guid.Empty, 0);
            }
            // The maximum is taken over the rivals present before this call, so the event fires
            // when the new rival's prestige exceeds it; with no earlier rivals this is the new
            // rival's own value.
            var maxCurrentPrestige = previousMax ?? MaxPrestige(rules);
            // Example: earlier rivals at 5 and 7, and a new rival with base 6 and modifier 3, give
            // 9 > 7, so the event fires with Old 7 and New 9.
            var newRivalPrestige = GetPrestige(rival, info);
            // With no earlier rivals, the maximum equals the new rival's value, so adding the
            // first rival never raises the event.
            if (newRivalPrestige > maxCurrentPrestige)
                RivalPrestigeUpdated?.Invoke(this, new PrestigeArgs { NewPrestige = newRivalPrestige, OldPrestige = maxCurrentPrestige });
        }

        /// <summary>
        /// Changes only the stored modifier and returns the resulting effective prestige; an
        /// unknown rival throws.
        /// </summary>
        public int IncrementPrestige(Rival rival, IRules rules,
            int increment)
        {
            RivalPrestigeModifiers[rival] += increment;
            return GetPrestige(rival, rules);
        }

        /// <summary>
        /// Throws InvalidOperationException when no rival has been added.
        /// </summary>
        public int MaxPrestige(IRules rules)
        {
            return Rivals.Max(x => GetPrestige(x, rules));
        }
        public int GetPrestige(Rival rival, IRules rules)
        {
            var info = rules.GetRivalInfo(rival);
            return GetPrestige(rival, info);
        }

        /// <summary>
        /// Without the rules at hand, this is the rival's stored prestige change.
        /// </summary>
        public int RivalCurrentPrestige(Rival rival) => RivalPrestigeModifiers[rival];

        /// <summary>
        /// Example: base 4 with modifier -1 gives 3.
        /// </summary>
        private int GetPrestige(Rival rival, RivalInfo info)
        {
            return info.Prestige + RivalPrestigeModifiers[rival];
        }

        /// <summary>
        /// Adds increment to the city's prestige rather than assigning it. The history line names
        /// the player, or "Neutral" when player is null, and is written only for a nonzero change.
        /// </summary>
        public void SetPrestige(int increment, PlayerState player, IGameState state)
        {
            var oldPrestige = _prestige;
            _prestige += increment;
            PrestigeUpdated?.Invoke(this, new PrestigeArgs { NewPrestige = _prestige, OldPrestige = oldPrestige });
            
            if (increment != 0)
                state.History.Add(new HistoryItem(
                    $"Prestige: {(player == null ? "Neutral" : player.Name)} causes {increment} change, new value {_prestige}"));
        }

        /// <summary>
        /// Assigns the value directly, without raising PrestigeUpdated or writing history.
        /// </summary>
        public void ResetPrestige(int amount)
        {
            _prestige = amount;
        }

        /// <summary>
        /// Works are keyed by type, so a later work of an already completed type is ignored and the
        /// first one stays.
        /// </summary>
        public void CompleteWork(PublicWork type)
        {
            if (!CompletedWorks.ContainsKey(type.WorkType))
                CompletedWorks.Add(type.WorkType, type);
        }

        public bool IsFinished(PublicWorkType publicWork)
        {
            return CompletedWorks.ContainsKey(publicWork);
        }

        /// <summary>
        /// Removes by type, so whatever work is stored for that type goes, not only this instance.
        /// </summary>
        public void UndoWork(PublicWork publicWork)
        {
            if (CompletedWorks.ContainsKey(publicWork.WorkType))
                CompletedWorks.Remove(publicWork.WorkType);
        }

        public int GetNeutralCampaignValue(Rival rival)
        {
            return RivalCampaignValues[rival][Guid.Empty];
        }

        public void AdjustNeutralCampaignValue(Rival rival, int amount)
        {
            RivalCampaignValues[rival][Guid.Empty] += amount;
        }

        /// <summary>
        /// An unknown player reads as 0, but an unknown rival throws.
        /// </summary>
        public int GetPlayerCampaignValue(Rival rival, Guid player)
        {
            return RivalCampaignValues[rival].ContainsKey(player) ? RivalCampaignValues[rival][player] : 0;
        }

        /// <summary>
        /// On a first contribution the player's entry is created at 0, then amount is added; amount
        /// may be negative.
        /// </summary>
        public void AdjustPlayerCampaignValue(Rival rival, Guid playerId, int amount)
        {
            if (!RivalCampaignValues[rival].ContainsKey(playerId))
                RivalCampaignValues[rival].Add(playerId, 0);
            RivalCampaignValues[rival][playerId] += amount;
        }

        /// <summary>
        /// With fairnessAdjust true the neutral entry is included alongside the players; with false
        /// only player entries are returned. Order follows dictionary enumeration.
        /// </summary>
        public List<(Guid PlayerGuid, int Value)> GetAllPlayerCampaignValues(Rival forTheRival, bool fairnessAdjust = true)
        {
            List<(Guid, int)> list = new List<(Guid, int)>();
            foreach (var value in RivalCampaignValues[forTheRival])
            {
                if(fairnessAdjust || value.Key != Guid.Empty)
                    list.Add((value.Key, value.Value));
            }
            return list;
        }

        /// <summary>
        /// Every entry, neutral included, is set to 0 and the keys are kept. Keys are copied into
        /// lists first, so no dictionary is written while it is being enumerated.
        /// </summary>
        public void ClearCampaignContributions()
        {
            var rivals = new List<Rival>(RivalCampaignValues.Keys);
            foreach (var rival in rivals)
            {
                var guids = new List<Guid>(RivalCampaignValues[rival].Keys);
                foreach (var guid in guids)
                {
                    RivalCampaignValues[rival][guid] = 0;
                }
            }
        }

        /// <summary>
        /// Public works go through PublicWork.Copy, while rivals, banks, modifiers and favour are
        /// added as they are. Each campaign dictionary is rebuilt, so later adjustments on the copy
        /// do not reach this instance.
        /// </summary>
        public ICity Copy()
        {
            var c = new CityManager(_prestige);
            foreach (var work in CompletedWorks)
            {
                c.CompletedWorks.Add(work.Key, work.Value.Copy());
            }

            foreach (var rival in Rivals)
            {
                c.Rivals.Add(rival);
            }

            foreach (var rival in RivalTraders)
            {
                c.RivalTraders.Add(rival.Key, rival.Value);
            }

            foreach (var rival in RivalPrestigeModifiers)
            {
                c.RivalPrestigeModifiers.Add(rival.Key, rival.Value);
            }

            foreach (var rival in RivalFavour)
            {
                c.RivalFavour.Add(rival.Key, rival.Value);
            }

            foreach (var rival in RivalCampaignValues)
            {
                c.RivalCampaignValues.Add(rival.Key, new Dictionary<Guid, int>());
                foreach (var campaign in rival.Value)
                {
                    c.RivalCampaignValues[rival.Key].Add(campaign.Key, campaign.Value);
                }
            }
            return c;
        }
    }
}
