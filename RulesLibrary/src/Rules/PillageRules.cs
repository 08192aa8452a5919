/*
 * Works out the result of a raid from the attacker's and defender's bonuses and weapon counts.
 * PillageValues is a plain holder of settable per-building figures. PillageResult computes every
 * outcome once, in its constructor, and exposes the results read-only.
 */
namespace RulesLibrary.Rules
{
    public class PillageValues
    {
        public int Total { get; set; }
        public int Barracks { get; set; }
        public int Stables { get; set; }
        public int Forts { get; set; }
        public int Castle { get; set; }
        public int Arsenal { get; set; }
        public int CastleBonus { get; set; }
        public int ArsenalBonus { get; set; }
    }

    public class PillageResult
    {
        public bool CanPillage { get; }
        public int AttackersLost { get; }
        public int DefendersLost { get; }
        public int RaidScore { get; }

        /// <summary>
        /// Each side's strength is its bonus plus its weapons. For example, attacker 3+5=8 and
        /// defender 1+2=3 give RaidScore 5 and CanPillage true. AttackersLost is min(3,5)=3, and
        /// DefendersLost is min(2, 8/2=4)=2, using integer halving.
        /// </summary>
        public PillageResult(int attackerBonus, int defenderBonus, int attackingWeapons, int defendingWeapons)
        {
            int attackingColdSteel = attackerBonus + attackingWeapons;
            int defendingColdSteel = defenderBonus + defendingWeapons;
            
            RaidScore = System.Math.Max(0, attackingColdSteel - defendingColdSteel);
            
            int guardsAbleToShoot = defendingColdSteel;
            int wepReductionBase = attackingColdSteel / 2;
            
            AttackersLost = System.Math.Min(guardsAbleToShoot, attackingWeapons);
            DefendersLost = System.Math.Min(defendingWeapons, wepReductionBase);
            CanPillage = RaidScore > 0;
        }
    }
}
