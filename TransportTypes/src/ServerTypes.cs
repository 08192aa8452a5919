using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace TransportTypes
{

    /// <summary>
    /// Indicated information about a player held on the server
    /// </summary>
    public class PlayerDetails
    {
        #region Properties

        /// <summary>
        /// Whether the player is AI or not
        /// </summary>
        public bool UseAi { get; set; } = false;

        /// <summary>
        /// The player traits that are active or inactive for a given player. 
        /// Displayed when viewing a player object in the lobby.
        /// </summary>
        public Dictionary<TraitType, bool> Traits;

        /// <summary>
        /// The players unique identifier, this is used to detect when a player connects and is in the game already
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The players layer. This fixes an issue where AI are able to join on top of an existing player
        /// </summary>
        public int NetworkLayer { get; set; }
        /// <summary>
        /// The players name, this is used when sending messages to the server and verify they are an active member
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The class the player is using, this is displayed in the lobby
        /// </summary>
        public string Class { get; set; }
        /// <summary>
        /// The colour the player has selected, this is displayed in the lobby and used in the game
        /// </summary>
        public ColourStruct Colour { get; set; }
        #endregion

        /// <summary>
        /// Creates a new instance of PlayerDetails
        /// </summary>
        public PlayerDetails()
        {
            // The parameterless constructor leaves Id as Guid.Empty and Colour all zeros, unlike
            // the named constructor.
            Traits = new Dictionary<TraitType, bool>();
        }

        /// <summary>
        /// Creates a new instance of PlayerDetails
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public PlayerDetails(string name, string type)
        {
            // Starts every new player as opaque white until a colour is chosen.
            Colour = new ColourStruct { r = 1, g = 1, b = 1, a = 1 };
            Name = name;
            Class = type;
            Traits = new Dictionary<TraitType, bool>();
            // A fresh Guid per construction, so two players with the same name still get distinct
            // ids.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets the active traits of the player
        /// </summary>
        /// <returns></returns>
        public List<TraitType> GetTraits()
        {
            // Only traits whose value is true are returned; removed traits stay as false keys and
            // are skipped.
            List<TraitType> values = new List<TraitType>();
            foreach (var trait in Traits.Keys)
            {
                if (Traits[trait])
                    values.Add(trait);
            }

            return values;
        }

        /// <summary>
        /// Returns true if the player has the designated trait
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool HasTrait(TraitType type)
        {
            // A trait never added reads as false, the same as one that was removed.
            if (Traits.ContainsKey(type))
                return Traits[type];
            return false;
        }

        /// <summary>
        /// Adds a player trait to the player, useful if a player had a card given to them or they have bought a trait
        /// </summary>
        /// <param name="type"></param>
        public void AddTrait(TraitType type)
        {
            // Re-adding a trait that was removed just flips its stored value back to true.
            if (!Traits.ContainsKey(type))
                Traits.Add(type, true);
            else Traits[type] = true;
        }

        /// <summary>
        /// Removes a player trait from the player
        /// </summary>
        /// <param name="type"></param>
        public void RemoveTrait(TraitType type)
        {
            // The key is kept with a false value rather than deleted, so GetTraits and HasTrait
            // both treat it as absent.
            if (Traits.ContainsKey(type))
                Traits[type] = false;
        }
    }



    /// <summary>
    /// This indicates details about a room within the server, this can be used within lobbies to display information
    /// as well as within the server for searching etc. 
    /// </summary>
    public class RoomDetails
    {
        #region Properties

        /// <summary>
        /// Contains the version of the host client 
        /// </summary>
        public string HostVersion { get; set; }

        /// <summary>
        /// The name of the room
        /// </summary>
        public string RoomName { get; set; } = string.Empty;
        /// <summary>
        /// The number of members within the game
        /// </summary>
        public int MemberCount { get; set; } = 0;
        /// <summary>
        /// This is the name of the player who is hosting
        /// </summary>
        public string Host { get; set; } = string.Empty;
        /// <summary>
        /// This is a list of the members currently within the game.
        /// </summary>
        public List<MemberDetails> Members { get; set; } = new List<MemberDetails>();

        /// <summary>
        /// This is the password of the room, if this is empty anyone can join. 
        /// </summary>
        public string Password{ get; set; } = string.Empty;
        /// <summary>
        /// This is the room identifier, this is used for the server to correctly register the number of clients within a room
        /// and close down the room when there are no more. 
        /// </summary>
        public Guid RoomKey { get; set; } = Guid.NewGuid();

        /// <summary>
        /// This is the name of the save that has been loaded into the room, this prevents another host from loading
        /// the same save game. 
        /// </summary>
        public string SaveGameInUse { get; set; } = string.Empty; 
        #endregion

        /// <summary>
        /// Indicates whether the game has started, this is used by reconnection attempts so they know what save file
        /// to use and to activate the game when reconnecting. 
        /// </summary>
        public bool GameStarted = false;

        /// <summary>
        /// Clone the room details
        /// </summary>
        /// <returns></returns>
        public RoomDetails Clone()
        {
            // Strings and the Guid are immutable, so copying them is enough; only Members needs a
            // deep copy.
            var inst = new RoomDetails
            {
                RoomName = RoomName,
                MemberCount = MemberCount,
                Host = Host,
                Password = Password,
                SaveGameInUse = SaveGameInUse,
                GameStarted = GameStarted,
                RoomKey = RoomKey,
                HostVersion = HostVersion
            };

            // A new list so changes to the clone's members never affect this room.
            inst.Members = new List<MemberDetails>();

            // Throws if Members has been set to null.
            foreach (var member in Members)
                inst.Members.Add(member.Clone());

            return inst;
        }
    }


    /// <summary>
    /// Contains details about a member
    /// </summary>
    public class MemberDetails
    {
        #region Properties
        /// <summary>
        /// Member name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version of the game the player is using
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Indicates whether they are connected within the game instance or not, this is 
        /// needed for reconnections.
        /// </summary>
        public bool ConnectedInGame { get; set; } = false; 
        #endregion


        public MemberDetails() { }

        public MemberDetails(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Clone the member details for each member.
        /// </summary>
        /// <returns></returns>
        public MemberDetails Clone()
        {
            // All three properties are copied; any new property must be added here too.
            return new MemberDetails {Name = Name, ConnectedInGame = ConnectedInGame, Version = Version};
        }
    }
}
