using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrarex.CardLogic
{
    /// <summary>
    /// A game's cards, piles, options, score and log. The screen plays through DoAction and Undo,
    /// and the Authority decides what is allowed and what it scores.
    /// </summary>
    public class Supply
    {
        private readonly List<Pile> _piles = new List<Pile>();
        private readonly Dictionary<string, Pile> _pilesByName = new Dictionary<string, Pile>();
        private readonly List<Card> _cards = new List<Card>();
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>();
        private readonly List<CardAction> _log = new List<CardAction>();
        private bool _started;

        public Supply(string name)
        {
            Name = name;
            AddPile("Root", "Root");
            RootPile = _piles[0];
        }

        public string Name { get; private set; }

        public IGameAuthority Authority { get; set; }

        /// <summary>
        /// Holds every card that no other pile does.
        /// </summary>
        public Pile RootPile { get; private set; }

        /// <summary>
        /// The first deal's seed.
        /// </summary>
        public string DeckSeed { get; set; }

        public int Score { get; private set; }

        // Set by the screen.
        public bool WaitingForAnimation { get; set; }
        public bool WaitingForBlockingAnimation { get; set; }
        public bool IsWaitingForAds { get; set; }
        public bool IsGamePageLoaded { get; set; }
        public bool IsTimerCountdown { get; set; }
        public ICardAnimator CardAnimator { get; set; }

        // Off while a deal lays the cards out; StartGame turns them on.
        public bool EnforceGameRules { get; set; }
        public bool LogMoves { get; set; }

        public event EventHandler DealForced;
        public event EventHandler CardsShuffled;
        public event EventHandler WildCardArrived;

        public int Count { get { return _cards.Count; } }

        /// <summary>
        /// Adds a pile and returns its index.
        /// </summary>
        public int AddPile(string name, string type)
        {
            var pile = new Pile(name, type);
            _piles.Add(pile);
            _pilesByName[name] = pile;
            return _piles.Count - 1;
        }

        public Pile GetPile(int index)
        {
            return _piles[index];
        }

        /// <summary>
        /// The pile of that name, or null when there is none.
        /// </summary>
        public Pile GetPile(string name)
        {
            Pile pile;
            return _pilesByName.TryGetValue(name, out pile) ? pile : null;
        }

        /// <summary>
        /// Makes decks x suits x 13 cards and the jokers into Root, numbered 1 ... Count.
        /// </summary>
        public void CreateCards(int decks, int suits, int jokers)
        {
            for (int deck = 0; deck < decks; deck++)
                for (int suit = 0; suit < suits; suit++)
                    for (var value = CardValue.cvAce; value <= CardValue.cvKing; value++)
                        AddCard(value, (CardSuit)suit);
            for (int joker = 0; joker < jokers; joker++)
                AddCard(CardValue.cvJoker, CardSuit.csJoker);
        }

        private void AddCard(CardValue value, CardSuit suit)
        {
            var card = new Card(value, suit, _cards.Count + 1);
            _cards.Add(card);
            RootPile.AddNew(card);
        }

        public List<Card> GetCardList()
        {
            return _cards;
        }

        /// <summary>
        /// The option's value, or null when it is not set.
        /// </summary>
        public string GetOption(string name)
        {
            string value;
            return _options.TryGetValue(name, out value) ? value : null;
        }

        internal void SetOption(string name, string value)
        {
            _options[name] = value;
        }

        /// <summary>
        /// Appends the action to the game's log when LogMoves is on.
        /// </summary>
        public void LogAction(CardAction action)
        {
            if (LogMoves)
                _log.Add(action);
        }

        /// <summary>
        /// 0 before the first deal; after it, 1 plus the DEAL records logged.
        /// </summary>
        public int NumDealsSoFar()
        {
            return _started ? 1 + LoggedOps(CardOp.Op.DEAL).Count() : 0;
        }

        /// <summary>
        /// The deals that the logged TotalExtraDeal records added, all together.
        /// </summary>
        public int NumExtraDealsSoFar()
        {
            return LoggedOps(CardOp.Op.TOTAL_EXTRA_DEAL).Sum(op => int.Parse(op.Params[0]));
        }

        private IEnumerable<CardOp> LoggedOps(CardOp.Op opcode)
        {
            return _log.SelectMany(action => action.Ops).Where(op => op.Opcode == opcode);
        }

        /// <summary>
        /// Starts a new game: the log emptied, the score 0, no deal so far and every card in Root.
        /// Options and DeckSeed stay, so the game deals the same boards again.
        /// </summary>
        public void ResetGame()
        {
            _log.Clear();
            Score = 0;
            _started = false;
            ReturnCardsToRoot();
        }

        /// <summary>
        /// Puts every card, jokers too, back in Root before a deal. Deal passes false for the flag,
        /// and the engine does the same either way.
        /// </summary>
        public void PrepareGame(bool newGame)
        {
            ReturnCardsToRoot();
        }

        private void ReturnCardsToRoot()
        {
            foreach (var card in _cards)
                RootPile.AddNew(card);
        }

        /// <summary>
        /// Marks the first deal done and turns the rules and the log on.
        /// </summary>
        public void StartGame()
        {
            _started = true;
            EnforceGameRules = LogMoves = true;
        }

        public void ForceDealEvent()
        {
            DealForced?.Invoke(this, EventArgs.Empty);
        }

        public void OnShuffleCards()
        {
            CardsShuffled?.Invoke(this, EventArgs.Empty);
        }

        public void WildCardAdded()
        {
            WildCardArrived?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs a player's action when the rules allow it, scores it and logs it.
        /// </summary>
        public bool DoAction(CardAction action)
        {
            if (EnforceGameRules && !Authority.IsActionAllowed(action, true))
                return false;

            action.Run();
            // Scored once the ops have run, so the authority sees the card that was played.
            action.Score = Authority.GetScoreForAction(action);
            Score += action.Score;
            Authority.OnRunAction(action, false, true);
            if (action.Tag != 0)
                Authority.OnRunSpecialAction(action.Tag, false);
            LogAction(action);
            return true;
        }

        /// <summary>
        /// Takes back the last logged action when it only moved cards. Deals and bonus records are
        /// not undone.
        /// </summary>
        public bool Undo()
        {
            if (_log.Count == 0)
                return false;

            var action = _log[_log.Count - 1];
            if (!action.Ops.TrueForAll(op => op.Opcode == CardOp.Op.MOVE))
                return false;

            action.Undo();
            Score -= action.Score;
            Authority.OnRunAction(action, true, false);
            if (action.Tag != 0)
                Authority.OnRunSpecialAction(action.Tag, true);
            _log.RemoveAt(_log.Count - 1);
            return true;
        }
    }
}
