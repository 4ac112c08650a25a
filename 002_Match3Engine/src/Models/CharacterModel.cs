/*
 * Plain data record for a character: its id, name, star threshold, description and default skin.
 */
using System;

namespace Match3Engine.Models
{
	public class CharacterModel
	{
		public String id;
		public String name;
		public int starsThreshold;
		public String description;
		public String defaultSkin;
	}
}
