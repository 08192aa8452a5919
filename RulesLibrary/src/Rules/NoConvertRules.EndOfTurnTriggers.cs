/*
 * Runs the end-of-turn settlement for every player and the city, changing the game state in place.
 * Each player first gets base ducats and influence. Then each of that player's unpillaged tiles
 * turns stocked iron, ore, coral and glass into goods, produces food, and scores housing, schools,
 * owned public works, inns and the regular harvest. After all players, the method charges food for
 * population, applies the jewellery, cathedral-majority and temple results, scores the finished
 * public works, and handles any unowned La Rotonda, Biblioteka or neutral City Hall. Flags set
 * inside the tile loop are read only after it, so that loop must finish first. Stocks may be
 * negative until the closing pass, which covers each shortage with influence.
 */
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules : IRules
    {
        /// <summary>
        /// Takes all its inputs from state and writes all its results back to it, through players,
        /// tiles and city prestige; it returns nothing.
        /// </summary>
        private void EndOfTurnTriggers(IGameState state)
        {
            // Maps each player's ID to its position in state.Players, so the per-index food
            // dictionaries below can be reached from a Guid. Two players with the same ID would
            // make Add throw.
            Dictionary<Guid, int> playerIndexes = new Dictionary<Guid, int>();
            for (int i = 0; i < state.Players.Count; ++i)
                playerIndexes.Add(state.Players[i].ID, i);

            // Set only when the tile loop finds a finished City Hall that a player owns. It later
            // decides whether the neutral collection runs and which flag goes to the City Hall
            // prestige bonus.
            bool cityHallOwned = false;
            // These finished states are read once, before anything below can change the city, and
            // each later step uses these snapshots.
            bool kronDone = state.City.IsFinished(PublicWorkType.Kronborg);
            bool bibliotecaDone = state.City.IsFinished(PublicWorkType.Biblioteka);
            bool cityHallDone = state.City.IsFinished(PublicWorkType.CityHall);
            bool rotondaDone = state.City.IsFinished(PublicWorkType.LaRotonda);
            // Set when an owned, finished La Rotonda was scored in the tile loop, so the unowned
            // pass near the end does not score it again.
            bool laRotondaScored = false;
            bool sanPietroDone = state.City.IsFinished(PublicWorkType.SanPietro);
            bool carrariaDone = state.City.IsFinished(PublicWorkType.Carrarie);
            bool theatreDone = state.City.IsFinished(PublicWorkType.Theatre);
            // Each banker counts one purchase. The city penalty is -2 * (count - 1), so one
            // purchase costs nothing and four cost 6 prestige.
            int jewelleriesBoughtThisTurn = 0; //track here, and put prestige at the end.

            // Keyed by tile position. In the resolution loop after the players, each entry can
            // give 2 influence to its receiver and add its population to the owner's orphan or
            // ospedale total.
            Dictionary<Vector3, HospitalDetails> Hospitals = new Dictionary<Vector3, HospitalDetails>();
            foreach (PlayerState player in state.Players)
            {


                // One ducat per owned tile. Pillaged tiles count too, because the pillage check
                // comes later, inside the tile loop.
                player.IncrementAmount(ResourceType.Ducat, player.OwnedTiles.Count);

                // Sampled before this player's tiles spend iron. The later iron returns depend on
                // the stock at the start of the turn, not on what is left after conversions.
                bool hasIron = player.GetAmount(ResourceType.Iron) > 0;

                // 4 influence per Orphanage or Ospedale. For example, one Orphanage and two
                // Ospedali give 12.
                player.AdjustInfluence(4 * (player.Buildings.Count(BuildingType.Orphanage) + player.Buildings.Count(BuildingType.Ospedale)));
                // 5 influence per raid token.
                player.AdjustInfluence(5 * player.RaidTokens);

                _logger?.LogLine($"EOT|{player.Name} got {player.RaidTokens} influence from raiding.", LogLevel.Off);

                // Every step below adds to or takes from this player's shared stocks, so one
                // tile's spending can be covered by another tile's output within the same turn.
                foreach (ITile tile in player.OwnedTiles)
                {
                    // A pillaged tile yields nothing this turn, but it has already paid out its
                    // per-tile ducat above.
                    if (tile.Pillaged)
                        continue;

                    //common to many calculations.
                    bool hasAcqueducto = HasBuilding(tile, BuildingType.Acqueducto) || AqueductProvides(BuildingType.Acqueducto, state, tile);
                    bool hasQuarantino = HasBuilding(tile, BuildingType.Quarantino) || AqueductProvides(BuildingType.Quarantino, state, tile);

                    // Computed once per tile and reused by every adjacency test below.
                    List<ITile> adjacents = tile.Adjacents(state.GameTiles, true);
                    // True when any adjacent tile gathers iron. It doubles part of the smiths'
                    // output and refunds ducats for iron spent by the sculpture buildings.
                    bool adjacentToMint = adjacents.Any(x => IsGatheringAResource(x, ResourceType.Iron));

                    // Towers add 1 food whatever is built on them.
                    if (tile.TileType == TileType.Tower)
                        player.IncrementAmount(ResourceType.Food, 1);

                    //remove iron, add weapons.
                    int sWeapon = BuildingCount(tile, BuildingType.WeaponsSmith) + BuildingCount(tile, BuildingType.AccessoriesSmith) + BuildingCount(tile, BuildingType.ArmorsSmith);
                    int sWeapon2 = BuildingCount(tile, BuildingType.NobleWeaponsSmith);
                    int sWeapon3 = BuildingCount(tile, BuildingType.NobleArmorsSmith);
                    // For example, one WeaponsSmith and one NobleArmorsSmith spend 2 + 4 = 6 iron.
                    // Next to a mint, dupWeapons is 2 * (1 + 0 + 1) = 4, so 10 weapons are added.
                    int totWeapons = 2 * sWeapon + 3 * sWeapon2 + 4 * sWeapon3;
                    int dupWeapons = adjacentToMint ? 2 * (sWeapon + sWeapon2 + sWeapon3) : 0;

                    // Iron is taken without checking the stock, so it can go negative. Any
                    // shortage is settled in the closing pass.
                    player.IncrementAmount(ResourceType.Iron, -totWeapons);
                    player.IncrementAmount(ResourceType.Weapons, totWeapons + dupWeapons);

                    // True when an adjacent tile gathers ore. Each ore converter below then
                    // returns 2 ducats for every ore it spent.
                    bool adjacentToMiner = adjacents.Any(x => IsGatheringAResource(x, ResourceType.Ore));

                    //(regular) extract resources.
                    int greatMarketCount = BuildingCount(tile, BuildingType.GreatMarket);

                    // Each Great Market turns 3 ore into 4 marble. Two markets next to a miner
                    // spend 6 ore and gain 8 marble and 12 ducats.
                    if (greatMarketCount != 0)
                    {
                        int mToRem = 3 * greatMarketCount;
                        player.IncrementAmount(ResourceType.Ore, -mToRem);

                        int mToAdd = 4 * greatMarketCount;
                        player.IncrementAmount(ResourceType.Marble, mToAdd);

                        // Without a miner the multiplier is 0, so this call adds nothing.
                        player.IncrementAmount(ResourceType.Ducat, mToRem * (adjacentToMiner ? 2 : 0));
                    }

                    int marmistaCount = BuildingCount(tile, BuildingType.Marmista);

                    // Each Marmista turns 2 ore into 2 marble, with the same miner refund.
                    if (marmistaCount != 0)
                    {
                        int mushRem = 2 * marmistaCount;
                        player.IncrementAmount(ResourceType.Ore, -mushRem);

                        player.IncrementAmount(ResourceType.Marble, 2 * marmistaCount);

                        player.IncrementAmount(ResourceType.Ducat, mushRem * (adjacentToMiner ? 2 : 0));
                    }

                    int jewellers = BuildingCount(tile, BuildingType.Jeweller);

                    // Each Jeweller turns 2 ore into 1 marble.
                    if (jewellers != 0)
                    {
                        int sToRem = 2 * jewellers;
                        player.IncrementAmount(ResourceType.Ore, -sToRem);

                        player.IncrementAmount(ResourceType.Marble, jewellers);

                        player.IncrementAmount(ResourceType.Ducat, sToRem * (adjacentToMiner ? 2 : 0));
                    }

                    // Counts the building type given by BankSellsJewelleryAt.
                    int bankers = BuildingCount(tile, (BuildingType)BankSellsJewelleryAt);

                    // Each of these also counts towards the turn's jewellery purchases, which
                    // lower city prestige later in the turn.
                    if (bankers > 0)
                    {
                        int bToRem = 2 * bankers;
                        // Two bankers next to a miner spend 4 ore and gain 2 marble, 10 + 8
                        // ducats, and 2 counted purchases.
                        jewelleriesBoughtThisTurn += bankers;
                        player.IncrementAmount(ResourceType.Ore, -bToRem);

                        player.IncrementAmount(ResourceType.Marble, bankers);
                        player.IncrementAmount(ResourceType.Ducat, bankers * 5);

                        player.IncrementAmount(ResourceType.Ducat, bToRem * (adjacentToMiner ? 2 : 0));
                    }
                    int loggiaOrafiCount = BuildingCount(tile, BuildingType.LoggiaOrafi);

                    // Each LoggiaOrafi turns 2 ore into 1 marble plus 10 ducats, and a miner adds
                    // 4 more ducats.
                    if (loggiaOrafiCount > 0)
                    {
                        int pToRem = 2 * loggiaOrafiCount;
                        player.IncrementAmount(ResourceType.Ore, -pToRem);

                        player.IncrementAmount(ResourceType.Marble, loggiaOrafiCount);
                        player.IncrementAmount(ResourceType.Ducat, loggiaOrafiCount * 10);

                        player.IncrementAmount(ResourceType.Ducat, pToRem * (adjacentToMiner ? 2 : 0));
                    }
                    // RawToSculpture and LoggiaScultori each spend 2 iron. One of each with an
                    // Acqueducto spends 4 iron and gains 2 * (1 + 1) = 4 of the
                    // BankSellsSculptureAt resource, and a mint refunds 4 ducats.
                    int raw = BuildingCount(tile, BuildingType.RawToSculpture);
                    int loggiaScult = BuildingCount(tile, BuildingType.LoggiaScultori);
                    int sculptorBuildings = raw + loggiaScult;
                    int toDeduct = 2 * sculptorBuildings;
                    player.IncrementAmount(ResourceType.Iron, -toDeduct);
                    player.IncrementAmount((ResourceType)BankSellsSculptureAt,
                        sculptorBuildings * (1 + (hasAcqueducto ? 1 : 0)));

                    if (adjacentToMint)
                        player.IncrementAmount(ResourceType.Ducat, toDeduct);

                    // Counts the BankSellsSculptureAt value used as a building type. Each of these
                    // buildings, and each LoggiaScultori2, spends 1 iron.
                    int scultura = BuildingCount(tile, (BuildingType)BankSellsSculptureAt);
                    int l2 = BuildingCount(tile, BuildingType.LoggiaScultori2);

                    int all = scultura + l2;

                    player.IncrementAmount(ResourceType.Iron, -all);
                    // A scultura yields 5, 4 or 3 (Quarantino, Acqueducto, neither) and an l2
                    // yields 3 or 2. Two scultura with only an Acqueducto plus one l2 without one
                    // give 2 * 4 + 1 * 2 = 10 for 3 iron.
                    player.IncrementAmount((ResourceType)BankSellsSculptureAt,
                        scultura * (hasQuarantino ? 5 : hasAcqueducto ? 4 : 3) + l2 * (hasAcqueducto ? 3 : 2));
                    if (adjacentToMint)
                        player.IncrementAmount(ResourceType.Ducat, all);

                    // The flags make each adjacency bonus apply at most once per tile, however
                    // many neighbours qualify. A neighbouring LoggiaScultori adds 1 per scultura
                    // or l2, and a neighbouring PublicCrafts adds 2.
                    bool loggiaBonusGiven = false;
                    bool publicCraftsBonusGiven = false;
                    foreach (ITile a in adjacents)
                    {
                        if (!loggiaBonusGiven && HasBuilding(a, BuildingType.LoggiaScultori))
                        {
                            loggiaBonusGiven = true;
                            player.IncrementAmount((ResourceType)BankSellsSculptureAt, scultura + l2);
                        }

                        if (!publicCraftsBonusGiven && HasBuilding(a, BuildingType.PublicCrafts))
                        {
                            publicCraftsBonusGiven = true;
                            player.IncrementAmount((ResourceType)BankSellsSculptureAt, 2 * (scultura + l2));
                        }
                    }

                    // Only applies if the player held iron when its turn began (see hasIron above).
                    if (hasIron)
                        player.IncrementAmount(ResourceType.Iron, loggiaScult * (hasAcqueducto ? 3 : 2));

                    // PublicCrafts pays back 5, 4 or 3 iron each, but only if iron was held at the
                    // start of the turn, and then spends 2 each. One PublicCrafts with an
                    // Acqueducto nets +2 iron and 2 sculpture resource. Without starting iron it
                    // nets -2 iron.
                    int publicCraftsCount = BuildingCount(tile, BuildingType.PublicCrafts);

                    if (hasIron)
                        player.IncrementAmount(ResourceType.Iron, publicCraftsCount * (hasQuarantino ? 5 : hasAcqueducto ? 4 : 3));
                    int toDeduct1 = 2 * publicCraftsCount;
                    player.IncrementAmount(ResourceType.Iron, -toDeduct1);
                    if (adjacentToMint)
                        player.IncrementAmount(ResourceType.Ducat, toDeduct1);
                    player.IncrementAmount((ResourceType)BankSellsSculptureAt,
                        publicCraftsCount * (hasQuarantino ? 3 : hasAcqueducto ? 2 : 1));

                    //coral -> jewels
                    int fabbroPrincipaleCount = BuildingCount(tile, BuildingType.FabbroPrincipale);

                    // Each FabbroPrincipale turns 2 coral into 1 of the BankSellsJewelleryAt
                    // resource. A neighbouring coral gatherer refunds the 2 coral as ducats.
                    int fabbroCoralCost = 2 * fabbroPrincipaleCount;
                    bool adjacentToFisherman = adjacents.Any(x => IsGatheringAResource(x, ResourceType.Coral));
                    player.IncrementAmount(ResourceType.Coral, -fabbroCoralCost);
                    player.IncrementAmount((ResourceType)BankSellsJewelleryAt, fabbroPrincipaleCount);
                    if (adjacentToFisherman)
                        player.IncrementAmount(ResourceType.Ducat, fabbroCoralCost);

                    // Ospedale buildings also turn 2 coral each into 2 of that resource, with the
                    // same fisherman refund.
                    int coralMulti = BuildingCount(tile, BuildingType.Ospedale);

                    int coralCost = 2 * coralMulti;
                    player.IncrementAmount(ResourceType.Coral, -coralCost);
                    player.IncrementAmount((ResourceType)BankSellsJewelleryAt, 2 * coralMulti);
                    if (adjacentToFisherman)
                        player.IncrementAmount(ResourceType.Ducat, coralCost);

                    //glass -> jeweller kiln
                    int glassMulti = BuildingCount(tile, BuildingType.JewelsToGlass);

                    // Each JewelsToGlass turns 2 glass into 1 jewellery, or 2 with either an
                    // Acqueducto or a Quarantino. A neighbouring glass gatherer refunds 2 ducats
                    // each.
                    int glassCost = 2 * glassMulti;
                    bool adjacentToGlassmaker = adjacents.Any(x => IsGatheringAResource(x, ResourceType.Glass));

                    player.IncrementAmount(ResourceType.Glass, -glassCost);


                    player.IncrementAmount(ResourceType.Jewellery, (1 + ((hasAcqueducto || hasQuarantino) ? 1 : 0)) * glassMulti);
                    if (adjacentToGlassmaker)
                        player.IncrementAmount(ResourceType.Ducat, glassCost);


                    //pigment -> kiln
                    int pigmentMulti = BuildingCount(tile, BuildingType.Orphanage);

                    // Each Orphanage turns 2 glass into 2 jewellery, 3 with an Acqueducto, or 4
                    // with a Quarantino. It also adds 1 JewelGlassPigment.
                    int pigmentCost = 2 * pigmentMulti;
                    player.IncrementAmount(ResourceType.Glass, -pigmentCost);
                    player.IncrementAmount(ResourceType.Jewellery, pigmentMulti * (2 + ((hasQuarantino ? 2 : (hasAcqueducto ? 1 : 0)))));
                    if (adjacentToGlassmaker)
                        player.IncrementAmount(ResourceType.Ducat, pigmentCost);

                    //glass to pigment (on logic it is paying 2 glass.)
                    player.IncrementAmount(ResourceType.JewelGlassPigment, pigmentMulti);

                    // The three canal village kinds go through the same path. Each value that
                    // DirectionsOfRiverTileBuilding hands to the callback goes to
                    // AdjustPortBranchFood with this tile and player.
                    DirectionsOfRiverTileBuilding(tile, BuildingType.CanalVillagePort, x => { AdjustPortBranchFood(x, tile, state, player); });
                    DirectionsOfRiverTileBuilding(tile, BuildingType.CanalVillage, x => { AdjustPortBranchFood(x, tile, state, player); });
                    DirectionsOfRiverTileBuilding(tile, BuildingType.CanalVillageNoble, x => { AdjustPortBranchFood(x, tile, state, player); });

                    int fishermen = BuildingCount(tile, BuildingType.Fisherman);

                    // Each neighbour from Neighbours(..., 1) that is an Island1 food tile adds 1,
                    // or 2 if a Hospital is adjacent. With three such tiles, a Hospital and two
                    // fishermen, count is 6 and the food gain is 12.
                    if (fishermen > 0)
                    {
                        int count = 0;
                        int fisherBonus = AdjacentToAnyTileWithBuilding(tile, BuildingType.Hospital, state, true) ? 2 : 1;
                        foreach (ITile r in tile.Neighbours(state.GameTiles, 1))
                            if (r.ResourceType == ResourceType.Food && r.TileType == TileType.Island1)
                                count += fisherBonus;

                        player.IncrementAmount(ResourceType.Food, count * fishermen);
                    }

                    int hospitals = BuildingCount(tile, BuildingType.Hospital);

                    if (hospitals > 0)
                    {
                        // Scans the whole map on each call. With 4 Island1 food tiles, one
                        // Hospital yields 4 + 5 = 9 food.
                        int foodTiles = state.GameTiles.All().Count(x => x.TileType == TileType.Island1 && x.ResourceType == ResourceType.Food);
                        player.IncrementAmount(ResourceType.Food, hospitals * (foodTiles + 5));
                    }

                    // A Cathedral can sit in the housing slot or the building slot. Each slot is
                    // tested separately, so a tile with both scores twice. Each one gives 3
                    // influence, 2 prestige if ManorAllowedToGatherPrestige agrees, and 2 prestige
                    // per adjacent completed public work other than Carrarie.
                    if (tile.HousingType == BuildingType.Cathedral)
                    {
                        player.AdjustInfluence(3);
                        if (ManorAllowedToGatherPrestige(tile, player))
                            state.City.SetPrestige(2, player, state);

                        foreach (ITile neighbour in adjacents)
                            if (neighbour.PublicWorkType != PublicWorkType.None &&
                                state.City.CompletedWorks.ContainsKey(neighbour.PublicWorkType) && neighbour.PublicWorkType != PublicWorkType.Carrarie)
                                state.City.SetPrestige(2, player, state);
                    }
                    if (tile.BuildingType == BuildingType.Cathedral)
                    {
                        player.AdjustInfluence(3);
                        if (ManorAllowedToGatherPrestige(tile, player))
                            state.City.SetPrestige(2, player, state);

                        foreach (ITile neighbour in adjacents)
                            if (neighbour.PublicWorkType != PublicWorkType.None &&
                                state.City.CompletedWorks.ContainsKey(neighbour.PublicWorkType) && neighbour.PublicWorkType != PublicWorkType.Carrarie)
                                state.City.SetPrestige(2, player, state);
                    }

                    // AdjustDoubleHouses is called in both orders, so each slot is weighed against
                    // the other. The ref totals add up across both calls and are applied once.
                    if (InLine(tile.HousingType, BuildingType.Poor) && InLine(tile.BuildingType, BuildingType.Poor))
                    {
                        int influencePoints = 0;
                        int prestigePoints = 0;

                        AdjustDoubleHouses(tile.BuildingType, tile.HousingType, ref influencePoints, ref prestigePoints);
                        AdjustDoubleHouses(tile.HousingType, tile.BuildingType, ref influencePoints, ref prestigePoints);

                        player.AdjustInfluence(influencePoints);
                        state.City.SetPrestige(prestigePoints, player, state);
                    }

                    // The three school tiers share one calculation and differ only in the
                    // constants passed and the building type.
                    int schools1 = BuildingCount(tile, BuildingType.Montepio);

                    if (schools1 > 0)
                    {
                        EndOfTurnSchoolTrackCalculation(BuildingType.Montepio, schools1, player, 0, 1, bibliotecaDone, state);
                    }

                    int schools2 = BuildingCount(tile, BuildingType.SchoolofManyGoodWorks);
                    if (schools2 > 0)
                    {
                        EndOfTurnSchoolTrackCalculation(BuildingType.SchoolofManyGoodWorks, schools2, player, 2, 2, bibliotecaDone, state);
                    }

                    int schools3 = BuildingCount(tile, BuildingType.SchoolofSanMarco);
                    if (schools3 > 0)
                    {
                        EndOfTurnSchoolTrackCalculation(BuildingType.SchoolofSanMarco, schools3, player, 4, 6, bibliotecaDone, state);
                    }

                    // This is an else-if chain, so at most one public-work branch runs for the
                    // tile.
                    if (tile.PublicWorkType == PublicWorkType.CityHall && (cityHallDone))
                    {
                        // Marks the City Hall as owned, which skips the neutral collection and
                        // changes the prestige argument further on.
                        cityHallOwned = true;
                        // The same fee, worked out for the owner, is added to each other player
                        // and taken from the owner, so the total ducats across players stays the
                        // same. The sign of the fee decides which way the money moves.
                        foreach (PlayerState player1 in state.Players)
                        {
                            if (player1.ID == player.ID)
                                continue;

                            int fee = this.PublicWorkRules.CityHallCollectionFee(player, false);

                            player1.IncrementAmount(ResourceType.Ducat, fee);
                            player.IncrementAmount(ResourceType.Ducat, -fee);

                            _logger?.LogLine($"EOT| {player.Name} took {-fee} ducats " +
                                             $"from {player1.Name} because they own the City Hall.", LogLevel.Off);
                        }
                    }
                    else if (tile.PublicWorkType == PublicWorkType.LaRotonda && rotondaDone)
                    {
                        // Prevents the unowned La Rotonda pass below from scoring it a second
                        // time.
                        laRotondaScored = true;
                        // Scores La Rotonda for this player, using this tile's aqueduct flags.
                        CalculateLaRotonda(player, tile, state, hasQuarantino, hasAcqueducto);
                    }
                    else if (tile.PublicWorkType == PublicWorkType.Kronborg && (kronDone))
                    {
                        // The bonus is asked for twice, once to apply and once to log, so both
                        // values come from the same call with the same argument.
                        player.AdjustInfluence(this.PublicWorkRules.KronborgInfluenceBonus(player));
                        _logger?.LogLine($"EOT|{player.Name} got {this.PublicWorkRules.KronborgInfluenceBonus(player)} influence from Kronborg.", LogLevel.Off);
                    }
                    else if (tile.PublicWorkType == PublicWorkType.Biblioteka && (bibliotecaDone))
                    {
                        player.AdjustInfluence(this.PublicWorkRules.BibliotekaTileOwnerInfluenceBonus(player));
                        _logger?.LogLine($"EOT|{player.Name} got {this.PublicWorkRules.BibliotekaTileOwnerInfluenceBonus(player)} influence from owning a finished Biblioteka Marciana.", LogLevel.Off);
                        // Looks at the Biblioteka tile and its neighbours. Each owned tile in that
                        // set scores both of its slots for its own owner, who may be a different
                        // player. First throws if an owner is missing from state.Players.
                        IEnumerable<ITile> toCheck = tile.Neighbours(state.GameTiles).Concat(new List<ITile> { tile });
                        foreach (ITile t in toCheck)
                        {
                            if (!t.Owner.HasValue)
                                continue;

                            PlayerState owner = state.Players.First(x => t.Owner.HasValue && x.ID == t.Owner.Value);
                            int influenceBonus = this.PublicWorkRules.BibliotekaAdjacencyInfluenceBonus(t.BuildingType, owner) +
                                                 this.PublicWorkRules.BibliotekaAdjacencyInfluenceBonus(t.HousingType, owner);
                            int prestigeBonus = this.PublicWorkRules.BibliotekaAdjacencyPrestigeBonus(t.BuildingType, owner) +
                                                this.PublicWorkRules.BibliotekaAdjacencyPrestigeBonus(t.HousingType, owner);

                            if (influenceBonus != 0)
                            {
                                owner.AdjustInfluence(influenceBonus);
                                _logger?.LogLine($"EOT|{owner.Name} got {influenceBonus} influence from a {BuildingTypeHelper.GetName(t.BuildingType)} and/or {BuildingTypeHelper.GetName(t.HousingType)} adjacent to a finished Biblioteka Marciana.", LogLevel.Off);
                            }
                            if (prestigeBonus != 0)
                            {
                                state.City.SetPrestige(prestigeBonus, owner, state);
                                _logger?.LogLine($"EOT|{owner.Name} got {prestigeBonus} prestige from a {BuildingTypeHelper.GetName(t.BuildingType)} and/or {BuildingTypeHelper.GetName(t.HousingType)} adjacent to a finished Biblioteka Marciana.", LogLevel.Off);
                            }
                        }
                    }
                    else if (tile.PublicWorkType == PublicWorkType.Carrarie && (carrariaDone))
                    {
                        // Adds 4 of whatever resource the Carrarie tile holds, plus influence.
                        player.IncrementAmount(tile.ResourceType, 4);
                        player.AdjustInfluence(this.PublicWorkRules.CarrariaeInfluenceBonus(player));
                    }

                    int taverns = BuildingCount(tile, BuildingType.InnType1);
                    int inns = BuildingCount(tile, BuildingType.InnType2);

                    // Moves busy workers to inactive, up to 4 per tavern, capped by busyPool. Two
                    // taverns with 5 busy move 5.
                    if (taverns > 0)
                    {
                        if (player.busyPool > 0)
                        {

                            int amountToMove = Math.Min(4 * taverns, player.busyPool);
                            player.AdjustWorkers(WorkerPoolType.Busy, -amountToMove);
                            player.AdjustWorkers(WorkerPoolType.Inactive, amountToMove);
                        }
                    }
                    // Inns free up to 2 workers each, by the same capped rule.
                    if (inns > 0)
                    {
                        if (player.busyPool > 0)
                        {
                            int amountToMove = Math.Min(2 * inns, player.busyPool);
                            player.AdjustWorkers(WorkerPoolType.Busy, -amountToMove);
                            player.AdjustWorkers(WorkerPoolType.Inactive, amountToMove);
                        }
                    }

                    // Tiles with no resource skip the harvest, mining and building influence
                    // below, but keep everything scored above.
                    if (tile.ResourceType == ResourceType.None)
                        continue;

                    // Adds RegularHarvest of the tile's resource, then HandleMining runs for index
                    // 0 and then index 1.
                    player.IncrementAmount(tile.ResourceType, RegularHarvest);
                    HandleMining(tile, player, 0, hasAcqueducto, hasQuarantino);
                    HandleMining(tile, player, 1, hasAcqueducto, hasQuarantino);

                    player.AdjustInfluence(EndOfTurnBuildingInfluence(player, tile, state));
                }
            }

            //resolve the hospital orphanages and monestary.
            Dictionary<int, int> orphanageNumbers = new Dictionary<int, int>();
            // Totals are keyed by player index. InnType2 entries add to the ospedale totals and
            // InnType1 entries to the orphan totals. Other entries can only give influence.
            Dictionary<int, int> OspedaleNumbers = new Dictionary<int, int>();
            foreach (KeyValuePair<Vector3, HospitalDetails> item in Hospitals)
            {
                // The receiver of each entry gets 2 influence, whoever owns it.
                if (item.Value.InfluenceReceiver.HasValue)
                    state.Players[playerIndexes[item.Value.InfluenceReceiver.Value]].AdjustInfluence(2);

                int pIndex = playerIndexes[item.Value.Owner];
                if (item.Value.Building == BuildingType.InnType2)
                {
                    if (!OspedaleNumbers.ContainsKey(pIndex))
                        OspedaleNumbers.Add(pIndex, item.Value.Population);
                    else
                        OspedaleNumbers[pIndex] += item.Value.Population;
                }
                else if (item.Value.Building == BuildingType.InnType1)
                {
                    if (!orphanageNumbers.ContainsKey(pIndex))
                        orphanageNumbers.Add(pIndex, item.Value.Population);
                    else
                        orphanageNumbers[pIndex] += item.Value.Population;
                }
            }

            // Food upkeep is orphans / 4, ospedale / 3 and the rest / 2, each passed through
            // FloorToInt. Population 14 with 4 orphans and 6 in ospedali costs 1 + 2 + 2 = 5 food.
            for (int i = 0; i < state.Players.Count; ++i)
            {
                int orphans = orphanageNumbers.ContainsKey(i) ? orphanageNumbers[i] : 0;
                int ospedalePopulation = OspedaleNumbers.ContainsKey(i) ? OspedaleNumbers[i] : 0;
                int remainingPopulation = state.Players[i].Population() - orphans - ospedalePopulation;
                state.Players[i].IncrementAmount(ResourceType.Food, -Math.FloorToInt(orphans / 4f));
                state.Players[i].IncrementAmount(ResourceType.Food, -Math.FloorToInt(ospedalePopulation / 3f));
                state.Players[i].IncrementAmount(ResourceType.Food, -Math.FloorToInt(remainingPopulation / 2f));
            }

            // Charged to the city with a null player. One purchase gives -2 * 0, so nothing.
            if (jewelleriesBoughtThisTurn > 0)
                state.City.SetPrestige(-2 * (jewelleriesBoughtThisTurn - 1), null, state); //adjust the prestige on bought jewelleries.

            // Sorted by cathedral count, highest first. The leader gets 5 influence only with a
            // strict lead over the second. A tie gives nobody anything, and a lone player needs
            // only one cathedral. There must be at least one player.
            List<PlayerState> cathSortedPlayers = state.Players.OrderByDescending(x => x.Buildings.Count(BuildingType.Cathedral)).ToList();

            int topScore = cathSortedPlayers[0].Buildings.Count(BuildingType.Cathedral);
            if (topScore > 0 && (cathSortedPlayers.Count <= 1 || !(topScore == cathSortedPlayers[1].Buildings.Count(BuildingType.Cathedral))))
                cathSortedPlayers[0].AdjustInfluence(5);

            (int, int) templeInfluenceGains = TempleTrackGain(state, state.CurrentPlayer);

            //resolve the temples...
            ITile duomo = null;
            // The map scan adds the temple track gains to the ducats on each finished Duomo and
            // San Rocco tile and keeps a reference to them. If a type appears more than once, the
            // last tile found is kept. Only a finished TownSquare is recorded.
            ITile SanRocOratorio = null;
            ITile pontoDiRialto = null;
            foreach (ITile tile in state.GameTiles.All())
            {
                if (tile.PublicWorkType == PublicWorkType.DuomoSanPietro)
                {
                    if (state.City.IsFinished(PublicWorkType.DuomoSanPietro))
                    {
                        duomo = tile;
                        duomo.DucatsOnTile += templeInfluenceGains.Item1;
                    }
                }
                else if (tile.PublicWorkType == PublicWorkType.SanRoccOratorio)
                {
                    if (state.City.IsFinished(PublicWorkType.SanRoccOratorio))
                    {
                        SanRocOratorio = tile;
                        SanRocOratorio.DucatsOnTile += templeInfluenceGains.Item2;
                    }
                }
                else if (tile.PublicWorkType == PublicWorkType.TownSquare)
                {
                    if (state.City.IsFinished(PublicWorkType.TownSquare))
                        pontoDiRialto = tile;
                }
            }

            (int, int, Guid? first, Guid? second) templeInfluence = TempleInfluenceGains(duomo, SanRocOratorio, state);
            // Influence goes only to the players TempleInfluenceGains names. A missing first or
            // second means that gain is not given.
            if (templeInfluence.first.HasValue)
                state.Players.First(x => x.ID == templeInfluence.first.Value).AdjustInfluence(templeInfluence.Item1);
            if (templeInfluence.second.HasValue)
                state.Players.First(x => x.ID == templeInfluence.second.Value).AdjustInfluence(templeInfluence.Item2);

            (int, int) prestigeChange = TemplePrestigeGains(duomo, SanRocOratorio, state);
            // Both temple prestige changes go to the city with no player.
            state.City.SetPrestige(prestigeChange.Item1, null, state);
            state.City.SetPrestige(prestigeChange.Item2, null, state);

            // Each neighbour of San Rocco, City Hall or a Great Market adds 1 to prestigeGain. Any
            // neighbour with a listed building in either slot costs 2 prestige and cancels the
            // whole prestigeGain. The 2 owner influence and 2 city prestige are always applied.
            // Neighbours City Hall and Great Market with no listed building give 2 + 2 = 4
            // prestige.
            if (pontoDiRialto != null && state.City.IsFinished(PublicWorkType.TownSquare))
            {
                int prestigeGain = 0;
                bool alterPrestige = false;

                foreach (ITile neighbour in pontoDiRialto.Neighbours(state.GameTiles))
                {
                    if (neighbour.PublicWorkType == PublicWorkType.SanRoccOratorio)
                    {
                        // This prestige applies at once, so the listed-building cancel below does
                        // not undo it.
                        state.City.SetPrestige(this.PublicWorkRules.TownSquareCathPrestige(null), null, state);
                        ++prestigeGain;
                    }
                    if (neighbour.PublicWorkType == PublicWorkType.CityHall)
                    {
                        if (neighbour.Owner != null)
                        {
                            PlayerState player = Player(state, neighbour.Owner.Value);
                            player.AdjustInfluence(this.PublicWorkRules.TownSquareCityHallOwnerInfluence(player));
                        }
                        if (pontoDiRialto.Owner != null)
                        {
                            PlayerState player = Player(state, pontoDiRialto.Owner.Value);
                            player.AdjustInfluence(this.PublicWorkRules.TownSquareCityHallSelfInfluence(player));
                        }

                        ++prestigeGain;
                    }
                    if (HasBuilding(neighbour, BuildingType.GreatMarket))
                    {
                        foreach (PlayerState player in state.Players)
                            player.IncrementAmount(ResourceType.Ducat, this.PublicWorkRules.TownSquareBazaarGlobalDucats(player));

                        // Every player gets the global ducats, and the market's owner also gets
                        // the owner amount. The neighbour must be owned, because Owner.Value is
                        // read directly.
                        Player(state, neighbour.Owner.Value).IncrementAmount(ResourceType.Ducat, this.PublicWorkRules.TownSquareBazaarOwnerDucats(Player(state, neighbour.Owner.Value)));
                        ++prestigeGain;
                    }
                    if (InLines(neighbour.BuildingType, BuildingType.WeaponsSmith, BuildingType.RawToSculpture, BuildingType.LoggiaPalace, BuildingType.Manor, BuildingType.WeaponsSmith) ||
                        InLines(neighbour.HousingType, BuildingType.WeaponsSmith, BuildingType.RawToSculpture, BuildingType.LoggiaPalace, BuildingType.Manor, BuildingType.WeaponsSmith))
                    {
                        alterPrestige = true;
                        state.City.SetPrestige(-2, null, state);
                    }
                }

                if (pontoDiRialto.Owner != null)
                    Player(state, pontoDiRialto.Owner.Value).AdjustInfluence(2);

                if (!alterPrestige)
                    state.City.SetPrestige(prestigeGain, null, state);

                state.City.SetPrestige(2, null, state);
            }

            // The city bonuses each pass a null player, so they land on the city only.
            if (theatreDone)
                state.City.SetPrestige(this.PublicWorkRules.TheatrePrestigeBonus(null), null, state);

            if (kronDone)
            {
                state.City.SetPrestige(this.PublicWorkRules.KronborgPrestigeBonus(null), null, state);
                _logger?.LogLine($"EOT|City got {this.PublicWorkRules.KronborgPrestigeBonus(null)} prestige from Kronborg.", LogLevel.Off);
            }

            if (rotondaDone)
            {
                state.City.SetPrestige(this.PublicWorkRules.LaRotondaPrestigeBonus(null), null, state);
                _logger?.LogLine($"EOT|City got {this.PublicWorkRules.LaRotondaPrestigeBonus(null)} prestige from La Rotonda.", LogLevel.Off);

                // Runs only when no owned La Rotonda was scored. It scores the first unowned La
                // Rotonda found and then stops, so at most one is scored.
                if (!laRotondaScored)
                {
                    foreach (ITile tile in state.GameTiles.All())
                    {
                        if (tile.Owner != null)
                            continue;

                        if (tile.PublicWorkType == PublicWorkType.LaRotonda)
                        {
                            bool hasAcqueducto = HasBuilding(tile, BuildingType.Acqueducto) || AqueductProvides(BuildingType.Acqueducto, state, tile);
                            bool hasQuarantino = HasBuilding(tile, BuildingType.Quarantino) || AqueductProvides(BuildingType.Quarantino, state, tile);
                            CalculateLaRotonda(null, tile, state, hasQuarantino, hasAcqueducto);
                            break;
                        }
                    }
                }
            }

            if (sanPietroDone)
            {
                // Workers are given only in the turn San Pietro was completed. The owner gets the
                // owner bonus times its chapels, churches and cathedrals. Every player, the owner
                // included, also gets the general bonus on the same count. The owner's influence
                // is paid every turn once it is finished.
                bool cathFinished = state.RuleStateManager.CompletedWondersThisTurn().Contains(PublicWorkType.SanPietro);
                foreach (PlayerState player in state.Players)
                {
                    if (player.OwnedTiles.Any(x => x.PublicWorkType == PublicWorkType.SanPietro))
                    {
                        if (cathFinished)
                            player.AddWorkers(this.PublicWorkRules.SanPietroOwnerWorkerBonus(player) * player.Buildings.Count(BuildingType.Chapel, BuildingType.Church, BuildingType.Cathedral), ResourceType.Workers);
                        player.AdjustInfluence(this.PublicWorkRules.SanPietroInfluenceBonus(null));
                    }
                    if (cathFinished)
                        player.AddWorkers(this.PublicWorkRules.SanPietroWorkerBonus(player) * player.Buildings.Count(BuildingType.Chapel, BuildingType.Church, BuildingType.Cathedral), ResourceType.Workers);
                }
                state.City.SetPrestige(this.PublicWorkRules.SanPietroPrestigeBonus(null), null, state);
                _logger?.LogLine($"EOT|City got {this.PublicWorkRules.SanPietroPrestigeBonus(null)} prestige from San Pietro.", LogLevel.Off);
            }

            if (carrariaDone)
                state.City.SetPrestige(this.PublicWorkRules.CarrariaePrestigeBonus(null), null, state);

            // !cityHallOwned passes true when no player owns a finished City Hall.
            if (cityHallDone)
                state.City.SetPrestige(this.PublicWorkRules.CityHallPrestigeBonus(null, !cityHallOwned), null, state);

            if (bibliotecaDone)
                state.City.SetPrestige(this.PublicWorkRules.BibliotekaCityPrestigeBonus(null), null, state);


            // Uses the same neighbour-plus-self scoring as the owned Biblioteka branch above.
            foreach (ITile tile in state.GameTiles.All())
            {
                // Only unowned Bibliotekas are handled here. Owned ones were scored by their
                // owner's tile loop above.
                if (tile.Owner == null && tile.PublicWorkType == PublicWorkType.Biblioteka && bibliotecaDone)
                {
                    IEnumerable<ITile> toCheck = tile.Neighbours(state.GameTiles).Concat(new List<ITile> { tile });
                    foreach (ITile t in toCheck)
                    {
                        if (!t.Owner.HasValue)
                            continue;

                        PlayerState owner = state.Players.First(x => t.Owner.HasValue && x.ID == t.Owner.Value);
                        int influenceBonus = this.PublicWorkRules.BibliotekaAdjacencyInfluenceBonus(t.BuildingType, owner) +
                                             this.PublicWorkRules.BibliotekaAdjacencyInfluenceBonus(t.HousingType, owner);
                        int prestigeBonus = this.PublicWorkRules.BibliotekaAdjacencyPrestigeBonus(t.BuildingType, owner) +
                                            this.PublicWorkRules.BibliotekaAdjacencyPrestigeBonus(t.HousingType, owner);

                        if (influenceBonus != 0)
                        {
                            owner.AdjustInfluence(influenceBonus);
                            _logger?.LogLine($"{owner.Name} got {influenceBonus} influence from a {BuildingTypeHelper.GetName(t.BuildingType)} " +
                                             $"and/or a {BuildingTypeHelper.GetName(t.HousingType)} " +
                                             "adjacent to a finished Biblioteka Marciana at the end of the turn.",LogLevel.Off);
                        }
                        if (prestigeBonus != 0)
                        {
                            state.City.SetPrestige(prestigeBonus, owner, state);
                            _logger?.LogLine($"{owner.Name} got {prestigeBonus} prestige from a {BuildingTypeHelper.GetName(t.BuildingType)}" +
                                         $"and/or a {BuildingTypeHelper.GetName(t.HousingType)} " +
                                             "adjacent to a finished Biblioteka Marciana at the end of the turn.", LogLevel.Off);
                        }
                    }
                }
            }

            // A neutral City Hall pays every player. An owned one already moved ducats between
            // players in the tile loop above.
            if (cityHallDone && !cityHallOwned) //collect from each player if city hall is neutral
            {
                // Each player gets the fee worked out with the neutral flag set to true.
                foreach (PlayerState player in state.Players)
                {
                    int fee = this.PublicWorkRules.CityHallCollectionFee(player, true);
                    player.IncrementAmount(ResourceType.Ducat, fee);
                    _logger?.LogLine($"EOT| {player.Name} earned {fee} ducats from a neutral City Hall.", LogLevel.Off);
                }
            }

            // Settles shortages once per player, starting at FirstPlayer and wrapping past the end
            // of the list. With 4 players and the first at index 2, the order is 2, 3, 0, 1.
            // iterationCount only goes down once the first player is reached.
            Guid firstPlayer = state.RuleStateManager.FirstPlayer;
            int iterationCount = state.Players.Count;
            int playerIndex = 0;

            bool start = false;
            while (iterationCount > 0)
            {
                PlayerState player = state.Players[playerIndex];
                if (player.ID == firstPlayer || start)
                {
                    start = true;
                    // Negative iron, glass, coral, ore and food are covered with influence in that
                    // order, and a ducat deficit is bought back last.
                    if (player.GetAmount(ResourceType.Iron) < 0)
                        AvoidResourceShortageWithInfluence(state, player, ResourceType.Iron);
                    if (player.GetAmount(ResourceType.Glass) < 0)
                        AvoidResourceShortageWithInfluence(state, player, ResourceType.Glass);
                    if (player.GetAmount(ResourceType.Coral) < 0)
                        AvoidResourceShortageWithInfluence(state, player, ResourceType.Coral);
                    if (player.GetAmount(ResourceType.Ore) < 0)
                        AvoidResourceShortageWithInfluence(state, player, ResourceType.Ore);
                    if (player.GetAmount(ResourceType.Food) < 0)
                        AvoidResourceShortageWithInfluence(state, player, ResourceType.Food);
                    if (player.GetAmount(ResourceType.Ducat) < 0)
                        BuyDucatsWithInfluence(-player.GetAmount(ResourceType.Ducat), player);

                    --iterationCount;
                }

                ++playerIndex;
                if (playerIndex == state.Players.Count)
                    playerIndex = 0;
            }
        }
    }
}
