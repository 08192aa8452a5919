/*
 * Builds Move objects for each kind of action. Each method fills Type plus the fields that action
 * uses and leaves the rest at their defaults. Trades and prices become Parameter lists of resource
 * and amount, and multi-tile building or upgrade moves turn each (tile, required moves, cranes)
 * tuple into one Parameter. A bank move can be started empty and then grown with
 * AddResourceToBankMove, which merges repeated resources. All methods are static and share no
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.AI
{
    public class MoveFactory
    {
        /// <summary>
        /// The single parameter carries only Amount; its Resource stays at the enum default.
        /// </summary>
        public static Move CreateInfluenceSell(int amount)
        {
            var move = new Move();
            move.Type = MoveType.TradeInfluence;
            move.Parameters = new List<Parameter>()
                {
                    new Parameter()
                    {
                        Amount = amount
                    }
                };
            return move;
        }

        /// <summary>
        /// Resource is set on both the move and its single parameter, and the rival is stored on
        /// the move.
        /// </summary>
        public static Move CreateBankMove(ResourceType resource, int amount, Rival rival)
        {
            var move = new Move();
            move.Type = MoveType.TradeWithBank;
            move.Resource = resource;
            move.Rival = rival;
            move.Parameters = new List<Parameter>()
                {
                    new Parameter()
                    {
                       Amount = amount, Resource = resource
                    }
                };
            return move;
        }

        /// <summary>
        /// Same shape as CreateBankMove, but no Rival is set on the move.
        /// </summary>
        public static Move CreateRivalTradeMove(ResourceType resource, int amount)
        {
            var move = new Move();
            move.Type = MoveType.TradeWithRival;
            move.Resource = resource;
            move.Parameters = new List<Parameter>()
                {
                    new Parameter()
                    {
                       Amount = amount, Resource = resource
                    }
                };
            return move;
        }

        /// <summary>
        /// Starts a bank trade with an empty, non-null Parameters list, ready for
        /// AddResourceToBankMove to fill.
        /// </summary>
        public static Move CreateEmptyBankMove(Rival rival)
        {
            var move = new Move();
            move.Type = MoveType.TradeWithBank;
            move.Rival = rival;
            move.Parameters = new List<Parameter>();
            return move;
        }
        /// <summary>
        /// Merges by resource: the first parameter with a matching Resource gets the amount added,
        /// otherwise a new parameter is appended. For example, [(R, 2)] plus (R, 3) gives [(R, 5)],
        /// and adding (S, 1) then gives [(R, 5), (S, 1)]. Parameters must be non-null, as
        /// CreateEmptyBankMove leaves it. Because Parameter is a class, the += changes the stored
        /// entry in place.
        /// </summary>
        public static void AddResourceToBankMove(ref Move move, ResourceType type, int amount)
        {
            for(var i = 0; i < move.Parameters.Count; i++)
            {
                if (move.Parameters[i].Resource == type)
                {
                    move.Parameters[i].Amount += amount;
                    return;
                }
            }
            move.Parameters.Add(new Parameter()
            {
                Amount = amount,
                Resource = type
            });
        }
        /// <summary>
        /// requiredMoves may be null and is stored as given; the origin becomes a one-element
        /// OriginTiles list.
        /// </summary>
        public static Move CreatePlantingMove(ResourceType planting, Vector3 tile, Vector3 origin, List<Move> requiredMoves = null)
        {
            var move = new Move();
            move.TargetTile = tile;
            move.Type = MoveType.PlantResource;
            move.Resource = planting;
            move.RequiredMoves = requiredMoves;
            move.OriginTiles = new List<Vector3>
            {
                origin
            };
            return move;
        }

        /// <summary>
        /// Each (tile, required moves, cranes) tuple becomes one Parameter, in input order. The
        /// empty list made first is replaced by the projected one. Cranes are kept per parameter
        /// here, and Move.Cranes is not set.
        /// </summary>
        public static Move CreateBuildingMove(BuildingType building, List<(Vector3, List<Move>, int)> tiles)
        {
            var move = new Move();
            move.Parameters = new List<Parameter>();
            move.Type = MoveType.BuildBuilding;
            move.Building = building;
            move.Parameters = tiles.Select(x => new Parameter()
                {
                    TargetTile = x.Item1,
                    RequiredMoves = x.Item2,
                    Cranes = x.Item3
                }
            ).ToList();
            return move;
        }

        /// <summary>
        /// In this single-tile form, cranes go on the move itself, and the lone parameter holds
        /// only the tile and the required moves.
        /// </summary>
        public static Move CreateBuildingMove(BuildingType building, Vector3 tile, int cranesUsed,List<Move> requiredMoves)
        {
            var move = new Move();
            move.Parameters = new List<Parameter>();
            move.Type = MoveType.BuildBuilding;
            move.Building = building;
            move.Cranes = cranesUsed;
            move.Parameters = new List<Parameter>()
            {
                new Parameter()
                {
                    TargetTile = tile,
                    RequiredMoves = requiredMoves,
                }
            };
            return move;
        }

        /// <summary>
        /// Mirrors the multi-tile CreateBuildingMove with UpgradeBuilding as the type: one
        /// parameter per tuple, with cranes stored per parameter.
        /// </summary>
        public static Move CreateUpgradeMove(BuildingType building, List<(Vector3, List<Move>, int)> tiles)
        {
            var move = new Move();
            move.Parameters = new List<Parameter>();
            move.Type = MoveType.UpgradeBuilding;
            move.Building = building;
            move.Parameters = tiles.Select(x => new Parameter()
            {
                TargetTile = x.Item1,
                RequiredMoves = x.Item2,
                Cranes = x.Item3
            }
            ).ToList();
            return move;
        }

        /// <summary>
        /// Unlike the single-tile building overload, requiredMoves comes before cranesUsed here;
        /// cranes are stored on the move, not on the parameter.
        /// </summary>
        public static Move CreateUpgradeMove(BuildingType building, Vector3 tile, List<Move>requiredMoves, int cranesUsed)
        {
            var move = new Move();
            move.Parameters = new List<Parameter>();
            move.Type = MoveType.UpgradeBuilding;
            move.Building = building;
            move.Cranes = cranesUsed;
            move.Parameters = new List<Parameter>()
            {
                new Parameter()
                {
                    TargetTile = tile,
                    RequiredMoves = requiredMoves
                }
            };
            return move;
        }

        /// <summary>
        /// Emits one ConvertResources move per listed amount of each (input, output) pair, with
        /// Item1 as Resource and Item2 as Output. For example, {(A, B): [1, 3]} gives two moves,
        /// one converting 1 and one converting 3. A pair with an empty amount list yields no move.
        /// </summary>
        public static List<Move> CreateConvertMoves(Dictionary<(ResourceType, ResourceType), List<int>> conversions)
        {
            var list = new List<Move>();
            foreach (var c in conversions.Keys)
            {
                foreach (var amount in conversions[c])
                {
                    var move = new Move();
                    move.Parameters = new List<Parameter>();
                    move.Type = MoveType.ConvertResources;
                    move.Parameters.Add(new Parameter()
                    {
                        Resource = c.Item1,
                        Output = c.Item2,
                        Amount = amount
                    });
                    list.Add(move);
                }
            }
            return list;
        }

        /// <summary>
        /// Each price entry becomes a parameter pinned to its amount, with min and max equal to it.
        /// A Weapons parameter is then appended last, with Amount 1, MinAmount 1 and MaxAmount
        /// int.MaxValue. A two-entry price therefore yields three parameters, and an empty price
        /// yields only the weapons one.
        /// </summary>
        public static Move CreateGarrisonMove(Vector3 tile, List<ResourcePriceInfo>price)
        {
            return new Move()
            {
                Type = MoveType.GarrisonTile,
                TargetTile = tile,
                Parameters = price.Select(x => new Parameter()
                {
                    Resource = x.resource,
                    Amount = x.amount,
                    MinAmount = x.amount,
                    MaxAmount = x.amount,
                }).Concat(new List<Parameter>()
                {
                    new Parameter()
                    {
                        Resource = ResourceType.Weapons,
                        Amount = 1,
                        MinAmount = 1,
                        MaxAmount = int.MaxValue
                    }
                }).ToList()
            };
        }

        /// <summary>
        /// Uses the same fixed-amount price parameters as CreateGarrisonMove but without the
        /// weapons entry; an empty price gives an empty list.
        /// </summary>
        public static Move CreateBuyTileMove(Vector3 tile, List<ResourcePriceInfo> price)
        {
            return new Move()
            {
                Type = MoveType.BuyTile,
                TargetTile = tile,
                Parameters = price.Select(x => new Parameter()
                {
                    Resource = x.resource,
                    Amount = x.amount,
                    MinAmount = x.amount,
                    MaxAmount = x.amount,
                }).ToList()
            };
        }

        /// <summary>
        /// Only Type is set; every other field keeps its default.
        /// </summary>
        public static Move CreatePassMove()
        {
            return new Move
            {
                Type = MoveType.Pass,
            };
        }

        /// <summary>
        /// Cranes are written to both the move and its single parameter.
        /// </summary>
        public static Move CreateSingleFoundationMove(PublicWorkType pw, Vector3 tile, List<Move> requiredMoves ,int cranes)
        {
            return new Move
            {
                PublicWorkType = pw,
                Type = MoveType.BuildFoundation,
                Cranes = cranes,
                Parameters = new List<Parameter>()
                {
                    new Parameter()
                    {
                        TargetTile = tile,
                        RequiredMoves = requiredMoves,
                        Cranes = cranes
                    }
                }
            };
        }

        /// <summary>
        /// Same layout as CreateSingleFoundationMove, with BuildStage as the type.
        /// </summary>
        public static Move CreateSingleStageMove(PublicWorkType pw, Vector3 tile, List<Move> requiredMoves, int cranes)
        {
            return new Move
            {
                PublicWorkType = pw,
                Type = MoveType.BuildStage,
                Cranes = cranes,
                Parameters = new List<Parameter>()
                {
                    new Parameter()
                    {
                        TargetTile = tile,
                        RequiredMoves = requiredMoves,
                        Cranes = cranes
                    }
                }
            };
        }
    }
}
