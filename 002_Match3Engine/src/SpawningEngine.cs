/*
 * Decides which gem colors go into empty board cells, then nudges the board toward configured
 * counts of possible matches and possible special matches. GameLogic owns the engine and supplies
 * the rules, the config thresholds, the turn and round counters and the random source; every
 * random choice goes through parentGame.Random or logic.Random. Board setup uses
 * GenerateRandomBoard, ShiftExistingCombos and NormalizeRedBlueCount. Refills use
 * CountFillingSlotsAndUpdateColorsDictionary to list empty cells and recount colors, then
 * FillAllEmptySlots or SuperFoceCombo to paint those cells. colorCountDictionary and spawnedColors
 * carry state between these calls and drive color priority, while the Normalize methods recolor
 * single cells, re-run BoardAnalyzer and undo any change that misses its goal, each within a fixed
 * number of tries.
 */
using System;
using Match3Engine.Data;
using Match3Engine.Models;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Utils;
using Point = Match3Engine.Data.Point;
using FixMath.NET;

namespace Match3Engine
{

    public class SpawningEngine
    {
        /// <summary>
        /// Chance out of 100 that NormalizeSpecialMatches tries to add special moves when there are
        /// too few. It starts at 30 and rises by 10 after each failed roll outside the first turn,
        /// so three misses take it 30, 40, 50, 60. It returns to 30 whenever the count is not below
        /// the floor.
        /// </summary>
        public int SpecialComboPercent { get; set; }

        public const int CHAIN_REACTION_REDUCTION_STEP = 25;
        /// <summary>
        /// Starting value that ChainReactionReduction is set to at construction and by
        /// ResetChainComboReduction.
        /// </summary>
        public const int CHAIN_REACTION_REDUCTION = 0;
        /// <summary>
        /// Upper bound on the loop passes in each normalizing routine. Each pass re-analyzes the
        /// whole board, so this limits the cost when the wanted count cannot be reached.
        /// </summary>
        private const int NORMALIZE_TRIES_COUNT = 30;
        private const int BASE_SPECIAL_COMBO_CREATION_PERCENT = 30;
        private const int SPECIAL_COMBO_CREATION_INCREASE_AMOUNT = 10;
        private const int COMMON_COLORS_TRIM = 1;
        /// <summary>
        /// Minimum count of each player color that NormalizeRedBlueCount works toward; see the
        /// worked example there.
        /// </summary>
        private const int PLAYER_COLORED_GEMS_WANTED_AT_INIT = 3;
        /// <summary>
        /// Special gems already on the board count as half a special move each, with integer
        /// division: 3 special gems add 1 and 1 gem adds 0.
        /// </summary>
        private const int specialGemNormalizingDivisor = 2;
        private const int USE_INIT_VALUES_CHANCE = 50;
        /// <summary>
        /// While true, FillAllEmptySlots tries every color at each cell until one forms a combo.
        /// That success, or a combo from SuperFoceCombo, clears the flag.
        /// </summary>
        public bool ForceNextCombo { get; set; }
        /// <summary>
        /// Restricts SuperFoceCombo to blue. It is cleared on every SuperFoceCombo call, whether or
        /// not a combo forms.
        /// </summary>
        public bool ForceBlueCombo { get; set; }

        /// <summary>
        /// Each event is raised only when the matching helper reports success; handlers are
        /// optional and are null-checked before each call.
        /// </summary>
        public event Action onSpecialMatchCountIncreased;
        public event Action onSpecialMatchCountDecreased;
        public event Action onMatchCountChanged;
        /// <summary>
        /// Colors in play, taken as the first colorsCount entries of baseColors. Every color list
        /// and zero-filled count dictionary in this class is built from it.
        /// </summary>
        private List<SlotColor> gameColors;
        private GameLogic parentGame;
        /// <summary>
        /// Count of each in-play color on the board. GenerateRandomBoard and
        /// CountFillingSlotsAndUpdateColorsDictionary rebuild it, and the fill, shift and red/blue
        /// routines adjust it in place.
        /// </summary>
        public Dictionary<SlotColor, int> colorCountDictionary;
        private bool DEBUG = false;
        /// <summary>
        /// Colors placed by FillAllEmptySlots since the last ResetChainComboReduction.
        /// GetColorsPriority adds each of these twice to the board count, which pushes recently
        /// spawned colors down the priority.
        /// </summary>
        public Dictionary<SlotColor, int> spawnedColors;
        /// <summary>
        /// Order matters because Take keeps a prefix: a three-color game uses Blue, Green and Red,
        /// and asking for more than seven colors still yields all seven.
        /// </summary>
        private static List<SlotColor> baseColors = new List<SlotColor>(new SlotColor[]{
            SlotColor.Blue,
            SlotColor.Green,
            SlotColor.Red,
            SlotColor.Yellow,
            SlotColor.Purple,
            SlotColor.Orange,
            SlotColor.White
        });
        /// <summary>
        /// Grows by the configured step through IncreaseChainComboReduction and is set back to zero
        /// by ResetChainComboReduction. GetChainComboReduction caps what it reports at 100, but the
        /// field itself has no cap.
        /// </summary>
        public int ChainReactionReduction = CHAIN_REACTION_REDUCTION;
        /// <summary>
        /// Weight per color, taken from the rules or the config and used by createWeightsList to
        /// bias the spawn roll. It holds all seven base colors, however many are in play.
        /// </summary>
        public Dictionary<SlotColor, int> colorWeights;

        /// <summary>
        /// Builds an engine for another GameLogic and overwrites its state with copies of this
        /// engine's lists and dictionaries, so later changes on one engine do not reach the other.
        /// The constructor still runs in full first, and event subscriptions are not carried over.
        /// </summary>
        public SpawningEngine Clone(GameLogic gameLogic){
            return new SpawningEngine(gameLogic){
                ForceNextCombo = this.ForceNextCombo,
                ForceBlueCombo = this.ForceBlueCombo,
                gameColors = new List<SlotColor>(this.gameColors),
                ChainReactionReduction = this.ChainReactionReduction,
                SpecialComboPercent = this.SpecialComboPercent,
                colorCountDictionary = new Dictionary<SlotColor, int>(this.colorCountDictionary),
                spawnedColors = new Dictionary<SlotColor, int>(this.spawnedColors),
                colorWeights = new Dictionary<SlotColor, int>(this.colorWeights)
            };
        }

        /// <summary>
        /// Derives the color set from the parent game's rules, starts the special-combo chance at
        /// its base value and builds zero counts and the weight map. gameLogic.gameRules is read
        /// here, so it has to be set before construction.
        /// </summary>
        public SpawningEngine(GameLogic gameLogic)
        {
           
            Log("=====================Created on thread " + System.Threading.Thread.CurrentThread.ManagedThreadId,false);
            Log("========================================================",false);
            parentGame = gameLogic;
            this.ForceNextCombo = false;
            
            this.ForceBlueCombo = false;
            spawnedColors = new Dictionary<SlotColor, int>();

            gameColors = baseColors.Take<SlotColor>(parentGame.gameRules.colorsCount).ToList<SlotColor>();
            SpecialComboPercent = BASE_SPECIAL_COMBO_CREATION_PERCENT;
            colorCountDictionary = CreateNewColorCountDictionary();
            colorWeights = CreateColorWeightsMap(parentGame.gameRules.gemWeights);
        }
        /// <summary>
        /// Zeroes the reduction and starts a new spawn tally, so color priority falls back to board
        /// counts alone until colors are spawned again.
        /// </summary>
        public void ResetChainComboReduction()
        {
            ChainReactionReduction = CHAIN_REACTION_REDUCTION;
            spawnedColors = new Dictionary<SlotColor, int>();
        }
        /// <summary>
        /// Returned as a float out of 100: a field value of 125 reads as 100. There is no lower
        /// bound.
        /// </summary>
        public float GetChainComboReduction()
        {
            return Math.Min(100, ChainReactionReduction);
        }
        public void IncreaseChainComboReduction()
        {
            // The step comes from configData, not from CHAIN_REACTION_REDUCTION_STEP.
            ChainReactionReduction += GameLogic.configData.chainReactionChanceReductionStep;
        }

        //Creates a dictionary of colors mapped to weights used for weighted random color selection.
        //Weights are "normalized" to maintain a pseudo-random set of total weight.
        private Dictionary<SlotColor,int> CreateColorWeightsMap(Models.GemsWeightsModel gemWeights){
            // The rules' own weights win; a null value falls back to the shared config weights.
            // NormalizeValues runs on whichever model was chosen, before its fields are copied
            // out.
            var weights = gemWeights!=null ? gemWeights : GameLogic.configData.spawnEngine.gemsWeights;
            weights.NormalizeValues();
            // Every base color gets an entry, so a lookup for any color in play finds a weight.
            var colorWeights = new Dictionary<SlotColor,int>(){
                {SlotColor.Blue, weights.Blue},
                {SlotColor.Orange, weights.Orange},
                {SlotColor.Green, weights.Green},
                {SlotColor.Red, weights.Red},
                {SlotColor.Yellow, weights.Yellow},
                {SlotColor.Purple, weights.Purple},
                {SlotColor.White, weights.White},
            };
            return colorWeights;
        }

        //If there are not enough special possible combos on the board, generates some of them,
        //if there are too many, reduces them
        public void NormalizeSpecialMatches(GameLogic logic, List<Point> relevantPositions = null)
        {
            BoardModel board = logic.Board;
            var specialMoves = BoardAnalyzer.GetPossibleSpecialMoves(board);
            var currentSpecialMatchCount = specialMoves.Count;
            var specialGemCount = GetSpecialGemsCount(board);
            // The value read from the ...Min setting is the floor compared below and the ...Max
            // setting is the ceiling, whatever the local names say.
            var userMinSpecialMoves = GameLogic.configData.spawnEngine.wantedPossibleSpecialMatchesMax;
            var userMaxSpecialMoves = GameLogic.configData.spawnEngine.wantedPossibleSpecialMatchesMin;
            // The initial thresholds apply when no positions are given or during the first round,
            // when Rounds equals RoundsTotal.
            if(relevantPositions == null || logic.Rounds == logic.RoundsTotal){
                userMinSpecialMoves = GameLogic.configData.spawnEngine.initialWantedPossibleSpecialMatchesMax;
                userMaxSpecialMoves = GameLogic.configData.spawnEngine.initialWantedPossibleSpecialMatchesMin;
            }


            // Special gems count at half weight. Example: 1 special move and 3 special gems
            // against a floor of 3 gives 1 + 1 = 2, so the increase branch runs.
            if (specialMoves.Count + specialGemCount / specialGemNormalizingDivisor < userMaxSpecialMoves)
            {
                // The increase is attempted only on a roll under SpecialComboPercent, so specials
                // tend to appear over several refills rather than all at once.
                if (this.parentGame.Random.Range(0, 100) < SpecialComboPercent)
                {
                    if (IncreaseSpecialMoves(logic, specialMoves, userMaxSpecialMoves, relevantPositions))
                    {
                        if (onSpecialMatchCountIncreased != null)
                        {
                            onSpecialMatchCountIncreased();
                        }
                    }
                }
                else{
                    // On the first turn, when Turns equals TurnsTotal, a missed roll leaves the
                    // chance unchanged.
                    if(logic.Turns != logic.TurnsTotal)
                        this.SpecialComboPercent += SPECIAL_COMBO_CREATION_INCREASE_AMOUNT;
                }
            }
            else if (specialMoves.Count + specialGemCount / 2 > userMinSpecialMoves)
            {
                if (TryToDecreaseSpecialMoves(board, specialMoves, userMinSpecialMoves, relevantPositions))
                {
                    if (onSpecialMatchCountDecreased != null)
                        onSpecialMatchCountDecreased();
                    this.SpecialComboPercent = BASE_SPECIAL_COMBO_CREATION_PERCENT;
                }
                // The chance returns to its base whether or not the decrease succeeded.
                this.SpecialComboPercent = BASE_SPECIAL_COMBO_CREATION_PERCENT;
            }
            else
            {
                this.SpecialComboPercent = BASE_SPECIAL_COMBO_CREATION_PERCENT;
            }
        }

        /// <summary>
        /// Counts every cell whose slot reports IsSpecial, scanning the full Columns × Rows grid.
        /// </summary>
        private int GetSpecialGemsCount(BoardModel board)
        {
           int specialCount = 0;
            for(var i = 0;i<board.Columns;i++)
            {
                for(var j = 0; j< board.Rows;j++)
                {
                    if(board[i,j].IsSpecial)
                        specialCount++;
                }
            }
            return specialCount;
        }

        /// <summary>
        /// Repeatedly picks a random special move and recolors one cell around its first high-rank
        /// outcome, re-analyzing the board after each pass. It stops after 30 passes, when no
        /// special move remains, or when moves plus gems reach the target. Here special gems count
        /// in full, and their number is taken once, before the loop. Returns true if any pass
        /// recolored a cell.
        /// </summary>
        private bool TryToDecreaseSpecialMoves(BoardModel board, List<PossibleMoveModel> specialMoves, int targetSpecialMovesCount, List<Point> relevantPositions = null)
        {
            var desiredResultFound = false;
            int tries = SpawningEngine.NORMALIZE_TRIES_COUNT;
            var specialGemCount = GetSpecialGemsCount(board);
            while (tries > 0 && specialMoves.Count + specialGemCount > targetSpecialMovesCount && specialMoves.Count > 0)
            {
                //Pick a random one, switch from special to good low level
                var move = specialMoves.Sample(this.parentGame.Random);
                //Find the first special combo in the outcomes - doing this because possible move sometime get 
                //scattered outcomes of normal and special
                var combo = default(ComboModel);
                for (int i = 0; i < move.outcomes.Count; i++)
                {
                    var possibleCombo = move.outcomes[i];
                    // Only the first high-rank outcome is lowered. A move whose outcomes are all
                    // normal leaves combo null and just uses up a try.
                    if (possibleCombo.isHighRank)
                    {
                        combo = possibleCombo;
                        break;
                    }
                }
                //The selected move may not have a combo with special in the outcome list.
                if (combo != null)
                {
                    if (TryToLowerComboRank(board, combo, relevantPositions))
                    {
                        desiredResultFound = true;
                    }
                }
                // The board is re-analyzed after every attempt so the next sample comes from
                // current moves; the old list may hold moves the last recolor already removed.
                specialMoves = BoardAnalyzer.GetPossibleSpecialMoves(board);
                tries--;
            }

            return desiredResultFound;
        }
        //Changes the color of a tile two steps away from the combo origin, so it no longer matches the combo color
        private bool TryToLowerComboRank(BoardModel board, ComboModel special, List<Point> relevantPositions = null)
        {
            bool foundResult = false;
            Point special_origin = special.origin;
            SlotColor special_color = SlotColor.Empty;
            //Find the color
            foreach (var combo in special.positions)
            {
                if (combo != special.origin)
                {
                    special_color = board[combo].color;
                }
            }
            //Check on left and right side:
            Point leftNeighbour = new Point(special_origin.x - 2, special_origin.y);
            Point rightNeighbour = new Point(special_origin.x + 2, special_origin.y);
            Point upTop = new Point(special_origin.x, special_origin.y - 2);
            Point upBottom = new Point(special_origin.x, special_origin.y + 2);
            // For an origin at (4,4) the cells checked are (2,4), (6,4), (4,2) and (4,6).
            var leftRightUpDown = new List<Point>(){leftNeighbour, rightNeighbour,upTop, upBottom};
            for (int i = 0; i < leftRightUpDown.Count; i++)
            {
                Point candidate = leftRightUpDown[i];
                bool shouldConsider = true;
                if (relevantPositions != null)
                {
                    shouldConsider = relevantPositions.Contains(candidate);
                }
                if (shouldConsider && board.isPointInBound(candidate) && board[candidate].MatchesWithColor(special_color))
                {
                    //This is our candidate
                    var allColors = GetAllColorsExcept(special_color);
                    var previousColor = board[candidate];
                    var currentCandidate = board[candidate];
                    while (allColors.Count > 0)
                    {
                        //Try another color
                        var colorSelected = allColors.Sample(this.parentGame.Random);
                        currentCandidate.color = colorSelected;
                        board[candidate] = currentCandidate;
                        if (!BoardAnalyzer.IsPartOfCombo(board, candidate) && !BoardAnalyzer.IsPartOfPossibleSpecialMove(board, candidate))
                        {
                            //Hey, we found one, stop consulting it.
                            foundResult = true;
                            break;
                        }
                        allColors.Remove(colorSelected);
                    }
                    // An empty list means every alternative failed, so the slot saved before the
                    // loop is written back.
                    if (allColors.Count == 0)
                    {
                        board[candidate] = previousColor;
                    }
                }
            }
            return foundResult;
        }

        /// <summary>
        /// Picks random possible moves that have at least one normal outcome. For each outcome it
        /// paints one cell just past the run of the combo color with that color, so the swap would
        /// give a longer combo. A paint is kept only if it forms no combo at once; otherwise the
        /// old slot is put back and another candidate is tried. Passes stop once special moves plus
        /// half the special gems reach wantedMin, or after 30 passes, and the result is true when
        /// the loop ends with tries left.
        /// </summary>
        private bool IncreaseSpecialMoves(GameLogic logic, List<PossibleMoveModel> specialMoves, int wantedMin, List<Point> relevantPositions = null)
        {
            BoardModel board = logic.Board;
            int tries = SpawningEngine.NORMALIZE_TRIES_COUNT;
            var specialGemCount = GetSpecialGemsCount(board);
            while (tries > 0 && specialMoves.Count + specialGemCount/2 < wantedMin)
            {
                //Select a random good combo, make it a special combo
                var moves = BoardAnalyzer.GetPossibleMoves(board, true).Where(move => move.outcomes.Exists(outcome => !outcome.isHighRank)).ToList();
                if (moves.Count > 0)
                {
                    var selectedMove = moves.Sample(this.parentGame.Random);
                    foreach (var selectedMoveOutcome in selectedMove.outcomes)
                    {
                        var candidates = GetPossiblePointsToExtendComboToSpecial(board, selectedMoveOutcome);
                        if (candidates.Count > 0)
                        {
                            var selectedColor = GetComboColor(board, selectedMoveOutcome);
                            while (candidates.Count > 0)
                            {
                                var selectedCandidate = candidates.Sample(this.parentGame.Random);
                                // Without relevantPositions every candidate is allowed; with it, a
                                // candidate outside the list is dropped untried.
                                bool shoudlCheck = relevantPositions == null || (relevantPositions != null && relevantPositions.Contains(selectedCandidate));
                                if (shoudlCheck)
                                {
                                    var oldCandidate = board[selectedCandidate];
                                    var newCandidate = board[selectedCandidate];
                                    newCandidate.color = selectedColor;
                                    board[selectedCandidate] = newCandidate;
                                    //To make sure that reording the board after the special does not destory the special: 
                                    var newCombos = BoardAnalyzer.GetAllCombos(logic, new List<Point>() { selectedCandidate });
                                    if (newCombos.Count == 0)
                                    {
                                        // break ends the candidate loop for this outcome only; the
                                        // next outcome of the same move is still extended.
                                        break;
                                    }
                                    board[selectedCandidate] = oldCandidate;

                                }
                                candidates.Remove(selectedCandidate);
                            }
                        }
                    }
                }
                // The special-move list is refreshed only for the loop condition; the next pass
                // samples from a fresh possible-move list anyway.
                specialMoves = BoardAnalyzer.GetPossibleSpecialMoves(board);
                tries--;
            }
            return tries > 0;
        }
        /// <summary>
        /// From the combo origin, walks outward in each in-bound direction past cells that match
        /// the combo color and records the first cell that does not match. Example: origin (3,3), a
        /// red combo, (4,3) and (5,3) red and (6,3) green gives (6,3) for the +x direction. A
        /// direction whose run reaches the edge adds nothing.
        /// </summary>
        private List<Point> GetPossiblePointsToExtendComboToSpecial(BoardModel board, ComboModel combo)
        {
            var result = new List<Point>();
            var comboColor = GetComboColor(board, combo);
            var oppositetSides = new List<Point>() { new Point(-1, 0), new Point(+1, 0), new Point(0, -1), new Point(0, 1) };
            var sidesThatExists = new List<Point>();
            foreach (var oppositeSide in oppositetSides)
            {
                var candidate = combo.origin + oppositeSide;
                if (candidate.x >= 0 && candidate.x < board.Columns && candidate.y >= 0 && candidate.y < board.Rows)
                {
                    sidesThatExists.Add(oppositeSide);
                }
            }
            foreach (var direction in sidesThatExists)
            {
                var candidate = combo.origin + direction;
                while (board.isPointInBound(candidate))
                {
                    if (board[candidate].MatchesWithColor(comboColor))
                    {
                        candidate += direction;
                    }
                    else
                    {
                        result.Add(candidate);
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The origin is skipped, so the color comes from the first other position. A combo that
        /// lists only its origin yields Empty.
        /// </summary>
        private SlotColor GetComboColor(BoardModel board, ComboModel combo)
        {
            foreach (var pos in combo.positions)
            {
                if (pos != combo.origin)
                {
                    return board[pos].color;
                }
            }
            return SlotColor.Empty;
        }
        /// <summary>
        /// Brings the number of possible moves into the configured band. Above the maximum it
        /// recolors cells of random moves until the total drops; below the minimum it plants new
        /// moves with AddNewPossibleMove. Each direction runs at most 30 passes and re-analyzes the
        /// whole board after each one, and a count already inside the band leaves the board
        /// untouched.
        /// </summary>
        public void NormalizePossibleMatches(BoardModel board,GameLogic logic, List<Point> relevantPoints = null)
        {
            //Get all combos
            List<PossibleMoveModel> moves = BoardAnalyzer.GetPossibleMoves(board,true);
            //Select from all combos those with overlap
            var relevantMoves = new List<PossibleMoveModel>(moves);
            // As in NormalizeSpecialMatches, the initial thresholds apply when no points are given
            // or during the first round.
            var userMaxMoves = relevantPoints != null && logic.Rounds != logic.RoundsTotal ? GameLogic.configData.spawnEngine.wantedPossibleMatchesMax :GameLogic.configData.spawnEngine.initialWantedPossibleMatchesMax;
            var userMinMoves = relevantPoints != null && logic.Rounds != logic.RoundsTotal ? GameLogic.configData.spawnEngine.wantedPossibleMatchesMin :GameLogic.configData.spawnEngine.initialWantedPossibleMatchesMin;
            var currentMatchesCount = moves.Count;
            

            if (moves.Count > userMaxMoves)
            {
                Log("Reducing",false);
                
                if (relevantPoints != null)
                {
                    // With points given, only moves touching them are sampled, but the stopping
                    // test still uses the total count. currentMatchesCount then holds the filtered
                    // count, which is used only in the log message.
                    relevantMoves = FilterMovesToOnlyRelevant(moves, relevantPoints);
                   currentMatchesCount = relevantMoves.Count;
                }
                
                int tries = SpawningEngine.NORMALIZE_TRIES_COUNT;
                // The loop also stops when no relevant move is left, since there would be nothing
                // to sample.
                while (tries > 0 && moves.Count > userMaxMoves && relevantMoves.Count>0)
                {
                    //Select randon match
                    var moveToReduce = relevantMoves.Sample(this.parentGame.Random);
                    // The current total is passed as the bar that a recolor must get under.
                    if(TryToChangeColorToReducePossibleMove(board, moves.Count, moveToReduce, relevantPoints))
                    {
                        if(this.onMatchCountChanged != null)
                            this.onMatchCountChanged();
                    }
                    
                    moves = BoardAnalyzer.GetPossibleMoves(board,true);
                    if (relevantPoints != null)
                    {
                        relevantMoves = FilterMovesToOnlyRelevant(moves, relevantPoints);
                    }
                    else
                    {
                        relevantMoves = moves;
                    }
                    tries--;
                }
                if (moves.Count < currentMatchesCount)
                {
                    Log(string.Format("After {0} tries Reduced match count from {1} to {2}", (NORMALIZE_TRIES_COUNT - tries), currentMatchesCount, moves.Count),true);
                }
            }
            else if (moves.Count < userMinMoves) //Add good combo
            {
                int tries = SpawningEngine.NORMALIZE_TRIES_COUNT;
                // Each pass plants at most one move, and other moves can appear or vanish along
                // the way, so the count is re-read from the board every time.
                while (tries > 0 && moves.Count < userMinMoves)
                {
                    if(AddNewPossibleMove(board,relevantPoints))
                    {
                        if(this.onMatchCountChanged != null)
                            this.onMatchCountChanged();
                    }
                   
                    moves = BoardAnalyzer.GetPossibleMoves(board,true);
                    tries--;
                }
                if (tries > 0)
                {
                    Log (("Increased to match count " + moves.Count),true);
                }
                else
                {
                    Log(("Failed to increase " + moves.Count),true); 
                }
            }
        }
        /// <summary>
        /// A move is added once for each of its outcome cells found in relevantPoints. A move
        /// touching several relevant cells appears several times and is more likely to be sampled.
        /// </summary>
        private List<PossibleMoveModel> FilterMovesToOnlyRelevant(List<PossibleMoveModel> moves, List<Point> relevantPoints)
        {
            var newMoves = new List<PossibleMoveModel>();
            foreach (var move in moves)
            {
                foreach (var combo in move.outcomes)
                {
                    foreach (var comboPoint in combo.positions)
                    {
                        if (relevantPoints.Contains(comboPoint))
                        {
                            newMoves.Add(move);
                        }
                    }
                }
            }
            return newMoves;
        }
      
        /// <summary>
        /// Plants one possible move in the pattern drawn below. When the cells diagonally
        /// above-left and above-right of a candidate share a color that the candidate lacks, the
        /// candidate takes that color, so moving it up one row would line up three. The paint is
        /// undone if it makes an immediate combo. Returns after the first success, or false once
        /// every candidate has failed.
        /// </summary>
        private bool AddNewPossibleMove(BoardModel board, List<Point> restrictions = null)
        {
             bool foundResult = false;
             List<Point> candidates = new List<Point>();

             if (restrictions != null)
             {
                 for (int i = 0; i < restrictions.Count; i++)
                 {
                     Point p = restrictions[i];
                     // Candidates need a column on each side and a row above, hence x from 1 to
                     // Columns - 2 and y from 1; restricted points outside these bounds are
                     // dropped.
                     if (p.x > 0 && p.y > 0 && p.x < board.Columns - 1 && p.y < board.Rows)
                     {
                         candidates.Add(p);
                     }
                 }
             }
             else
             {
                 for (int i = 1; i < board.Columns - 1; i++)
                 {
                     for (int j = 1; j < board.Rows; j++)
                     {
                         candidates.Add(new Point(i, j));
                     }
                 }
             }
            while (candidates.Count > 0 && !foundResult)
            {
                var randomCandidate = candidates.Sample(this.parentGame.Random);
                //Case move down and right/left
                //          o
                //       o   c
                //         c
                var nc1 = new Point(randomCandidate.x - 1, randomCandidate.y - 1);
                var c1 = randomCandidate;
                var nc2 = new Point(randomCandidate.x + 1, randomCandidate.y - 1);
                var type = board[nc1].color;
                // A candidate that already matches the pair would add no new move, so it is
                // skipped.
                if (board[nc2].MatchesWithSlot(board[nc1]) && !board[c1].MatchesWithSlot(board[nc1]))
                {
                    var previousColor = board[c1];
                    var candidate = board[c1];
                    candidate.color = type;
                    board[c1] = candidate;
                    if (BoardAnalyzer.IsPartOfCombo(board, c1))
                    {
                        board[c1] = previousColor;
                    }
                    else
                    {
                        foundResult = true;
                    }
                }
                candidates.Remove(randomCandidate);
            }
            return foundResult;
        }

    
        //Given a board and current number of possible combos tries to change one of the slots
        private bool TryToChangeColorToReducePossibleMove(BoardModel board, int currentMovesCount, PossibleMoveModel move, List<Point> relevantPoints)
        {
            var newColor = SlotColor.Empty;
            bool foundResult = false;

            //Decrease match count, how to select the right candidate to change at the perfect cost?
            //One way is changing any part of the move, check if it created other move combos
            //This hopefully simulates "dumb" checks for possible move.
            foreach (var combo in move.outcomes)
            {
                foreach (var candidatePoint in combo.positions)
                {
                    var candidate = candidatePoint;
                    // The swap exchanges a and b, so an outcome cell at one end is really filled
                    // by the gem at the other end, and that gem is the one recolored.
                    if (candidatePoint == move.a)
                    {
                        candidate = move.b;
                    }
                    else if (candidatePoint == move.b)
                    {
                        candidate = move.a;
                    }
                    bool shoudCheck = relevantPoints == null || (relevantPoints != null && relevantPoints.Contains(candidate));
                    if (shoudCheck)
                    {
                        var oldColor = board[candidate];
                        var currentCandidate = board[candidate];
                        var allColors = GetAllColorsExcept(oldColor.color);
                        while (allColors.Count > 0)
                        {
                            //Try another color
                            var tempColor = allColors.Sample(this.parentGame.Random);    
                            currentCandidate.color = tempColor;
                            board[candidate] = currentCandidate;
                            // The whole board is re-analyzed for every color tried, so each
                            // accepted change lowers the real total rather than only this move.
                            if (!BoardAnalyzer.IsPartOfCombo(board, candidate) && BoardAnalyzer.GetPossibleMoves(board,true).Count < currentMovesCount)
                            {
                                //Removes a combo, ok if it is a normal combo
                                newColor = tempColor;
                                foundResult = true;
                                break;
                            }
                            allColors.Remove(tempColor);

                        }
                        //Oops, roll back. Can't deal with this one…
                        if (allColors.Count == 0)
                        {
                            board[candidate] = oldColor;
                        }
                    }
                }
                if (foundResult)
                {
                    break;
                }
            }

            return foundResult;
        }
        
        /// <summary>
        /// Returns a new list that callers can remove from freely. A color not in play leaves the
        /// list complete.
        /// </summary>
        private List<SlotColor> GetAllColorsExcept(SlotColor unwantedColor)
        {
            var allColors = new List<SlotColor>(this.gameColors);
            allColors.Remove(unwantedColor);
            return allColors;
        }
        /// <summary>
        /// Fills every Empty cell row by row, stepping a color index forward by a random amount
        /// from Range(1, 4) modulo the color count so that neighbours in a row tend to differ. Red
        /// and Blue are skipped, one index at a time, once their count reaches
        /// initialMaxWantedUserColorSlots. Counts are rebuilt from zero, so only cells painted here
        /// are counted.
        /// </summary>
        public void GenerateRandomBoard(BoardModel board)
        {
            colorCountDictionary = CreateNewColorCountDictionary();
            var currentColorIndex = parentGame.Random.Range(0, gameColors.Count);
            for (int j = 0; j < board.Rows; j++)
            {
                for (int i = 0; i < board.Columns; i++)
                {
                    if (board[i, j].color == SlotColor.Empty)
                    {
                        var type = gameColors[currentColorIndex];
                        // For special slots the value stored in board.slots is written through the
                        // indexer first, so ToColor starts from that stored slot.
                        if(board.slots[i,j].IsSpecial)
                            board[i,j] = board.slots[i,j];
                        board[i, j] = board[i, j].ToColor(type);
                        if (colorCountDictionary.ContainsKey(type))
                        {
                            colorCountDictionary[type]++;
                        }
                        else
                        {
                            colorCountDictionary[type] = 1;
                        }
                        currentColorIndex = (currentColorIndex + this.parentGame.Random.Range(1, 4)) % gameColors.Count;
                        
                        // A key lookup runs only when the indexed color is Red or Blue, and both
                        // come from gameColors, so the dictionary holds them.
                        while (gameColors[currentColorIndex] == SlotColor.Red && colorCountDictionary[SlotColor.Red] >= GameLogic.configData.spawnEngine.initialMaxWantedUserColorSlots
                        || gameColors[currentColorIndex] == SlotColor.Blue && colorCountDictionary[SlotColor.Blue] >= GameLogic.configData.spawnEngine.initialMaxWantedUserColorSlots)
                        {
                            currentColorIndex = (currentColorIndex + 1) % gameColors.Count;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Scans movable cells row by row and breaks each existing combo. It first tries to swap
        /// the cell with an in-board neighbour, in random order, and keeps a swap only if neither
        /// cell ends up in a combo. Failing that it repaints the cell with a random color found
        /// neither on it nor on its four neighbours and updates the counts; if every color is
        /// adjacent, the cell is left as is.
        /// </summary>
        public void ShiftExistingCombos(BoardModel board)
        {
            //This is a very lazy and expensive algorithm. It doesn't really contribute to gameplay either, but who likes zero matches in a board?
            for (int j = 0; j < board.Rows; j++)
            {
                for (int i = 0; i < board.Columns; i++)
                {
                    Point currentCheck = new Point(i,j);
                    if(!board[currentCheck].movable)
                        continue;
                    if (BoardAnalyzer.IsPartOfCombo(board, currentCheck))
                    {
                        var neighours = new List<Point>(){
                            new Point(currentCheck.x, currentCheck.y-1),
                            new Point(currentCheck.x, currentCheck.y+1),
                            new Point(currentCheck.x-1, currentCheck.y),
                            new Point(currentCheck.x+1, currentCheck.y)
                        }.Shuffle(this.parentGame.Random);

                        var combreaks = false;
                        foreach(var neighbour in neighours)
                        {
                            if(board.Exists(neighbour))
                            {
                                if(this.TryToSwap(board, currentCheck, neighbour))
                                {
                                    combreaks=true;
                                    break;
                                }

                            }
                        }
                        if(!combreaks)
                        {
                            var adjacentColors = this.GerAdjacentColors(board, currentCheck);
                            var allColors = new List<SlotColor>(gameColors);
                            foreach(var color in adjacentColors)
                            {
                                if(allColors.Contains(color))
                                    allColors.Remove(color);
                            }
                            if (allColors.Count == 0)
                                continue;
                            var selectedColor = allColors.Sample(this.parentGame.Random);
                            this.colorCountDictionary[board[currentCheck].color]--;
                            this.colorCountDictionary[selectedColor]++;
                            // The replacement is a new SlotModel built from the color alone.
                            board[currentCheck] = new SlotModel(selectedColor);
                        }                     


                    }
                }
            }
        }
        /// <summary>
        /// Returns the length of the longest run of equal adjacent entries; board is not read.
        /// Example: Red, Red, Blue, Red gives 2, and an empty or one-item list gives 1.
        /// </summary>
        private int GetMaxSequence(List<SlotColor> list, BoardModel board)
        {
            var max = 0;
            var currentSeq = 1;
            for (int i = 0; i < list.Count - 1; i++)
            {
                if (list[i] == list[i + 1])
                {
                    currentSeq += 1;

                }
                else
                {
                    max = Math.Max(max, currentSeq);
                    currentSeq = 1;
                }
            }
            max = Math.Max(max, currentSeq);
            return max;
        }
    
    
        /// <summary>
        /// Swaps only two movable cells of different colors, and keeps the swap only if neither
        /// cell is in a combo afterward; otherwise it swaps back and returns false.
        /// </summary>
        private bool TryToSwap(BoardModel board, Point p1, Point p2)
        {
           var swapped = false;
           if(!board[p1].IsSameSlotColors(board[p2]) && board[p1].movable && board[p2].movable)
           {
                board.Swap(p1,p2);
                if(!BoardAnalyzer.IsPartOfCombo(board, p2) && !BoardAnalyzer.IsPartOfCombo(board, p1))
                {
                    swapped = true;
                }
                else
                {
                    board.Swap(p1,p2);
                }

           }
           return swapped;
        }
        /// <summary>
        /// Starts with the cell's own color, then adds each in-bound orthogonal neighbour's color
        /// that differs from it. Two neighbours of the same color are both listed, so the result
        /// can hold duplicates.
        /// </summary>
        private List<SlotColor> GerAdjacentColors(BoardModel board, Point position)
        {
            var originalColor = board[position].color;
            var result = new List<SlotColor>();
            result.Add(originalColor);
            if (position.x > 0)
            {
                if (originalColor != board[position.x - 1, position.y].color)
                    result.Add(board[position.x - 1, position.y].color);
            }
            if (position.x < board.Columns - 1)
            {
                if (originalColor != board[position.x + 1, position.y].color)
                    result.Add(board[position.x + 1, position.y].color);
            }
            if (position.y > 0)
            {
                if (originalColor != board[position.x, position.y - 1].color)
                    result.Add(board[position.x, position.y - 1].color);
            }
            if (position.y < board.Rows - 1)
            {
                if (originalColor != board[position.x, position.y + 1].color)
                    result.Add(board[position.x, position.y + 1].color);
            }
            return result;

        }
       
        //Computed priority balances total count with priority
        private List<SlotColor> GetColorsPriority()
        {
            List<SlotColor> result = new List<SlotColor>();
            result = new List<SlotColor>(this.gameColors);
            var modifiedColorCountDict = new Dictionary<SlotColor, int>(colorCountDictionary);
            foreach(var spawn in spawnedColors)
            {
                modifiedColorCountDict[spawn.Key] = modifiedColorCountDict[spawn.Key] + spawn.Value*2;
            }
            result = result.OrderBy(a => modifiedColorCountDict[a]).ThenBy(b=> b.ToString()).ToList<SlotColor>();
            return result;
        }
       
        /// <summary>
        /// Rebuilds the color counts from the board and returns the Empty cells in row-major order.
        /// Cells colored None are neither counted nor returned.
        /// </summary>
        public List<Point> CountFillingSlotsAndUpdateColorsDictionary(BoardModel board)
        {
            colorCountDictionary = CreateNewColorCountDictionary();
            var positionsToFill = new List<Point>();
            Point currentPosition = new Point();
            for (int j = 0; j < board.Rows; j++)
            {
                currentPosition.y = j;
                for (int i = 0; i < board.Columns; i++)
                {
                    currentPosition.x = i;
                    var type = board[currentPosition].color;
                    if (board[currentPosition].color == SlotColor.Empty)
                    {
                        positionsToFill.Add(currentPosition);
                    }
                    else if (type != SlotColor.None)
                    {
                        if (colorCountDictionary.ContainsKey(type))
                        {
                            this.colorCountDictionary[type]++;
                        }
                        else
                        {
                            this.colorCountDictionary[type] = 1;
                        }
                    }
                }
            }
            return positionsToFill;
        }


        /// <summary>
        /// Gives each listed cell the score mapped to its color, or 1 for colors missing from the
        /// map, and does nothing when the rules carry no map. A null list means every cell, and a
        /// slot is replaced with a copy only when its score actually changes.
        /// </summary>
        public void SetScoreOverrides(BoardModel board, GameLogic logic, List<Point> positions = null)
        {
            if (logic.gameRules.colorScoreOverride == null)
                return;
            if(positions == null)
                positions = board.GetAll();
            
            foreach(var p in positions)
            {
                var gemColor = board[p].color;
                byte newScore;
                if(logic.gameRules.colorScoreOverride.ContainsKey(gemColor))
                    newScore = (byte)logic.gameRules.colorScoreOverride[gemColor];
                else
                    newScore = 1;
                if(board[p].score!=newScore)
                    board[p] = new SlotModel(board[p]){score = newScore};
            }
        }

        //Fills the given positions with one color at a time until a combo appears
        public void SuperFoceCombo(BoardModel board, List<Point> positionsToFill)
        {
            var colorsToTry = new List<SlotColor>(this.gameColors);
            if (this.ForceBlueCombo)
            {
                colorsToTry = new List<SlotColor>() { SlotColor.Blue };
            }
            else
            {
                colorsToTry = colorsToTry.Shuffle(this.parentGame.Random);
            }
            this.ForceBlueCombo = false;
            foreach (var color in colorsToTry)
            {
                foreach (var position in positionsToFill)
                {
                    board[position] = new SlotModel(color);
                    if (BoardAnalyzer.IsPartOfCombo(board, position))
                    {
                        this.ForceNextCombo = false;
                        return;
                    }
                }
            }
        }
        
    
        //Fills all empty slots, returns whether or not reaction chain level must be raised to prevent freezing
        public bool FillAllEmptySlots(GameLogic logic, BoardModel board, List<Point> positionsToFill, bool isChainReaction)
        {
            var boardModified = false;
            //Normalizing percent of prevent combo against score difference to support rubber banding
            Fix64 maxComboPrevent = (Fix64)GameLogic.configData.spawnEngine.preventComboBaselineChance;
            Fix64 maxMatchPrevent = (Fix64)GameLogic.configData.spawnEngine.preventMatchBaselineChance;
            Fix64 scoreDifferenceMax = (Fix64)GameLogic.configData.spawnEngine.maxDifferenceForPrevent;
            Fix64 scoreDifference = (Fix64)logic.GetScoreDifference(logic.CurrentPlayer.Index);
            // The combo range is 100 minus the baseline when the current player leads, and the
            // baseline otherwise; the lead scales it below.
            var preventComboRange = scoreDifference > Fix64.Zero ? (Fix64)100 - maxComboPrevent : maxComboPrevent;
            // The match range is the baseline when Moves is 0 and the player leads, or when Moves
            // is above 0 and the player does not lead; in the other two cases it is 100 minus the
            // baseline.
            var preventMatchRange = (logic.Moves == 0) == (scoreDifference > Fix64.Zero) ? maxMatchPrevent : (Fix64)100 - maxMatchPrevent;

            //Normalizing score difference
            var normalizedScoreDifference = scoreDifference;
            // The lead is clamped to plus or minus maxDifferenceForPrevent so the scaled term
            // stays within one range either way.
            if (normalizedScoreDifference > scoreDifferenceMax)
                normalizedScoreDifference = scoreDifferenceMax;
            if (normalizedScoreDifference < -scoreDifferenceMax)
                normalizedScoreDifference = -scoreDifferenceMax;

            // The spawn-bonus difference always lowers combo prevention. It lowers match
            // prevention once moves have been made and raises it when Moves is 0.
            var userMatchesPriorityValue = logic.CurrentPlayer.Model.spawnBonus - logic.CurrentOpponent.Model.spawnBonus;
            int normalizedUserMatchesPriorityValueForComboRange;
            int normalizedUserMatchesPriorityValueForMatchRange;
            if (logic.Moves > 0)
            {
                normalizedUserMatchesPriorityValueForComboRange = -userMatchesPriorityValue;
                normalizedUserMatchesPriorityValueForMatchRange = -userMatchesPriorityValue;
            }
            else
            {
                normalizedUserMatchesPriorityValueForComboRange = -userMatchesPriorityValue;
                normalizedUserMatchesPriorityValueForMatchRange = userMatchesPriorityValue;
            }

            var calculatedComboPrevent = 0;
            var calculatedMatchPrevent = 0;
            if (logic.Rounds == logic.RoundsTotal)
            {
                calculatedComboPrevent = 100;
                calculatedMatchPrevent = 100;
            }
            else
            {
                calculatedComboPrevent = (int)maxComboPrevent;
                calculatedMatchPrevent = (int)maxMatchPrevent;

                if (GameLogic.configData.spawnEngine.rubberBanding)
                {
                    // A rules-level refill override replaces both rubber-banded values outright;
                    // the bonus offset and the clamp below still apply.
                    if (logic.gameRules.refillLogicOverride != null)
                    {
                        calculatedMatchPrevent = logic.gameRules.refillLogicOverride.preventMatchChance;
                        calculatedComboPrevent = logic.gameRules.refillLogicOverride.preventComboChance;
                    }
                    else
                    {
                        // Example: baseline 50, maximum difference 1000 and a lead of 500 give a
                        // range of 50 and 50 + 0.5 × 50 = 75; a lead of -500 gives a range of 50
                        // and 50 - 0.5 × 50 = 25.
                        calculatedComboPrevent = (int)Fix64.Round((maxComboPrevent + (normalizedScoreDifference / scoreDifferenceMax) * preventComboRange));
                        // The sign of the lead is flipped for match prevention when Moves is 0.
                        var scorePreventModifier = logic.Moves > 0 ? normalizedScoreDifference : -normalizedScoreDifference;
                        calculatedMatchPrevent = (int)Fix64.Round((maxMatchPrevent + (scorePreventModifier / scoreDifferenceMax) * preventMatchRange));
                    }
                }

                // Each chance is clamped between its configured minimum and 100 after the bonus
                // offset, so 75 with an offset of -10 and a minimum of 20 becomes 65.
                calculatedComboPrevent = Math.Min(Math.Max(calculatedComboPrevent + normalizedUserMatchesPriorityValueForComboRange, GameLogic.configData.spawnEngine.preventComboMinimumChance), 100);
                calculatedMatchPrevent = Math.Min(Math.Max(calculatedMatchPrevent + normalizedUserMatchesPriorityValueForMatchRange, GameLogic.configData.spawnEngine.preventMatchMinimumChance), 100);
            }
            foreach (var position in positionsToFill)
            {
                // Both decisions are rolled separately for each cell, so neighbouring cells can
                // get different outcomes.
                var preventMatchBool = logic.Random.Range(0, 100) <= calculatedMatchPrevent;
                var preventComboBool = logic.Random.Range(0, 100) <= calculatedComboPrevent;
                // The priority is recomputed for every cell because the counts grow as earlier
                // cells are filled.
                var colorsPriorityList = new List<SlotColor>(this.GetColorsPriority());
                //These weights may be discovered to be not optimal.
                var weights = createWeightsList(colorsPriorityList, GameLogic.configData.spawnEngine.priorityFactor);
                var matchIndex = 0;
                var foundResult = false;
                var candidateColor = colorsPriorityList [matchIndex];

                // The roll picks the first color whose cumulative chance is above it. Example:
                // cumulative values 50, 83 and 100 with a roll of 60 choose the second color. If
                // rounding leaves every entry at or below the roll, the top-priority color stays.
                var randomValue = parentGame.Random.Range(0, 100);
                for (int i = 0; i < weights.Count; i++) {
                    if (randomValue < weights [i]) {
                        candidateColor = colorsPriorityList [i];
                        break;
                    }
                }
                var baseColor = candidateColor;

                board[position] = new SlotModel(candidateColor);
                // A forced combo tries every color in shuffled order at this cell and stops at the
                // first that forms a combo. Prevention is skipped for that cell.
                if (this.ForceNextCombo)
                {

                    var shuffledList = new List<SlotColor>(this.gameColors);
                    shuffledList = shuffledList.Shuffle(this.parentGame.Random);
                    while (matchIndex < shuffledList.Count)
                    {
                        candidateColor = shuffledList[matchIndex];
                        board[position] = new SlotModel(candidateColor);
                        if (BoardAnalyzer.IsPartOfCombo(board, position))
                        {
                            foundResult = true;
                            this.ForceNextCombo = false;
                            break;
                        }
                        matchIndex++;
                    }
                    matchIndex = 0;
                }
                //We both want to avoid combos and matches
                if (!foundResult)
                {
                    candidateColor = baseColor;
                    board[position] = new SlotModel(candidateColor);
                    matchIndex = 0;
                    bool modifiedColor = false;
                    // Walks the priority list from its start while the current color makes a combo
                    // (when combos are prevented) or a possible combo (when matches are
                    // prevented). If the list runs out, the last color tried is kept even if it
                    // still matches.
                    while (matchIndex < colorsPriorityList.Count && (preventComboBool && BoardAnalyzer.IsPartOfCombo(board, position) || (preventMatchBool && BoardAnalyzer.IsPartOfPossibleCombo(logic, position, true))))
                    {
                        if (!modifiedColor)
                        {
                            modifiedColor = true;
                        }
                        candidateColor = colorsPriorityList[matchIndex];
                        matchIndex++;
                        board[position] = new SlotModel(candidateColor);
                    }
                }
                // The chosen color is added to both the chain tally and the board count, which
                // shifts the priority for the next cell.
                if (!spawnedColors.ContainsKey(candidateColor))
                    spawnedColors.Add(candidateColor, 0);
                spawnedColors[candidateColor]++;
                colorCountDictionary[candidateColor]++;
            }
            var inCombos = 0;
            var inMatches = 0;
            var inSpecialMatches = 0;
            foreach (var position in positionsToFill)
            {
                if(BoardAnalyzer.IsPartOfCombo(board, position))
                    inCombos++;
                if (BoardAnalyzer.IsPartOfPossibleMove(board, position))
                    inMatches++;
                if (BoardAnalyzer.IsPartOfPossibleSpecialMove(board, position))
                    inSpecialMatches++;
            }

            return boardModified;
        }
        private string PrintPriority(List<SlotColor> colorsPriorityList, List<float> weights, int selectedChance)
        {
            var result = "Selected Chance ";
            result += selectedChance.ToString();
            result += " ==  ";
            for (int i = 0; i < weights.Count; i++)
            {
                result = result + "| " + weights[i].ToString() + ":" + colorsPriorityList[i].ToString();
            }
            return result;


        }

        //Modified this to use a percentage approach instead of complicated weights / priority balanced system.
        //Color weights override priority balancing, so using a color map of weights mapped to color IDs is now the designer’s way
        //to control the colors!
        //Color weights and priority factor is now expected to be used sparingly, and will result in extremely unbalanced color distribution if they are abused.
        //Priority factor is the count-balancing factor, it is used to manipulate percent chances with the idea of maintaining color balance on the board.
        private List<float> createWeightsListOld(List<SlotColor> colorsPriorityList, float priorityFactor)
        {
            var index = 0;
            var sortFactorAccumulator = 0f;
            var result = new List<float>();
            int length = colorsPriorityList.Count;
            foreach (SlotColor color in colorsPriorityList)
            {
                var tempResult = this.colorWeights[color] * Math.Pow((length - index), priorityFactor);
                sortFactorAccumulator += (float)tempResult;
                result.Add(sortFactorAccumulator);
                index++;
            }

            var modifyResultFactor = 100f / sortFactorAccumulator;
            for (int index2 = 0; index2 < result.Count; index2++)
            {
                result[index2] = result[index2] * modifyResultFactor;
            }
            return result;
        }

        //Fixed point version, returns cumulative chances out of 100 to be compared with a Range(0,100) roll
        private List<int> createWeightsList(List<SlotColor> colorsPriorityList, float priorityFactor)
        {
            var index = 0;
            var sortFactorAccumulator = Fix64.Zero;
            var result = new List<int>();
            int length = colorsPriorityList.Count;
            foreach (SlotColor color in colorsPriorityList)
            {
                var tempResult = (Fix64)this.colorWeights[color] * Fix64.Pow((Fix64)(length - index), (Fix64)priorityFactor);
                sortFactorAccumulator+=tempResult;
                // Each cumulative sum is rounded before scaling, so the last entry can land a
                // point away from 100, for instance 99.
                result.Add((int)Fix64.Round(sortFactorAccumulator));
                index++;
            }
            var modifyResultFactor = (Fix64)100 / sortFactorAccumulator;
            for (int index2 = 0; index2 < result.Count; index2++)
            {
                result[index2] = (int)Fix64.Round(((Fix64) result[index2]) * modifyResultFactor);
            }
            return result;
        }
        //Just normalizing count of blue and reds on the board, it is "fun" if blue count is higher than red
        public void NormalizeRedBlueCount(BoardModel board)
        {
            int numberOfRedsToChange = 0;
            int numberOfBluesToChange = 0;
            // Blue and Red must both be in play, since their counts are read by key. Example: Blue
            // 1 and Red 0 give reds 2 and blues 3. Slots are then painted red while blues is not
            // below reds, three times, and blue twice after that, ending with Red 3 and Blue 3.
            if (colorCountDictionary[SlotColor.Blue] >= colorCountDictionary[SlotColor.Red])
            {
                numberOfRedsToChange = PLAYER_COLORED_GEMS_WANTED_AT_INIT - colorCountDictionary[SlotColor.Blue];
                numberOfBluesToChange = colorCountDictionary[SlotColor.Blue] - colorCountDictionary[SlotColor.Red] + Math.Max(numberOfRedsToChange, 0);
            }
            else
            {
                numberOfBluesToChange = PLAYER_COLORED_GEMS_WANTED_AT_INIT - colorCountDictionary[SlotColor.Red];
                numberOfRedsToChange = colorCountDictionary[SlotColor.Red] - colorCountDictionary[SlotColor.Blue] + Math.Max(numberOfBluesToChange, 0);
            }
            //At the moment of writing this, isPartOfPossibleMove makes sure enough non match-causing slots are left to do this move twice, 
            //in any case after any normalization move, board is expected to be refreshed and call this method again if still required.
            var positions = this.GetFreePositions(board);

            // Each free position is popped once and never retried, so the counters may stay above
            // zero when the stack runs out.
            while ((numberOfRedsToChange > 0 || numberOfBluesToChange > 0) && positions.Count > 0)
            {
                var position = positions.Pop();
                // The color picked depends only on which counter is larger; a tie paints red.
                var slotWantedColor = numberOfRedsToChange > numberOfBluesToChange ? SlotColor.Blue : SlotColor.Red;
                var oldColor = board[position].color;
                var currentSlot = board[position];
                currentSlot.color = slotWantedColor;
                board[position] = currentSlot;
                // A paint that makes a combo or a possible move is reverted when the wanted
                // color's own counter is already used up. Otherwise the opposite color is tried,
                // and the slot is restored if that color also causes a match.
                if (BoardAnalyzer.IsPartOfCombo(board, position) || BoardAnalyzer.IsPartOfPossibleMove(board, position))
                {
                    if (slotWantedColor == SlotColor.Blue && numberOfBluesToChange <= 0 || slotWantedColor == SlotColor.Red && numberOfRedsToChange <= 0)
                    {
                        currentSlot.color = oldColor;
                        board[position] = currentSlot;
                    }
                    else
                    {
                        currentSlot.color = slotWantedColor == SlotColor.Blue ? SlotColor.Red : SlotColor.Blue;
                        board[position] = currentSlot;
                        if (BoardAnalyzer.IsPartOfCombo(board, position) || BoardAnalyzer.IsPartOfPossibleMove(board, position))
                        {
                            currentSlot.color = oldColor;
                            board[position] = currentSlot;
                        }
                        else
                        {
                            if (slotWantedColor == SlotColor.Blue)
                            {
                                numberOfRedsToChange--;
                            }
                            else
                            {
                                numberOfBluesToChange--;
                            }
                            this.colorCountDictionary[slotWantedColor]++;
                            this.colorCountDictionary[oldColor]--;
                        }
                    }
                }
                else
                {
                    if (slotWantedColor == SlotColor.Blue)
                    {
                        numberOfRedsToChange--;
                    }
                    else
                    {
                        numberOfBluesToChange--;
                    }
                    this.colorCountDictionary[slotWantedColor]++;
                    this.colorCountDictionary[oldColor]--;
                }
            }
        }
        /// <summary>
        /// Collects, column by column, every cell that is neither Red nor Blue and not part of a
        /// possible move. Because it is a stack, the last cell found, at the highest column and
        /// row, is popped first.
        /// </summary>
        private Stack<Point> GetFreePositions(BoardModel board)
        {
            var result = new Stack<Point>();
            for (int i = 0; i < board.Columns; i++)
            {
                for (int j = 0; j < board.Rows; j++)
                {
                    var position = new Point(i, j);
                    var color = board[i, j].color;
                    if (!BoardAnalyzer.IsPartOfPossibleMove(board, position) && color != SlotColor.Red && color != SlotColor.Blue)
                    {
                        result.Push(position);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Gives every in-play color a zero count, so later increments and lookups for those colors
        /// find a key.
        /// </summary>
        public Dictionary<SlotColor, int> CreateNewColorCountDictionary()
        {
            var result = new Dictionary<SlotColor, int>();
            foreach (var color in gameColors)
            {
                result[color] = 0;
            }

            return result;
        }
        private void Log(string text, bool overrideDebug = false)
        {
        }
    }
}
