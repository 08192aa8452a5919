/*
 * Builds rich-text markup strings for display: blue underlined links, headings styled by level,
 * and sprite tags, with resource types mapped to sprite names.
 */
using System;
using RulesLibrary.Contracts;
using TransportTypes.Helpers;
using TransportTypes.GameTypes;
using RulesLibrary.Extensions;


namespace RulesLibrary.Implementations.Utilities
{
	public static class TextUtilities
	{
		/// <summary>
		/// The link identifier is the enum name in lower case, and the shown text comes from
		/// GetName, singular or plural.
		/// </summary>
		public static string Link(BuildingType building, bool plural = false)
		{
			return "<color=\"blue\"><u><link=\"" + building.ToString().ToLower() + "\">" + building.GetName(plural) + "</link></u></color>";
		}
		public static string Link(string identifier, string displayText)
		{
			return "<color=\"blue\"><u><link=\"" + identifier + "\">" + displayText + "</link></u></color>";
		}

		/// <summary>
		/// Levels 1 to 4 start on a new line and end with a colon inside bold, underline or italic
		/// tags; any other level returns the title unchanged.
		/// </summary>
		public static string Heading(string title, int level = 1)
        {
			if (level == 1)
			{
				return Environment.NewLine + "<b><u>" + title + ":</u></b>";
			}
			if (level == 2)
			{
				return Environment.NewLine + "<b>" + title + ":</b>";
			}
			if (level == 3)
			{
				return Environment.NewLine + "<u>" + title + ":</u>";
			}
			if (level == 4)
			{
				return Environment.NewLine + "<i>" + title + ":</i>";
			}
			return title;
		}


		/// <summary>
		/// Uses the HelpSprites sprite asset with the given name.
		/// </summary>
		public static string Sprite(string sprite, float fontSize = 0f)
		{
			return Sprite("HelpSprites", sprite, fontSize);
		}

		public static string Sprite(string sprite, string name, float fontSize = 0f)
		{
			// A font size of zero leaves out the size tag.
			if (fontSize != 0f)
				return $"<size={fontSize}><sprite=\"{sprite}\" name=\"{name}\"></size>";
			return "<sprite=\"" + sprite + "\" name=\"" + name + "\">";
		}


		public static string Sprite(ResourceType type, int fontSize = 0)
		{
			return Sprite(SpriteToName(type), fontSize);
		}

		/// <summary>
		/// Unlisted types, such as Crane or Planks, map to an empty name.
		/// </summary>
		public static string SpriteToName(ResourceType type)
		{
			switch (type)
			{
				case ResourceType.Gold:
					return "gold";
				case ResourceType.Iron:
					return "iron";
				case ResourceType.Stone:
					return "stone";
				case ResourceType.Timber:
					return "timber";
				case ResourceType.Weapons:
					return "weapon";
				case ResourceType.Jewellery:
					return "jewellery";
				case ResourceType.Ducat:
					return "coin";
				case ResourceType.Scaffolds:
					return "scaffolds";
				case ResourceType.Tools:
					return "tool";
				case ResourceType.Sculpture:
					return "sculpture";
				case ResourceType.Wheat:
					return "wheat";
				case ResourceType.Workers:
					return "ready";
				default:
					return "";
			}
		}
	}
}
