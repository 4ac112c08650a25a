/*
 * Picks two different random colors from a fixed list, plus the player's slot type when
 * allowPickingBlues is set, keeping only colors present on the board. Every slot matching either
 * color is reset in the model to a normal one-hit slot. Once the model-only conversion finishes,
 * all of those slots are destroyed as one combo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Utils;


namespace Match3Engine.SpecialAbilities
{
	[System.Serializable]
	public class UFOBeam : SpecialAbility
	{
		public static int test = 0;
		public UFOBeam (PlayerControl player) : base (player)
		{
		}


		public override void Use (GameLogic logic)
		{
			base.Use (logic);

			int colorsToCollect = 2;

			List<SlotColor> colors = new List<SlotColor> { SlotColor.Blue, SlotColor.Orange, SlotColor.Purple, SlotColor.Yellow, SlotColor.Pink };
			// Read on every use. A missing param list or key leaves the option false.
			SpecialAbilityModelParam allowPickingBluesParam = Config.additionalParams != null ? Config.additionalParams.FirstOrDefault(param => param.key == "allowPickingBlues") : null;
			bool allowPickingBlues = allowPickingBluesParam != null ? Convert.ToBoolean(allowPickingBluesParam.value) : false;
			if (allowPickingBlues) colors.Add(player.SlotType);
			// Walking backwards keeps RemoveAt from shifting entries not yet checked.
			for (int i = colors.Count - 1; i >= 0; i--)
			{
				if (logic.Board.Count(slot => slot.MatchesWithColor(colors[i])) == 0) colors.RemoveAt(i);
			}

			List <SlotColor> colorsToDestroy = new List<SlotColor>();
			for (int i = 0; i < colorsToCollect; i++)
			{
				SlotColor colorToDestroy = colors.Sample(logic.Random);
				// Removing each pick guarantees that the two chosen colors differ.
				colors.Remove(colorToDestroy);
				colorsToDestroy.Add(colorToDestroy);
			}

			List<Point> points = logic.Board.Where(slot => slot.MatchesWithColor(colorsToDestroy[0]) || slot.MatchesWithColor(colorsToDestroy[1]));

			List<ConvertSlotModel> convertSlotModels = new List<ConvertSlotModel>();
			for (int i = 0; i < points.Count; i++)
			{
				Point point = points[i];
				SlotModel slot = logic.Board[point];
				// Each target becomes a plain single-hit slot before destruction.
				slot.value = SlotValueType.Normal;
				slot.hitPoints = 1;
				convertSlotModels.Add(new ConvertSlotModel(slot, point, ConvertType.Value));
			}

			logic.ConvertSlots(new ConversionModel(convertSlotModels, ConversionOrigin.ModelOnly, SpecialAbilityType.UFOBeam, () => {
				// The combo reuses the same points, with the first as origin.
				ComboModel comboModel = new ComboModel(ComboType.Ability, points, points[0], SpecialAbilityType.UFOBeam);
				logic.DestroyMatches(comboModel);
			}, null));
		}
	}
}
