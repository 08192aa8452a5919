/*
 * Saves a public work as its total completed stage count, its stage tracker and its stage list. It
 * restores a work by stepping an existing one forward with Advance or backward with Destroy, one
 * stage at a time, until the count matches the save.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes;

namespace Assets.GameBase
{
    public class PublicWorkFactory :  ISaveable<PublicWork, PublicWorkStruct>
    {
        public PublicWork AdjustFromSave(PublicWork s, PublicWorkStruct input, IGameState state)
        {
            var current = s.Foundation.StagesCompleted + s.MainPhase.StagesCompleted;
            var direction = current > input.StagesComplete ? -1 : 1;
            var advance = direction > 0;
            var counter = 0;

            // The tracker and the stage list are set before stepping, so each Advance or Destroy
            // runs with the saved stages already in place.
            s.StageTracker = new Dictionary<Guid, int>(input.StageTracker);
            s.MainPhase.Stages = input.Stages;

            // The count is kept in a local variable and is not read back from the work. For
            // example, 2 current and 5 saved gives three Advance calls. A gap larger than 10000
            // throws.
            while (input.StagesComplete != current)
            {
                if (advance)
                {
                    s.Advance(state.City, null);
                }
                else
                {
                    s.Destroy(state.City);
                }

                current += direction;
                counter++;

                if (counter > 10000)
                {
                    throw new Exception($"Failed to properly load public work {s.WorkType}");
                }
                
            }

            return s;
        }

        public PublicWorkStruct Build(PublicWork s)
        {
            return new PublicWorkStruct
            {
                PublicWorkType = s.WorkType,
                StagesComplete = s.Foundation.StagesCompleted + s.MainPhase.StagesCompleted,
                StageTracker = new Dictionary<Guid, int>(s.StageTracker),
                Stages = s.MainPhase.Stages
            };
        }
    }
}
