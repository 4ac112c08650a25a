/*
 * Payload handed to onShuffleBoard handlers: the board model, a ShuffleReason and an Action
 * callback.
 */
using System;
using Match3Engine.Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine
{
	public class ShuffleResponse
	{
		public BoardModel board;
		public ShuffleReason shuffleReason;
		public Action onDoneCallback;
		
		public ShuffleResponse ()
		{}
	}
}
