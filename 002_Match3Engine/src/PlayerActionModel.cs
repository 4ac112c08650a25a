/*
 * Describes one player action: who acted, its sequence index, its type, the special or board
 * ability involved, up to two board points and a timestamp. The constructors cover the swap,
 * special-ability and board-ability forms, and Clone copies every field into a new instance.
 */
using Match3Engine.Data;

namespace Match3Engine
{
	public class PlayerActionModel
	{
		public int playerIndex; 
		
		public int index;
		
		public Point a;
		
		public Point b;
		
		public PlayerActionType type;
		
		public SpecialAbilityType abilityType;
		
		public BoardAbilityType boardAbilityType;
		
		//Time when the player grabs a gem
		public float time;
		
		/// <summary>
		/// Swap form: chains through the ability constructor with SpecialAbilityType.None, then
		/// sets b.
		/// </summary>
		public PlayerActionModel(int playerIndex, int actionIndex, PlayerActionType type, Point a, Point b)
			: this(playerIndex, actionIndex, type, SpecialAbilityType.None, a)
		{
			this.b = b;
		}
		
		public PlayerActionModel(int playerIndex, int actionIndex, PlayerActionType type, SpecialAbilityType abilityType, Point a)
			: this(playerIndex, actionIndex, type, abilityType)
		{
			this.a = a;
		}
		
		/// <summary>
		/// Points that are not supplied are set to Point.MinValue rather than left at their
		/// default.
		/// </summary>
		public PlayerActionModel(int playerIndex, int actionIndex, PlayerActionType type, SpecialAbilityType abilityType)
		{
			this.playerIndex = playerIndex;
			this.index = actionIndex;
			this.type = type;
			this.abilityType = abilityType;
			
			this.a = Point.MinValue;
			this.b = Point.MinValue;
		}
		
		/// <summary>
		/// The board-ability constructors leave abilityType at its default value.
		/// </summary>
		public PlayerActionModel(int playerIndex, int actionIndex, PlayerActionType type, BoardAbilityType abilityType)
		{
			this.playerIndex = playerIndex;
			this.index = actionIndex;
			this.type = type;
			this.boardAbilityType = abilityType;
			
			this.a = Point.MinValue;
			this.b = Point.MinValue;
		}
		
		public PlayerActionModel(int playerIndex, int actionIndex, PlayerActionType type, BoardAbilityType abilityType, Point a)
		{
			this.playerIndex = playerIndex;
			this.index = actionIndex;
			this.type = type;
			this.boardAbilityType = abilityType;
			
			this.a = a;
			this.b = Point.MinValue;
		}		
		
		public PlayerActionModel(int playerIndex, int actionIndex, PlayerActionType type, BoardAbilityType abilityType, Point a, float time)
		{
			this.playerIndex = playerIndex;
			this.index = actionIndex;
			this.type = type;
			this.boardAbilityType = abilityType;
			
			this.a = a;
			this.b = Point.MinValue;
			
			this.time = time;
		}
		
		/// <summary>
		/// Leaves every field at its type default, so a and b are not set to Point.MinValue.
		/// </summary>
		public PlayerActionModel ()
		{
			
		}
		
		/// <summary>
		/// Starts from the special-ability constructor, then copies the board ability, both points
		/// and time, so every field matches the source.
		/// </summary>
		public PlayerActionModel Clone()
		{
			PlayerActionModel cloneObj = new PlayerActionModel (playerIndex, index, type, abilityType);			
			cloneObj.boardAbilityType = boardAbilityType;
			cloneObj.a = a;
			cloneObj.b = b;
			cloneObj.time = time;
			return cloneObj;
		}
		
		public override string ToString ()
		{
			// index and time are not included in this text.
			return string.Format ("[PlayerActionModel playerIndex={0}, type={1}, a={2}, b={3}, abilityType={4}, boardAbilityType={5}]", playerIndex, type, a, b, abilityType, boardAbilityType);
		}
		
	}
}
