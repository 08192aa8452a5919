/*
 * Saves the running game. Build ignores its argument and reads the static GameManager.Info for the
 * network flag, game id, game state, current action name and seed. AdjustFromSave returns the
 * manager unchanged.
 */
using RulesLibrary.Contracts;
using TransportTypes;

namespace Assets.GameBase
{
    public class GameManagerFactory : ISaveable<GameManager, GameManagerStruct>
    {
        public GameManager AdjustFromSave(GameManager t, GameManagerStruct s, IGameState state)
        {
            return t;
        }

        public GameManagerStruct Build(GameManager d)
        {
            // A missing seed is stored as 0, and a null action info or name leaves ActionName
            // null.
            return new GameManagerStruct(){
                IsNetworked = GameManager.Info.NetworkController.IsNetworked,
                GameId = GameManager.Info.Manager.GameId.ToString(), 
                GameState = new GameStateFactory().Build(GameManager.Info.Manager.GameState),
                ActionName = GameManager.Info.Manager.CurrentAction.Parameters.Info?.Name?.Name,
                seed = GameManager.Info.seed == null?0:GameManager.Info.seed.Value
            };
        }
    }
}
