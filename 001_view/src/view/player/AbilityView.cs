/*
 * Declares AbilityView, an empty class with no members.
 */
using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view.player {
  public class AbilityView {
  }
}
