/*
 * Plays one TriPeaks game from the command line. The first argument is a deck seed, and any
 * KEY=VALUE arguments after it pick and set up a daily challenge authority. Each pass reads the
 * authority's move state. It then plays the highest uncovered card onto the waste or else draws
 * from the stock, and deals a new board when neither works. It exits with 0 on a won challenge, on
 * NoMoreMoves or Loss, or when no deal is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.Solitaire.TriPeaks;

// Does a game screen's part: creates an authority, deals and sends moves through its card supply.
// Usage: SEED [KEY=VALUE ...]; with a challenge's keys it plays that daily challenge.
if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- SEED [KEY=VALUE ...]");
    return 1;
}

var seed = args[0];
// Each argument splits at its first '=' only, so a value may itself contain '='. An argument with
// no '=' gets an empty value, and a repeated key makes ToDictionary throw.
var param = args.Skip(1).Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");

// The first challenge key present, checked in this order, picks the authority; with none of them
// it is a plain game.
TriPeaksAuthority authority =
    param.ContainsKey("SCOREREQUIRED") ? new AchieveScoreDailyTripeaksAuthority(param) :
    param.ContainsKey("BOARDSTOCLEAR") ? new ClearBoardsDailyTripeaksAuthority(param) :
    param.ContainsKey("CARDTOPLAY") ? new PlayCardDailyTripeaksAuthority(param) :
    param.ContainsKey("NUMBERTOPLAY") ? new PlayValuesDailyTripeaksAuthority(param) :
    new TriPeaksAuthority();
var supply = authority.CardSupply;
authority.Setup();
if (authority is IDailyTripeaksAuthority daily)
{
    // A daily authority takes the seed as a one-item DeckSeeds list. The page-loaded flag that a
    // screen would set is set here.
    daily.DeckSeeds = new List<string> { seed };
    supply.IsGamePageLoaded = true;
}
else
{
    supply.DeckSeed = seed;
}

authority.Deal();
int board = authority.CurrentDeal;
Console.WriteLine($"Board {board}: waste {supply.GetPile("Waste").Top}");

while (true)
{
    if (authority.IsChallenge && authority.IsGameWon())
    {
        Console.WriteLine($"Won the challenge with score {supply.Score}");
        return 0;
    }

    var state = authority.CurrentMoveState();
    // A changed deal number means the authority dealt a board by itself, so the loop reports it
    // and reads the state again.
    if (authority.CurrentDeal != board)
    {
        board = authority.CurrentDeal;
        Console.WriteLine($"Board {board} (cleared board dealt again): waste {supply.GetPile("Waste").Top}");
        continue;
    }
    if (state == MoveState.NoMoreMoves || state == MoveState.Loss)
    {
        Console.WriteLine($"Game over: {state}, score {supply.Score}");
        return 0;
    }
    if (state != MoveState.AutoDeal && (PlayHighestCard() || Draw()))
        continue;

    // No move is left, or a cleared board that this challenge does not deal again by itself.
    if (!authority.Deal())
    {
        Console.WriteLine($"Game over: no deal left, score {supply.Score}");
        return 0;
    }
    board = authority.CurrentDeal;
    Console.WriteLine($"Board {board}: waste {supply.GetPile("Waste").Top}");
}

// Plays the highest-ranked uncovered card that the waste takes, flipping what it uncovers.
bool PlayHighestCard()
{
    var tableaus = Enumerable.Range(0, 28).Select(i => supply.GetPile("Tableau" + i))
        .Where(pile => !pile.Empty && authority.CanKeyboardFocusCard(pile.Top))
        .OrderByDescending(pile => pile.Top.ValueNum);
    foreach (var tableau in tableaus)
    {
        var card = tableau.Top;
        var tokens = new List<string> { "MOVE", tableau.Name, "Waste", "1" };
        // Each tableau the play uncovers gets its face-down card moved onto it in the same action,
        // since the authority refuses a play that leaves one unflipped.
        foreach (var revealed in authority.GetTableausRevealedByRemoving(tableau))
            tokens.AddRange(new[] { "MOVE", authority.GetFaceDownForTableau(revealed).Name, revealed.Name, "1" });
        var action = new CardAction(supply);
        action.Parse(tokens.ToArray());
        if (supply.DoAction(action))
        {
            Console.WriteLine($"Play {card} from {tableau.Name}: score {supply.Score}");
            return true;
        }
    }
    return false;
}

bool Draw()
{
    var stock = supply.GetPile("Stock");
    if (stock.Empty || !supply.DoAction(CardAction.Parse(supply, "MOVE", "Stock", "Waste", "1")))
        return false;
    Console.WriteLine($"Draw {supply.GetPile("Waste").Top}: score {supply.Score}");
    return true;
}
