// using log;
using Match3Engine.Data;
using Match3Engine.Models;
// using model.abilities;
// using model.boards;
// using model.events;
// using view.animations;
// using view.pooling;
// using view.pooling.utils;
// using view.tuts;
// using Util;
using services;

namespace view.board
{
	public class BoardDestructionAbility
	{
		public BoardDestructionAbility() {}
	}
}
