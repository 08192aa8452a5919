/*
 * Holds sets of integer turns keyed by string plus a list of float score deltas, and Copy
 * duplicates both collections so the result shares no collection with the source.
 */
using System.Collections.Generic;

namespace DalnoLix.AI.AltAI
{
	public class AIPruningDetails
	{
        public Dictionary<string, HashSet<int>> TurnsWithInfluenceTrading { get; set; } = new Dictionary<string, HashSet<int>>();
		public List<float> ScoreDeltas { get; set; } = new List<float>();
		public AIPruningDetails Copy()
        {
            var ret = new AIPruningDetails();
            foreach (var pair in TurnsWithInfluenceTrading.Keys)
            {
                // Giving each key a new set means adding turns to the copy leaves the source's
                // sets unchanged.
                ret.TurnsWithInfluenceTrading.Add(pair, new HashSet<int>());
                foreach (var turn in TurnsWithInfluenceTrading[pair])
                {
                    ret.TurnsWithInfluenceTrading[pair].Add(turn);
                }
            }
            for (int ii = 0; ii < ScoreDeltas.Count; ii++)
            {
                ret.ScoreDeltas.Add(ScoreDeltas[ii]);
            }
            return ret;
        }
    }
}
