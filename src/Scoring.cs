/*
 * Turns exploded cells into points and derives three star thresholds and a reward tier from those
 * points. GetScore picks a base constant by block type, or by explosion action for candy-type
 * blocks, and multiplies it by factor. CalculateStarScores prices each goal through the instance
 * from ScoringFactory, which is created once and chosen by game type.
 */
using UnityEngine;

public class Scoring
{
    /// <summary>
    /// Multiplier for every base score; with all shown constants at 1, each cell is worth 80.
    /// </summary>
    protected int factor = 80;
    public float goalsCompletedFactor = 3;

    protected static int NORMAL_MATCH_SCORE = 1;         //normal match
    protected static int STRIPE_MATCH_SCORE = 1;         //stripe match
    protected static int BOMB_MATCH_SCORE = 1;           //bomb match
    protected static int SUPERCANDY_MATCH_SCORE = 1;     //candy match
    protected static int JELLY_EXPLODE_SCORE = 1;        //jelly
    protected static int EXPLODE_FROM_SPECIAL = 1;       //exploded by special
    protected static int INDGREDIENT_EXPLODE = 1;        //duck
    protected static int BUTTERFLY_EXPLODE = 1;          //pizza
    protected static int COCONUT_SCORE = 1;              //coconut
    protected static int NESHIKA_SCORE = 1;              //waffle
    protected static int CAGE_EXPLODE_SCORE = 1;         //cage
    protected static int ICE_EXPLODE_SCORE = 1;          //ice
    protected static int BUBBLEGUM_JELLY_EXPLODE_SCORE = 1;//choco
    protected static int EXPANDING_ICE_EXPLODE_SCORE = 1;//ice lvl2
    protected static int SUSHI_SCORE = 1;                //sushi

    public int GetScore(Cell cell, int matchCount = 1) {
        int score = 0;

        // Values below 1, such as 0 or negatives, become 1.
        matchCount = Mathf.Max(matchCount, 1);

        switch (cell.blockType) {
            case BlockType.Cage:
                score = CAGE_EXPLODE_SCORE;
                break;

            case BlockType.Pizza:
                score = BUTTERFLY_EXPLODE;
            break;

            case BlockType.ExpandingIce:
                score = EXPANDING_ICE_EXPLODE_SCORE;
            break;

            case BlockType.Waffle:
                score = NESHIKA_SCORE;
                break;
            
            case BlockType.Chocolate:
                score = BUBBLEGUM_JELLY_EXPLODE_SCORE;
                break;

            case BlockType.Ice:
                score = ICE_EXPLODE_SCORE;
                break;

            case BlockType.Coconut:
                score = COCONUT_SCORE;
                break;

            case BlockType.Duck:
                score = INDGREDIENT_EXPLODE;
                break;

            case BlockType.Jelly:
                score = JELLY_EXPLODE_SCORE;
                break;

            case BlockType.Sushi:
                score = SUSHI_SCORE;
                break;

            case BlockType.Normal:
            case BlockType.HorizontalStriped:
            case BlockType.VerticalStriped:
            case BlockType.Bomb:
            case BlockType.SuperCandy:
                // For candy-type blocks the action decides the constant. Hits from supers, lines,
                // bombs, neighbours or eating share one constant; stripe, bomb and super candy
                // matches each have their own; any other action uses the normal one.
                switch (cell.action) {
                    case CellActionType.ExplodeFromSuperCandy:
                    case CellActionType.ExplodeFromSuperCandySpecial:
                        score = EXPLODE_FROM_SPECIAL;
                        break;

                    case CellActionType.ExplodeFromLine:
                    case CellActionType.ExplodeFromBomb:
                    case CellActionType.ExplodeFromNeighbour:
                    case CellActionType.ExplodeEaten:
                        score = EXPLODE_FROM_SPECIAL;
                        break;

                    case CellActionType.ExplodeMatchStripe:
                        score = STRIPE_MATCH_SCORE;
                        break;
                    case CellActionType.ExplodeMatchBomb:
                        score = BOMB_MATCH_SCORE;
                        break;
                    case CellActionType.ExplodeMatchSupercandy:
                        score = SUPERCANDY_MATCH_SCORE;
                        break;
                    default:
                        score = NORMAL_MATCH_SCORE;
                        break;
                }
                break;

            default:
                score = NORMAL_MATCH_SCORE;
                break;
        }

        return score * factor;
    }

    public virtual int[] CalculateStarScores(BoardState state) {
        int[] scores = new int[3];
        int goalPoints = 0;

        // Each goal element is priced as a matched cell of its block type times the amount to
        // collect. The score comes from the factory instance, which may be a different Scoring
        // subclass.
        for (int i = 0; i < state.goal.goalElements.Length; i++) {
            //GOAL POINTS
            Cell c;
            c = new Cell();
            c.blockType = state.goal.goalElements[i].blockType;
            c.action = CellActionType.ExplodeMatch;
            goalPoints += state.goal.goalElements[i].toCollect * ScoringFactory.Get().GetScore(c, 1);
        }

        //STEPS POINTS
        int stepPoints = state.goal.stepsLimit * 3 * NORMAL_MATCH_SCORE * factor;

        // Worked example with factor 80: a stepsLimit of 20 gives 20*3*80 = 4800 step points, and
        // one goal of 30 cells gives 2400 goal points. The stars are then 720 + 4800 = 5520, 2400
        // + 12480 = 14880 and 2400 + 20640 = 23040.
        scores[0] = Mathf.RoundToInt(goalPoints * 0.3f) + stepPoints;

        scores[1] = goalPoints + Mathf.RoundToInt(stepPoints * 2.6f) ;

        scores[2] = goalPoints + Mathf.RoundToInt(stepPoints * 4.3f);

        return scores;
    }

    //RETURN REWARD
    public virtual int GetRewardText(int score) {
        // Scores under 800 give tier 0.
        if (score < 800) {
            return 0;
        }

        // Mathf.Lerp clamps its fraction, so tiers run from 1 to 4 and reach 4 at a score of 2800.
        // A score of 1300 gives 1.75, which rounds to 2.
        int random = Mathf.RoundToInt(Mathf.Lerp(1, 4, (score-800f) / 2000f));

        return random;
    }
}


public static class ScoringFactory
{
    static Scoring instance;

    public static Scoring Get() {
        // Created on first use only. ServerData.gameType is read just then, so later changes do
        // not swap the instance.
        if (instance == null) {
            if (ServerData.gameType == GameType.Sugar) {
                instance = new Scoring();
            }
            else {
                instance = new ScoringPop();
            }
        }

        return instance;
    }
}
