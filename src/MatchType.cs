/*
 * Names the match shapes, each with a gem count and score multiplier, and picks one from per-axis
 * match counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchType
{
    public static MatchType LINE_OF_THREE = new MatchType("line of three", 3, 1.0f);
    public static MatchType LINE_OF_FOUR_HOR = new MatchType("line of four hor", 4, 1.5f);
    public static MatchType LINE_OF_FOUR_VER = new MatchType("line of four ver", 4, 1.5f);
    public static MatchType FIGURE_OF_FIVE = new MatchType("figure of five", 5, 2.0f);
    public static MatchType LINE_OF_FIVE = new MatchType("line of five", 5, 2.0f);

    public string title { get; private set; }

    public int size { get; private set; }

    public float scoreCoef { get; private set; }

    public MatchType(string title, int size, float scoreCoef)
    {
        this.title = title;
        this.size = size;
        this.scoreCoef = scoreCoef;
    }

    /// <summary>
    /// Checks run from largest to smallest: a count of 4 or more on either axis gives a line of
    /// five, 2 and 2 gives a figure, then 3 vertical is tested before 3 horizontal. Counts below 2
    /// on both axes return null. For hor 3 and ver 2 the result is FIGURE_OF_FIVE, because that
    /// test comes first.
    /// </summary>
    public static MatchType GetByMatchCounts(int horCounts, int verCounts)
    {
        if ((horCounts >= 4) || (verCounts >= 4))
        {
            return LINE_OF_FIVE;
        }
        else if ((horCounts >= 2) && (verCounts >= 2))
        {
            return FIGURE_OF_FIVE;
        }
        else if (verCounts >= 3)
        {
            return LINE_OF_FOUR_VER;
        }
        else if (horCounts >= 3)
        {
            return LINE_OF_FOUR_HOR;
        }
        else if ((horCounts >= 2) || (verCounts >= 2))
        {
            return LINE_OF_THREE;
        }
        return null;
    }

    public override string ToString()
    {
        return title;
    }
}
