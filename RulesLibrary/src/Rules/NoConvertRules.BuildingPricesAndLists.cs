/*
 * Builds the costs and building catalogue for these rules, as part of the NoConvertRules
 * implementation of IRules. GetPrice maps each building type to a list of base resource amounts,
 * passes each one through AdjustPrice with the player, tile and game state, and adds a
 * Printingpress terrain entry when a tile is given and the building has none. Buildings,
 * UniqueBuildings and Housing return building types grouped by BuildingLevel, and All merges the
 * levels. MoveWorker and OnPublicWorkStage apply a worker move and a public work stage directly to
 * the player and city state.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using static RulesLibrary.Implementations.Base.BuildingLevel;
using TransportTypes.GameTypes;
using static TransportTypes.GameTypes.BuildingType;
using static TransportTypes.GameTypes.ResourceType;
using static TransportTypes.GameTypes.PublicWorkType;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules : IRules
    {
        /// <summary>
        /// Returns false and changes nothing unless CanMoveWorker allows the move. On success it
        /// moves one worker by passing busyPool - 1 for the Busy pool and restingPool + 1 for the
        /// Idle pool, then charges 2 Ducats. Both new counts come from fields read before either
        /// adjustment, so the order of the two AdjustWorkers calls doesn't change the values
        /// passed.
        /// </summary>
        public bool MoveWorker(PlayerState player, IGameState state)
        {
            if (CanMoveWorker(player, state))
            {
                player.AdjustWorkers(WorkerPoolType.Busy, player.busyPool - 1);
                player.AdjustWorkers(WorkerPoolType.Idle, player.restingPool + 1);
                player.IncrementAmount(ResourceType.Ducat, -2, true);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Gives influence and sets city prestige for one built stage of a public work; the caller
        /// chooses between foundation and regular stage through isFoundation.
        /// </summary>
        public void OnPublicWorkStage(PublicWork work, bool isFoundation, IGameState gameState, ITile placementTile, PlayerState currentPlayer)
        {
            // A foundation doubles the stage influence. For example, InfluenceStage 3 gives 6 for
            // a foundation and 3 for any other stage.
            currentPlayer.AdjustInfluence(work.InfluenceStage * (isFoundation ? 2 : 1), false);

            // A foundation uses PrestigeFoundation and any other stage uses PrestigeStage, so only
            // one of the two values is applied per call.
            gameState.City.SetPrestige(isFoundation ? work.PrestigeFoundation : work.PrestigeStage, currentPlayer,gameState);
        }


        /// <summary>
        /// Builds a new list on each call, with one entry per resource the building costs. Each
        /// base amount goes through AdjustPrice, so the amounts returned may differ from the
        /// literals here. A type with no case throws. Every type returned by Buildings(All) has a
        /// case here.
        /// </summary>
        public List<ResourcePriceInfo> GetPrice(BuildingType type, PlayerState player, ITile tile, IGameState state)
        {
            // Capacity 8 covers the largest case. Six entries (SchoolPaid, EmbassyNoPieces,
            // HouseOfArtHouse, Bank, ResearchFacility) plus the possible terrain entry gives at
            // most 7.
            List<ResourcePriceInfo> list = new List<ResourcePriceInfo>(8);

            switch (type)
            {
                // SchoolPaid costs 10 of each of six resources. It has a price here but appears in
                // none of the lists returned by Buildings.
                case SchoolPaid:
                    list.Add(AdjustPrice(Marble, 10, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 10, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 10, player, tile, state));
                    list.Add(AdjustPrice(Asset, 10, player, tile, state));
                    list.Add(AdjustPrice(ResourceType.Jewellery, 10, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 10, player, tile, state));
                    break;
                
                case InnHousing2:
                    list.Add(AdjustPrice(Cloth, 2, player, tile, state));
                    // Ducat is priced like any other resource, through AdjustPrice. InnHousing2,
                    // HouseOfArtHouse, Park and GlassBlower do the same.
                    list.Add(AdjustPrice(Ducat, 3, player, tile, state));
                    list.Add(AdjustPrice(Marble, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;
                
                case InnHousing1:
                    list.Add(AdjustPrice(Printingpress, 3, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Marble, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;
                
                case InnHousing3:
                    list.Add(AdjustPrice(Printingpress, 6, player, tile, state));
                    list.Add(AdjustPrice(Porcelain, 2, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 4, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;

                case IntellectualHousingFinal:
                    list.Add(AdjustPrice(Lumber, 4, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 3, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 10, player, tile, state));
                    break;

                case SculptorsHouse:
                    list.Add(AdjustPrice(Paper, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;
                
                case ApartmentHouse4:
                    list.Add(AdjustPrice(Paper, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;

                case HouseOfKnowledgeNoPieces:
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 2, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;
                
                case EmbassyNoPieces:
                    list.Add(AdjustPrice(Printingpress, 4, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 2, player, tile, state));
                    list.Add(AdjustPrice(Marble, 2, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;
                
                case IntellectualHousing4:
                    list.Add(AdjustPrice(Printingpress, 6, player, tile, state));
                    list.Add(AdjustPrice(Porcelain, 2, player, tile, state));
                    list.Add(AdjustPrice(Marble, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 6, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;
                
                case LiteratureBuilding:
                    // The library discount applies only once the Biblioteka public work is
                    // finished in the city. A null state counts as not finished, so the full price
                    // of 5 is charged. For example, a discount of 2 gives a base of 3 before
                    // AdjustPrice. Nothing here keeps 5 - literatureDiscount from going below zero.
                    int literatureDiscount = state != null && state.City.IsFinished(Biblioteka) ? PublicWorkRules.BibliotekaDiscount(LiteratureBuilding, player) : 0;
                    list.Add(AdjustPrice(Printingpress, 5 - literatureDiscount, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 3, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;
                
                // With a non-null tile, Marketplace ends with three entries: Lumber, Asset and a
                // Printingpress entry from base 0 added after the switch.
                case Marketplace:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;
                
                case BetterHousingFinal:
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 2, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    break;
                
                case BetterHousingPorcelain:
                    list.Add(AdjustPrice(Porcelain, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Paper, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    break;
                
                case BetterHousingJewelry2:
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    break;
                
                case BetterHousingJewelry1:
                    list.Add(AdjustPrice(Cloth, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;
                
                case BetterHousingCloth1:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;
                
                case BetterHousingCloth2:
                    list.Add(AdjustPrice(ResourceType.Jewellery, 2, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 4, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 4, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;
                
                case HouseOfKnowledgeFinal:
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 1, player, tile, state));
                    break;
                
                case HousingBlockFinal:
                    list.Add(AdjustPrice(Printingpress, 4, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 3, player, tile, state));
                    list.Add(AdjustPrice(Paper, 2, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 4, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;
                
                case IntellectualHousing1:
                    list.Add(AdjustPrice(Cloth, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;

                case HouseOfArtHouse:
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 1, player, tile, state));
                    list.Add(AdjustPrice(Glass, 1, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 4, player, tile, state));
                    list.Add(AdjustPrice(Ducat, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;
                
                case HouseOfArtFinal:
                    list.Add(AdjustPrice(Paper, 2, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 4, player, tile, state));
                    break;

                case Urbanist:
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 3, player, tile, state));
                    list.Add(AdjustPrice(ResourceType.Jewellery, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 4, player, tile, state));
                    break;

                case BelligerentHouse:
                    list.Add(AdjustPrice(Paper, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;

                case MerchantHouse:
                    list.Add(AdjustPrice(Food, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;

                case InternalTrader:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;
                
                case BuildingType.Bank:
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 3, player, tile, state));
                    list.Add(AdjustPrice(Paper, 2, player, tile, state));
                    list.Add(AdjustPrice(Marble, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 4, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    break;

                case Park:
                    list.Add(AdjustPrice(Ducat, 2, player, tile, state));
                    list.Add(AdjustPrice(Porcelain, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;

                case TradingCenter:
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 2, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;

                case CommandCenter:
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(ResourceType.Jewellery, 1, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    list.Add(AdjustPrice(Food, 1, player, tile, state));
                    break;

                case GlassBlower:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 1, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 2, player, tile, state));
                    list.Add(AdjustPrice(Ducat, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;

                // Same Biblioteka rule as LiteratureBuilding, keyed to PublicHousing, with a base
                // of 8. A discount of 2 gives a Printingpress base of 6. The variable needs its
                // own name because locals declared in different switch sections share one scope in
                // C#.
                case PublicHousing:
                    int publicHousingDiscount = state != null && state.City.IsFinished(Biblioteka) ? PublicWorkRules.BibliotekaDiscount(PublicHousing, player) : 0;
                    list.Add(AdjustPrice(ResourceType.Jewellery, 1, player, tile, state));
                    list.Add(AdjustPrice(Lumber, 5, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 4, player, tile, state));
                    list.Add(AdjustPrice(Printingpress, 8 - publicHousingDiscount, player, tile, state));
                    list.Add(AdjustPrice(Asset, 4, player, tile, state));
                    break;
                
                case SculpturalHouse:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;
                
                case ExternalTrader:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;

                case WaterWorks:
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;

                case Musician:
                    list.Add(AdjustPrice(Cloth, 3, player, tile, state));
                    list.Add(AdjustPrice(Asset, 1, player, tile, state));
                    break;

                case FisherHouse:
                    list.Add(AdjustPrice(Lumber, 2, player, tile, state));
                    list.Add(AdjustPrice(Paper, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 3, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;

                case ResearchFacility:
                    list.Add(AdjustPrice(Lumber, 3, player, tile, state));
                    list.Add(AdjustPrice(Paper, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Marble, 2, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 4, player, tile, state));
                    list.Add(AdjustPrice(Asset, 4, player, tile, state));
                    break;

                case ToolShop:
                    list.Add(AdjustPrice(Lumber, 1, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 1, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 4, player, tile, state));
                    list.Add(AdjustPrice(Asset, 2, player, tile, state));
                    break;

                case Timberline:
                    list.Add(AdjustPrice(Lumber, 4, player, tile, state));
                    list.Add(AdjustPrice(SculptureBought, 2, player, tile, state));
                    list.Add(AdjustPrice(Cloth, 5, player, tile, state));
                    list.Add(AdjustPrice(Asset, 3, player, tile, state));
                    break;

                // None adds no cost here. If a tile is given, the check after the switch still
                // adds a Printingpress terrain entry, so the result isn't empty.
                case BuildingType.None:
                    break; 

                // Any type without a case, including SchoolPaid's neighbours in the enum that have
                // no price, ends here and stops pricing with an exception that carries the type's
                // name and numeric value.
                default:
                    throw new ArgumentOutOfRangeException($"Purchase price isn't defined for this building + {type} + {(int) type}");
            }
            
            // The terrain entry is added only when no case already charges Printingpress and a
            // tile is given. A discounted Printingpress entry still counts, even one at base 0, so
            // no second entry is added. With a null tile there is no terrain entry.
            if (list.FindIndex(x => x.resource == Printingpress) == -1 && tile!=null)
                list.Add(AdjustPrice(Printingpress, 0, player, tile, state)); //add terrain price

            return list;
        }

        /// <summary>
        /// Returns a new list on each call, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public List<ResourceType> MineableResources()
        {
            return new List<ResourceType>{Food, Paper, Lumber};
        }


        /// <summary>
        /// Returns the list stored in the matching field, not a copy. Any level other than All,
        /// One, Two or Three gives null.
        /// </summary>
        public List<BuildingType> Housing(BuildingLevel level)
        {
            switch (level)
            {
                case All:
                    return _allHousing; //cheaper to cache here
                case One:
                    return _level1Housing;
                case Two:
                    return _level2Housing;
                case Three:
                    return _level3Housing;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only level Three has its own list. One and Two fall out of the switch and return null,
        /// like any other unlisted level.
        /// </summary>
        public List<BuildingType> UniqueBuildings(BuildingLevel level)
        {
            switch (level)
            {
                case All:
                    // The null checks turn the null results for One and Two into empty lists. For
                    // All, the result is a new list holding only the eight level-three entries.
                    // The first operand is a fresh empty list, so adding to it never touches
                    // another caller's list.
                    List<BuildingType> combined = UniqueBuildings(One) ?? new List<BuildingType>();
                    combined.AddRange(UniqueBuildings(Two) ?? new List<BuildingType>());
                    combined.AddRange(UniqueBuildings(Three) ?? new List<BuildingType>());
                    return combined;
                // All eight of these also appear in Buildings(Three), and the list is rebuilt on
                // each call.
                case Three:
                    return new List<BuildingType>
                    {
                        HouseOfArtFinal, EmbassyNoPieces, Urbanist, BetterHousingCloth2, HousingBlockFinal, PublicHousing,
                        IntellectualHousing4, InnHousing3
                    };
            }

            return null;
        }
        
        /// <summary>
        /// Each level builds a fresh list, so callers get their own copy. Levels outside All, One,
        /// Two and Three return null.
        /// </summary>
        public List<BuildingType> Buildings(BuildingLevel level)
        {
            switch (level)
            {
                case All:
                    // Buildings(One) returns a new list, so appending Two and Three to it is local
                    // to this call. One, Two and Three never return null, so no null checks are
                    // needed. This differs from UniqueBuildings.
                    List<BuildingType> combined = Buildings(One);
                    combined.AddRange(Buildings(Two));
                    combined.AddRange(Buildings(Three));
                    // All returns 10 level-one, 15 level-two and 15 level-three entries, 40 in
                    // total, in that level order.
                    return combined;
                // Ten level-one buildings. Each has a price case in GetPrice.
                case One:
                    return new List<BuildingType>
                    {
                        SculptorsHouse, ApartmentHouse4, Marketplace, BetterHousingCloth1, IntellectualHousing1, BelligerentHouse,
                        InternalTrader, SculpturalHouse, Musician, ExternalTrader
                    };
                // Fifteen level-two buildings, including LiteratureBuilding, whose Printingpress
                // cost can fall with the Biblioteka discount.
                case Two:
                    return new List<BuildingType>
                    {
                        BetterHousingJewelry1, BetterHousingJewelry2, MerchantHouse, HouseOfKnowledgeNoPieces, TradingCenter,
                        LiteratureBuilding, InnHousing1, BetterHousingPorcelain, Park, BetterHousingFinal, CommandCenter,
                        GlassBlower, WaterWorks, FisherHouse, ToolShop
                    };
                // Fifteen level-three buildings. This list contains every entry of
                // UniqueBuildings(Three) plus Bank, HouseOfKnowledgeFinal,
                // IntellectualHousingFinal, InnHousing2, HouseOfArtHouse, Timberline and
                // ResearchFacility. PublicHousing here also uses the Biblioteka discount.
                case Three:
                    return new List<BuildingType>
                    {
                        BuildingType.Bank, HouseOfKnowledgeFinal, HouseOfArtFinal, EmbassyNoPieces, Urbanist, BetterHousingCloth2,
                        HousingBlockFinal, PublicHousing, IntellectualHousing4, InnHousing3, IntellectualHousingFinal,
                        InnHousing2, HouseOfArtHouse, Timberline, ResearchFacility
                    };
            }
            return null;
        }
    }
}
