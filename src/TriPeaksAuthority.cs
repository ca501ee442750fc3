/*
 * Runs the rules and scoring of a TriPeaks solitaire game over a card Supply. Setup creates the
 * Stock, Waste and Joker piles plus a FaceDown and Tableau pile for each of 28 positions, and Deal
 * shuffles from a stored seed and lays out a board by running a text deal script. IsActionAllowed,
 * GetScoreForAction and OnRunAction then judge, score and track each move. A fixed blocker table
 * says which two positions cover each of the 18 lower positions, and a play must flip every
 * face-down card it uncovers in the same action. Clearing the three peaks counts as a cleared
 * board: IsGameWon deals a fresh board instead of ending the game, and Deal may grant a free deal
 * for it. The pile maps built by Setup must exist before any rule or scoring method runs.
 */
using System;
using System.Collections.Generic;
using Torrarex.Core;
using System.Threading.Tasks;
using Torrarex.Core.Utils;
using Torrarex.CardLogic;

namespace Torrarex.Solitaire.TriPeaks
{
    public class TriPeaksAuthority : IGameAuthority, IBonusAuthority
    {
        /// <summary>
        /// Mask for the low 16 bits of CardAction.Tag, where GetScoreForAction stores the chain
        /// count an action reached; a nonzero value marks the action as already scored.
        /// </summary>
        private const int TagChainnumber = 0x0000FFFF;
        /// <summary>
        /// Row i holds the two tableau positions that overlap position i, for the 18 covered
        /// positions 0..17. Peaks 0..2 sit under row two (3..8), which sits under row three
        /// (9..17), which sits under the open bottom row 18..27. For example, tableau 4 is covered
        /// by 10 and 11, and tableau 12 by 21 and 22.
        /// </summary>
        private static readonly int[,] TableauBlockers = new[,]
        {
            {3, 4}, {5, 6}, {7, 8}, {9, 10}, {10, 11}, {12, 13}, {13, 14}, {15, 16}, {16, 17}, {18, 19},
            {19, 20}, {20, 21}, {21, 22}, {22, 23}, {23, 24}, {24, 25}, {25, 26}, {26, 27}
        };

        /// <summary>
        /// The constructor sets this to 3 again; Setup and Reset copy it through MAX_DEALS into
        /// TotalDeals, so a change takes effect at the next Reset.
        /// </summary>
        public int MaxDeals = 3;
        // MAX_DEALS can now be changed dynamically.  Please use this property everywhere instead of 3.
        public virtual int MAX_DEALS
        {
            get
            {
                return MaxDeals;
            }
        }

        /// <summary>
        /// Consecutive tableau-to-waste moves since the last stock draw, kept by OnRunAction and
        /// folded into MaxCardsRemovedWithoutUsingStock.
        /// </summary>
        private int _currentCardsRemovedWithoutUsingStock = 0;

        /// <summary>
        /// Deals taken so far, read back from the supply's deal count in Deal and compared against
        /// TotalDeals to decide whether another deal is possible.
        /// </summary>
        public int CurrentDeal;

        /// <summary>
        /// Deal allowance: starts at MAX_DEALS on Setup and Reset and grows with free deals for
        /// cleared boards and with AddExtraDeals.
        /// </summary>
        public int TotalDeals;


        public int FreeDeals; //Used to hold the number of free deals given to the player when completing a board (and not using the joker).
        /// <summary>
        /// Cleared boards. NumPeaksCleared counts three peaks for each of them, and
        /// GetScoreForAction raises this either at once or after a delay.
        /// </summary>
        protected int NumBoardsCompleted;
        private int _resetCount; // bumped by Reset, so a delayed board count from the game before is dropped
        
        /// <summary>
        /// Two-way maps between a position index 0..27 and its Tableau and FaceDown piles, filled
        /// by Setup; the lookup helpers turn a miss into -1 or null instead of throwing.
        /// </summary>
        private Dictionary<int, Pile> _numToTableau;
        private Dictionary<Pile, int> _tableauToNum;
        private Dictionary<int, Pile> _numToFaceDown;
        private Dictionary<Pile, int> _faceDownToNum;
        /// <summary>
        /// GetRow returns this for the uncovered bottom positions 18..27, and Setup passes it to
        /// CreateCards.
        /// </summary>
        private const int TopRow = 4; // should be the number of rows.

        public event OnTipEventHandler OnTip;
        public event OnBonusEffectEventHandler OnBonusEffect;
        public event OnAuthorityDealEventHanlder OnDealEvent;

        /// <summary>
        /// One entry for each MOVE run that did not start on Stock, true when it started on a peak.
        /// OnRunAction pushes on play and pops on undo, and Deal clears it.
        /// </summary>
        public List<bool> CardsClearedWerePeaks { get; private set; }
        /// <summary>
        /// Longest streak of tableau plays between stock draws since Reset.
        /// </summary>
        public int MaxCardsRemovedWithoutUsingStock { get; private set; }

        /// <summary>
        /// Raised by Deal through OnBoardCleared when a cleared board earns a free deal.
        /// </summary>
        public event EventHandler BoardCleared;

        /// <summary>
        /// Cards played to the waste in the current run without a stock draw. Each one adds 200 to
        /// the next play's score, and the count returns to zero on a stock move, a NEXT or a new
        /// deal.
        /// </summary>
        int _chainNumber;
        /// <summary>
        /// Hint last returned by a cycling GetHintInternal call, used to step on to the following
        /// one.
        /// </summary>
        private CardOp _lastHint;

        /// <summary>
        /// Moves 52 cards from Root to Stock, then one card to each of FaceDown0..17, one to each
        /// bottom tableau Tableau18..27 and one to Waste, leaving 23 in the stock. Tableau 0..17
        /// start empty and take the card of their face-down partner when uncovered.
        /// </summary>
        private const string DefaultDealScript = "BEGIN MOVE Root Stock 52 MOVE Stock FaceDown0 1 MOVE Stock FaceDown1 1 MOVE Stock FaceDown2 1 MOVE Stock FaceDown3 1 MOVE Stock FaceDown4 1 MOVE Stock FaceDown5 1 MOVE Stock FaceDown6 1 MOVE Stock FaceDown7 1 MOVE Stock FaceDown8 1 MOVE Stock FaceDown9 1 MOVE Stock FaceDown10 1 MOVE Stock FaceDown11 1 MOVE Stock FaceDown12 1 MOVE Stock FaceDown13 1 MOVE Stock FaceDown14 1 MOVE Stock FaceDown15 1 MOVE Stock FaceDown16 1 MOVE Stock FaceDown17 1 MOVE Stock Tableau18 1 MOVE Stock Tableau19 1 MOVE Stock Tableau20 1 MOVE Stock Tableau21 1 MOVE Stock Tableau22 1 MOVE Stock Tableau23 1 MOVE Stock Tableau24 1 MOVE Stock Tableau25 1 MOVE Stock Tableau26 1 MOVE Stock Tableau27 1 MOVE Stock Waste 1 END";
        /// <summary>
        /// Script run by Deal. ForceDealScript replaces it, and GenerateDealData builds scripts of
        /// the same MOVE Root form.
        /// </summary>
        protected string DealScript = DefaultDealScript;

        public Supply CardSupply { get; private set; }

        // TriPeaksAuthority is the "Arcade Mode" authority. IDailyTripeaksAuthority overrides this property to return true.
        public virtual bool IsChallenge { get { return false; } }

        /// <summary>
        /// Peaks cleared over the game: three per completed board plus those cleared on the current
        /// board. It is set only while a peak play is scored.
        /// </summary>
        public int NumPeaksCleared { get; private set; }
        
        /// <summary>
        /// Set in IsActionAllowed when the move being checked is a King that is the last card left
        /// on the three peaks; only Setup clears it.
        /// </summary>
        public bool WonWithKing { get; private set; }

        /// <summary>
        /// Links the supply back to this authority; piles and cards are created later by Setup.
        /// </summary>
        public TriPeaksAuthority()
        {
            MaxDeals = 3;
            SuppressBonusAnimations = false;
            CardSupply = new Supply("TriPeaks") { Authority = this };
        }

        public bool SuppressBonusAnimations { get; set; }

        /// <summary>
        /// Creates the fixed piles and the 28 position pairs, then sets the deal counters as Reset
        /// does. TotalDeals takes the MAX_DEALS value current at this moment.
        /// </summary>
        public void Setup()
        {
            CardSupply.AddPile("Stock", "Stock");
            CardSupply.AddPile("Waste", "Waste");
            CardSupply.AddPile("Joker", "Joker");

            _numToTableau = new Dictionary<int, Pile>();
            _tableauToNum = new Dictionary<Pile, int>();
            _numToFaceDown = new Dictionary<int, Pile>();
            _faceDownToNum = new Dictionary<Pile, int>();

            // Every position gets both piles, though the default deal fills only FaceDown0..17 and
            // Tableau18..27.
            for (int i = 0; i < 28; i++)
            {
                int faceDownNum = CardSupply.AddPile("FaceDown" + i, "FaceDown");
                Pile faceDown = CardSupply.GetPile(faceDownNum);

                _numToFaceDown.Add(i, faceDown);
                _faceDownToNum.Add(faceDown, i);

                int tableauNum = CardSupply.AddPile("Tableau" + i, "Tableau");
                Pile tableau = CardSupply.GetPile(tableauNum);

                _numToTableau.Add(i, tableau);
                _tableauToNum.Add(tableau, i);
            }

            CurrentDeal = 0;
            NumBoardsCompleted = 0;
            NumPeaksCleared = 0;
            TotalDeals = MAX_DEALS;
            FreeDeals = 0;
            WonWithKing = false;

            CardSupply.CreateCards(1, TopRow, 1);
        }

        /// <summary>
        /// Returns the authority to its start state for a new game. TotalDeals is read again from
        /// MAX_DEALS, so a changed MaxDeals applies from here.
        /// </summary>
        public virtual void Reset()
        {
            CardSupply.ResetGame();
            _resetCount++;
            RemoveWildCards();
            MaxCardsRemovedWithoutUsingStock = 0;
            _currentCardsRemovedWithoutUsingStock = 0;
            CardsClearedWerePeaks = new List<bool>();
            
            CurrentDeal = 0;
            NumBoardsCompleted = 0;
            NumPeaksCleared = 0;
            TotalDeals = MAX_DEALS;
            FreeDeals = 0;
            
        }
        protected void OnBoardCleared()
        {
            if (BoardCleared != null)
            {
                BoardCleared(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Empties the Joker pile's card list directly, discarding any wild cards granted by
        /// AddWildCard.
        /// </summary>
        private void RemoveWildCards()
        {
            Pile wildCardPile = CardSupply.GetPile("Joker");
            if (wildCardPile != null)
            {
                wildCardPile.GetCards().Clear();
            }
        }
        //returns current deal count
        public int BoardsCompleted()
        {
            return NumBoardsCompleted;
        }
        /// <summary>
        /// Free and extra deals raise TotalDeals, so this can exceed MAX_DEALS minus CurrentDeal.
        /// </summary>
        public int NumDealsLeft()
        {
            return TotalDeals - CurrentDeal;
        }

        /// <summary>
        /// Key under which the seed for deal n is stored; Deal, GetIthDeckSeed and the OPTION check
        /// in IsActionAllowed all build it here, so they agree.
        /// </summary>
        private string ShuffleNumberToString(int dealNum)
        {
            return "+SHUFFLE_" + dealNum;
        }
        protected virtual string GetIthDeckSeed(int i)
        {
            return CardSupply.GetOption(ShuffleNumberToString(i));
        }

        /// <summary>
        /// Shuffles and lays out the next board. It returns false without touching the cards when
        /// the board is not cleared and all TotalDeals deals are used. A win is only checked from
        /// the second deal on, and a cleared board is dealt again even when the allowance is used
        /// up.
        /// </summary>
        public virtual bool Deal()
        {
            OnDealEvent?.Invoke();

            if (CardsClearedWerePeaks == null)
            {
                CardsClearedWerePeaks = new List<bool>();
            }
            CardsClearedWerePeaks.Clear();
           
            CurrentDeal = CardSupply.NumDealsSoFar();   //CurrentDeal is where the player currently is in the game.
            var hasWon = false;
            if (CurrentDeal != 0)
            {
                hasWon = CheckWin();
            }
            if (!hasWon && CurrentDeal >= TotalDeals)
            {
                return false;
            }
            
            CardSupply.PrepareGame(false);
            
            // The first deal uses the game's deck seed; later deals use the seed stored under
            // their own shuffle option.
            string newSeed = CurrentDeal == 0 ? CardSupply.DeckSeed : GetIthDeckSeed(CurrentDeal);

            //send animation flag to trigger shuffle animation.
            if (CardSupply.CardAnimator != null)
                CardSupply.CardAnimator.BeginShuffleAnimation();

            string orig = newSeed;
            // Shuffle returns the seed it actually used, which can differ from the one passed in.
            newSeed = CardSupply.RootPile.Shuffle(newSeed);

            if (orig != newSeed)
            {
                if (CurrentDeal == 0)
                {
                    CardSupply.DeckSeed = newSeed;
                }
                else
                {
                    // The OPTION action is run to store the new seed under this deal's key and
                    // then logged, so the stored option matches what IsActionAllowed later
                    // compares against.
                    var optionAction = new CardAction(CardSupply);
                    optionAction.Parse(new[] { "OPTION", ShuffleNumberToString(CurrentDeal), newSeed });
                    optionAction.Run();
                    CardSupply.LogAction(optionAction);
                }
            }
            CardSupply.OnShuffleCards();
            
            // Rule enforcement and move logging are off while the script's MOVE ops lay out the
            // board.
            CardSupply.EnforceGameRules = CardSupply.LogMoves = false;
            CardAction.RunActions(CardSupply, DealScript);
            // Later deals switch both back on and log a single DEAL action carrying the seed in
            // place of the script's moves; the first deal goes through StartGame instead.
            if (CurrentDeal != 0)
            {
                CardSupply.LogMoves = true;
                CardSupply.LogAction(CardAction.Parse(CardSupply, "DEAL", newSeed));
                CardSupply.ForceDealEvent();
                CardSupply.EnforceGameRules = true;
            }
            else
            {
                CardSupply.StartGame();
            }

            CurrentDeal = CardSupply.NumDealsSoFar();  //Now that the deal is run increment the CurrenDeal.

            // A cleared board earns one deal back while the deals left stay below MAX_DEALS - 1
            // plus the extra deals so far. With MAX_DEALS 3, no extra deals, TotalDeals 3 and
            // CurrentDeal going to 2, deals left is 1, which is under 2, so TotalDeals becomes 4.
            if (hasWon && NumDealsLeft() < MAX_DEALS - 1 + CardSupply.NumExtraDealsSoFar())
            {
                //If the player won and the player has less than the deals (ignoring jokers), reward another free deal.
                TotalDeals++;
                FreeDeals++;
                OnBoardCleared();
            }

            // A new board starts scoring chains from zero.
            _chainNumber = 0;

            return true;
        }

        public void Tick(double playedTime)
        {
            
        }
        private int GetTableauNum(Pile tableau)
        {
            if (_tableauToNum.ContainsKey(tableau))
                return _tableauToNum[tableau];
            return -1;
        }
        private Pile GetTableau(int tableauNum)
        {
            if (_numToTableau.ContainsKey(tableauNum))
                return _numToTableau[tableauNum];
            return null;
        }
        private int GetFaceDownNum(Pile tableau)
        {
            if (_faceDownToNum.ContainsKey(tableau))
                return _faceDownToNum[tableau];
            return -1;
        }
        private Pile GetFaceDown(int tableauNum)
        {
            if (_numToFaceDown.ContainsKey(tableauNum))
                return _numToFaceDown[tableauNum];
            return null;
        }
        public Pile GetFaceDownForTableau(Pile tableau)
        {
            int tableauNum = GetTableauNum(tableau);
            return GetFaceDown(tableauNum);
        }
        /// <summary>
        /// Maps a tableau position to its row: 0..2 are row 1 (the peaks), 3..8 row 2, 9..17 row 3
        /// and 18..27 TopRow. For example, position 12 gives 3. Any pile not in the tableau map,
        /// FaceDown piles included, gives -1.
        /// </summary>
        private int GetRow(Pile pile)
        {
            int num = GetTableauNum(pile);

            if (num < 0) // not a tableau.  Note would include facedowns
                return -1;
            if (num < 3)
                return 1;
            if (num < 9)
                return 2;
            if (num < 18)
                return 3;
            return TopRow;
            
        }
        /// <summary>
        /// Inverts TableauBlockers by returning every covered position whose blocker pair contains
        /// this pile. For example, 19 appears in rows 9 {18,19} and 10 {19,20} and gives tableaus 9
        /// and 10; 18 gives only 9, and a peak gives none.
        /// </summary>
        private List<Pile> GetTableausUnderTableau(Pile tableau)
        {
            List<Pile> res = new List<Pile>();
            if (GetRow(tableau) == 0)
                return res;

            int tableauNum = GetTableauNum(tableau);

            for (int i = 0; i < 18; i++)
            {
                if (TableauBlockers[i, 0] == tableauNum || TableauBlockers[i, 1] == tableauNum)
                    res.Add(GetTableau(i));
            }
            return res;
        }
        /// <summary>
        /// Gets the tableaus revealed by removing the specified pile.
        /// </summary>
        /// <param name="tableau">The tableau.</param>
        /// <returns>List of tableaus covered up by the card being removed</returns>
        public List<Pile> GetTableausRevealedByRemoving(Pile tableau)
        {
            // Keeps only the covered positions whose last remaining coverer is this pile. If
            // Tableau18 and FaceDown18 are empty and Tableau20 still holds a card, removing 19
            // reveals 9 but not 10.
            List<Pile> res = new List<Pile>();
            if (GetRow(tableau) == 0)
                return res;

            List<Pile> tableauUnder = GetTableausUnderTableau(tableau);

            foreach (Pile under in tableauUnder)
            {
                if (IsTheOnlyOneBlocking(tableau, under))
                {
                    res.Add(under);
                }
            }

            return res;
        }
        /// <summary>
        /// A pile is blocked when either of its two covering positions still has a card in its
        /// Tableau or FaceDown pile. butIgnoreThisTableauNum asks whether the pile would be free
        /// once that one coverer is gone, and -1 ignores nothing. Non-tableau piles and bottom-row
        /// positions are never blocked.
        /// </summary>
        private bool IsTableauBlocked(Pile pile, int butIgnoreThisTableauNum)
        {
            if (pile.Type != "Tableau") 
                return false;

            int row = GetRow(pile);
            int tableauNum = GetTableauNum(pile);

            if (tableauNum == -1) // must be a face down, since this is a tableau.
            {
                tableauNum = GetFaceDownNum(pile);
            }

            if (row == TopRow || tableauNum > 17)
                return false;  // If row == TopRow, this is the bottom of the deck so is not blocked.  Or, tableauNum > 17, if this is a faceDown so doesn't even matter.

            int firstBlocker = TableauBlockers[tableauNum, 0];
            int secondBlocker = TableauBlockers[tableauNum, 1];

            // An ignored coverer becomes -1, for which GetTableau returns null, so it is skipped
            // in the Tableau test; the FaceDown test below still uses both original coverer
            // indexes.
            if (firstBlocker == butIgnoreThisTableauNum)
                firstBlocker = -1;
            if (secondBlocker == butIgnoreThisTableauNum)
                secondBlocker = -1;

            Pile firstBlockerPile = GetTableau(firstBlocker);
            Pile secondBlockerPile = GetTableau(secondBlocker);

            if (firstBlockerPile != null && !firstBlockerPile.Empty)
                return true;
            if (secondBlockerPile != null && !secondBlockerPile.Empty)
                return true;

            firstBlockerPile = GetFaceDown(TableauBlockers[tableauNum, 0]);
            secondBlockerPile = GetFaceDown(TableauBlockers[tableauNum, 1]);
            if (firstBlockerPile != null && !firstBlockerPile.Empty)
                return true;
            if (secondBlockerPile != null && !secondBlockerPile.Empty)
                return true;

            return false;
        }
        /// <summary>
        /// Only positions 0..2 are peaks; FaceDown piles and other types map to -1 and are not
        /// peaks.
        /// </summary>
        public bool IsPileAPeak(Pile pile)
        {
            int num = GetTableauNum(pile);
            return num >= 0 && num <= 2;
        }
        /// <summary>
        /// True when blocked is covered now but would be uncovered without blocker, that is, when
        /// blocker is its last coverer.
        /// </summary>
        private bool IsTheOnlyOneBlocking(Pile blocker, Pile blocked)
        {
            if (IsTableauBlocked(blocked) && !IsTableauBlocked(blocked, GetTableauNum(blocker)))
            {
                return true;
            }return false;
        }
        private bool IsTableauBlocked(Pile pile)
        {
            return IsTableauBlocked(pile, -1);
        }
        private bool WasteCanTakeCard(Pile waste, Card card)
        {
            return WasteCanTakeCard(waste, card, false);
        }
        /// <summary>
        /// A card fits when the waste is empty, when either card is a joker, or when the values are
        /// one apart, with Ace and King also counting as adjacent. For example, with a waste
        /// ValueNum of 7, a card of 6 or 8 gives delta 1 or -1 and fits, while 9 gives -2 and does
        /// not. The invalid-move tip fires only on a rejection and only when triggerTips is set.
        /// </summary>
        private bool WasteCanTakeCard(Pile waste, Card card, bool triggerTips)
        {
            // true if waste is empty, or if they are one apart.
            Card topWaste = waste.Top;
            if (topWaste == null)
                return true;

            if (topWaste.Value == CardValue.cvJoker || card.Value == CardValue.cvJoker)
                return true;

            if (topWaste.Value == CardValue.cvAce && card.Value == CardValue.cvKing)
                return true;
            if (topWaste.Value == CardValue.cvKing && card.Value == CardValue.cvAce)
                return true;

            int delta = topWaste.ValueNum - card.ValueNum;

            if (delta == 1 || delta == -1)
                return true;
            
            if (triggerTips && OnTip != null)
            {
                OnTip(this, new TipEventArgs("Tips_TriPeaks_InvalidMove"));
            }

            return false;            
        }
        /// <summary>
        /// Judges a proposed action by its shape. Single NEXT, EXIT and TIP_TAKEN ops, no-ops,
        /// dynamic bonus options and wild-card adds pass, and an OPTION passes only when it matches
        /// the stored seed. Card moves come as one to three MOVE ops: a tableau play must carry one
        /// FaceDown-to-Tableau flip for each position it uncovers. The one side effect is that it
        /// may set WonWithKing.
        /// </summary>
        public bool IsActionAllowed(CardAction action, bool triggerTips)
        {
            if (action == null || action.Ops == null || action.Ops.Count == 0)
                return false;

            CardOp op = action.Ops[0];
            if (action.Ops.Count == 1 && op.Opcode == CardOp.Op.NEXT)
            { // next hand actions are always allowed
                return true;
            }
            if (action.IsNoop())
            {
                return true;
            }
            if (action.Ops.Count == 1 && op.Opcode == CardOp.Op.EXIT)
            { // exit actions are always allowed
                return true;
            }
            if (action.Ops.Count == 1 && op.Opcode == CardOp.Op.TIP_TAKEN)
            {
                return true;
            }
            // If this is a command to add a dynamic bonus option to a deal, allow it.
            if (op.Opcode == CardOp.Op.DYNAMIC_OPTION_ADD)
            {
                return true;
            }
            // If this is a command to add a wild card, allow it.
            if (op.Opcode == CardOp.Op.WILD_CARD_ADD)
            {
                return true;
            }
            // The seed must equal the one already stored under the current deal's shuffle key.
            if (op.Opcode == CardOp.Op.OPTION)
            {  // when loading a game off a script we need to be able to start the random number generator with the correct seed.
                string seed = op.GetDeck(CardOp.eDealParams.Left);
                if (seed == CardSupply.GetOption(ShuffleNumberToString(CurrentDeal)))
                {
                    return true;
                }
                return false;
            }
            
            if (action.Ops.Count == 1) // single card action
            {
                Pile start = op.GetPile(CardOp.eMoveParams.Start);
                Pile finish = op.GetPile(CardOp.eMoveParams.Finish);
                int cont = op.GetNumber(CardOp.eMoveParams.Number);

                // Drawing from Stock or Joker moves exactly one card and is refused once the peaks
                // are cleared, until the next deal.
                if ((start.Type == "Stock" || start.Type == "Joker") && finish.Type == "Waste")
                {
                    if (cont == 1 && !start.Empty && !CheckWin())
                        return true;
                    return false;
                }

                // A lone tableau play is allowed only when it uncovers nothing; otherwise it falls
                // through to false, since the flips must be part of the same action.
                if (start.Type == "Tableau" && finish.Type == "Waste" && cont == 1)
                {
                     if (!start.Empty && WasteCanTakeCard(finish, start.Top, triggerTips))
                     {// if this card isn't blocked 
                         List<Pile> revealed = GetTableausRevealedByRemoving(start);
                         if (GetRow(start) == 0 || revealed.Count == 0)
                         {
                             // The six counts sum to 1 only when the card being played is the last
                             // card on the three peaks, so a King that finishes the board sets
                             // WonWithKing.
                             if (start.Top.Value == CardValue.cvKing && IsPileAPeak(start) && GetTableau(0).Count + GetFaceDown(0).Count
                                 + GetTableau(1).Count + GetFaceDown(1).Count
                                 + GetTableau(2).Count + GetFaceDown(2).Count == 1)
                             {
                                 WonWithKing = true;
                             }
                             return true;
                         }

                     }
                }
            }
            else if (action.Ops.Count == 2)
            { // double card action.  Means a card and facedown
                CardOp op2 = action.Ops[1];
                if (op.Opcode == CardOp.Op.MOVE && op2.Opcode == CardOp.Op.MOVE)
                {
                    Pile start = op.GetPile(CardOp.eMoveParams.Start);
                    Pile finish = op.GetPile(CardOp.eMoveParams.Finish);
                    int cont = op.GetNumber(CardOp.eMoveParams.Number);
                    Pile start2 = op2.GetPile(CardOp.eMoveParams.Start);
                    Pile finish2 = op2.GetPile(CardOp.eMoveParams.Finish);
                    int cont2 = op2.GetNumber(CardOp.eMoveParams.Number);

                    // The flip must take the FaceDown partner of an empty tableau into that
                    // tableau, and that tableau must be the only position the play uncovers.
                    if (start.Type == "Tableau" && finish.Type == "Waste" && start2.Type == "FaceDown" && finish2.Type == "Tableau"
                        && cont == 1 && cont2 == 1 && !start.Empty && !start2.Empty && finish2.Empty 
                        && WasteCanTakeCard(finish, start.Top, triggerTips) && start2 == GetFaceDownForTableau(finish2))
                    {
                        List<Pile> revealed = GetTableausRevealedByRemoving(start);
                        if (revealed.Count == 1 && revealed[0] == finish2)
                        {
                            return true;
                        }
                    }
                }
            }
            else if (action.Ops.Count == 3)
            {
                // triple card action.  Means two cards and a facedown.
                CardOp op2 = action.Ops[1];
                CardOp op3 = action.Ops[2];
                if (op.Opcode == CardOp.Op.MOVE && op2.Opcode == CardOp.Op.MOVE)
                {
                    Pile start = op.GetPile(CardOp.eMoveParams.Start);
                    Pile finish = op.GetPile(CardOp.eMoveParams.Finish);
                    int cont = op.GetNumber(CardOp.eMoveParams.Number);
                    Pile start2 = op2.GetPile(CardOp.eMoveParams.Start);
                    Pile finish2 = op2.GetPile(CardOp.eMoveParams.Finish);
                    int cont2 = op2.GetNumber(CardOp.eMoveParams.Number);
                    Pile start3 = op3.GetPile(CardOp.eMoveParams.Start);
                    Pile finish3 = op3.GetPile(CardOp.eMoveParams.Finish);
                    int cont3 = op3.GetNumber(CardOp.eMoveParams.Number);

                    if (start.Type == "Tableau" && finish.Type == "Waste" && start2.Type == "FaceDown" && finish2.Type == "Tableau"
                        && start3.Type == "FaceDown" && finish3.Type == "Tableau"
                        && cont == 1 && cont2 == 1 && cont3 == 1 && !start.Empty && !start2.Empty && !start3.Empty
                        && finish2.Empty && finish3.Empty && finish3!=finish2
                        && WasteCanTakeCard(finish, start.Top, triggerTips) && start2 == GetFaceDownForTableau(finish2) && start3 == GetFaceDownForTableau(finish3))
                    {
                        List<Pile> revealed = GetTableausRevealedByRemoving(start);
                        // The two flips must fill exactly the two uncovered positions, in either
                        // order; finish3 != finish2 stops both flips from naming the same
                        // position.
                        if (revealed.Count == 2 && 
                            ((revealed[0] == finish2 && revealed[1] == finish3) ||
                             (revealed[1] == finish2 && revealed[0] == finish3)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    
        public bool CanAutoSolve()
        {
            return false;
        }

        /// <summary>
        /// Adds the blocker test to CanPickupCard, so keyboard focus skips covered tableau cards
        /// while pickup itself does not test coverage.
        /// </summary>
        public bool CanKeyboardFocusCard(Card card)
        {
            if (!CanPickupCard(card))
                return false;

            if (card.Pile.Type == "Tableau")
            {
                return !IsTableauBlocked(card.Pile);
            }

            return true;
        }

        /// <summary>
        /// Nothing can be picked up while a blocking animation runs; at other times only tableau
        /// cards can.
        /// </summary>
        public bool CanPickupCard(Card card)
        {
            if (CardSupply.WaitingForBlockingAnimation)
                return false;

            if (card.Pile.Type == "Tableau")
                return true;

            return false;
        }

        public bool CanAcceptCards(Pile pile)
        {
            if (pile.Type == "Waste")
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Never reports a win. When the peaks are clear and no animation is pending, it logs the
        /// seed and deals a new board, which may grant a free deal, and still returns false.
        /// Callers such as CurrentMoveState can therefore trigger a deal just by asking.
        /// </summary>
        public virtual bool IsGameWon()
        {
            if (CardSupply.WaitingForAnimation)
                return false;

            if (CheckWin())
            {
                WriteSolvableDeckLog();

                Deal();
                // This was a logic decision, so that in the event that a player wins a game (or loses), there would
                // be no confusion on what's happening.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Outside challenge mode, writes the deck seed of a cleared board to a log file named with
        /// the local time. The '/' and ':' characters are replaced because Windows file names
        /// cannot contain them.
        /// </summary>
        private void WriteSolvableDeckLog()
        {
            if (!IsChallenge)
                FileManager.Current.WriteTextFileAsync(String.Format("Game: TriPeaks\nSeed: {0}", CardSupply.DeckSeed), "TriPeaksSolvableDeck_" + 
                    DateTime.Now.ToString().Replace('/', '-').Replace(':', '.') + ".log"); //prepare string for file name
        }

        /// <summary>
        /// The board counts as cleared when the three peak positions and their face-down piles are
        /// empty; the rest of the tableau is not inspected.
        /// </summary>
        protected bool CheckWin()
        {
            if (GetTableau(0).Count == 0 && GetFaceDown(0).Count == 0 &&
                GetTableau(1).Count == 0 && GetFaceDown(1).Count == 0 &&
                GetTableau(2).Count == 0 && GetFaceDown(2).Count == 0)
                return true;
            return false;
        }
        
        public int GetCompletedStacks()
        {
            return 0;
        }

        public int CardsChained { get; private set; }
        
        /// <summary>
        /// Scores each tableau-to-waste op as 100 plus 200 for each card already in the chain. It
        /// adds 500, 1000 or 5000 when the play leaves one, two or three peaks cleared, and records
        /// the chain count in the action's tag. A stock move ends the chain, and a NEXT ends it and
        /// scores 0.
        /// </summary>
        public virtual int GetScoreForAction(CardAction action)
        {
            int total = 0;
            foreach (CardOp op in action.Ops)
            {
                Pile start = op.GetPile(CardOp.eMoveParams.Start);
                Pile finish = op.GetPile(CardOp.eMoveParams.Finish);
                if (op.Opcode == CardOp.Op.MOVE && start.Type == "Tableau" && finish.Type == "Waste")
                {
                    int num = GetTableauNum(start);

                    // First scoring with _chainNumber 2 gives 100 + 400 = 500, raises the chain to
                    // 3 and tags the action with 3. Scoring the tagged action again while the
                    // chain is 3 gives 100 + 600 - 200 = 500 and leaves the chain alone.
                    total += 100 + 200 * _chainNumber;
                    // we use the low 16 bits of tag to avoid adding chain numbers repeatedly during Undo.  If
                    // those bits are populated, then don't chain.
                    if ((action.Tag & TagChainnumber) == 0)
                    {
                      _chainNumber++;
                    }
                    else
                    {
                        total -= 200;
                    }


                    // The peak being played counts as already cleared, so the count describes the
                    // board after this move. For example, with peak 0 already empty, playing peak
                    // 1 gives 2 and a 1000-point bonus.
                    if (num < 3)
                    { // peak.  Potentially add bonus points.
                        int peaksClearedSoFar = 0;
                        if ((GetTableau(0).Count == 0 && GetFaceDown(0).Count == 0) || num == 0)
                            peaksClearedSoFar++;
                        if ((GetTableau(1).Count == 0 && GetFaceDown(1).Count == 0) || num == 1)
                            peaksClearedSoFar++;
                        if ((GetTableau(2).Count == 0 && GetFaceDown(2).Count == 0) || num == 2)
                            peaksClearedSoFar++;

                        NumPeaksCleared = NumBoardsCompleted*3 + peaksClearedSoFar;

                        // Only the first scoring of the move that clears the third peak counts a
                        // board.
                        if (peaksClearedSoFar == 3 && (action.Tag & TagChainnumber) == 0)
                        {
                            if (IsChallenge && SuppressBonusAnimations)
                            {
                                // The following line of code is the important code, as "disabled" is used during postprocessing of challenges when run script, which tells us that we
                                // shouldn't delay the player, but still need to keep the logic stuff here to ensure score calculations are identical. This way an
                                // actual counter for boards won is preserved.
                                NumBoardsCompleted++;
                            }
                            else
                            {
                                // The counter goes up 2250 ms later on a worker thread, unless the
                                // game was reset meanwhile. Code that reads NumBoardsCompleted right
                                // after the move still sees the old value.
                                int resetCount = _resetCount;
                                Task.Run(async () =>
                                {
                                    await Task.Delay(2250);
                                    if (resetCount == _resetCount)
                                        NumBoardsCompleted++;
                                });
                            }
                        }

                        int bonusPointsForPeaksCleared = 0;
                        switch (peaksClearedSoFar)
                        {
                            case 1: bonusPointsForPeaksCleared = 500; break;
                            case 2: bonusPointsForPeaksCleared = 1000; break;
                            case 3: bonusPointsForPeaksCleared = 5000; break;
                            default: bonusPointsForPeaksCleared = 0; break;
                        }

                        total += bonusPointsForPeaksCleared;
                        // The points are added either way; the animation event needs listeners, a
                        // nonzero bonus and unsuppressed animations.
                        if (OnBonusEffect != null && bonusPointsForPeaksCleared > 0 &&
                            !SuppressBonusAnimations)
                        {
                            OnBonusEffect(this, new BonusEffectEventArgs(op,
                                bonusPointsForPeaksCleared, new string[] { peaksClearedSoFar.ToString() }));
                        }
                    }
                }
                else if (op.Opcode == CardOp.Op.MOVE && start.Type == "Stock")
                {
                    // A stock draw ends the chain, and the longest chain seen is kept in
                    // CardsChained.
                    if (_chainNumber > CardsChained)
                        CardsChained = _chainNumber;

                    _chainNumber = 0;
                }
                else if (op.Opcode == CardOp.Op.NEXT)
                {
                    if (_chainNumber > CardsChained)
                        CardsChained = _chainNumber;

                    _chainNumber = 0;
                    // Returning here also skips tagging the action with the chain count.
                    return 0; // no points given for next deal.
                }
            }
            // The low bits now hold the chain count reached, marking the action as scored; a count
            // of 0 leaves the action unmarked.
            action.Tag |= _chainNumber;
            return total;
        }
        
        public int GetScoreForTimer(long currTimer, long prevTimer)
        {
            return 0;
        }
        public int GetBonusScore(long totalTimer)
        {
            return 0;
        }

        public int GetMaxScore()
        {
            return Int32.MaxValue;
        }

        public int GetMinScore()
        {
            return 0;
        }
        public int GetStartingScore()
        {
            return 0;
        }
        public virtual int GetStartingTime()
        {
            return 0;
        }

        /// <summary>
        /// Virtual entry point for hints. CurrentMoveState calls GetHintInternal directly, so an
        /// override here does not change auto-deal detection.
        /// </summary>
        public virtual CardOp GetHint( bool cycle = false )
        {
            return GetHintInternal(cycle);
        }

        /// <summary>
        /// Collects candidate moves in order: tableau tops that fit the waste from position 27 down
        /// to 0, then a playable joker, then a stock draw. Each candidate is a one-card MOVE naming
        /// the same pile as start and finish. Without cycle the first candidate is returned; with
        /// cycle, the one after _lastHint is returned, wrapping to the first.
        /// </summary>
        private CardOp GetHintInternal( bool cycle = false )
        {
            var hints = new List<CardOp>();
            Pile pile;
            
            Pile pileWaste = CardSupply.GetPile("Waste");
            // After the default deal, covered positions keep their card in the FaceDown partner,
            // so only face-up cards are tested against the waste here.
            for (int i = 27; i >= 0; --i)
            {
                pile = CardSupply.GetPile("Tableau" + i);
                if (!pile.Empty)
                {
                    if (WasteCanTakeCard(pileWaste, pile.Top))
                    {
                        CardOp co = new CardOp(CardSupply);
                        co.Parse(new[] { "MOVE", pile.Name, pile.Name, "1" });
                        hints.Add(co);
                    }
                }
            }
            pile = CardSupply.GetPile("Joker");
            if (pile.GetCards().Count > 0)
            {
                if (WasteCanTakeCard(pileWaste, pile.Top))
                {
                    CardOp co = new CardOp(CardSupply);
                    co.Parse(new[] { "MOVE", pile.Name, pile.Name, "1" });
                    hints.Add(co);
                }
            }
            // Without cycle, a playable card is preferred, so the stock is offered only when no
            // card fits.
            if (!cycle && hints.Count > 0)
                return hints[0];
            pile = CardSupply.GetPile("Stock");
            if (!pile.Empty)
            {
                CardOp co = new CardOp(CardSupply);
                co.Parse(new[] { "MOVE", "Stock", "Stock", "1" });
                hints.Add(co);
            }
            if (hints.Count > 0)
            {
                if (!cycle) return hints[0];
                if (cycle)
                {
                    if (_lastHint != null)
                    {
                        int i;
                        // Finds _lastHint's position; when it is absent or last, the wrap case
                        // below applies. For example, with hints [Tableau20, Tableau5, Stock], a
                        // last hint of Tableau5 gives Stock and a last hint of Stock gives
                        // Tableau20.
                        for (i = 0; i < hints.Count; i++)
                        {
                            if (hints[i].Equals(_lastHint))
                                break;
                        }
                        if (i >= hints.Count - 1)
                        {
                            _lastHint = hints[0];
                            return _lastHint;
                        }
                        _lastHint = hints[i+1];
                        return _lastHint;
                    }
                    _lastHint = hints[0];
                    return _lastHint;
                }
            }
            
            // With no candidate, an unparsed op is returned; CurrentMoveState reads a NONE opcode
            // as no move.
            return new CardOp(CardSupply);
        }
        public CardAction GetAutomaticMove()
        {
            return null;
        }

        /// <summary>
        /// Reports AutoDeal when no card, joker or stock move is available and deals remain, and
        /// NoMoreMoves when no deals remain. Every other case returns Blocked, including when moves
        /// exist. The IsGameWon call can itself deal a new board.
        /// </summary>
        public virtual MoveState CurrentMoveState()
        {
            if (CardSupply.WaitingForAnimation)
                return MoveState.Blocked;
            if (IsGameWon())
                return MoveState.Blocked;

            if (GetHintInternal().Opcode == CardOp.Op.NONE)
            {
                if (CurrentDeal >= TotalDeals)
                    return MoveState.NoMoreMoves;

                return MoveState.AutoDeal;
            }

            return MoveState.Blocked;
        }

        public void ResetNoMoreMovesState() { }
        public void TriggerTip(TipEventArgs e)
        {
            if (OnTip != null)
            {
                OnTip(this, e);
            }
        }
        /// <summary>
        /// Every MOVE that does not start on Stock, flips and joker draws included, pushes whether
        /// it started on a peak, and undo pops the last entry, so undos must come in reverse order
        /// of runs. Tableau-to-waste moves lengthen the current streak (undo shortens it, never
        /// below 0), and stock moves reset it. The maximum is updated after all ops.
        /// </summary>
        public void OnRunAction(CardAction action, bool undo, bool triggerTips)
        {
            foreach (CardOp op in action.Ops)
            {
                Pile start = op.GetPile(CardOp.eMoveParams.Start);
                Pile finish = op.GetPile(CardOp.eMoveParams.Finish);

                if (op.Opcode == CardOp.Op.MOVE)
                {
                    if (start.Type != "Stock")
                    {
                        if (undo)
                        {
                            CardsClearedWerePeaks.RemoveAt(CardsClearedWerePeaks.Count - 1);
                        }
                        else
                        {
                            CardsClearedWerePeaks.Add(IsPileAPeak(start));
                        }
                    }

                    if (start.Type == "Tableau" && finish.Type == "Waste")
                    {
                        _currentCardsRemovedWithoutUsingStock = Math.Max(0, undo ? _currentCardsRemovedWithoutUsingStock - 1 : _currentCardsRemovedWithoutUsingStock + 1);
                    }
                    else if (start.Type == "Stock")
                    {
                        _currentCardsRemovedWithoutUsingStock = 0;
                    }
                }
            }
            MaxCardsRemovedWithoutUsingStock = Math.Max(_currentCardsRemovedWithoutUsingStock, MaxCardsRemovedWithoutUsingStock);
        }

        // in case an inherited class has some extra code to handle some extra ops (e.g. challenge ops)
        public virtual void OnRunSpecialAction(int tag, bool undo)
        {
            
        }
        public void OnGameOver(List<CardAction> fullActionList, List<CardAction> collapsedActionList)
        {
            
        }

        /// <summary>
        ///  Generates a DealData object that represents what the player can see on his screen.
        ///  Stock and Waste and all Tableau and FaceDowns are put into the Deal string.
        /// </summary>
        /// <returns>DealData object</returns>
        public DealData GenerateDealData()
        {
            // Cards go into deck pile by pile in processing order (Stock, Waste, then Tableau and
            // FaceDown from 27 down to 0), while each pile's MOVE Root clause is prepended, so the
            // script lists the piles in reverse. For example, with 20 stock and 3 waste cards,
            // deck[0..19] hold the stock, deck[20..22] the waste, and the script ends with MOVE
            // Root Waste 3 MOVE Root Stock 20.
            int currentIndex = 0;
            string script = "";
            uint[] deck = new uint[CardSupply.Count];

            // Even though Stock doesn't really matter, the Stock Pile has the entire deck and the rest of the piles are empty.
            // Since only piles with Cards are written into the deal script, we need to add the Stock pile. Otherwise all 
            // cards are dumped into the Waste Pile on the deal which makes the offline player have a bad experience and also 
            // messes up loading other saved games.
            ProcessDealDataForPile("Stock", ref deck, ref script, ref currentIndex);
            ProcessDealDataForPile("Waste", ref deck, ref script, ref currentIndex);

            for (int i = 27; i >= 0; --i)
            {
                ProcessDealDataForPile("Tableau" + i, ref deck, ref script, ref currentIndex);
                ProcessDealDataForPile("FaceDown" + i, ref deck, ref script, ref currentIndex);
            }

            script = "BEGIN " + script + "END";
            
            // The seed is built from the card sequence numbers in the order collected above.
            var seed = Pile.ConstructSeedFromDeck(deck, CardSupply.Count);
            return new DealData(seed.ToString(), script);
        }

        /// <summary>
        /// Adds extra number of deals to current number of deals.
        /// </summary>
        /// <param name="dealsCnt"> number of extra deals added</param>
        /// <param name="logAction"> if the extra deal action needs to be logged in save/replay</param>
        public void AddExtraDeals(int dealsCnt, bool logAction = true)
        {
            // The allowance grows at once; the logged TotalExtraDeal action records it in the
            // saved action list.
            TotalDeals += dealsCnt;

            if (logAction)
                CardSupply.LogAction(CardAction.Parse(CardSupply, "TotalExtraDeal", dealsCnt.ToString()));
        }

        /// <summary>
        /// Adds a wild card to be used. The card is added to the joker pile.
        /// </summary>
        /// <param name="logAction"> if the wild card action needs to be logged in save/replay</param>
        public void AddWildCard(bool logAction = true)
        {
            //find a wild card and add to joker pile
            foreach ( var card in CardSupply.GetCardList())
            {
                // Only a card with both a joker value and a joker suit qualifies, and the first
                // such card in the supply's list is added to the Joker pile.
                if (CardValue.cvJoker == card.Value && CardSuit.csJoker == card.Suit)
                {
                    CardSupply.GetPile("Joker").AddNew(card);
                    CardSupply.WildCardAdded();
                    break;
                }
            }

            if (logAction)
                CardSupply.LogAction(CardAction.Parse(CardSupply, "WildCardAdd"));
        }

        /// <summary>
        /// Takes Current OptInAd buonus type and applies to the current game
        /// </summary>
        /// <param name="bonusType"></param>
        public void ApplyCurrentOptInAdBonus(OptInAdBonusTypes bonusType)
        {
            // Bonus types other than these two are ignored.
            if (bonusType == OptInAdBonusTypes.Plus1DealBonus)
            {
                AddExtraDeals(1);
            }
            else if (bonusType == OptInAdBonusTypes.PlusWildCardBonus)
            {
                AddWildCard();
            }
        }

        #region Reporting Functions

        /// <summary>
        /// Appends the pile's card sequence numbers to deck at currentIndex in pile order and
        /// prepends the pile's MOVE Root clause to script; a missing or empty pile contributes
        /// nothing.
        /// </summary>
        private void ProcessDealDataForPile(string pileName, ref uint[] deck, ref string script, ref int currentIndex)
        {
            Pile pile = CardSupply.GetPile(pileName);

            if (pile != null && !pile.Empty)
            {
                // If the pile is not empty go through all the cards (in that order) and dump them into the array here.
                foreach (var card in pile.GetCards())
                {
                    deck[currentIndex++] = (uint)card.Sequence;
                }
                
                script = "MOVE Root " + pileName + " " + pile.Count + " " + script;
            }
        }

        /// <summary>
        /// A null script restores the default layout.
        /// </summary>
        public void ForceDealScript(string script)
        {
            DealScript = script == null ? DefaultDealScript : script;
        }

        #endregion

        public Action WinSetAction { get; set; }
    }
}
