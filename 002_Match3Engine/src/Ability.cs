/*
 * Base for a player ability that gathers board positions and swaps from the user before it is
 * used. The gathered input and both fill counters live on the player's model, not on the ability,
 * so abilities that share a player share that state. Activate sizes fresh arrays from the required
 * counts. FillPosition and FillSwap then append entries until GotEnoughUserActions reports both
 * arrays are full, and Use or Deactivate clears the activated flag.
 */
using System;
using System.Linq;
using Match3Engine.Models;
using Match3Engine.Data;

namespace Match3Engine
{
	[Serializable]
	public abstract class Ability
	{
		protected PlayerControl player;

		public abstract bool IsActivated { get; set; }

		public int RequiredPositions { get; set; }

		public int RequiredSwaps { get; set; }

		public Point[] Positions
		{
			get
			{
				return player.Model.Positions;
			}
			set
			{
				player.Model.Positions = value;
			}
		}

		public Point[][] Swaps
		{
			get
			{
				return player.Model.Swaps;
			}
			set
			{
				player.Model.Swaps = value;
			}
		}
		
		protected int currentPositionFilled
        {
            get
            {
				return player.Model.currentPositionFilled;
			}
			set
            {
				player.Model.currentPositionFilled = value;
            }
        }
        protected int currentSwapFilled
        {
            get
            {
                return player.Model.currentSwapFilled;
            }
            set
            {
                player.Model.currentSwapFilled = value;
            }
        }

		protected Ability()
		{
		}

		protected Ability(PlayerControl player, int requiredPositions, int requiredSwaps)
		{
			RequiredPositions = requiredPositions;
			RequiredSwaps = requiredSwaps;
			this.player = player;
		}

		/// <summary>
		/// Copies only the player and the required counts, so the copy reads and writes the same
		/// model state as the source.
		/// </summary>
		protected Ability(Ability ability)
		{
			player = ability.player;
			RequiredPositions = ability.RequiredPositions;
			RequiredSwaps = ability.RequiredSwaps;
		}

		public bool IsRequiredPosition()
		{
			return RequiredPositions > 0;
		}

		public bool IsRequiredSwap()
		{
			return RequiredSwaps > 0;
		}

		/// <summary>
		/// True once both counters reach their array lengths; with 2 required positions and 0
		/// swaps, it turns true after the second FillPosition.
		/// </summary>
		public bool GotEnoughUserActions()
		{
			if (currentPositionFilled >= Positions.Length)
			{
				return currentSwapFilled >= Swaps.Length;
			}
			return false;
		}

		internal virtual void Activate(GameLogic logic)
		{
			IsActivated = true;
			// Point.MinValue marks a slot not yet filled, and resetting the counters to zero
			// discards any earlier input.
			Positions = new Point[RequiredPositions];
			for (int i = 0; i < Positions.Length; i++)
			{
				Positions[i] = Point.MinValue;
			}
			currentPositionFilled = 0;
			Swaps = new Point[RequiredSwaps][];
			currentSwapFilled = 0;
		}

		public virtual bool CanDeactivate()
		{
			// Deactivating is allowed only before any position or swap has been filled.
			if (IsActivated && currentPositionFilled == 0)
			{
				return currentSwapFilled == 0;
			}
			return false;
		}

		public virtual void Deactivate(GameLogic logic)
		{
			if (CanDeactivate())
			{
				IsActivated = false;
			}
		}

		public virtual void Use(GameLogic logic)
		{
			IsActivated = false;
		}

		public virtual bool FillPosition(GameLogic logic, Point position)
		{
			// Rejects a point that was already gathered; callers stop filling once every slot is
			// used, because the counter indexes the array unchecked.
			if (Positions.Contains(position))
			{
				return false;
			}
			Positions[currentPositionFilled] = position;
			currentPositionFilled++;
			return true;
		}

		public virtual bool FillSwap(GameLogic logic, Point a, Point b)
		{
			Point[][] swaps = Swaps;
			for (int i = 0; i < swaps.Length; i++)
			{
				Point[] swap = swaps[i];
				// Null entries are unfilled slots, and a pair matches in either order, so (a, b)
				// and (b, a) count as the same swap.
				if (swap != null && ((swap[0] == a && swap[1] == b) || (swap[0] == b && swap[1] == a)))
				{
					return false;
				}
			}
			Swaps[currentSwapFilled] = new Point[2]
			{
				a,
				b
			};
			currentSwapFilled++;
			return true;
		}

		public virtual bool CheckAvailability(GameLogic logic)
		{
			return true;
		}
	}
}
