/*
 * Supplies fixed point values for public-work buildings: ducats, influence, prestige, workers,
 * defense and penalties. The class holds no state, and no method reads its PlayerState or object
 * argument, so each call gives the same number for every player. Only the building type, the
 * neutral-soil flag or the tie flag can change a result, and callers may ask in any order.
 */
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

namespace RulesLibrary.Rules
{
    public class PublicWorkRules
    {

        public int TownSquareBazaarOwnerDucats(PlayerState player)
        {
            return 5;
        }


        public int TownSquareBazaarGlobalDucats(PlayerState player)
        {
            return 5;
        }

        public int TownSquareCityHallOwnerInfluence(PlayerState player)
        {
            return 4;
        }

        public int TownSquareCityHallSelfInfluence(PlayerState player)
        {
            return 4;
        }

        public int TownSquareCathPrestige(PlayerState player)
        {
            return 4;
        }


        public int TownSquareBonusPrestige(PlayerState player)
        {
            return 1;
        }

        public int TownSquareBaseInfluence(PlayerState player)
        {
            return 2;
        }

        public int TownSquareBasePrestige(PlayerState player)
        {
            return 2;
        }

        public int TheatrePrestigeBonus(PlayerState player)
        {
            return 10;
        }


        /// <summary>
        /// Neutral defense is 2 and player defense is 4. Since neither method reads the player, the
        /// caller picks the case by choosing which method to call.
        /// </summary>
        public int KronborgNeutralDefenseBonus(PlayerState player)
        {
            return 2;
        }

        public int KronborgPlayerDefenseBonus(PlayerState player)
        {
            return 4;
        }

        public int KronborgPrestigeBonus(PlayerState player)
        {
            return 5;
        }

        public int KronborgInfluenceBonus(PlayerState player)
        {
            return 8;
        }


        /// <summary>
        /// Returns 3 for every building passed, unlike the Biblioteka influence and prestige
        /// bonuses below, which filter by type.
        /// </summary>
        public int BibliotekaDiscount(BuildingType building, PlayerState player)
        {
            return 3;
        }

        /// <summary>
        /// Only Mill, Inn and CityHall earn the bonus, and any other building type yields 0. The
        /// next three methods test the same set and differ only in amount: 1 for adjacency
        /// influence, 1 for prestige and 2 for adjacency prestige, against 2 here.
        /// </summary>
        public int BibliotekaInfluenceBonus(BuildingType building, PlayerState player)
        {
            if (building == BuildingType.Mill ||
                building == BuildingType.Inn ||
                building == BuildingType.CityHall)
            {
                return 2;
            }
            return 0;
        }

        public int BibliotekaAdjacencyInfluenceBonus(BuildingType building, PlayerState player)
        {
            if (building == BuildingType.Mill ||
                building == BuildingType.Inn ||
                building == BuildingType.CityHall)
            {
                return 1;
            }
            return 0;
        }

        public int BibliotekaPrestigeBonus(BuildingType building, PlayerState player)
        {
            if (building == BuildingType.Mill ||
                building == BuildingType.Inn ||
                building == BuildingType.CityHall)
            {
                return 1;
            }
            return 0;
        }

        public int BibliotekaAdjacencyPrestigeBonus(BuildingType building, PlayerState player)
        {
            if (building == BuildingType.Mill ||
                building == BuildingType.Inn ||
                building == BuildingType.CityHall)
            {
                return 2;
            }
            return 0;
        }

        public int BibliotekaTileOwnerInfluenceBonus(PlayerState player)
        {
            return 4;
        }

        public int BibliotekaCityPrestigeBonus(PlayerState player)
        {
            return 5;
        }


        /// <summary>
        /// The sign flips with the soil: +2 on neutral soil and -2 otherwise, so adding the fee to
        /// a total gains or loses two.
        /// </summary>
        public int CityHallCollectionFee(PlayerState player, bool onNeutralSoil)
        {
            if (onNeutralSoil)
            {
                return 2;
            }
            return -2;
        }


        public int LaRotondaInfluenceBonus(PlayerState player)
        {
            return 2;
        }

        public int LaRotondaPrestigeBonus(PlayerState player)
        {
            return 4;
        }

        public int LaRotondaGatheringBonus(PlayerState player)
        {
            return 1;
        }

        public int LaRotondaWaterWheelBonus(PlayerState player)
        {
            return 1;
        }

        public int LaRotondaWaterMillBonus(PlayerState player)
        {
            return 2;
        }


        /// <summary>
        /// Takes an untyped argument rather than a PlayerState but ignores it like the rest,
        /// returning 6.
        /// </summary>
        public int SanPietroPrestigeBonus(object p)
        {
            return 6;
        }

        public int SanPietroInfluenceBonus(object p)
        {
            return 2;
        }

        public int SanPietroOwnerWorkerBonus(PlayerState player)
        {
            return 1;
        }

        public int SanPietroWorkerBonus(PlayerState player)
        {
            return 1;
        }

        public int CarrariaePrestigeBonus(PlayerState player)
        {
            return 2;
        }

        public int CarrariaeInfluenceBonus(PlayerState player)
        {
            return 0;
        }



        /// <summary>
        /// Neutral soil doubles the prestige, giving 6 rather than 3.
        /// </summary>
        public int CityHallPrestigeBonus(PlayerState player, bool onNeutralSoil)
        {
            if (onNeutralSoil)
            {
                return 6;
            }
            return 3;
        }



        /// <summary>
        /// A tie gives 5 prestige here and 0 influence below. Without a tie this gives 0 and the
        /// next method gives 10 influence, so each case pays only one kind of reward.
        /// </summary>
        public int TempleCompletionPrestigeBonus(bool playerTie)
        {
            if (playerTie)
            {
                return 5;
            }
            return 0;
        }

        public int TempleCompletionInfluenceBonus(bool playerTie)
        {
            if (playerTie)
            {
                return 0;
            }
            return 10;
        }


        public int TempleFoundationPerTurnBonus()
        {
            return 5;
        }

        /// <summary>
        /// The value is already negative, so adding it to a prestige total takes away 150.
        /// </summary>
        public int TempleIncompletePrestigePenalty()
        {
            return -150;
        }
    }


}
