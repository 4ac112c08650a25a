/*
 * Plain config record for a medal: id, name, description and an alwaysShow flag.
 */
using System;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class MedalConfigModel
	{
		public String id;
		public String name;
		public String description;
        public bool alwaysShow;
	}
}
